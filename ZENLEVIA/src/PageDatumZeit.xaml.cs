/*
 * Lets the user pick a date and a time of day, prefilled with the current moment or with an
 * existing clTermin's values. Save and cancel both record the choice in a flag and pop the page,
 * so the caller reads WurdeDieAenderungGespeichert, GetTermin and GetDatetime after the page has
 * gone.
 */
using static ZENLEVIA.clDaten;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDatumZeit : ContentPage
    {
        /// <summary>
        /// Stays null when the page is built for a new entry; the page never changes it and hands
        /// back the same object it was given.
        /// </summary>
        private clTermin Termin;
        /// <summary>
        /// False by default, so leaving via the back arrow counts as not saved.
        /// </summary>
        private bool WurdeGespeichert;
        /// <summary>
        /// Konstruktor bei Neueintrag
        /// </summary>
        public PageDatumZeit(string Grund)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            lblGrund.Text = Grund;
            dpDatum.Date = System.DateTime.Now;
            tpUhrzeit.Time = System.DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// Konstruktor bei Änderungen/Anzeigen
        /// </summary>
        public PageDatumZeit(clTermin Termin, string Grund)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            lblGrund.Text = Grund;
            dpDatum.Date = Termin.Datum;
            // The stored time is a string, so it is combined with the date first and only the time
            // of day is kept for the picker.
            tpUhrzeit.Time = clFunktionen.TimeStringToDateTime(Termin.Datum, Termin.Uhrzeit).TimeOfDay;
            this.Termin = Termin;
        }

        async void PfeilLinks_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
        void ShowLoading(string Text)
        {
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }
        void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }
        private async void OnSpeichernButtonClicked(object sender, System.EventArgs args)
        {
            WurdeGespeichert = true;
            await Navigation.PopAsync();
        }
        private async void OnAbbrechenButtonClicked(object sender, System.EventArgs args)
        {
            WurdeGespeichert = false;
            await Navigation.PopAsync();
        }
        public bool WurdeDieAenderungGespeichert()
        {
            return WurdeGespeichert;
        }
        public clTermin GetTermin()
        {
            return this.Termin;
        }
        public System.DateTime GetDatetime()
        {
            int jahr = dpDatum.Date.Year;
            int monat = dpDatum.Date.Month;
            int tag = dpDatum.Date.Day;

            int stunde = tpUhrzeit.Time.Hours;
            int minute = tpUhrzeit.Time.Minutes;

            // Seconds are always set to zero: a picker time of 14:37:45 gives 14:37:00 on the
            // picked day.
            return new System.DateTime(jahr, monat, tag, stunde, minute, 0);
        }
    }
}
