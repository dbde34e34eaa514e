using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageLvAnzeige : ContentPage
    {
        //Leistungsverzeichnis Liste, aus der alle Daten angezeigt werden.
        private PageLvUebersicht.clLvListe l;
        private bool MetafileGelesen;

        /// <summary>
        /// If no list has the given title, l stays null and the viewer remains empty.
        /// </summary>
        public PageLvAnzeige(PageLvUebersicht.clLv LV, string Liste)
        {
            InitializeComponent();
            // The XAML header row with its back arrow replaces the navigation bar.
            NavigationPage.SetHasNavigationBar(this, false);

            //passende Liste anhand der Bezeichnung des Leistungsverzeichnisses aus der Übergabeliste suchen.
            l = LV.Listen.Find(x => x.Bezeichnung == Liste);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Inhalt anzeigen, wenn anhand der Bezeichnung zugehörige Liste gefunden wurde und die Metafiles noch nicht geladen wurden.
            if ((MetafileGelesen == false) && (l != null))
            {
                mfViewer.MetafilesAsString = l.Metafiles;
            }
            // Set even when no list matched, so the viewer is filled at most once per page
            // instance; returning from a pushed page calls OnAppearing again and must not reload
            // the metafiles.
            MetafileGelesen = true;
        }

        async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The overlay lies over the viewer and blocks it until HideLoading runs.
        /// </summary>
        private void ShowLoading(string Text)
        {
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }

        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }
    }
}
