/*
 * Shows one staff member by binding the page to the local Personal row with the Personal_id that
 * was passed in.
 */
using System;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePersonaldetails : ContentPage
    {
        /// <summary>
        /// Zeigt den lokal gespeicherten Mitarbeiter (Tabelle Personal) an
        /// </summary>
        public PagePersonaldetails(long Personal_id)
        {
            InitializeComponent();

            // Navigationsleiste ausblenden
            NavigationPage.SetHasNavigationBar(this, false);

            SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            // When no row has that id, FirstOrDefault yields null and the page has no binding
            // context. The page does not fail because of this.
            BindingContext = _connection.Query<Personal>("select * from Personal where Personal_id=? LIMIT 1", Personal_id).FirstOrDefault();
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
