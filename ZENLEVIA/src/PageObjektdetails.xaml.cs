using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageObjektdetails : ContentPage
    {
        /// <summary>
        /// Zeigt Kunde und Objekt (Nummer, Name, Adresse, Position) und die Ausführung des Termins an
        /// </summary>
        public PageObjektdetails(clDaten.clTermin Termin)
        {
            InitializeComponent();

            // Navigationsleiste ausblenden
            NavigationPage.SetHasNavigationBar(this, false);

            // Ohne Objekt wird der Termin direkt beim Kunden ausgeführt
            slObjekt.IsVisible = Termin.Objekt_id != 0;
            BindingContext = Termin;
        }

        /// <summary>
        /// Pfeil links (Aus Navigationsleiste)
        /// </summary>
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
