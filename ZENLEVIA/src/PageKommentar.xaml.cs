using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageKommentar : ContentPage
    {
        /// <summary>
        /// Stays false until the save button is tapped; the caller
        /// reads it through WurdeDerKommentarGespeichert after the page is popped.
        /// </summary>
        bool WurdeGespeichert;

        public PageKommentar()
        {
            InitializeComponent();

            // Navigationsleiste ausblenden
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Pfeil links (Aus Navigationsleiste)
        /// </summary>
        private async void PfeilLinks_Clicked(object sender, System.EventArgs e)
        {
            // The back arrow leaves the flag as it is, so the caller reads whatever the last save,
            // cancel or SetKommentar left behind.
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Wurde der Kommentar geändert und gepsiechert?
        /// Name bewußt so gewählt 
        /// </summary>
        public bool WurdeDerKommentarGespeichert()

        {
            return WurdeGespeichert;
        }

        /// <summary>
        /// Übergibt den Kommentar an die Page
        /// </summary>
        /// <param name="Kommentar"></param>
        public void SetKommentar(string Kommentar)

        {
            // A null, empty or whitespace-only comment clears the editor and leaves the flag
            // untouched.
            if (string.IsNullOrWhiteSpace(Kommentar))
            {
                edKommentar.Text = string.Empty;
                return;
            }

            WurdeGespeichert = false;

            edKommentar.Text = edKommentar.Text + Kommentar;
        }

        /// <summary>
        /// Ermittelt den Kommentar der Page
        /// </summary>
        public string GetKommentar()

        {
            // Can return null if nothing was ever assigned or typed.
            return edKommentar.Text;
        }

        /// <summary>
        /// Löscht den Kommentarinhalt
        /// </summary>
        private void OnClearButtonClicked(object sender, System.EventArgs args)
        {
            edKommentar.Text = string.Empty;
        }

        /// <summary>
        /// Speichern Button
        /// </summary>
        private async void OnSpeichernButtonClicked(object sender, System.EventArgs args)
        {
            // Set before popping so the caller sees true once this page disappears.
            WurdeGespeichert = true;

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Abbrechen Button
        /// </summary>
        private async void OnAbbrechenButtonClicked(object sender, System.EventArgs args)
        {
            WurdeGespeichert = false;

            await Navigation.PopAsync();
        }

    }
}
