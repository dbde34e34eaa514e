/*
 * Lays out and drives the appointment overview page. The constructor sizes the header icons and
 * fonts from the stored screen width, and reads the display size first on the main thread when it
 * is still unknown. It then subscribes to MessagingCenter messages that reload the list, show
 * unfinished entries or hide the loading indicator. UpDateListViewItemsSoucre rebuilds
 * lvTermineItemsSource through RefreshListView, sorts it, passes it through
 * GetListItemsBySearchString and keeps the result as CurrentTermineItemsSource, which the search
 * bar restores when its text is cleared. Tap and click handlers open other pages, swap header
 * icons and replace the list shown in lvTermine as the search text changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZENLEVIA
{
    public partial class PageTerminuebersicht : ContentPage
    {
        /// <summary>
        /// The navigation bar is hidden before InitializeComponent builds the controls, and the
        /// named images and labels that InitViewLayout resizes exist only after InitializeComponent
        /// has run, so the layout calls must follow it.
        /// </summary>
        public PageTerminuebersicht()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Sets the backing field directly, so no PropertyChanged is raised for this initial 0.
            iPageTitleWidth = 0;
            double height = Constants.ScreenHeight;
            if (height == -1)
            {
                // ScreenHeight == -1 means the display size is not known yet; a worker task queues
                // the reading of the size and the layout on the main thread, so the constructor
                // returns before the icons and fonts are sized.
                Task task = new Task(() =>
                {
                    // Both steps touch platform or UI state, so they run inside the main-thread
                    // callback, and GetDisplaySize has to finish first because InitViewLayout
                    // reads the Constants.ScreenWidth it stores.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await GetDisplaySize();
                        InitViewLayout();
                    });
                });
                task.Start();

            }
            else
            {
                // With a known height the layout runs at once inside the constructor, using
                // whatever Constants.ScreenWidth already holds.
                InitViewLayout();
            }

            // Bindings on this page resolve against the page's own properties, such as ScreenWidth
            // and PageTitleWidth.
            this.BindingContext = this;

            // Each subscription is tied to this page instance. The resume message reloads the list
            // with pProgress false, while the notification message below passes true, and both
            // values go on to RefreshListView.
            MessagingCenter.Subscribe<object>(this, "UpdateTerminlisteOnResume", (sender) =>
            {
                UpDateListViewItemsSoucre(false);
            });


            MessagingCenter.Subscribe<object>(this, "UpdateNachNotification", (sender) =>
            {
                UpDateListViewItemsSoucre(true);
            });

            // Reloads the display of unfinished entries whenever another part of the app sends
            // this message.
            MessagingCenter.Subscribe<object>(this, "NichtBeendetAnzeige", (sender) =>
            {
                LoadNichtBeendeteKreuze();
            });

            // Lets other code hide this page's loading indicator without holding a reference to
            // the page.
            MessagingCenter.Subscribe<object>(this, "HideLoadingIndicator", (sender) =>
            {
                HideLoadingIndicator();
            });
        }

        /// <summary>
        /// Stores the main display's width and height in Constants through DisplayInfoViewModel, so
        /// a later construction of this page takes the direct layout path unless the stored height
        /// is -1. The method contains no await, so awaiting it completes synchronously.
        /// </summary>
        async Task GetDisplaySize()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            DisplayInfoViewModel displayInfoVM = new DisplayInfoViewModel(displayInfo);

            Constants.ScreenWidth = displayInfoVM.Width;
            Constants.ScreenHeight = displayInfoVM.Height;
        }

        /// <summary>
        /// Icons are sized first and fonts second; both steps read Constants.ScreenWidth, not the
        /// page's ScreenWidth property.
        /// </summary>
        void InitViewLayout()
        {
            SetImageDatumLayout();
            SetFontSizeLayout();
        }

        void SetImageDatumLayout()
        {
            // Every icon and button gets a square side of one tenth of the screen width, for
            // example 360 wide gives 360 * 2 / 20 = 36, so 36 by 36.
            imgKalenderTag.WidthRequest = Constants.ScreenWidth * 2 / 20;
            imgKalenderTag.HeightRequest = Constants.ScreenWidth * 2 / 20;

            imgKalenderWoche.WidthRequest = Constants.ScreenWidth * 2 / 20;
            imgKalenderWoche.HeightRequest = Constants.ScreenWidth * 2 / 20;

            imgKalender31.WidthRequest = Constants.ScreenWidth * 2 / 20;
            imgKalender31.HeightRequest = Constants.ScreenWidth * 2 / 20;

            imgKalenderMonat.WidthRequest = Constants.ScreenWidth * 2 / 20;
            imgKalenderMonat.HeightRequest = Constants.ScreenWidth * 2 / 20;

            imgKalender.WidthRequest = Constants.ScreenWidth * 2 / 20;
            imgKalender.HeightRequest = Constants.ScreenWidth * 2 / 20;

            btnGps.WidthRequest = Constants.ScreenWidth * 2 / 20;
            btnGps.HeightRequest = Constants.ScreenWidth * 2 / 20;

            btnArbeitszeit.WidthRequest = Constants.ScreenWidth * 2 / 20;
            btnArbeitszeit.HeightRequest = Constants.ScreenWidth * 2 / 20;
        }

        void SetFontSizeLayout()
        {
            // The unfinished label and its count use width / 29, for example 348 gives 12, while
            // the two labels below use width / 26, for example 364 gives 14, so those come out
            // slightly larger.
            lblNichtBeendet.FontSize = Constants.ScreenWidth / 29;
            lblNichtBeendetAnzahl.FontSize = Constants.ScreenWidth / 29;

            lblZusatzTermine.FontSize = Constants.ScreenWidth / 26;
            lblArtDerTermine.FontSize = Constants.ScreenWidth / 26;
        }


        // ------------------------------------------------------------------------
        // LayoutDaten fuer Header
        double screenWidth = Constants.ScreenWidth;
        /// <summary>
        /// The backing field's initializer runs before the constructor body, so on the deferred
        /// path it keeps the width from before GetDisplaySize ran. The setter raises
        /// PropertyChanged only when the value really changes.
        /// </summary>
        public double ScreenWidth
        {
            get { return screenWidth; }
            set
            {
                if (screenWidth != value)
                {
                    screenWidth = value;
                    OnPropertyChanged();
                }
            }
        }

        // Korrektur der Uebersichtstitelbreite
        double iPageTitleWidth;
        /// <summary>
        /// Uses the same change-guarded pattern as ScreenWidth, and the constructor resets it to 0
        /// without a notification.
        /// </summary>
        public double PageTitleWidth
        {
            get { return iPageTitleWidth; }
            set
            {
                if (iPageTitleWidth != value)
                {
                    iPageTitleWidth = value;
                    OnPropertyChanged();
                }
            }
        }
        // ------------------------------------------------------------------------


        // ------------------------------------------------------------------------
        // Aktualisieren der Terminlisteauflistung nach einem Notification-Anstoss
        public void UpDateListViewItemsSoucre(bool pProgress)
        {
            // RefreshListView gets pProgress and two false flags, and everything after it works on
            // lvTermineItemsSource as it stands when the call returns. The sort is by ID as a
            // string, ascending, with the latest TerminBeginn first within one ID; for example IDs
            // B, A, A with starts 1 and 3 become A(3), A(1), B.
            RefreshListView(pProgress, false, false);
            // Sortierung nach ID und TerminBeginn (neuste zuerst)
            if (lvTermineItemsSource != null)
            {
                // Fuer Testzeiten: ID sortieren
                lvTermineItemsSource = new ObservableCollection<TerminObject>(lvTermineItemsSource.OrderBy(i => i.ID).ThenByDescending(k => k.TerminBeginn));
            }
            // Nachfilterung über Such-String
            lvTermineItemsSource = new ObservableCollection<TerminObject>(GetListItemsBySearchString(lvTermineItemsSource));

            // This sorted and filtered list becomes the baseline that SearchBar_TextChanged
            // restores on empty text, and the stored search string is cleared afterwards.
            CurrentTermineItemsSource = lvTermineItemsSource;
            CurrentSearchString = string.Empty;
        }
        // ------------------------------------------------------------------------



        #region Klick-Events

        // ------------------------------------------------------------------------
        // Bestellungsuebersicht in Bb/Nbb-Variante starten 
        async void LvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                TerminObject termin = (TerminObject)e.Item;


                // Only a finished appointment first initialises the geofence location manager, and
                // only when the platform registers an IGeofenceManager; unfinished ones go
                // straight to the details page.
                if (termin.Beendet == true)
                {
                    if (DependencyService.Get<IGeofenceManager>() != null)
                        await DependencyService.Get<IGeofenceManager>().InitializeLocationManager();
                }


                // The tapped TerminObject is handed to the details page, which is pushed onto the
                // navigation stack.
                await Navigation.PushAsync(new PageTerminDetails(termin));

            }
        }
        // ------------------------------------------------------------------------


        // Anzeigeoption Termin-Tageliste
        void Tag_Clicked(object sender, EventArgs e)
        {
            // Each header option click passes its calendar constant to
            // ChangeCalendarDisplayOption, which then reloads the entries.
            ChangeCalendarDisplayOption(Constants.iCalendarOption_Day);
        }

        // Anzeigeoption Termin-Wochenliste
        void Woche_Clicked(object sender, EventArgs e)
        {
            ChangeCalendarDisplayOption(Constants.iCalendarOption_Week);
        }

        // Anzeigeoption Termin-31-Tagsliste
        void Monat_Clicked(object sender, EventArgs e)
        {
            // This handler passes iCalendar31, the 31-day option, while Monat1bis31_Clicked below
            // passes the month option.
            ChangeCalendarDisplayOption(Constants.iCalendar31);
        }

        // Anzeigeoption Termin-Monatsliste
        void Monat1bis31_Clicked(object sender, EventArgs e)
        {
            ChangeCalendarDisplayOption(Constants.iCalendarOption_Month);
        }

        // Anzeigeoption Termin-Kalender-Ansicht
        async void Kalender_Clicked(object sender, EventArgs e)
        {
            // The icon reset and reload run before PageCalendar is pushed.
            ChangeCalendarDisplayOption(Constants.iCalendarOption_CalendarBar);

            await Navigation.PushAsync(new PageCalendar());
        }

        // Aktivieren/Deaktivieren des Geo Trackings für Zeitmessung
        void Gps_Clicked(object sender, EventArgs e)
        {
            var btnGPS = (ImageButton)sender;

            // The toggle tests whether the source's string form contains the white file name; any
            // other source, including the grey one, is set to white.
            if (btnGPS.Source.ToString().Contains("GpsAus_weiss.png"))
            {
                btnGPS.Source = "GpsAus_grau.png";
            }
            else
            {
                btnGPS.Source = "GpsAus_weiss.png";
            }
        }

        // ------------------------------------------------------------------------
        // Bb/Nbb Info fuer auf der Baustelle erstellt Arbeitszeit-Aufzeichnung pruefen
        void Arbeitszeit_Clicked(object sender, EventArgs e)
        {
            // Shows a question with Ja as the accept button and Nein as the cancel button;
            // DisplayAlert returns a Task<bool> that is held in answer.
            var answer = DisplayAlert("Hast du beim fahren noch ein" + System.Environment.NewLine + "genauere Blick auf die Strasse ?", "oder bist du Beifahrer ?" + Environment.NewLine, "Ja", "Nein");
        }
        // ------------------------------------------------------------------------


        // Tagesliste / Wochenliste / 31 Tage-Liste / Monatsliste / Kalender
        // wird in aktuellen Programmstand ausgeblendet !!
        void ChangeCalendarDisplayOption(int calendarOption)
        {
            // restliche Optionen wieder in ausgegraute Ansicht setzen
            if (imgKalenderTag.Source.GetType().Name == "FileImageSource")
            {
                // The type-name check guards this cast, since only a FileImageSource has a File to
                // compare. An icon showing its blue file switches to its white file, for example
                // Kalender_01_blau.png becomes Kalender_01_weiss.png; white icons and other source
                // types stay unchanged.
                if (((FileImageSource)imgKalenderTag.Source).File == "Kalender_01_blau.png")
                    imgKalenderTag.Source = "Kalender_01_weiss.png";
            }
            if (imgKalenderWoche.Source.GetType().Name == "FileImageSource")
            {
                if (((FileImageSource)imgKalenderWoche.Source).File == "Kalender_07_blau.png")
                    imgKalenderWoche.Source = "Kalender_07_weiss.png";
            }
            if (imgKalender31.Source.GetType().Name == "FileImageSource")
            {
                if (((FileImageSource)imgKalender31.Source).File == "Kalender_31_blau.png")
                    imgKalender31.Source = "Kalender_31_weiss.png";
            }
            if (imgKalenderMonat.Source.GetType().Name == "FileImageSource")
            {
                if (((FileImageSource)imgKalenderMonat.Source).File == "Kalender_M_blau.png")
                    imgKalenderMonat.Source = "Kalender_M_weiss.png";
            }
            if (imgKalender.Source.GetType().Name == "FileImageSource")
            {
                if (((FileImageSource)imgKalender.Source).File == "Kalender_blau.png")
                    imgKalender.Source = "Kalender_weiss.png";
            }

            // Runs after all five icons have been reset, whichever option was clicked.
            InitVorbelegungstermine();
        }



        void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop completes.
            Task<Page> tsk = Navigation.PopAsync();

        }

        public void Menu_Clicked(object sender, EventArgs e)
        {
            // The flyout opens only when the app's main page is an AppShellLogin; with any other
            // main page the click does nothing.
            if (Application.Current?.MainPage is AppShellLogin)
            {
                ((AppShellLogin)Application.Current?.MainPage)?.FlyoutShow();
            }
        }
        #endregion









        // ------------------------------------------------------------------------
        // bestimmte Daten Senden
        async void btnOffeneDatenSenden_Clicked(object sender, EventArgs e)
        {
        
            var aStatus = Connectivity.NetworkAccess;
            // The local table is queried only when NetworkAccess is Internet; any other access
            // state, including local-only or unknown, shows the hint alert instead.
            if (aStatus == NetworkAccess.Internet)
            {
                // The manager is disposed when the using block ends, which is after the modal page
                // has been pushed.
                using (ArbeitsscheinDBManager obj = new ArbeitsscheinDBManager())
                {
                    List<Auftrag_TG_Link_TableItem> listOfferenAuftrag_TG_Links = new List<Auftrag_TG_Link_TableItem>();
                    // Selects the Auftrag_TG_Link rows whose SyncGesendet holds the text 'false',
                    // and the query result replaces the empty list created above.
                    listOfferenAuftrag_TG_Links = obj.SelectListOfAuftrag_TG_Link("SELECT*FROM Auftrag_TG_Link WHERE SyncGesendet = 'false'");

                    // PageAuftragskopfAufnahme opens modally only when at least one unsent row
                    // exists; with none, the click ends without any message.
                    if (listOfferenAuftrag_TG_Links.Count > 0 )
                    {
                        await Navigation.PushModalAsync(new PageAuftragskopfAufnahme());
                    }

                }
            
               
            }
            else {
                await DisplayAlert("Hinweis !", string.Format("Keine Verbindung zum Server vorhanden." + System.Environment.NewLine + "Bitte Starten sie diese Funktion nach erneuter herstellung der Verbindung oder über bestehende WLAN-Verbindung !"), "OK");
            }

            
        }
        // ------------------------------------------------------------------------


        // ------------------------------------------------------------------------
        // Terminsuche
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // rev.08|2021-02-20 start Nur suchen wenn zuvor alle Daten geholt wurden
            if (lvTermineItemsSource == null || lvTermineItemsSource.Count == 0)
                return;
            // rev.08|2021-02-20 end

            string tSearchText = e.NewTextValue;
            // Empty or whitespace text restores CurrentTermineItemsSource, the list saved by
            // UpDateListViewItemsSoucre. The check reads sbSuche.Text, while the filter below uses
            // e.NewTextValue.
            if ((string.IsNullOrEmpty(sbSuche.Text)) || (string.IsNullOrWhiteSpace(sbSuche.Text)))
            {
                CurrentSearchString = string.Empty;
                lvTermine.BeginRefresh();
                lvTermine.ItemsSource = CurrentTermineItemsSource;
                lvTermine.EndRefresh();
            }
            else
            {
                // The raw new text is stored before any quote or backslash is stripped from it.
                CurrentSearchString = e.NewTextValue;
                // disallowed characters are removed
                if (tSearchText.Trim() == "\"" || tSearchText.Trim() == @"\")
                {
                    // Text is stripped only when, trimmed, it is exactly one quote or one
                    // backslash, and the result is written back to the bar, which raises
                    // TextChanged again with the cleaned text. A quote inside longer text stays in
                    // place.
                    tSearchText = tSearchText.Replace("\"", "");
                    tSearchText = tSearchText.Replace(@"\", "");
                    var sbSearchTextWidthCursorPosition = ((SearchBar)sender);
                    sbSearchTextWidthCursorPosition.Text = tSearchText;
                    sbSearchTextWidthCursorPosition.SelectionLength = 0;

                }

                // The trimmed, upper-cased text is matched against ID without upper-casing ID, and
                // against the four ID_Termin fields after upper-casing them. The street, house,
                // postcode and town fields are compared with the untrimmed text, so a trailing
                // space still counts there.
                IEnumerable<TerminObject> lvTermineRefreshedItemsSource = lvTermineItemsSource.Where(p => (p.ID.Contains(tSearchText.Trim().ToUpper()) ||
                                                                                                           p.ID_Termin_TG.ToUpper().Contains(tSearchText.Trim().ToUpper()) ||
                                                                                                           p.ID_Termin_BT.ToUpper().Contains(tSearchText.Trim().ToUpper()) ||
                                                                                                           p.ID_Termin_EMU.ToUpper().Contains(tSearchText.Trim().ToUpper()) ||
                                                                                                           p.ID_Termin_NBB.ToUpper().Contains(tSearchText.Trim().ToUpper()) ||
                                                                                                           p.Strasse.ToUpper().Contains(tSearchText.ToUpper()) ||
                                                                                                           p.Haus.ToUpper().Contains(tSearchText.ToUpper()) ||
                                                                                                           p.Postleitzahl.ToUpper().Contains(tSearchText.ToUpper()) ||
                                                                                                           p.Ort.ToUpper().Contains(tSearchText.ToUpper())
                                                                                                          )
                                                                                                );

                lvTermine.BeginRefresh();

                // ohne Doppelte IDs im Ergebnis ListView
                List<string> lvTerminRefreshedUniqueIDs = new List<string>();
                List<TerminObject> lvTerminRefreshedUniqueItems = new List<TerminObject>();
                // The lazy Where query is enumerated here. The first item met for each ID is kept
                // and later duplicates are dropped, so the input order decides which duplicate
                // survives.
                foreach (TerminObject clsTermin in lvTermineRefreshedItemsSource)
                {
                    if (!lvTerminRefreshedUniqueIDs.Contains(clsTermin.ID))
                    {
                        lvTerminRefreshedUniqueIDs.Add(clsTermin.ID);
                        lvTerminRefreshedUniqueItems.Add(clsTermin);
                    }
                }
                lvTermine.BeginRefresh();
                // The search result is a plain List rather than an ObservableCollection, so
                // lvTermine shows changes only when ItemsSource is assigned again.
                lvTermine.ItemsSource = lvTerminRefreshedUniqueItems;
                lvTermine.EndRefresh();
            }
        }
        // ------------------------------------------------------------------------

    }
}
