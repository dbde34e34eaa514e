using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAbruftermineHinzufuegen : ContentPage
    {
        /// <summary>
        /// Full, unfiltered list of positions loaded for the current Kunde or Objekt.
        /// TerminlisteFuellen sorts it in place and copies the matching entries into a new list for
        /// display, so filtering never removes entries from it. It is cleared at the start of a
        /// server search and again before a successful reload.
        /// </summary>
        List<clDaten.clTermin> TmpListeTermine = new List<clDaten.clTermin>();
        /// <summary>
        /// Set to true by TerminSpeichern once any server answer row reports result true. It is
        /// never reset on this page, so it stays true for the rest of the page's life.
        /// </summary>
        bool EsWurdeEinTerminHinzugefuegt = false;
        /// <summary>
        /// Re-entry guard for SearchBar_TextChanged, held false while the list is being rebuilt.
        /// </summary>
        bool doSearchBarEvent = true;

        public PageAbruftermineHinzufuegen()
        {
            InitializeComponent();
            // The navigation bar is hidden, so PfeilLinks_Clicked is the page's own way back.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Shows the overlay with the given text and starts the indicator. Each path in this page
        /// that calls it reaches HideLoading before showing an alert.
        /// </summary>
        void ShowLoading(string Text)
        {
            MyLoadingText.Text = Text; MyLoadingView.IsVisible = true; MyActivityIndicator.IsRunning = true;
        }
        void HideLoading()
        {
            MyActivityIndicator.IsRunning = false; MyLoadingView.IsVisible = false;
        }

        /// <summary>
        /// Lets the page that opened this one ask, after it returns, whether at least one Termin
        /// was created.
        /// </summary>
        public bool GetWurdeEinTerminHinzugefuegt()
        {
            return EsWurdeEinTerminHinzugefuegt;
        }


        /// <summary>
        /// Starts the customer/object search. At least 3 characters are required; null text and
        /// shorter text get separate alerts. One request carries two GetDbMultiSelect entries
        /// labelled "Kunden" and "Objekte", so a single round trip returns both tables.
        /// </summary>
        async void KundenVomServerAbrufen_Clicked(object sender, EventArgs e)
        {
            // Text can be null before anything is typed, so it is checked before Length is read.
            if (sbServerSuche.Text == null)
            {
                await DisplayAlert("Suchbegriff fehlt", "Geben Sie mindestens 3 Zeichen als Suchbegriff ein.", "OK");
                return;
            }
            if (sbServerSuche.Text.Length < 3)
            {
                await DisplayAlert("Suchbegriff zu kurz", "Geben Sie mindestens 3 Zeichen als Suchbegriff ein.", "OK");
                return;
            }

            List<InfoClass.clRow> Liste = new List<InfoClass.clRow>();

            // Ein vorhandenes Ergebnis löschen (wenn vorhanden)
            lvTermine.ItemsSource = null;
            // Drops positions from an earlier selection so they cannot be filtered back into view
            // while a new search runs.
            TmpListeTermine.Clear();

            ShowLoading("Die Kunden/Objekte werden vom Server abgerufen.");

            var main = Application.Current;
            string buffer = "";

            var Xml = clXML.GetXmlStringOpen();
            var XmlAttribute = new Dictionary<string, string>();

            // The login data goes into the request ahead of the query entries. XmlAttribute is
            // cleared afterwards because Dictionary.Add throws on a duplicate key, and each entry
            // needs its own Info and Abfrage.
            clXML.AddPersonalLogin(Xml, XmlAttribute, false);

            XmlAttribute.Clear();
            XmlAttribute.Add("Info", "Kunden");
            // Selects active customers (dsstat=0, nummer>0) of the company given by the [Firma_id]
            // token, which is left as written in the string. It keeps only customers that have at
            // least one position with aufabruf=1 in an active order with auftragsart=2.
            string SqlString = "select k.id, k.nummer, ka.anzeigename, ka.strasse, ka.hausnummer, ka.plz, ka.ort from aufkundenstamm k join gemadressen ka on ka.id=k.adresse_id where k.dsstat=0 and k.nummer>0 and k.firma_id=[Firma_id]" +
                                " and exists (select pos.id from aufauftragkopf kop join aufauftragpositionen pos on pos.kopf_id=kop.id where kop.stamm_id=k.id and pos.aufabruf=1 and kop.dsstat=0 and pos.dsstat=0 and kop.auftragsart=2)";
            // Three spaces pass the length check but count as whitespace here, so no filter is
            // added and every matching customer is returned.
            if (!string.IsNullOrWhiteSpace(sbServerSuche.Text))
            {
                // Trimmed and uppercased to match the upper(...) columns, with single quotes
                // doubled so the term stays inside the quoted literal; for example, O'Neil becomes
                // O''NEIL.
                string suche = sbServerSuche.Text.Trim().ToUpper().Replace("'", "''");
                // When this yields a non-empty string, it is converted with StringToInt32 and
                // added as an extra match on k.nummer.
                string sucheNummer = clFunktionen.StringToZahlenString(suche);
                string whereNr = string.Empty;
                if (sucheNummer != string.Empty)
                {
                    whereNr = " or k.nummer=" + clFunktionen.StringToInt32(sucheNummer).ToString();
                }
                // The parentheses keep the OR group (name, city, street or number) as a single
                // condition beside the preceding ANDs.
                SqlString += " and (upper(ka.anzeigename) like '%" + suche + "%' or upper(ka.ort) like '%" + suche + "%' or upper(ka.strasse) like '%" + suche + "%'" + whereNr + ")";
            }
            XmlAttribute.Add("Abfrage", SqlString);
            clXML.GetXmlStringAddToDo(Xml, "GetDbMultiSelect", XmlAttribute);


            XmlAttribute.Clear();
            XmlAttribute.Add("Info", "Objekte");
            // Same query for Objekte from aufbereichestamm; the exists check links positions
            // through pos.bereich_id instead of the order's stamm_id.
            SqlString = "select k.id, k.nummer, ka.anzeigename, ka.strasse, ka.hausnummer, ka.plz, ka.ort from aufbereichestamm k join gemadressen ka on ka.id=k.adresse_id where k.dsstat=0 and k.nummer>0 and k.firma_id=[Firma_id]" +
                                " and exists (select pos.id from aufauftragpositionen pos join aufauftragkopf kop on kop.id=pos.kopf_id where pos.bereich_id=k.id and pos.aufabruf=1 and kop.dsstat=0 and pos.dsstat=0 and kop.auftragsart=2)";
            // Same filter logic as the customer block, built again from the search text.
            if (!string.IsNullOrWhiteSpace(sbServerSuche.Text))
            {
                string suche = sbServerSuche.Text.Trim().ToUpper().Replace("'", "''");
                string sucheNummer = clFunktionen.StringToZahlenString(suche);
                string whereNr = string.Empty;
                if (sucheNummer != string.Empty)
                {
                    whereNr = " or k.nummer=" + clFunktionen.StringToInt32(sucheNummer).ToString();
                }
                SqlString += " and (upper(ka.anzeigename) like '%" + suche + "%' or upper(ka.ort) like '%" + suche + "%' or upper(ka.strasse) like '%" + suche + "%'" + whereNr + ")";
            }
            XmlAttribute.Add("Abfrage", SqlString);
            clXML.GetXmlStringAddToDo(Xml, "GetDbMultiSelect", XmlAttribute);


            // A reply that begins with "ERROR:" is shown as is, and the search stops.
            buffer = await clSenden.Senden(clXML.GetXmlStringClose(Xml), false);

            if (buffer.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", buffer, "OK");
                return;
            }
            // Bekommenes XML verarbeiten
            var doc = clXML.GetXmlDokument(buffer);
            // The overlay is hidden after parsing and before any of the alerts below.
            HideLoading();


            // There are three failure levels. A null document or a missing Login table shows the
            // connection message. A Result other than "true" (case-insensitive) shows the ERROR
            // element, or a default text when that element is empty.
            if (doc != null)
            {
                var login = clXML.TabelleOpen(doc, null, "Login");
                if (login != null)
                {
                    var result = clXML.GetElementAlsString(doc, login, "Result");
                    if (result.ToLower() == "true")
                    {
                        var kunden = clXML.TabelleOpen(doc, null, "Kunden");
                        if (kunden != null)
                        {
                            // Each Row becomes a clRow whose Bezeichnung has three lines: name,
                            // street plus house number, and postcode plus city. Tag holds the id
                            // converted to Int64.
                            var row = clXML.TabelleOpen(doc, kunden, "Row");
                            while (row != null)
                            {
                                var zeile = new InfoClass.clRow();
                                // Nummer carries the row type rather than a number;
                                // Info_OnSelection tests it against "Objekt" to decide which id to
                                // use.
                                var nummer = "Kunde";
                                var bezeichnung = clXML.GetElementAlsString(doc, row, "anzeigename");
                                bezeichnung += Environment.NewLine + clXML.GetElementAlsString(doc, row, "strasse") + " " + clXML.GetElementAlsString(doc, row, "hausnummer");
                                bezeichnung += Environment.NewLine + clXML.GetElementAlsString(doc, row, "plz") + " " + clXML.GetElementAlsString(doc, row, "ort");
                                zeile.Tag = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, row, "id"));
                                zeile.Nummer = nummer;
                                zeile.Bezeichnung = bezeichnung;
                                Liste.Add(zeile);
                                row = clXML.TabelleNext(doc, "Row", row);
                            }
                        }
                        // The kunden variable is reused here for the Objekte table.
                        kunden = clXML.TabelleOpen(doc, null, "Objekte");
                        if (kunden != null)
                        {
                            var row = clXML.TabelleOpen(doc, kunden, "Row");
                            while (row != null)
                            {
                                var zeile = new InfoClass.clRow();
                                var nummer = "Objekt";
                                var bezeichnung = clXML.GetElementAlsString(doc, row, "anzeigename");
                                bezeichnung += Environment.NewLine + clXML.GetElementAlsString(doc, row, "strasse") + " " + clXML.GetElementAlsString(doc, row, "hausnummer");
                                bezeichnung += Environment.NewLine + clXML.GetElementAlsString(doc, row, "plz") + " " + clXML.GetElementAlsString(doc, row, "ort");
                                zeile.Tag = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, row, "id"));
                                zeile.Nummer = nummer;
                                zeile.Bezeichnung = bezeichnung;
                                Liste.Add(zeile);
                                row = clXML.TabelleNext(doc, "Row", row);
                            }
                        }

                        // With InfoSort, every "Kunde" row sorts before every "Objekt" row, and
                        // rows of the same type sort by Bezeichnung, whose first line is the name.
                        Liste.Sort(InfoSort);
                        PageInfo Info = new PageInfo("Wählen Sie einen Kunden/Objekt aus.", Liste, 0);
                        // The handler is attached before the push so that the choice made on
                        // PageInfo comes back to Info_OnSelection.
                        Info.OnSelection += Info_OnSelection;
                        await Navigation.PushAsync(Info);
                    }
                    else
                    {
                        var errorMsg = clXML.GetElementAlsString(doc, login, "ERROR");
                        if (errorMsg == string.Empty) errorMsg = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        await DisplayAlert("Kein Login möglich!", errorMsg, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }

        /// <summary>
        /// Orders rows by Nummer first, then by Bezeichnung.
        /// </summary>
        int InfoSort(InfoClass.clRow x, InfoClass.clRow y)
        {
            int erg = x.Nummer.CompareTo(y.Nummer);
            if (erg == 0)
            {
                erg = x.Bezeichnung.CompareTo(y.Bezeichnung);
            }
            return erg;
        }

        async void Info_OnSelection(object sender, PageInfo.RowEventArgs e)
        {
            // The heading is reset first, so an earlier name disappears even if the row turns out
            // to be null.
            lblAbruftermine.Text = "Abruftermine";

            if (e.Row == null) return;

            long Kunden_id = 0;
            long Objekt_id = 0;

            // Exactly one id gets the Tag value and the other stays 0. If Tag converts to 0, both
            // are 0, so an alert is shown and the list is cleared.
            if (e.Row.Nummer == "Objekt")
            {
                Objekt_id = clFunktionen.ToInt64(e.Row.Tag);
            }
            else
            {
                Kunden_id = clFunktionen.ToInt64(e.Row.Tag);
            }

            if (Kunden_id > 0 || Objekt_id > 0)
            {
                // This call is not awaited because the method is async void, so this handler
                // returns while loading continues.
                AbruftermineDesKundenLesen(Kunden_id, Objekt_id);
            }
            else
            {
                await DisplayAlert("Fehler", "Der Kunde, oder das Objekt konnte nicht gelesen werden.", "OK");
                lvTermine.ItemsSource = null;
            }
        }


        /// <summary>
        /// Loads the positions of one Kunde or Objekt. The request carries an optional
        /// GetDbSingleSelect for the display name, labelled "Kunde" or "Objekt", followed by a
        /// GetAuftragstermine entry with both ids and nurAufAbruf=true.
        /// </summary>
        async void AbruftermineDesKundenLesen(long Kunden_id, long Objekt_id)
        {

            List<InfoClass.clRow> Liste = new List<InfoClass.clRow>();

            // Ein vorhandenes Ergebnis löschen (wenn vorhanden)
            lvTermine.ItemsSource = null;

            ShowLoading("Die Abruftermine des Kunden/Objekt werden vom Server abgerufen.");

            var main = Application.Current;
            string buffer = "";

            var Xml = clXML.GetXmlStringOpen();
            var XmlAttribute = new Dictionary<string, string>();

            clXML.AddPersonalLogin(Xml, XmlAttribute, false);

            if (Kunden_id > 0)
            {
                XmlAttribute.Clear();
                XmlAttribute.Add("Info", "Kunde");
                // The id is a long, so only digits are added to the query.
                XmlAttribute.Add("Abfrage", "select b.anzeigename from aufkundenstamm a join gemadressen b on b.id = a.adresse_id where a.id=" + Kunden_id.ToString());
                clXML.GetXmlStringAddToDo(Xml, "GetDbSingleSelect", XmlAttribute);
            }
            if (Objekt_id > 0)
            {
                XmlAttribute.Clear();
                XmlAttribute.Add("Info", "Objekt");
                XmlAttribute.Add("Abfrage", "select b.anzeigename from aufbereichestamm a join gemadressen b on b.id = a.adresse_id where a.id=" + Objekt_id.ToString());
                clXML.GetXmlStringAddToDo(Xml, "GetDbSingleSelect", XmlAttribute);
            }


            XmlAttribute.Clear();
            XmlAttribute.Add("Info", "Auftragstermine");
            // Both ids are always sent, and the unused one goes as "0".
            XmlAttribute.Add("Kunden_id", Kunden_id.ToString());
            XmlAttribute.Add("Objekt_id", Objekt_id.ToString());
            XmlAttribute.Add("nurAufAbruf", "true");
            clXML.GetXmlStringAddToDo(Xml, "GetAuftragstermine", XmlAttribute);

            buffer = await clSenden.Senden(clXML.GetXmlStringClose(Xml), false);

            if (buffer.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", buffer, "OK");
                return;
            }
            // Bekommenes XML verarbeiten
            var doc = clXML.GetXmlDokument(buffer);
            HideLoading();


            if (doc != null)
            {
                var login = clXML.TabelleOpen(doc, null, "Login");
                if (login != null)
                {
                    var result = clXML.GetElementAlsString(doc, login, "Result");
                    if (result.ToLower() == "true")
                    {
                        TmpListeTermine.Clear();
                        XmlNode tabelle;
                        // The table for the label is chosen by Kunden_id. If that table is
                        // missing, the heading stays at "Abruftermine".
                        if (Kunden_id > 0)
                        {
                            tabelle = clXML.TabelleOpen(doc, null, "Kunde");
                            if (tabelle != null)
                            {
                                var anzeigename = clXML.GetElementAlsString(doc, tabelle, "anzeigename");
                                lblAbruftermine.Text = "Abruftermine" + Environment.NewLine + anzeigename;
                            }
                        }
                        else
                        {
                            tabelle = clXML.TabelleOpen(doc, null, "Objekt");
                            if (tabelle != null)
                            {
                                var anzeigename = clXML.GetElementAlsString(doc, tabelle, "anzeigename");
                                lblAbruftermine.Text = "Abruftermine" + Environment.NewLine + anzeigename;
                            }
                        }

                        // Tabelle von Terminen durchgehen
                        tabelle = clXML.TabelleOpen(doc, null, "Auftragstermine");
                        if (tabelle != null)
                        {
                            // Each Termin row becomes a clTermin. Ids are converted with
                            // StringToInt64 and Stunden with StringToDouble; the remaining fields
                            // are copied as strings.
                            XmlNode row = clXML.TabelleOpen(doc, tabelle, "Termin");
                            while (row != null)
                            {
                                clDaten.clTermin zeileND = new clDaten.clTermin();
                                zeileND.Ablist_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, row, "ablist_id"));
                                zeileND.Position_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, row, "position_id"));
                                zeileND.Kunde_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, row, "kunden_id"));
                                zeileND.Kunde_bezeichnung = clXML.GetElementAlsString(doc, row, "kunde_bezeichnung");
                                zeileND.Kunde_adresse = clXML.GetElementAlsString(doc, row, "Kunde_adresse");
                                zeileND.Objekt_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, row, "objekt_id"));
                                zeileND.Objekt_bezeichnung = clXML.GetElementAlsString(doc, row, "objekt_bezeichnung");
                                zeileND.Objekt_adresse = clXML.GetElementAlsString(doc, row, "Objekt_adresse");
                                zeileND.Stunden = clFunktionen.StringToDouble(clXML.GetElementAlsString(doc, row, "stunden"));
                                zeileND.Pos_Bezeichnung = clXML.GetElementAlsString(doc, row, "pos_bezeichnung");
                                zeileND.Pos_Metafile = clXML.GetElementAlsString(doc, row, "pos_metafile");
                                zeileND.Dlg_Bezeichnung = clXML.GetElementAlsString(doc, row, "dlg_bezeichnung");
                                TmpListeTermine.Add(zeileND);

                                // Moves to the next "Termin" node; the loop ends when none is
                                // left.
                                row = clXML.TabelleNext(doc, "Termin", row);
                            }
                        }

                        // Die Daten in der Termin-Liste anzeigen
                        TerminlisteFuellen();
                    }
                    else
                    {
                        var errorMsg = clXML.GetElementAlsString(doc, login, "ERROR");
                        if (errorMsg == string.Empty) errorMsg = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        await DisplayAlert("Kein Login möglich!", errorMsg, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }

        /// <summary>
        /// Sorts by Objekt_id descending, because y is compared to x, then by Dlg_Bezeichnung and
        /// Pos_Bezeichnung ascending. For example, Objekt_id 12 against 0 gives 0.CompareTo(12) =
        /// -1, so the entry with 12 comes first.
        /// </summary>
        public static int TerminSort(clDaten.clTermin x, clDaten.clTermin y)
        {
            int erg = y.Objekt_id.CompareTo(x.Objekt_id);
            if (erg == 0)
            {
                erg = x.Dlg_Bezeichnung.CompareTo(y.Dlg_Bezeichnung);
            }
            if (erg == 0)
            {
                erg = x.Pos_Bezeichnung.CompareTo(y.Pos_Bezeichnung);
            }

            return erg;
        }


        /// <summary>
        /// Saves the chosen positions after the user confirms with "Ja". Only items in
        /// lvTermine.ItemsSource are checked, which is the filtered list, so entries hidden by the
        /// search text are not saved even if they were marked.
        /// </summary>
        async void AbrufErstellen_Tapped(object sender, EventArgs e)
        {
            if (!(sender is Image)) return;

            if (await DisplayAlert("Abrufpositionen übernehmen?", "Möchten Sie die Abrufpositionen zu Ihren Terminen hinzufügen?", "Ja", "Nein") == true)
            {
                List<clDaten.clTermin> goodTerm = new List<clDaten.clTermin>();
                // This check runs after the confirmation, so with nothing loaded the dialog still
                // appears and then nothing happens.
                if (lvTermine.ItemsSource == null) return;
                foreach (var term in lvTermine.ItemsSource)
                {
                    try
                    {
                        // An item that is not a clTermin gives null here, and the resulting
                        // exception is caught, so that item is skipped.
                        if ((term as clDaten.clTermin).AbrufGewaehlt == true)
                        {
                            goodTerm.Add(term as clDaten.clTermin);
                        }
                    }
                    catch (Exception exc)
                    {
                    }

                }
                try
                {
                    ShowLoading("Die Abruftermine des Kunden werden übernommen.");
                    // Each save is awaited in turn, so requests go out one at a time in list
                    // order. The closing alert appears once the loop ends; whether the server
                    // actually created anything is tracked in EsWurdeEinTerminHinzugefuegt.
                    foreach (var term in goodTerm)
                    {
                        await TerminSpeichern(term.Position_id);
                    }
                    HideLoading();
                    await DisplayAlert("Termine angelegt", "Die Termine wurden angelegt.", "OK");
                }
                catch (Exception exc)
                {
                }
            }
        }

        /// <summary>
        /// Toggles AbrufGewaehlt on the tapped item and rebinds the same list. Setting ItemsSource
        /// to null and back makes the ListView rebuild its cells, so the changed state is
        /// displayed.
        /// </summary>
        void LvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            clDaten.clTermin selectedTermin = e.Item as clDaten.clTermin;
            if (selectedTermin == null) return;

            if (selectedTermin.AbrufGewaehlt)
                selectedTermin.AbrufGewaehlt = false;
            else
                selectedTermin.AbrufGewaehlt = true;

            try
            {
                List<clDaten.clTermin> terminListe = new List<clDaten.clTermin>();
                terminListe = lvTermine.ItemsSource as List<clDaten.clTermin>;
                lvTermine.ItemsSource = null;
                lvTermine.ItemsSource = terminListe;
            }
            catch (Exception exc)
            {
            }
        }
        


        /// <summary>
        /// Sends one SetDatenAusZENLEVIA request with the action TerminZurPositionHinzufuegen. The
        /// daten value holds newline-separated key=value lines, for example "position_id=4711",
        /// followed by datum and uhrzeit taken from DateTime.Now in the current culture's short
        /// formats.
        /// </summary>
        private async Task TerminSpeichern(long position_id)
        {
            var main = Application.Current;
            string buffer = "";

            var XmlOri = clXML.GetXmlStringOpen();
            var Xml = XmlOri;
            var XmlAttribute = new Dictionary<string, string>();

            clXML.AddPersonalLogin(Xml, XmlAttribute, false);

            XmlAttribute.Clear();
            XmlAttribute.Add("aktion", "TerminZurPositionHinzufuegen");
            XmlAttribute.Add("daten", "position_id=" + position_id.ToString() + Environment.NewLine +
                                        "datum=" + DateTime.Now.ToShortDateString() + Environment.NewLine +
                                        "uhrzeit=" + DateTime.Now.ToShortTimeString()
                );
            clXML.GetXmlStringAddToDo(Xml, "SetDatenAusZENLEVIA", XmlAttribute);

            buffer = await clSenden.Senden(clXML.GetXmlStringClose(Xml), false);

            // On an error reply, this hides the overlay shown by the caller and returns normally.
            // The caller's loop then goes on with the next position.
            if (buffer.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", buffer, "OK");
                return;
            }
            // Bekommenes XML verarbeiten
            var doc = clXML.GetXmlDokument(buffer);

            if (doc != null)
            {
                var login = clXML.TabelleOpen(doc, null, "Login");
                if (login != null)
                {

                    var result = clXML.GetElementAlsString(doc, login, "Result");
                    if (result.ToLower() == "true")
                    {
                        // Walks every SetDatenAusZENLEVIA node in the answer. Any node with result
                        // "true" sets the flag, and other values leave it unchanged.
                        var row = clXML.TabelleOpen(doc, null, "SetDatenAusZENLEVIA");
                        while (row != null)
                        {
                            var erg = clXML.GetElementAlsString(doc, row, "result");
                            if (erg.ToLower() == "true")
                            {
                                EsWurdeEinTerminHinzugefuegt = true;
                            }
                            row = clXML.TabelleNext(doc, "SetDatenAusZENLEVIA", row);
                        }
                    }
                    else
                    {
                        var errorMsg = clXML.GetElementAlsString(doc, login, "ERROR");
                        if (errorMsg == string.Empty) errorMsg = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        await DisplayAlert("Kein Login möglich!", errorMsg, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }

        /// <summary>
        /// Refilters the displayed positions on every text change. The flag makes a nested call
        /// during the rebuild return at once.
        /// </summary>
        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!doSearchBarEvent) return;
            doSearchBarEvent = false;

            TerminlisteFuellen();

            doSearchBarEvent = true;
        }

        /// <summary>
        /// Rebuilds lvTermine from TmpListeTermine using the text in sbSuche. It touches UI
        /// controls, so a call from another thread queues itself onto the main thread and returns.
        /// </summary>
        void TerminlisteFuellen()
        {
            if (!MainThread.IsMainThread)
            {

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    TerminlisteFuellen();
                });
                return;

            }

            lvTermine.ItemsSource = null;
            var suchText = sbSuche.Text;

            List<clDaten.clTermin> tmpListe = new List<clDaten.clTermin>();

            // Sorting in place here makes the stored list keep the TerminSort order between calls.
            TmpListeTermine.Sort(TerminSort);

            foreach (var termin in TmpListeTermine)
            {
                // Empty or whitespace text shows every entry. Otherwise an entry is shown when
                // BezeichnungUndAdresse, Pos_Bezeichnung or Dlg_Bezeichnung contains the text,
                // compared ordinally and ignoring case; for example, "str" matches "Hauptstraße".
                if (string.IsNullOrWhiteSpace(suchText) == true)
                {
                    tmpListe.Add(termin);
                }
                else if (termin.BezeichnungUndAdresse.IndexOf(suchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            termin.Pos_Bezeichnung.IndexOf(suchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            termin.Dlg_Bezeichnung.IndexOf(suchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    tmpListe.Add(termin);
                }
            }

            lvTermine.ItemsSource = tmpListe;
            // The send image is visible only while at least one entry is shown.
            if (tmpListe.Count > 0)
            {
                imgSenden.IsVisible = true;
            }
            else
            {
                imgSenden.IsVisible = false;
            }

        }
    }
}
