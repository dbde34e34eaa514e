/*
 * Shows the articles of one appointment (Termin) in a searchable, sortable list, and lets the user
 * open an article for editing, add a new one or delete one. Every refresh goes through
 * ArtikellisteFuellen, which filters Termin.ArtikelListe by the search text and sorts it by name
 * or by EAN, depending on the sort field. Editing happens on a pushed PageArtikelBearbeitung,
 * whose Disappearing event triggers a refresh when it reports a save. Deleting updates both the
 * in-memory list and the TerminArtikel table, then renumbers Lfdnr for the appointment's remaining
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZENLEVIA.clDaten;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWeitereArtikel : ContentPage
    {
        private clDaten.clTermin Termin;

        /// <summary>
        /// The connection is fetched through DependencyService when the page is constructed and is
        /// used only by the delete and renumber statements.
        /// </summary>
        SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        /// <summary>
        /// Blocks re-entry into SearchBar_TextChanged while the list is being rebuilt.
        /// </summary>
        bool doSearchBarEvent = true;
        /// <summary>
        /// "AbisZ" sorts by Bezeichnung; any other value sorts by EAN.
        /// </summary>
        string sort = "AbisZ";
        public PageWeitereArtikel(clDaten.clTermin Termin)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.Termin = Termin;
            // The first fill has no filter, so every article of the appointment is shown.
            ArtikellisteFuellen();
        }

        async void PfeilLinks_Clicked(System.Object sender, System.EventArgs e)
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

        private async void lvArtikel_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            clDaten.clArtikel Artikel = e.Item as clDaten.clArtikel;
            if (Artikel == null)
                return;

            PageArtikelBearbeitung PageArtikelBearbeitung = new PageArtikelBearbeitung(Termin,Artikel);
            // The handler refreshes the list only if the edit page reports that it saved.
            PageArtikelBearbeitung.Disappearing += PageArtikelBearbeitung_Disappearing;
            await Navigation.PushAsync(PageArtikelBearbeitung);
        }
        private async void AddArtikel_Clicked(object sender, System.EventArgs e)
        {
            // A null article opens the edit page in create mode for this appointment.
            PageArtikelBearbeitung PageArtikelBearbeitung = new PageArtikelBearbeitung(Termin,null);
            PageArtikelBearbeitung.Disappearing += PageArtikelBearbeitung_Disappearing;
            await Navigation.PushAsync(PageArtikelBearbeitung);
        }
        private  void PageArtikelBearbeitung_Disappearing(object sender, EventArgs e)
        {
            // The event is ignored unless the top of the navigation stack is an edit page.
            if (!(Navigation.NavigationStack.Last() is PageArtikelBearbeitung))
                return;
            PageArtikelBearbeitung PageArtikelBearbeitung = sender as PageArtikelBearbeitung;
            if (PageArtikelBearbeitung == null)
                return;
            if (PageArtikelBearbeitung.WurdeDerArtikelGespeichert())
            {
                ArtikellisteFuellen();
            }
        }

        private async void Loeschen_Clicked(object sender, System.EventArgs e)  
        {
            ImageButton ImageButton = (ImageButton)sender;
            if (ImageButton == null)
                return;

            clDaten.clArtikel Artikel = ImageButton.CommandParameter as clDaten.clArtikel;
            if (Artikel == null)
                return;

            if (await DisplayAlert("Löschen!", "Soll der Artikel gelöscht werden?", "Ja", "Nein"))
            {
                Termin.ArtikelListe.Remove(Artikel);

                // The subquery limits the delete to the matching row with the lowest Id, so a
                // second identical row (same article and Menge) stays in the table.
                _connection.Execute("delete from TerminArtikel where Id=(select Id from TerminArtikel where Ablist_id=? and Artikel_id=? and Menge=? order by Id limit 1)", new object[] { Termin.Ablist_id, Artikel.Artikel_id, Artikel.Menge });

                // The remaining rows are read in Id order so Lfdnr follows insertion order, e.g.
                // rows numbered 1, 2, 3 with the second removed become 1, 2.
                List<TerminArtikel> TerminArtikelListe = _connection.Query<TerminArtikel>("select * from TerminArtikel where  Ablist_id=?  order by Id", new object[] { Termin.Ablist_id });
                int Lfdnr = 1;
                foreach(TerminArtikel TerminArtikel in TerminArtikelListe)
                {
                    _connection.Execute("update TerminArtikel set Lfdnr=? where Ablist_id=? and Artikel_id=?", new object[] { Lfdnr, Termin.Ablist_id, TerminArtikel.Artikel_id });
                    Lfdnr++;
                }
                ArtikellisteFuellen();
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!doSearchBarEvent)
                return;
            doSearchBarEvent = false;
            // The new text is passed directly because sbSuche.Text may not yet hold it while this
            // event runs.
            ArtikellisteFuellen(e.NewTextValue);
            doSearchBarEvent = true;
        }
        int ArtikelNameSort(clArtikel x, clArtikel y)
        {
            // This is a culture-sensitive string comparison of the display names.
            return x.Bezeichnung.CompareTo(y.Bezeichnung);
        }
        int ArtikelNummerSort(clArtikel x, clArtikel y)
        {
            return x.EAN.CompareTo(y.EAN);
        }
        void ArtikellisteFuellen(string SearchText = null)
        {
            // Clearing ItemsSource first makes the ListView rebind even if the same items come
            // back.
            lvArtikel.ItemsSource = null;

            List<clArtikel> lClickArtikelListe = new List<clArtikel>();
            foreach (var Artikel in Termin.ArtikelListe)
            {
                // An empty or whitespace search keeps every article; otherwise an article is kept
                // if its EAN text or Bezeichnung contains the search text, ignoring case.
                if (string.IsNullOrWhiteSpace(SearchText))
                    lClickArtikelListe.Add(Artikel);
                else if (Artikel.EAN.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    Artikel.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    lClickArtikelListe.Add(Artikel);
            }

            if (sort == "AbisZ")
                lClickArtikelListe.Sort(ArtikelNameSort);
            else
                lClickArtikelListe.Sort(ArtikelNummerSort);

            lvArtikel.ItemsSource = lClickArtikelListe;
        }

        void btnAbisZ_Clicked(System.Object sender, System.EventArgs e)
        {
            sort = "AbisZ";
            // The current search text is reapplied, so changing the sort order keeps the filter.
            ArtikellisteFuellen(sbSuche.Text);
        }
        void btn1bis9_Clicked(System.Object sender, System.EventArgs e)
        {
            sort = "1bis9";
            ArtikellisteFuellen(sbSuche.Text);
        }
    }
}
