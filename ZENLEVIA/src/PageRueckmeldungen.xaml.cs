/*
 * Loads a user's feedback entries and info texts from the server in one XML request, turns each
 * returned row into a Rueckmeldung, and shows them newest first in a ListView that two pickers can
 * filter by kind and by status. OnAppearing starts DatenAbrufen, which fills the shared
 * Rueckmeldeliste, sorts it with ListeSort, binds it, and then starts two separate update requests
 * that mark the unread entries it just received as fetched on the server. The picker handler never
 * contacts the server; it only builds filtered copies of Rueckmeldeliste. ShowLoading and
 * HideLoading wrap the request so that an overlay is visible while it runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageRueckmeldungen : ContentPage
    {
        /// <summary>
        /// Master list of everything loaded by DatenAbrufen, kept in display order after sorting;
        /// the picker filter always reads from this list and never changes it.
        /// </summary>
        private List<Rueckmeldung> Rueckmeldeliste = new List<Rueckmeldung>();
        private SQLiteConnection _connection;
        App app;

        /// <summary>
        /// Set at the end of DatenAbrufen, so that later OnAppearing calls on the same page
        /// instance do not fetch again or mark entries a second time. The "ERROR:" branch returns
        /// before this assignment, so only that failure leaves the page free to retry on the next
        /// appearance.
        /// </summary>
        private bool DatenWurdeAbgerufen;

        /// <summary>
        /// Builds the page, hides the navigation bar because the page has its own back arrow
        /// handled by PfeilLinks_Clicked, and fills both pickers. The item texts added here are the
        /// exact strings the filter handler switches on.
        /// </summary>
        public PageRueckmeldungen()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            app = Application.Current as App;

            // Takes a synchronous SQLite connection from the platform service registered for
            // ISQLiteDb and keeps it in _connection.
            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

            // The order of these five entries matches the index notes in the filter handler (Alle
            // 0 to Infotexte 4), but the handler compares the item text, not the index.
            piArt.Items.Add("Alle");
            piArt.Items.Add("Urlaubsanfragen");
            piArt.Items.Add("Fehlzeiten");
            piArt.Items.Add("Allgemeine Infos");
            piArt.Items.Add("Infotexte");
            // piStatus has no items yet at this point, so if selecting index 0 here raises the
            // filter handler, its null checks on piStatus.SelectedItem make that call do nothing.
            piArt.SelectedIndex = 0;

            piStatus.Items.Add("Alle");
            piStatus.Items.Add("Offen");
            piStatus.Items.Add("Ungelesen");
            piStatus.Items.Add("Gelesen");
            // Both pickers start on "Alle", which corresponds to showing the full Rueckmeldeliste.
            piStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs every time the page becomes visible; the DatenWurdeAbgerufen guard inside
        /// DatenAbrufen limits the server fetch to once per page instance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            DatenAbrufen();
        }

        /// <summary>
        /// Back arrow handler that pops this page off the navigation stack.
        /// </summary>
        async void PfeilLinks_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Puts the given text on the overlay, shows it, and starts the activity indicator; every
        /// exit path of DatenAbrufen that passes this point calls HideLoading.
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
        /// Sends one request that contains the login plus two GetDbMultiSelect queries, parses the
        /// reply, and builds Rueckmeldeliste from the "Rueckmeldungen" and "Infotexte" result
        /// tables. The Info attribute given to each query is the same name later passed to
        /// TabelleOpen to find that query's table in the reply. It is async void, so OnAppearing
        /// does not wait for it, and the flag is set only after the await has completed.
        /// </summary>
        private async void DatenAbrufen()
        {
            if (DatenWurdeAbgerufen == true)
            {
                return;
            }

            ShowLoading("Die Daten werden vom Server gelesen.");

            // Unbinds the ListView before the master list is cleared, so the old list is not shown
            // while it is being emptied and refilled.
            lvRueckmeldungen.ItemsSource = null;

            //Der Anfang
            Rueckmeldeliste.Clear();

            // Opens the request document; the login goes in first, and each GetXmlStringAddToDo
            // call afterwards appends one task. GetXmlStringClose must be called before the text
            // is sent.
            XmlTextWriter xtwXml = clXML.GetXmlStringOpen();
            Dictionary<string, string> dAttributes = new Dictionary<string, string>();
            clXML.AddPersonalLogin(xtwXml, dAttributes, false);
            // The same dictionary is reused for every block, so it is cleared after each one to
            // keep the attributes of one block out of the next.
            dAttributes.Clear();

            //Die Rückmeldungen
            dAttributes.Add("Info", "Rueckmeldungen");
            // Selects this user's feedback rows for the current app that have rmstatus above 0 and
            // kz below 100, newest erhaltenam first, together with a display name looked up from
            // gemintern for that kz. Single quotes in AppName are doubled so the value stays
            // inside its SQL string literal, for example a'b becomes a''b, and a null AppName
            // becomes an empty string. The [Personal_id] token is left in the text unchanged; this
            // code does not replace it.
            dAttributes.Add("Abfrage", "select a.id,a.rmstatus,a.rmtext,a.erhaltenam,a.rmbereitam,a.kz,a.von,a.bis,a.text,(select bezeichnung from gemintern where intnr=296 and nummer=a.kz) as bezeichnung from perappinfo a where a.personal_id=[Personal_id] and appname='" + (app.AppName ?? string.Empty).Replace("'", "''") + "' and a.rmstatus>0 and a.kz<100 order by a.erhaltenam desc");
            clXML.GetXmlStringAddToDo(xtwXml, "GetDbMultiSelect", dAttributes);
            dAttributes.Clear();

            //-------------------------------------
            //Infotexte in der Rückmeldung verwalten
            //-------------------------------------
            dAttributes.Add("Info", "Infotexte");
            // Info texts for the same user with dsstat 0, joined through sysbenutzer to
            // gempersonen to get the sender's display name.
            string strAbfrageInfotexte = "select a.id, a.text, c.anzeigename, a.datum, a.status " +
                                       "from mabinfotext a " +
                                       "join sysbenutzer b on b.id = a.benutzer_id " +
                                       "join gempersonen c on c.id = b.person_id " +
                                       "where a.personal_id=[Personal_id] and a.dsstat=0";
            dAttributes.Add("Abfrage", strAbfrageInfotexte);
            clXML.GetXmlStringAddToDo(xtwXml, "GetDbMultiSelect", dAttributes);
            //-------------------------------------

            string text = await clSenden.Senden(clXML.GetXmlStringClose(xtwXml), false);//Diesen SendBereich MIT await alleine lassen

            // A reply that begins with "ERROR:" ends the method right here, without setting
            // DatenWurdeAbgerufen and without binding anything, so the ListView stays empty until
            // a later OnAppearing tries again.
            if (text.StartsWith("ERROR:") == true)
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", text, "OK");
                return;
            }
            else
            {
                // The reply is parsed and then checked in stages: no document, no Login table, or
                // a Result other than "true" each end in an alert, and only a successful login
                // reads the two data tables.
                XmlDocument xd = clXML.GetXmlDokument(text);

                if (xd != null)
                {
                    XmlNode xnLogin = clXML.TabelleOpen(xd, null, "Login");

                    if (xnLogin != null)
                    {
                        // The Result value is lower-cased first, so "True" and "TRUE" are accepted
                        // as well.
                        if (clXML.GetElementAlsString(xd, xnLogin, "Result").ToLower() == "true")
                        {
                            //Die Rückmeldungen
                            List<long> lRueckmeldeIds = new List<long>();

                            XmlNode xn = clXML.TabelleOpen(xd, null, "Rueckmeldungen");
                            if (xn != null)
                            {
                                //Falls eine vorhanden ist
                                XmlNode xnRow = clXML.TabelleOpen(xd, xn, "Row");
                                // Walks the Row children one at a time; TabelleNext is given the
                                // current row and returns null after the last one, which ends the
                                // loop.
                                while (xnRow != null)
                                {
                                    Rueckmeldung rueckmeldung = new Rueckmeldung();

                                    rueckmeldung.Bezeichnung = clXML.GetElementAlsString(xd, xnRow, "bezeichnung");
                                    rueckmeldung.Angefordert = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xd, xnRow, "erhaltenam"));


                                    // rmstatus 1 means the request has no answer yet, so no rmtext
                                    // is used and a placeholder text is built from kz and von/bis
                                    // or text instead.
                                    if (clFunktionen.StringToInt32(clXML.GetElementAlsString(xd, xnRow, "rmstatus")) == 1)
                                    {
                                        //Falls die Anfrage an den Bereich noch nicht beantwortet wurde 
                                        string strSinheitText = string.Empty;

                                        // Only kz 1, 2 and 3 add a heading line. For kz 4 and 5
                                        // the text is only the closing line, and for any other kz
                                        // Kz is also left unset. Example: kz 1 gives the heading,
                                        // a line with the von and bis dates joined by " - ", an
                                        // empty line, and "Es gibt noch keine Rückmeldung.".
                                        switch (clFunktionen.StringToInt32(clXML.GetElementAlsString(xd, xnRow, "kz")))
                                        {
                                            case 1:
                                                strSinheitText = "Antwort zur Urlaubsanfrage" + Environment.NewLine + clFunktionen.StringToDateString(clXML.GetElementAlsString(xd, xnRow, "von")) +
                                                                            " - " + clFunktionen.StringToDateString(clXML.GetElementAlsString(xd, xnRow, "bis"));
                                                rueckmeldung.Kz = 1;
                                                break;

                                            case 2:
                                                strSinheitText = "Antwort zur Krank-/Fehlzeitmeldung" + Environment.NewLine + clFunktionen.StringToDateString(clXML.GetElementAlsString(xd, xnRow, "von")) +
                                                                            " - " + clFunktionen.StringToDateString(clXML.GetElementAlsString(xd, xnRow, "bis"));
                                                rueckmeldung.Kz = 2;
                                                break;

                                            case 3:
                                                strSinheitText = "Antwort zur Allgemeinen Info" + Environment.NewLine + clXML.GetElementAlsString(xd, xnRow, "text");
                                                rueckmeldung.Kz = 3;
                                                break;

                                            case 4:
                                                rueckmeldung.Kz = 4;
                                                break;

                                            case 5:
                                                rueckmeldung.Kz = 5;
                                                break;
                                        }

                                        strSinheitText += Environment.NewLine + Environment.NewLine + "Es gibt noch keine Rückmeldung.";

                                        rueckmeldung.Text = strSinheitText;
                                        // An open request has no ready date yet, so
                                        // DateTime.MinValue stands in for it; RmStatus 1 is what
                                        // the "Offen" filter selects.
                                        rueckmeldung.Bereitgestellt = DateTime.MinValue;
                                        rueckmeldung.RmStatus = 1;
                                    }
                                    else
                                    {
                                        // Answered entries show the server's rmtext and the date
                                        // it became ready. rmstatus is parsed again for each check
                                        // that follows, and a status other than 2 or 3 leaves
                                        // RmStatus unset.
                                        rueckmeldung.Text = clXML.GetElementAlsString(xd, xnRow, "rmtext");
                                        rueckmeldung.Bereitgestellt = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xd, xnRow, "rmbereitam"));

                                        // An unread answer gets a marker appended to its title and
                                        // its id added to lRueckmeldeIds; it is shown as unread
                                        // for this load even though it is marked as fetched right
                                        // afterwards.
                                        if (clFunktionen.StringToInt32(clXML.GetElementAlsString(xd, xnRow, "rmstatus")) == 2)
                                        {
                                            //Falls dieser Ticket ungelesen ist, wird er gerade bei der Abfrage dieser Rückmeldung als Gelesen vermerkt.
                                            rueckmeldung.Bezeichnung += "  (Ungelesene Antwort!)";
                                            lRueckmeldeIds.Add(clFunktionen.ToInt64(clXML.GetElementAlsString(xd, xnRow, "id")));
                                            rueckmeldung.RmStatus = 2;
                                        }

                                        if (clFunktionen.StringToInt32(clXML.GetElementAlsString(xd, xnRow, "rmstatus")) == 3)
                                        {
                                            rueckmeldung.RmStatus = 3;
                                        }

                                        // For answered entries kz is copied straight into Kz when
                                        // it is 1 to 5; any other value leaves Kz unset.
                                        switch (clFunktionen.StringToInt32(clXML.GetElementAlsString(xd, xnRow, "kz")))
                                        {
                                            case 1:
                                                rueckmeldung.Kz = 1;
                                                break;

                                            case 2:
                                                rueckmeldung.Kz = 2;
                                                break;

                                            case 3:
                                                rueckmeldung.Kz = 3;
                                                break;

                                            case 4:
                                                rueckmeldung.Kz = 4;
                                                break;

                                            case 5:
                                                rueckmeldung.Kz = 5;
                                                break;
                                        }
                                    }

                                    // Rows are appended in reply order; the combined list is
                                    // sorted only after both tables have been read.
                                    Rueckmeldeliste.Add(rueckmeldung);

                                    xnRow = clXML.TabelleNext(xd, "Row", xnRow);
                                }
                            }


                            // Ids of every info text row received, read or not; the server update
                            // itself only changes rows that still have status 0.
                            List<long> lInfoIds = new List<long>();

                            xn = clXML.TabelleOpen(xd, null, "Infotexte");
                            if (xn != null)
                            {
                                //Falls eine vorhanden ist
                                XmlNode xnRow = clXML.TabelleOpen(xd, xn, "Row");
                                while (xnRow != null)
                                {
                                    Rueckmeldung rueckmeldung = new Rueckmeldung();
                                    // Info texts are stored as Rueckmeldung too, with Kz 6. Kz 6
                                    // selects them in the "Infotexte" filter and makes ListeSort
                                    // use GesendetAm as their date.
                                    rueckmeldung.Woher = "Infotext";
                                    rueckmeldung.Bezeichnung = "Infotext";
                                    rueckmeldung.GesendetVon = clXML.GetElementAlsString(xd, xnRow, "anzeigename");
                                    rueckmeldung.GesendetAm = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xd, xnRow, "datum"));
                                    // Bereitgestellt gets the same datum value as GesendetAm,
                                    // because an info text has no separate ready date.
                                    rueckmeldung.Bereitgestellt = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xd, xnRow, "datum"));
                                    rueckmeldung.Text = clXML.GetElementAlsString(xd, xnRow, "text");
                                    rueckmeldung.Kz = 6;

                                    // Server status 1 becomes RmStatus 3 (read) and any other
                                    // value becomes 2 (unread), so info texts never get RmStatus 1
                                    // and are never counted as open.
                                    if (clFunktionen.StringToInt32(clXML.GetElementAlsString(xd, xnRow, "status")) == 1)
                                    {
                                        //Als gelesen markiert
                                        rueckmeldung.RmStatus = 3;
                                    }
                                    else
                                    {
                                        //Als ungelesen markiert
                                        rueckmeldung.RmStatus = 2;
                                    }

                                    lInfoIds.Add(clFunktionen.StringToInt64(clXML.GetElementAlsString(xd, xnRow, "id")));

                                    Rueckmeldeliste.Add(rueckmeldung);

                                    xnRow = clXML.TabelleNext(xd, "Row", xnRow);
                                }
                            }

                            // Info texts are marked as fetched before the list is bound. The call
                            // is not awaited, so binding and hiding the overlay do not wait for
                            // that request to finish.
                            InfotexteAlsAbgeholtKennzeichnen(lInfoIds);

                            // Sorting happens before binding, and the filter handler relies on
                            // this: its filtered lists keep the newest-first order because they
                            // are built by walking this sorted list.
                            Rueckmeldeliste.Sort(ListeSort);
                            lvRueckmeldungen.ItemsSource = Rueckmeldeliste;

                            HideLoading();

                            // Feedback rows are marked as fetched only after the overlay is
                            // hidden; this call is not awaited either, and its result is not
                            // checked.
                            RueckmeldungenAlsAbgeholtKennzeichnen(lRueckmeldeIds);
                        }
                        else
                        {
                            HideLoading();

                            // Uses the server's ERROR text from the Login table when there is one,
                            // and a generic message when it is empty.
                            string strErrorMessage = clXML.GetElementAlsString(xd, xnLogin, "ERROR");
                            if (strErrorMessage == string.Empty)
                            {
                                strErrorMessage = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            }

                            await DisplayAlert("Kein Login möglich!", strErrorMessage, "OK");
                        }
                    }
                    else
                    {
                        HideLoading();

                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
                else
                {
                    HideLoading();

                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }

            // Reached after a successful load and also after the login, missing-Login-table and
            // unparsable-reply alerts, so those failures are not retried while this page instance
            // lives.
            DatenWurdeAbgerufen = true;
        }

        /// <summary>
        /// Comparison for List.Sort that puts the newest entry first. Info texts (Kz 6) are
        /// compared by GesendetAm and all other entries by Angefordert. Example: if x is older than
        /// y, dtY.CompareTo(dtX) is positive, so x is placed after y.
        /// </summary>
        private int ListeSort(Rueckmeldung x, Rueckmeldung y)
        {
            DateTime dtX = (x.Kz == 6) ? x.GesendetAm : x.Angefordert;
            DateTime dtY = (y.Kz == 6) ? y.GesendetAm : y.Angefordert;
            return dtY.CompareTo(dtX);
        }

        /// <summary>
        /// Sets the given feedback rows to rmstatus 3 with the current time as rmabgeholtam, in a
        /// separate request. The where clause limits the update to this user and app and to rows
        /// still at rmstatus 2, so ids that are already read stay as they are.
        /// </summary>
        private async void RueckmeldungenAlsAbgeholtKennzeichnen(List<long> RueckmeldeIds)
        {
            if (RueckmeldeIds == null) { return; }
            // A null or empty list sends nothing; without this check the statement would end in
            // "id in ()", which is not valid SQL.
            if (RueckmeldeIds.Count == 0) { return; }

            XmlTextWriter xtwXml = clXML.GetXmlStringOpen();
            Dictionary<string, string> dAttributes = new Dictionary<string, string>();
            clXML.AddPersonalLogin(xtwXml, dAttributes, false);
            dAttributes.Clear();

            // The ids are joined with the "," separator into the in-list, for example ids 5 and 9
            // become "in (5,9)", and AppName is quoted the same way as in the select query.
            dAttributes.Add("Abfrage", "update perappinfo set rmstatus=3, rmabgeholtam='" + clFunktionen.GetSqlDateString(DateTime.Now) + "' where personal_id=[Personal_id] and appname='" + (app.AppName ?? string.Empty).Replace("'", "''") + "' and rmstatus=2 and id in (" + clFunktionen.Int64ListeToString(RueckmeldeIds, ",") + ")");
            clXML.GetXmlStringAddToDo(xtwXml, "SetDbNonQuery", dAttributes);

            await clSenden.Senden(clXML.GetXmlStringClose(xtwXml), false);//Diesen SendBereich MIT await alleine lassen
        }

        /// <summary>
        /// Same pattern as RueckmeldungenAlsAbgeholtKennzeichnen, but for mabinfotext: sets status
        /// to 1 and abgeholtam to now for this user's rows that still have status 0. Rows already
        /// at status 1 are left alone even though their ids are in the list.
        /// </summary>
        private async void InfotexteAlsAbgeholtKennzeichnen(List<long> RueckmeldeIds)
        {
            if (RueckmeldeIds == null) { return; }
            if (RueckmeldeIds.Count == 0) { return; }

            XmlTextWriter xtwXml = clXML.GetXmlStringOpen();
            Dictionary<string, string> dAttributes = new Dictionary<string, string>();
            clXML.AddPersonalLogin(xtwXml, dAttributes, false);
            dAttributes.Clear();

            // There is no app name condition here, unlike the feedback update, because the info
            // text query above does not filter by app either.
            dAttributes.Add("Abfrage", "update mabinfotext set status=1, abgeholtam='" + clFunktionen.GetSqlDateString(DateTime.Now) + "' where personal_id=[Personal_id] and status=0 and id in (" + clFunktionen.Int64ListeToString(RueckmeldeIds, ",") + ")");
            clXML.GetXmlStringAddToDo(xtwXml, "SetDbNonQuery", dAttributes);

            await clSenden.Senden(clXML.GetXmlStringClose(xtwXml), false);//Diesen SendBereich MIT await alleine lassen
        }

        /// <summary>
        /// Rebuilds the ListView's source from Rueckmeldeliste using both pickers: piArt picks the
        /// kind and piStatus the state. It reads piStatus every time it runs, so the result always
        /// reflects the current choice in both pickers.
        /// </summary>
        private void piArt_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            List<Rueckmeldung> list = null;

            // With no kind selected nothing changes, and the ListView keeps whatever it was
            // showing before.
            if (piArt.SelectedItem != null)
            {
                //Falls eine Art ausgewählt ist
                switch (piArt.SelectedItem.ToString())
                {
                    // "Alle" applies no kind filter, so entries with Kz 4 and 5 and entries with
                    // unset Kz appear only under this kind.
                    case "Alle"://0
                        if (piStatus.SelectedItem != null)
                        {
                            switch (piStatus.SelectedItem.ToString())
                            {
                                case "Alle":
                                    // The source is set to null first because the same
                                    // Rueckmeldeliste instance may already be bound, and assigning
                                    // the same reference again would not count as a change of the
                                    // bindable property.
                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = Rueckmeldeliste;
                                    break;

                                // Status filters map the picker text to RmStatus: "Offen" is 1,
                                // "Ungelesen" is 2 and "Gelesen" is 3.
                                case "Offen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if (rm.RmStatus == 1)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Ungelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if (rm.RmStatus == 2)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Gelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if (rm.RmStatus == 3)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;
                            }
                        }
                        break;

                    // "Urlaubsanfragen" selects Kz 1, the value DatenAbrufen gives to rows with kz
                    // 1.
                    case "Urlaubsanfragen"://1
                        if (piStatus.SelectedItem != null)
                        {
                            switch (piStatus.SelectedItem.ToString())
                            {
                                case "Alle":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if(rm.Kz == 1)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Offen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 1)&&(rm.Kz == 1))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Ungelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 2) && (rm.Kz == 1))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Gelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 3) && (rm.Kz == 1))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;
                            }
                        }
                        break;

                    // "Fehlzeiten" selects Kz 2, the value DatenAbrufen gives to rows with kz 2.
                    case "Fehlzeiten"://2
                        if (piStatus.SelectedItem != null)
                        {
                            switch (piStatus.SelectedItem.ToString())
                            {
                                case "Alle":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if (rm.Kz == 2)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Offen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 1) && (rm.Kz == 2))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Ungelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 2) && (rm.Kz == 2))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Gelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 3) && (rm.Kz == 2))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;
                            }
                        }
                        break;

                    // "Allgemeine Infos" selects Kz 3, the value DatenAbrufen gives to rows with
                    // kz 3.
                    case "Allgemeine Infos"://3
                        if (piStatus.SelectedItem != null)
                        {
                            switch (piStatus.SelectedItem.ToString())
                            {
                                case "Alle":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if (rm.Kz == 3)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Offen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 1) && (rm.Kz == 3))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Ungelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 2) && (rm.Kz == 3))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Gelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 3) && (rm.Kz == 3))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;
                            }
                        }
                        break;

                    // "Infotexte" selects Kz 6, the value DatenAbrufen gives to every row from the
                    // Infotexte table.
                    case "Infotexte"://4
                        if (piStatus.SelectedItem != null)
                        {
                            switch (piStatus.SelectedItem.ToString())
                            {
                                case "Alle":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if (rm.Kz == 6)
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                // Info texts are only ever given RmStatus 2 or 3 in DatenAbrufen,
                                // so this combination returns an empty list.
                                case "Offen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 1) && (rm.Kz == 6))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Ungelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 2) && (rm.Kz == 6))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;

                                case "Gelesen":
                                    list = new List<Rueckmeldung>();

                                    foreach (Rueckmeldung rm in Rueckmeldeliste)
                                    {
                                        if ((rm.RmStatus == 3) && (rm.Kz == 6))
                                        {
                                            list.Add(rm);
                                        }
                                    }

                                    lvRueckmeldungen.ItemsSource = null;
                                    lvRueckmeldungen.ItemsSource = list;
                                    break;
                            }
                        }
                        break;
                }
            }
        }
    }
}
