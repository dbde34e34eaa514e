/*
 * Lets the user pick one employee from a list. The list comes from a server when the device is
 * online and from the local SQLite table Personal when it is offline. On its first appearance
 * online, the page asks the server for the number of employees who are active in the current
 * month. If that number is between 1 and Anzeigegrenze, it loads all of them; otherwise the user
 * must enter at least 3 characters and start a filtered server query. Server rows are cached in
 * Liste, sorted by display text, and filtered as the user types. A tapped row closes the page and
 * is passed to OnSelection subscribers.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagePersonalHinzufuegen : ContentPage
    {
        /// <summary>
        /// One list entry: Id is the employee record id, Nummer is the employee number as text, and
        /// Bezeichnung is the assembled display name that sorting and filtering use.
        /// </summary>
        public class clRow
        {
            public Int64 Id { get; set; }
            public string Nummer { get; set; }
            public string Bezeichnung { get; set; }
        }
        /// <summary>
        /// Synchronous SQLite connection from the platform service, read only in the offline branch
        /// of PersonallisteFuellen.
        /// </summary>
        private SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        /// <summary>
        /// Set after the first OnAppearing, so later appearances (for example returning from
        /// another page) only refill the list instead of asking the server for the count again.
        /// </summary>
        private bool AnzahlAbgerufen;
        /// <summary>
        /// Last text from the search bar, kept so the list can be refiltered with it when the page
        /// reappears or after a server load.
        /// </summary>
        private string Searchtext = string.Empty;

        App app = Application.Current as App;

        /// <summary>
        /// Cache of the rows from the last server query, already sorted, which PersonallisteFuellen
        /// filters while online.
        /// </summary>
        List<clRow> Liste = new List<clRow>();

        /// <summary>
        /// Raised once per tap with the chosen row, after the page has been popped.
        /// </summary>
        public event ObjectEventHandler OnSelection;
        public delegate void ObjectEventHandler(object sender, RowEventArgs e);
        public class RowEventArgs : EventArgs
        {
            public clRow Row;
            public RowEventArgs() { }
            public RowEventArgs(clRow Row) { this.Row = Row; }
        }

        /// <summary>
        /// -1 means the server count is not known yet; PersonalVomServerAbrufen_Clicked uses it to
        /// decide whether a search term is required.
        /// </summary>
        int AnzahlMoeglicheTeilnehmer= -1;
        /// <summary>
        /// Largest count that is loaded without a search term.
        /// </summary>
        int Anzeigegrenze = 500;

        public PagePersonalHinzufuegen()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

        }
        /// <summary>
        /// Online and not yet done: only the count request is started, and it loads the list itself
        /// if the count allows. In every other case the list is rebuilt from Liste or the local
        /// table with the saved search text.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            NetworkAccess NetworkState = Connectivity.NetworkAccess;

            //Netzwerk verfügbar und Anzahl von Server noch nicht abgerufen
            if (AnzahlAbgerufen == false && NetworkState != NetworkAccess.None)
                PersonalAnzahlVomServerAbrufen();
            else
                PersonallisteFuellen(Searchtext);

            // The count request runs unawaited, so this flag is already true before the server
            // answers.
            AnzahlAbgerufen = true;

        }
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Shows the overlay with its message and starts the spinner; HideLoading undoes both
        /// before any alert is shown.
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


        /// <summary>
        /// Lupe/search handler. Offline it only refilters local data. Online it may require a
        /// search term and then runs the full server query.
        /// </summary>
        private async void PersonalVomServerAbrufen_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                PersonallisteFuellen(Searchtext);
                return;
            }

            // A term is required while the count is unknown (-1) or above the limit. For example,
            // with a count of 800, "ab" is rejected; with a count of 120, any text, even empty, is
            // accepted.
            if (AnzahlMoeglicheTeilnehmer < 0 || AnzahlMoeglicheTeilnehmer > Anzeigegrenze)
            {
                if (sbSuche.Text == null)
                {
                    await DisplayAlert("Suchbegriff fehlt", "Geben Sie mindestens 3 Zeichen als Suchbegriff ein.", "OK");
                    return;
                }


                if (sbSuche.Text.Length < 3)
                {
                    await DisplayAlert("Suchbegriff zu kurz", "Geben Sie mindestens 3 Zeichen als Suchbegriff ein.", "OK");
                    return;
                }
            }

            PersonalVomServerAbrufen();


        }

        /// <summary>
        /// Builds a GetDbMultiSelect request and sends it. It parses the Login and Personal tables
        /// from the reply, replaces Liste with the rows, sorts them, and refills the view. Each
        /// failure path hides the loading overlay and shows an alert.
        /// </summary>
        private async void PersonalVomServerAbrufen()
        {
            // Clearing the cache and detaching the view first means a failed request leaves an
            // empty list, not stale rows.
            Liste.Clear();
            InfoListView.ItemsSource = null;

            ShowLoading("Die Arbeitnehmer werden vom Server abgerufen.");
            Application app = Application.Current;

            System.Xml.XmlTextWriter WriterSendung = clXML.GetXmlStringOpen();
            Dictionary<string, string> Parameter = new Dictionary<string, string>();
            clXML.AddPersonalLogin(WriterSendung, Parameter, false);

            // The query window is the current calendar month, from its first to its last day.
            var DatumVon = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
            var DatumBis = clFunktionen.GetLetztenTagDesMonats(DateTime.Now);

            Parameter.Clear();
            Parameter.Add("Info", "Personal");

            // Selects employees with status 0 and a positive number in the company, whose entry is
            // on or before month end and whose exit is on or after month start or is the
            // '0001-01-01' date. Salutation and title are left joins, so missing ones come back
            // empty. The bracketed placeholders are sent unchanged inside the query text.
            var Abfrage = "select k.id, k.nummer, ka.vorname, ka.namensvorsatz, ka.nachname, c.bezeichnung as anrede, d.bezeichnung as titel" +
                " from personalstamm k" +
                " join gempersonen ka on ka.id=k.person_id" +
                " left outer join aufbezeichnungstamm c on c.id=ka.anrede_id" +
                " left outer join aufbezeichnungstamm d on d.id=ka.titel_id" +
                " where k.dsstat=0 and k.nummer>0 and k.firma_id=[Firma_id] [Zugriff personalstamm k] and exists" +
                " (select id from pereinaustritte ea where ea.personal_id=k.id and ea.eintrittsdatum<='" + clFunktionen.GetSqlDateString(DatumBis) + "' and (ea.austrittsdatum>='" + clFunktionen.GetSqlDateString(DatumVon) + "' or ea.austrittsdatum='0001-01-01'))";

            if (!String.IsNullOrWhiteSpace(sbSuche.Text))
            {
                // The term is trimmed and upper-cased to match the upper() columns. Single quotes
                // are doubled so the term stays inside the quoted LIKE literal.
                var SearchName = sbSuche.Text.Trim().ToUpper().Replace("'", "''");

                // If StringToZahlenString returns a non-empty string, an exact match on k.nummer
                // is OR-ed into the name conditions.
                var SearchNummer = clFunktionen.StringToZahlenString(SearchName);
                var SuchbegndungNummer = String.Empty;
                if (SearchNummer != String.Empty)
                    SuchbegndungNummer = " or k.nummer=" + clFunktionen.StringToInt32(SearchNummer).ToString();

                Abfrage += " and (upper(ka.anzeigename) like '%" + SearchName + "%' or upper(ka.vorname) like '%" + SearchName + "%' or upper(ka.nachname) like '%" + SearchName + "%'" + SuchbegndungNummer + ")";
            }

            Parameter.Add("Abfrage", Abfrage);
            clXML.GetXmlStringAddToDo(WriterSendung, "GetDbMultiSelect", Parameter);

            // A reply starting with "ERROR:" is shown to the user unchanged; anything else is
            // parsed as XML.
            string retval = await clSenden.Senden(clXML.GetXmlStringClose(WriterSendung), false);

            //Return ist ein String --> Es ist ein Fehler aufgetreten
            if (retval.StartsWith("ERROR:") == true)
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", retval, "OK");
                return;
            }

            //Versuch, als XML-Dokument einzulesen
            System.Xml.XmlDocument XmlRetval = clXML.GetXmlDokument(retval);

            HideLoading();
            if (XmlRetval != null)
            {
                System.Xml.XmlNode xTable = clXML.TabelleOpen(XmlRetval, null, "Login");
                if (xTable != null)
                {
                    // Result is compared case-insensitively with "true"; any other value shows the
                    // server's ERROR element or a generic message.
                    if (clXML.GetElementAlsString(XmlRetval, xTable, "Result").ToLower() == "true")
                    {

                        System.Xml.XmlNode xTablePersonal = clXML.TabelleOpen(XmlRetval, null, "Personal");
                        if (xTablePersonal != null)
                        {
                            // Walks all Row nodes of the Personal table, one clRow per node, until
                            // TabelleNext returns null.
                            System.Xml.XmlNode xRow = clXML.TabelleOpen(XmlRetval, xTablePersonal, "Row");
                            while (xRow != null)
                            {
                                clRow Info = new clRow();

                                string Nummer = clXML.GetElementAlsString(XmlRetval, xRow, "nummer");
                                string Text = "";


                                // Salutation, title, first name, name prefix and surname are
                                // appended in this order, skipping blank ones. For example, an
                                // empty salutation, title "Dr.", first name "K", no prefix and
                                // surname "L" give "Dr. K L" after trimming.
                                if (!String.IsNullOrWhiteSpace(clXML.GetElementAlsString(XmlRetval, xRow, "anrede")))
                                    Text += clXML.GetElementAlsString(XmlRetval, xRow, "anrede") + " ";

                                if (!String.IsNullOrWhiteSpace(clXML.GetElementAlsString(XmlRetval, xRow, "titel")))
                                    Text += clXML.GetElementAlsString(XmlRetval, xRow, "titel") + " ";

                                if (!String.IsNullOrWhiteSpace(clXML.GetElementAlsString(XmlRetval, xRow, "vorname")))
                                    Text += clXML.GetElementAlsString(XmlRetval, xRow, "vorname") + " ";

                                if (!String.IsNullOrWhiteSpace(clXML.GetElementAlsString(XmlRetval, xRow, "namensvorsatz")))
                                    Text += clXML.GetElementAlsString(XmlRetval, xRow, "namensvorsatz") + " ";

                                if (!String.IsNullOrWhiteSpace(clXML.GetElementAlsString(XmlRetval, xRow, "nachname")))
                                    Text += clXML.GetElementAlsString(XmlRetval, xRow, "nachname") + " ";

                                Text = Text.Trim();

                                // The id text is converted through StringToInt64; the number stays
                                // a string.
                                Info.Id = clFunktionen.StringToInt64(clXML.GetElementAlsString(XmlRetval, xRow, "id"));
                                Info.Nummer = Nummer;
                                Info.Bezeichnung = Text;
                                Liste.Add(Info);


                                xRow = clXML.TabelleNext(XmlRetval, "Row", xRow);
                            }
                        }

                        // Sorted once here so every later filter keeps the alphabetical order of
                        // Bezeichnung.
                        Liste.Sort(InfoSort);

                        // The server already filtered by sbSuche.Text; the saved search text is
                        // applied again on the client side.
                        PersonallisteFuellen(Searchtext);



                    }
                    else
                    {
                        string Fehlertext = clXML.GetElementAlsString(XmlRetval, xTable, "ERROR");
                        if (Fehlertext == String.Empty)
                            Fehlertext = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";

                        //Es konnte nicht angemeldet werden --> Fehler anzeigen
                        await DisplayAlert("Kein Login möglich!", Fehlertext, "OK");
                    }
                }
                else
                {
                    //XML-Dokument konnte nicht eingelesen werden --> Fehler anzeigen
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");

                }
            }
            else
            {
                //XML-Dokument konnte nicht eingelesen werden --> Fehler anzeigen
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");

            }

        }

        /// <summary>
        /// Synchronous entry point for OnAppearing; the async void call behind it is not awaited.
        /// </summary>
        private void PersonalAnzahlVomServerAbrufen()
        {
            PersonalAnzahlVomServerAbrufenAsync();
        }


        /// <summary>
        /// Sends a GetDbCount request with the same company, status and current-month conditions as
        /// the list query, but without a search filter. It stores the result in
        /// AnzahlMoeglicheTeilnehmer.
        /// </summary>
        private async void PersonalAnzahlVomServerAbrufenAsync()
        {
            ShowLoading("Die Arbeitnehmer werden vom Server abgerufen.");
            Application app = Application.Current;

            System.Xml.XmlTextWriter WriterSendung = clXML.GetXmlStringOpen();
            Dictionary<string, string> Parameter = new Dictionary<string, string>();
            var DatumVon = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
            var DatumBis = clFunktionen.GetLetztenTagDesMonats(DateTime.Now);

            clXML.AddPersonalLogin(WriterSendung, Parameter, false);

            Parameter.Clear();
            Parameter.Add("Info", "Personal");
            
            // Counts only personalstamm rows, so no joins are needed. The date window matches
            // PersonalVomServerAbrufen so that the count and the list agree.
            Parameter.Add("Abfrage", "select count(k.id)" +
                                     " from personalstamm k" +
                                     " where k.dsstat=0 and k.nummer>0 and k.firma_id=[Firma_id] [Zugriff personalstamm k] and exists" +
                                     " (select id from pereinaustritte ea where ea.personal_id=k.id and ea.eintrittsdatum<='" + clFunktionen.GetSqlDateString(DatumBis) + "' and (ea.austrittsdatum>='" + clFunktionen.GetSqlDateString(DatumVon) + "' or ea.austrittsdatum='0001-01-01'))");

            clXML.GetXmlStringAddToDo(WriterSendung, "GetDbCount", Parameter);
          


            //Rückgabe des Webservice in String schreiben
            string retval = await clSenden.Senden(clXML.GetXmlStringClose(WriterSendung), false);

            //Return ist ein String --> Es ist ein Fehler aufgetreten
            if (retval.StartsWith("ERROR:") == true)
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", retval, "OK");
                return;
            }

            //Versuch, als XML-Dokument einzulesen
            System.Xml.XmlDocument XmlRetval = clXML.GetXmlDokument(retval);

            HideLoading();
            if (XmlRetval != null)
            {
                System.Xml.XmlNode xTable = clXML.TabelleOpen(XmlRetval, null, "Login");
                if (xTable != null)
                {
                    if (clXML.GetElementAlsString(XmlRetval, xTable, "Result").ToLower() == "true")
                    {
                        //Falls Tabelle Logins gefunden wird -> Login erfolgreich
                        System.Xml.XmlNode xTablePersonal = clXML.TabelleOpen(XmlRetval, null, "Personal");
                        if (xTablePersonal != null)
                        {
                            // The count is read from the anzahl element of the Personal table. It
                            // becomes the value PersonalVomServerAbrufen_Clicked checks later.
                            AnzahlMoeglicheTeilnehmer = clFunktionen.ToInt32(clXML.GetElementAlsString(XmlRetval, xTablePersonal, "anzahl"));

                            // Only a count from 1 to 500 loads the list directly. Any other value,
                            // including 0, leads to the alert, and the list stays empty until the
                            // user searches.
                            if (AnzahlMoeglicheTeilnehmer > 0 && AnzahlMoeglicheTeilnehmer <= Anzeigegrenze)
                            {
                                PersonalVomServerAbrufen();
                            }
                            else
                            {
                                // The alert asks the user for a search term and a tap on the Lupe.
                                // If Result is not true or a table is missing, no message is shown
                                // at all.
                                await DisplayAlert("Zu viele Treffer", "Es wurden mehr als "+ Anzeigegrenze.ToString()+" Treffer gefunden." + Environment.NewLine + "Bitte geben Sie einen Suchbegriff ein und tippen dann rechts auf die Lupe.", "OK");
                            }
                        }
                    }

                }


            }


        }

        //Nach Bezeichnung sortieren
        private int InfoSort(clRow x, clRow y)
        {
            // Culture-aware string comparison of the display names, used by Liste.Sort.
            return x.Bezeichnung.CompareTo(y.Bezeichnung);
        }        

        //Listeneinträge erstellen
        void PersonallisteFuellen(string SearchText)
        {
            // The view is detached before a new list is built and assigned as a fresh ItemsSource.
            InfoListView.ItemsSource = null;

            List<clRow> NewListe = new List<clRow>();

            // Offline, the local table is read again on every call instead of using Liste, so
            // filtering works without any server data.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                foreach (var Row in _connection.Query<Personal>("select * from Personal"))
                {
                    var newRow = new clRow();
                    newRow.Bezeichnung = Row.Bezeichnung;
                    newRow.Nummer = Row.Nummer.ToString();
                    newRow.Id = Row.Id;

                    // A blank search text keeps every row.
                    if (String.IsNullOrWhiteSpace(SearchText))
                    {
                        NewListe.Add(newRow);
                        continue;
                    }

                    // A row is kept if the search text occurs, ignoring case, in its number or its
                    // display text. For example, "12" matches number "1203", and "berg" matches
                    // "Dr. K Berg".
                    if (newRow.Nummer.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        newRow.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                        NewListe.Add(newRow);
                }
            }
            else
            {
                // Online, the same rule filters the sorted server cache.
                foreach (var Row in Liste)
                {
                    if (String.IsNullOrWhiteSpace(SearchText))
                    {
                        NewListe.Add(Row);
                        continue;
                    }

                    if (Row.Nummer.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        Row.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                        NewListe.Add(Row);
                }

            }

            // Assigning a new list instance makes the ListView rebuild its items.
            InfoListView.ItemsSource = NewListe;
        }

        /// <summary>
        /// Closes the page and passes the tapped row to OnSelection; row is null if the item is not
        /// a clRow.
        /// </summary>
        private async void InfoListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            clRow row = e.Item as clRow;

            // The page is popped before the event is raised, so handlers run after the picker has
            // closed.
            await Navigation.PopAsync();

            if (this.OnSelection != null)
                this.OnSelection(this, new RowEventArgs(row));

        }

        /// <summary>
        /// Guard flag that drops TextChanged events raised while a refill is still running.
        /// </summary>
        private bool doSearchBarEvent = true;
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns while a refill is still running, so a nested TextChanged call cannot start a
            // second refill.
            if (!doSearchBarEvent)
                return; //do nothing!

            doSearchBarEvent = false;
            PersonallisteFuellen(e.NewTextValue);
            doSearchBarEvent = true;

            // The text is saved only after filtering; OnAppearing and the search button reuse it.
            Searchtext = e.NewTextValue;


        }

    }
}
