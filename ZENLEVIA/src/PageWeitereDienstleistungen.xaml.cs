/*
 * Shows the services attached to one appointment in a Xamarin.Forms list that can be filtered by
 * search text and sorted by name or by number. The list is always built from the appointment's
 * in-memory DienstleistungsListe. The SQLite connection is used only when deleting, to remove one
 * row and renumber the rows that remain. Tapping an entry or the add button opens an editing page,
 * and the list is rebuilt when that page disappears after a save. The search text and sort mode
 * carry over between rebuilds, so each sort button keeps the current filter.
 */
using System.Collections.Generic;
using System.Linq;
using ZENLEVIA;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWeitereDienstleistungen : ContentPage
    {
        /// <summary>
        /// The appointment whose service list is shown here; the same object is passed to every
        /// editing page opened from this page.
        /// </summary>
        private clDaten.clTermin Termin;
        private SQLite.SQLiteConnection _connection;
        /// <summary>
        /// While false, search bar text changes are ignored, so a change that arrives during a
        /// refill started from the search bar does not start a second refill.
        /// </summary>
        private bool doSearchBarEvent = true;
        /// <summary>
        /// "AbisZ" sorts by Bezeichnung, and any other value sorts by Nummer.
        /// </summary>
        private string sort = "AbisZ";

        public PageWeitereDienstleistungen(clDaten.clTermin Termin)
        {
            InitializeComponent();

            // Only Loeschen_Clicked uses this connection; building the list never reads from the
            // database.
            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            NavigationPage.SetHasNavigationBar(this, false);

            this.Termin = Termin;
            DienstleistunglisteFuellen();
        }

        private async void PfeilLinks_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void ShowLoading(String Text)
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

        private async void lvDienstleistung_ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            if (e.Item is clDaten.clDienstleistung Dienstleistung)
            {
                PageDienstleistungBearbeitung DienstleistungBearbeitung = new PageDienstleistungBearbeitung(Termin, Dienstleistung);
                // Subscribing before the push lets the list refresh when the editor closes.
                DienstleistungBearbeitung.Disappearing += PageDienstleistungBearbeitung_Disappearing;
                await Navigation.PushAsync(DienstleistungBearbeitung);
            }
        }

        private async void AddDienstleistung_Clicked(Object sender, EventArgs e)
        {
            // A null service tells the editing page to create a new entry for this appointment.
            PageDienstleistungBearbeitung DienstleistungBearbeitung = new PageDienstleistungBearbeitung(Termin, null);
            DienstleistungBearbeitung.Disappearing += PageDienstleistungBearbeitung_Disappearing;
            await Navigation.PushAsync(DienstleistungBearbeitung);
        }

        private void PageDienstleistungBearbeitung_Disappearing(object sender, EventArgs e)
        {
            // Nothing happens unless the last page on the navigation stack is an editing page at
            // the moment this event fires.
            if (Navigation.NavigationStack.Last() is PageDienstleistungBearbeitung)
            {
                if (sender is PageDienstleistungBearbeitung PageDienstleistungBearbeitung)
                {
                    // Only a saved edit rebuilds the list; leaving the editor without saving keeps
                    // the list as it is.
                    if (PageDienstleistungBearbeitung.WurdeDieDienstleistungGespeichert())
                    {
                        DienstleistunglisteFuellen();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry from the in-memory list first, then deletes one matching TerminDienstleistung
        /// row, then renumbers what is left. The list is redrawn from Termin.DienstleistungsListe,
        /// not from the database, so skipping the Remove would leave the deleted entry visible.
        /// </summary>
        private async void Loeschen_Clicked(Object sender, EventArgs e)
        {
            if (sender is ImageButton Bouton)
            {
                if (Bouton.CommandParameter is clDaten.clDienstleistung Dienstleistung)
                {
                    if (await DisplayAlert("Löschen!", "Soll die Dienstleistung gelöscht werden?", "Ja", "Nein"))
                    {

                        Termin.DienstleistungsListe.Remove(Dienstleistung);
                        // Only one row of this appointment with the same Dienstleistung_id, quantity
                        // and text is deleted, matching the single entry removed from the list above.
                        _connection.Execute("delete from TerminDienstleistung where Id = (select Id from TerminDienstleistung where Ablist_id=? and Dienstleistung_id=? and Menge=? and Text is ? order by Id limit 1)", Termin.Ablist_id, Dienstleistung.Dienstleistung_id, Dienstleistung.Menge, Dienstleistung.Text);

                        // The remaining rows are read in Id order, so the new sequence numbers
                        // follow the order in which the rows were inserted.
                        List<TerminDienstleistung> TerminDienstleistungList = _connection.Query<TerminDienstleistung>
                        ("select * from TerminDienstleistung where  Ablist_id=?  order by Id", Termin.Ablist_id);

                        // Numbering restarts at 1. For example, if three rows remain they receive
                        // 1, 2 and 3 in Id order.
                        int Lfd = 1;
                        foreach (var TerminDienstleistung in TerminDienstleistungList)
                        {
                            _connection.Execute("update TerminDienstleistung set Lfdnr=? where Ablist_id=? and Dienstleistung_id=?", Lfd, Termin.Ablist_id, TerminDienstleistung.Dienstleistung_id);
                            Lfd++;
                        }

                        DienstleistunglisteFuellen();
                    }
                }
            }
        }

        private void SearchBar_TextChanged(Object sender, TextChangedEventArgs e)
        {
            if (!doSearchBarEvent)
            {
                return;
            }
            doSearchBarEvent = false;
            DienstleistunglisteFuellen(e.NewTextValue);
            doSearchBarEvent = true;
        }

        private int DienstleistungNameSort(clDaten.clDienstleistung x, clDaten.clDienstleistung y)
        {
            // string.CompareTo compares using the current culture, so the name order follows the
            // device's language rules.
            return x.Bezeichnung.CompareTo(y.Bezeichnung);
        }

        private int DienstleistungNummerSort(clDaten.clDienstleistung x, clDaten.clDienstleistung y)
        {
            return x.Nummer.CompareTo(y.Nummer);
        }

        private void DienstleistunglisteFuellen(String SearchText = null)
        {
            lvDienstleistung.ItemsSource = null;
            List<clDaten.clDienstleistung> DienstleistungList = new List<clDaten.clDienstleistung>();

            foreach (clDaten.clDienstleistung clDienstleistung in Termin.DienstleistungsListe)
            {
                // A null, empty or whitespace-only search text shows every service of the
                // appointment.
                if (String.IsNullOrWhiteSpace(SearchText))
                {         
                    DienstleistungList.Add(clDienstleistung);
                }
                else
                {
                    // The search is a case-insensitive substring match on the number as text or on
                    // the name. For example, "12" matches number 112 and also the name "Paket 12".
                    if (clDienstleistung.Nummer.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 || clDienstleistung.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        DienstleistungList.Add(clDienstleistung);
                    }
                }
            }

            if (sort == "AbisZ")
            {
                DienstleistungList.Sort(DienstleistungNameSort);

            }
            else
            {
                DienstleistungList.Sort(DienstleistungNummerSort);
            }

            // A new list object is assigned on each rebuild, so the view never shares a list with
            // an earlier rebuild.
            lvDienstleistung.ItemsSource = DienstleistungList;
        }

        private void btnAbisZ_Clicked(Object sender, EventArgs e)
        {
            sort = "AbisZ";
            // The current search bar text is passed again so that changing the sort order keeps
            // the filter.
            DienstleistunglisteFuellen(sbSuche.Text);
        }
        private void btn1bis9_Clicked(Object sender, EventArgs e)
        {
            sort = "1bis9";
            DienstleistunglisteFuellen(sbSuche.Text);
        }



    }
}
