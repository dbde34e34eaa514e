/*
 * Lets the user add a service to an appointment or replace one already on it, keeping the
 * appointment's in-memory DienstleistungsListe and the TerminDienstleistung table in step. The
 * constructor picks new-entry mode when no original is passed and otherwise edits a copy of it.
 * Choosing a service opens a PageInfo list, and its selection event loads number, name and unit
 * from the Dienstleistung table into the copy. Speichern_Clicked validates the input, writes the
 * rows, sets the flag that callers read through WurdeDieDienstleistungGespeichert, and closes the
 * page.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDienstleistungBearbeitung : ContentPage
    {
        /// <summary>
        /// The appointment whose DienstleistungsListe and database rows are changed on saving.
        /// </summary>
        private clDaten.clTermin Termin;
        private clDaten.clDienstleistung Dienstleistung;
        /// <summary>
        /// Null in new-entry mode; when editing, it is the entry that saving removes from the list
        /// and the table and replaces.
        /// </summary>
        private clDaten.clDienstleistung DienstleistungOriginal = null;
        private bool Neuanlage;
        /// <summary>
        /// Becomes true only at the end of a successful save, so every validation exit and every
        /// cancel leaves it false.
        /// </summary>
        private bool DienstleistungWurdeGespeichert = false;

        private SQLiteConnection _connection;

        public PageDienstleistungBearbeitung(clDaten.clTermin Termin, clDaten.clDienstleistung DienstleistungOriginal)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The single connection that all queries and inserts on this page use.
            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

            this.Termin = Termin;

            if (DienstleistungOriginal == null)
            {
                this.Dienstleistung = new clDaten.clDienstleistung();
                this.Neuanlage = true;
            }
            else
            {
                // Editing a copy keeps the original entry in the appointment's list until saving,
                // which is also why the original stays available for the IndexOf and Remove calls.
                this.Dienstleistung = DienstleistungOriginal.Copy();

                lblNummer.Text = this.Dienstleistung.Nummer.ToString();
                lblBezeichnung.Text = this.Dienstleistung.Bezeichnung;
                enText.Text = this.Dienstleistung.Text;
                // The quantity label shows the unit in brackets, or a fallback text when the unit
                // is blank.
                if (!String.IsNullOrWhiteSpace(this.Dienstleistung.Mengeneinheit))
                    lblMenge.Text = "Menge (" + this.Dienstleistung.Mengeneinheit + ")";
                else
                    lblMenge.Text = "Menge (keine ME angegeben)";

                enMenge.Text = this.Dienstleistung.Menge.ToString();
            }

            this.DienstleistungOriginal = DienstleistungOriginal;
        }

        /// <summary>
        /// Shows the overlay with the given text and starts the spinner; HideLoading stops and
        /// hides it again.
        /// </summary>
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

        public bool WurdeDieDienstleistungGespeichert()
        {
            return DienstleistungWurdeGespeichert;
        }

        /// <summary>
        /// Sorts the picker rows by Bezeichnung and then by the Nummer string, so rows with the
        /// same name, such as Nummer "10" and "2 / h", are ordered by string comparison rather than
        /// by numeric value.
        /// </summary>
        int InfoSort(InfoClass.clRow x, InfoClass.clRow y)
        {
            int ErgInt = 0;

            ErgInt = x.Bezeichnung.CompareTo(y.Bezeichnung);

            if (ErgInt == 0)
                ErgInt = x.Nummer.CompareTo(y.Nummer);

            return ErgInt;
        }

        /// <summary>
        /// A null row means nothing was picked, so the current service stays unchanged.
        /// </summary>
        private void Info_OnSelection(object sender, PageInfo.RowEventArgs e)
        {
            if (e.Row == null)
                return;

            // Tag carries the Dienstleistung_id that Dienstleistung_Clicked stored in each row.
            this.Dienstleistung.Dienstleistung_id = clFunktionen.ToInt64(e.Row.Tag);

            DienstleistungNachlesen(this.Dienstleistung.Dienstleistung_id);
        }

        /// <summary>
        /// When no row matches the id, the copied fields and the labels keep their previous values.
        /// </summary>
        private void DienstleistungNachlesen(Int64 Id)
        {
            List<Dienstleistung> ListDienstleistungen = _connection.Query<Dienstleistung>("select * from Dienstleistung where dienstleistung_id=?", Id);

            if (ListDienstleistungen.Count > 0)
            {
                this.Dienstleistung.Nummer = ListDienstleistungen[0].Nummer;
                this.Dienstleistung.Bezeichnung = ListDienstleistungen[0].Bezeichnung;
                this.Dienstleistung.Mengeneinheit = ListDienstleistungen[0].Mengeneinheit;

                lblNummer.Text = this.Dienstleistung.Nummer.ToString();
                lblBezeichnung.Text = this.Dienstleistung.Bezeichnung;

                if (!String.IsNullOrWhiteSpace(this.Dienstleistung.Mengeneinheit))
                    lblMenge.Text = "Menge (" + this.Dienstleistung.Mengeneinheit + ")";
                else
                    lblMenge.Text = "Menge (keine ME angegeben)";
            }
        }

        /// <summary>
        /// Leaving by the back arrow writes nothing, just like cancelling.
        /// </summary>
        async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void Dienstleistung_Clicked(object sender, EventArgs e)
        {
            // Loads every service so the picker can offer all of them, and an empty table ends
            // with an alert instead of an empty list.
            List<Dienstleistung> ListDienstleistung = _connection.Query<Dienstleistung>("select * from Dienstleistung", Array.Empty<object>());

            if (ListDienstleistung.Count == 0)
            {
                await DisplayAlert("Keine Dienstleistung", "Es ist keine Dienstleistung vorhanden.", "OK");
                return;
            }

            List<InfoClass.clRow> liste = new List<InfoClass.clRow>();

            foreach (Dienstleistung row in ListDienstleistung)
            {
                InfoClass.clRow InfoRow = new InfoClass.clRow();
                InfoRow.Tag = row.Dienstleistung_id;
                if (!String.IsNullOrWhiteSpace(row.Mengeneinheit))
                    InfoRow.Nummer = row.Nummer + " / " + row.Mengeneinheit;
                else
                    InfoRow.Nummer = row.Nummer.ToString();
                InfoRow.Bezeichnung = row.Bezeichnung;
                liste.Add(InfoRow);
            }

            liste.Sort(delegate (InfoClass.clRow x, InfoClass.clRow y)
            {
                return InfoSort(x, y);
            });

            var InfoPage = new PageInfo("Wählen Sie eine Dienstleistung aus.", liste, 0);
            // The handler is attached before the push so that the selection made on the pushed
            // page reaches this page.
            InfoPage.OnSelection += Info_OnSelection;

            await Navigation.PushAsync(InfoPage);
        }

        async void Speichern_Clicked(object sender, EventArgs e)
        {
            // Id 0 is the value of a newly created entry before any selection, so new entries
            // cannot be saved until a service is picked.
            if (this.Dienstleistung.Dienstleistung_id == 0)
            {
                await DisplayAlert("Keine Auswahl!", "Sie haben keine Dienstleistung ausgewählt.", "OK");
                return;
            }

            // A blank quantity field keeps the previous Menge: 0 for a new entry, which the check
            // below rejects, and the original quantity when editing.
            if (!String.IsNullOrWhiteSpace(enMenge.Text))
                this.Dienstleistung.Menge = clFunktionen.StringToDouble(enMenge.Text);

            if (!String.IsNullOrWhiteSpace(enText.Text))
                this.Dienstleistung.Text = enText.Text;
            else
            {
                await DisplayAlert("Kein Text!", "Sie haben keinen Text eingegeben.", "OK");
                return;
            }

            // Checked after parsing, so any text that StringToDouble turns into 0 or a negative
            // number is rejected here.
            if (this.Dienstleistung.Menge <= 0)
            {
                await DisplayAlert("Keine Menge!", "Sie haben keine Menge eingegeben.", "OK");
                return;
            }

            if (this.Neuanlage)
            {
                TerminDienstleistung l = new TerminDienstleistung();
                l.Dienstleistung_id = this.Dienstleistung.Dienstleistung_id;
                l.Termin_id = this.Termin.Id;
                l.Ablist_id = this.Termin.Ablist_id;
                l.Mengeneinheit = this.Dienstleistung.Mengeneinheit;
                l.Menge = this.Dienstleistung.Menge;
                l.Bezeichnung = this.Dienstleistung.Bezeichnung;
                // Lfdnr is computed before the Add, so an appointment with 3 services gives the
                // new row Lfdnr 4.
                l.Lfdnr = this.Termin.DienstleistungsListe.Count + 1;
                l.Nummer = this.Dienstleistung.Nummer;
                l.Text = this.Dienstleistung.Text;
                _connection.Insert(l);

                this.Termin.DienstleistungsListe.Add(this.Dienstleistung);
            }
            else
            {
                // With at most one entry, the delete below removes every row for this service
                // under the Ablist_id, and the new row is inserted only after the new entry has
                // been added to the list.
                if (this.Termin.DienstleistungsListe.Count <= 1)
                {
                    this.Termin.DienstleistungsListe.Remove(this.DienstleistungOriginal);
                    _connection.Execute("delete from TerminDienstleistung where Ablist_id=? and Dienstleistung_id=?", this.Termin.Ablist_id, this.DienstleistungOriginal.Dienstleistung_id);

                    this.Termin.DienstleistungsListe.Add(this.Dienstleistung);

                    TerminDienstleistung k = new TerminDienstleistung();
                    k.Dienstleistung_id = this.Dienstleistung.Dienstleistung_id;
                    k.Termin_id = this.Termin.Id;
                    k.Ablist_id = this.Termin.Ablist_id;
                    k.Mengeneinheit = this.Dienstleistung.Mengeneinheit;
                    k.Menge = this.Dienstleistung.Menge;
                    k.Bezeichnung = this.Dienstleistung.Bezeichnung;
                    k.Lfdnr = this.Termin.DienstleistungsListe.Count + 1;
                    k.Nummer = this.Dienstleistung.Nummer;
                    k.Text = this.Dienstleistung.Text;
                    _connection.Insert(k);
                }
                else
                {
                    // The index is taken before Remove so that the replacement goes back into the
                    // same position and gets Lfdnr Index + 1; for example, the third entry has
                    // index 2 and gets Lfdnr 3.
                    int Index = this.Termin.DienstleistungsListe.IndexOf(this.DienstleistungOriginal);
                    this.Termin.DienstleistungsListe.Remove(this.DienstleistungOriginal);
                    // Only this entry's row is deleted, so a second booking of the same service stays.
                    _connection.Execute("delete from TerminDienstleistung where Id=(select Id from TerminDienstleistung where Ablist_id=? and Dienstleistung_id=? and Menge=? and Text is ? order by Id limit 1)", this.Termin.Ablist_id, this.DienstleistungOriginal.Dienstleistung_id, this.DienstleistungOriginal.Menge, this.DienstleistungOriginal.Text);

                    this.Termin.DienstleistungsListe.Insert(Index, this.Dienstleistung);

                    TerminDienstleistung j = new TerminDienstleistung();
                    j.Dienstleistung_id = this.Dienstleistung.Dienstleistung_id;
                    j.Termin_id = this.Termin.Id;
                    j.Ablist_id = this.Termin.Ablist_id;
                    j.Mengeneinheit = this.Dienstleistung.Mengeneinheit;
                    j.Menge = this.Dienstleistung.Menge;
                    j.Bezeichnung = this.Dienstleistung.Bezeichnung;
                    j.Lfdnr = Index + 1;
                    j.Nummer = this.Dienstleistung.Nummer;
                    j.Text = this.Dienstleistung.Text;
                    _connection.Insert(j);
                }
            }

            // Reached only after the table and the list have both been updated.
            DienstleistungWurdeGespeichert = true;

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Closes the page without writing anything, and the edited copy is discarded.
        /// </summary>
        async void Abbruch_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
