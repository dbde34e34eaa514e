/*
 * Shows the entries of the AppInfo SQLite table in a list, newest capture time first. The
 * constructor gets a synchronous connection through DependencyService, and OnAppearing runs the
 * query again each time the page becomes visible, so coming back to the page refreshes the list.
 * The nested Protokoll class receives each row and adds read-only text properties built from its
 * fields. The arrow handler leaves the page by popping it from the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PageAppInfoProtokoll : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and reused by every OnAppearing call.
        /// </summary>
        SQLiteConnection _connection;

        public PageAppInfoProtokoll()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            //
            // Verbindung zur Datenbank auf jeder Plattform erhalten
            //
            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        }

        protected override void OnAppearing()
        {
            //
            // DATENBANK: alle Einträge ausfüllen / neu schreiben
            //
            List<Protokoll> ReportResults = _connection.Query<Protokoll>("select t.kz,t.kz_bez,t.von,t.bis,t.text," +
                "t.rm,t.erfasst_zeit,t.gesendet_kz from AppInfo t " +
                "order by t.erfasst_zeit desc");
            // sqlite-net fills Protokoll properties whose names match the selected column names,
            // so renaming a column or property leaves that value at its default.
            lvprotokoll.ItemsSource = ReportResults;

            base.OnAppearing();
        }

        async void PfeilLinks_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Zero-pads to four, two and two digits and drops the time, so year 7, month 3, day 5
        /// gives 0007-03-05.
        /// </summary>
        static string GetSqlDateString(DateTime Datum)
        {
            return (String.Format("{0:d4}-{1:d2}-{2:d2}", Datum.Year, Datum.Month, Datum.Day));
        }

        /// <summary>
        /// One AppInfo row; the formatted properties derive display text from the raw fields.
        /// </summary>
        public class Protokoll
        {
            public int kz { set; get; }
            public String kz_bez { set; get; }
            public DateTime von { set; get; }
            public DateTime bis { set; get; }
            public String text { set; get; }
            public bool rm { set; get; }
            public DateTime erfasst_zeit { set; get; }
            public int gesendet_kz { set; get; }

            public string BezeichnungFormatiert
            {
                get
                {
                    // When rm is set, the suffix is added to kz_bez; otherwise kz_bez is returned
                    // unchanged.
                    if (rm)
                    {
                        return (kz_bez + " (mit Rückmeldung)");
                    }
                    else
                    {
                        return (kz_bez);
                    }
                }
            }
            public string InhaltFormatiert
            {
                get 
                {

                    // Codes 1 and 2 show the von–bis range in the current culture's short date
                    // format, with text on a new line only when it is not blank. Code 3 shows the
                    // text alone, and any other code gives an empty string.
                    switch (kz)
                    {
                        case 1:
                        case 2:
                            if (String.IsNullOrWhiteSpace(text)) 
                            {
                                return(von.ToShortDateString() + " - " + bis.ToShortDateString());
                            } 
                            else
                            {
                                return (von.ToShortDateString() + " - " + bis.ToShortDateString() + System.Environment.NewLine + text);
                            }
                        case 3:
                            return(text);
                        default:
                            return(string.Empty);
                    }
                
                }
            
            }

            public string GesendetFormatiert
            {
                get
                {
                    // Codes 0 and 1 differ only in the status word. Any other value returns
                    // "unbekannt" with no capture time.
                    switch (gesendet_kz)
                    {
                        case 0:
                            return (String.Format("Erfasst: {0:ddd dd.MM.yyyy HH:mm:ss} Status: {1}", erfasst_zeit, "nicht gesendet"));
                        case 1:
                            return (String.Format("Erfasst: {0:ddd dd.MM.yyyy HH:mm:ss} Status: {1}", erfasst_zeit, "gesendet"));
                        default:
                            return ("unbekannt");
                    }

                }

            }
        }
    }
}
