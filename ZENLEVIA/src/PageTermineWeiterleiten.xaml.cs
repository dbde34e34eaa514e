/*
 * Lets the user tick appointments from a list handed in by the caller, pick one employee or team
 * as recipient, and forward the ticked appointments to the server. The constructor shows an
 * unchecked checkbox on every passed clTermin and fills the list. Taps toggle Checked and the
 * search bar filters the rows, while Checked lives on the shared objects.
 * Mitarbeiterauswahl_Clicked fetches employees and teams in one server request and opens PageInfo,
 * whose choice lands in AuswahlMaOderTeam as a prefixed id string. Weiterleiten_Clicked needs that
 * choice and at least one ticked appointment; after the server confirms, it deletes the forwarded
 * rows from the local SQLite database and sets a flag the caller reads through
 * GetWurdenTermineWeitergeleitet.
 */
using static ZENLEVIA.InfoClass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTermineWeiterleiten : ContentPage
    {
        /// <summary>
        /// Holds the chosen recipient as "Personal_id=&lt;id&gt;" or "Team_id=&lt;id&gt;" and is
        /// set only in Info_OnSelection; empty means no recipient, which Weiterleiten_Clicked
        /// rejects with an alert.
        /// </summary>
        private string AuswahlMaOderTeam = string.Empty;
        /// <summary>
        /// The caller's list object itself; CheckboxAnzeigen and Checked are written directly onto
        /// its items, so the caller's objects carry those values too.
        /// </summary>
        private List<clDaten.clTermin> Termine;
        /// <summary>
        /// Becomes true once the server reports success for a forwarding and is never set back to
        /// false on this page.
        /// </summary>
        private bool EsWurdenTermineWeitergeleitet;

        public PageTermineWeiterleiten(List<clDaten.clTermin> Termine)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.Termine = Termine;

            // Every appointment starts unticked with its checkbox visible, so ticks left on the
            // same objects from earlier use do not carry over into this page.
            foreach (clDaten.clTermin Termin in Termine)
            {
                Termin.CheckboxAnzeigen = true;
                Termin.Checked = false;
            }

            // Called without search text, so every appointment is shown at first.
            TerminlisteFuellen();
        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Shows the overlay with the given message; every exit path after a server round trip
        /// calls HideLoading, otherwise the overlay would stay over the page.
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
        /// Lets the caller check, after this page is popped, whether any forwarding succeeded.
        /// </summary>
        public bool GetWurdenTermineWeitergeleitet()
        {
            return EsWurdenTermineWeitergeleitet;
        }

        private void lvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            // The as cast yields null for an item that is not a clTermin, and such taps are
            // ignored.
            clDaten.clTermin Termin = e.Item as clDaten.clTermin;

            if (Termin == null)
                return;

            if (Termin.Checked == true)
                Termin.Checked = false;
            else
                Termin.Checked = true;

            // Rebuilding with the current search bar text keeps the active filter while the
            // toggled tick is redrawn.
            TerminlisteFuellen(sbSuche.Text);
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            TerminlisteFuellen(e.NewTextValue);
        }

        /// <summary>
        /// Rebuilds the shown list from Termine on each call, keeping the order of Termine. With
        /// null or blank text all items stay; otherwise an item stays if the text occurs, ignoring
        /// case, in Pos_Bezeichnung or BezeichnungUndAdresse. For example, "weg" keeps an
        /// appointment whose address contains "Weg".
        /// </summary>
        private void TerminlisteFuellen(String SearchText = null)
        {
            // Unbinding first and then assigning a freshly built list makes the ListView redraw
            // all rows from the new source.
            lvTermine.ItemsSource = null;

            List<clDaten.clTermin> TerminFilter = new List<clDaten.clTermin>();

            foreach (clDaten.clTermin TerminTemp in Termine)
            {

                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    TerminFilter.Add(TerminTemp);
                }
                else if (TerminTemp.Pos_Bezeichnung.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                     || TerminTemp.BezeichnungUndAdresse.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    TerminFilter.Add(TerminTemp);
                }
            }

            lvTermine.ItemsSource = TerminFilter;
        }

        /// <summary>
        /// Builds one request that logs in and asks for two result sets, employees and teams, sends
        /// it, and turns the reply into clRow entries for PageInfo. Only a reply starting with
        /// "ERROR:" ends the method early; after other failures an alert is shown and the picker
        /// still opens with whatever rows were collected, possibly none.
        /// </summary>
        private async void Mitarbeiterauswahl_Clicked(object sender, EventArgs e)
        {
            List<clRow> Liste = new List<clRow>();


            ShowLoading("Ihre Auswahl wird vom Server abgerufen.");

            XmlTextWriter XmlString = clXML.GetXmlStringOpen();

            Dictionary<string, string> Dic = new Dictionary<string, string>();

            // Login data go first in the request, and the reply's Login node is checked before any
            // result table is read.
            clXML.AddPersonalLogin(XmlString, Dic, false);

            // The first and last day of the current month are the bounds the employee query uses
            // when checking entry and exit dates.
            DateTime datumErsterTag = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
            DateTime datumLetzterTag = clFunktionen.GetLetztenTagDesMonats(DateTime.Now);


            //Personal abrufen
            Dic.Clear();
            // The Info value matches the table name read back from the reply below, which is how
            // the "Personal" and "Team" rows are told apart.
            Dic.Add("Info", "Personal");
            string SQL = "";

            SQL = "select k.id, k.nummer, ka.vorname, ka.namensvorsatz, ka.nachname, c.bezeichnung as anrede, d.bezeichnung as titel ";
            SQL += "from personalstamm k ";
            SQL += "join gempersonen ka on ka.id=k.person_id ";
            SQL += "left outer join aufbezeichnungstamm c on c.id=ka.anrede_id ";
            SQL += "left outer join aufbezeichnungstamm d on d.id=ka.titel_id ";
            // [Firma_id] and [Personal_id] stay in the query text as written; this code never
            // replaces them. The k.id condition leaves one employee out of the list.
            SQL += "where k.dsstat=0 and k.nummer>0 and k.firma_id=[Firma_id] and k.id<>[Personal_id] and k.app_zenlevia = 1  ";
            SQL += "and exists (select id from pereinaustritte ea where ea.personal_id=k.id and ea.eintrittsdatum<='" + clFunktionen.GetSqlDateString(datumLetzterTag) + "' ";
            SQL += "and (ea.austrittsdatum>='" + clFunktionen.GetSqlDateString(datumErsterTag) + "' or ea.austrittsdatum='0001-01-01') or k.olw_immer_aktiv=1)";


            Dic.Add("Abfrage", SQL);
            clXML.GetXmlStringAddToDo(XmlString, "GetDbMultiSelect", Dic);

            //Team abrufen
            Dic.Clear();
            Dic.Add("Info", "Team");
            SQL = "select k.id, k.nummer, k.anzeigename from dlgteamstamm k where k.dsstat=0 and k.nummer>0 and k.firma_id=[Firma_id]";
            Dic.Add("Abfrage", SQL);
            clXML.GetXmlStringAddToDo(XmlString, "GetDbMultiSelect", Dic);

            //An den Server senden
            string Ergebnis = await clSenden.Senden(clXML.GetXmlStringClose(XmlString), false);

            // A failed send comes back as text starting with "ERROR:" and is shown unchanged; the
            // overlay is hidden before returning.
            if (Ergebnis.StartsWith("ERROR:"))
            {
                //Fehler
                HideLoading();
                await DisplayAlert("Kein Login möglich!", Ergebnis, "OK");
                return;
            }


            XmlDocument xmlDoc = clXML.GetXmlDokument(Ergebnis);

            HideLoading();

            if (xmlDoc != null)
            {
                XmlNode LoginNode = clXML.TabelleOpen(xmlDoc, null, "Login");

                if (LoginNode != null)
                {
                    // ToLower makes the comparison ignore case, so "True" and "TRUE" both count as
                    // logged in.
                    if (clXML.GetElementAlsString(xmlDoc, LoginNode, "Result").ToLower() == "true")
                    {
                        //Sie sind angemeldet
                        XmlNode xmlTabelle = clXML.TabelleOpen(xmlDoc, null, "Personal");

                        if (xmlTabelle != null)
                        {
                            // Rows are walked with TabelleOpen for the first and TabelleNext for
                            // each following one until null.
                            XmlNode xmlRow = clXML.TabelleOpen(xmlDoc, xmlTabelle, "Row");

                            while (xmlRow != null)
                            {
                                InfoClass.clRow Row = new InfoClass.clRow();

                                //Nummer
                                string Nummer = clXML.GetElementAlsString(xmlDoc, xmlRow, "nummer");

                                //Bezeichnung
                                string Bezeichnung = "";

                                // Joins salutation, title, first name, name prefix and last name,
                                // each added with a trailing space only when it is not blank, then
                                // trims. With only anrede X and nachname Y set, the result is "X
                                // Y".
                                if (!string.IsNullOrWhiteSpace(clXML.GetElementAlsString(xmlDoc, xmlRow, "anrede"))) Bezeichnung += clXML.GetElementAlsString(xmlDoc, xmlRow, "anrede") + " ";
                                if (!string.IsNullOrWhiteSpace(clXML.GetElementAlsString(xmlDoc, xmlRow, "titel"))) Bezeichnung += clXML.GetElementAlsString(xmlDoc, xmlRow, "titel") + " ";
                                if (!string.IsNullOrWhiteSpace(clXML.GetElementAlsString(xmlDoc, xmlRow, "vorname"))) Bezeichnung += clXML.GetElementAlsString(xmlDoc, xmlRow, "vorname") + " ";
                                if (!string.IsNullOrWhiteSpace(clXML.GetElementAlsString(xmlDoc, xmlRow, "namensvorsatz"))) Bezeichnung += clXML.GetElementAlsString(xmlDoc, xmlRow, "namensvorsatz") + " ";
                                if (!string.IsNullOrWhiteSpace(clXML.GetElementAlsString(xmlDoc, xmlRow, "nachname"))) Bezeichnung += clXML.GetElementAlsString(xmlDoc, xmlRow, "nachname") + " ";
                                Bezeichnung = Bezeichnung.Trim();

                                // The prefix lets one mixed list hold both employees and teams;
                                // Weiterleiten_Clicked later strips it by its length. The id goes
                                // through StringToInt64 before being written back as text.
                                Row.Tag = "Personal_id=" + clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, xmlRow, "id")).ToString();
                                Row.Nummer = Nummer;
                                Row.Bezeichnung = Bezeichnung;
                                Liste.Add(Row);

                                xmlRow = clXML.TabelleNext(xmlDoc, "Row", xmlRow);
                            }


                        }

                        xmlTabelle = clXML.TabelleOpen(xmlDoc, null, "Team");

                        if (xmlTabelle != null)
                        {
                            XmlNode xmlRow = clXML.TabelleOpen(xmlDoc, xmlTabelle, "Row");

                            while (xmlRow != null)
                            {
                                clRow Row = new clRow();

                                //Nummer
                                string Nummer = clXML.GetElementAlsString(xmlDoc, xmlRow, "nummer");

                                //Bezeichnung
                                string Bezeichnung = clXML.GetElementAlsString(xmlDoc, xmlRow, "anzeigename");

                                Row.Tag = "Team_id=" + clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, xmlRow, "id")).ToString();
                                Row.Nummer = Nummer;
                                Row.Bezeichnung = Bezeichnung;
                                Liste.Add(Row);

                                xmlRow = clXML.TabelleNext(xmlDoc, "Row", xmlRow);
                            }
                        }



                        // Sorts by Bezeichnung through InfoSort, so employees and teams appear
                        // mixed in one alphabetical list.
                        Liste.Sort(InfoSort);



                    }
                    else
                    {
                        // Falls back to a fixed message when the server sends no ERROR text.
                        string Fehler = clXML.GetElementAlsString(xmlDoc, LoginNode, "ERROR");

                        if (Fehler == string.Empty)
                            Fehler = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";

                        await DisplayAlert("Kein Login möglich!", Fehler, "OK");
                    }
                }
                else
                {
                    //Ungültige Antwort vom Server erhalten.
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                //Keine gültige Antwort vom Server erhalten.
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }

            // Runs on every path that reaches this point, including those that showed an alert, so
            // the list may be empty here.
            Liste.Sort(InfoSort);

            // OnSelection is subscribed before the page is pushed, so the choice made on PageInfo
            // reaches Info_OnSelection.
            PageInfo infoPage = new PageInfo("Treffen Sie eine Auswahl.", Liste, 0);
            infoPage.OnSelection += Info_OnSelection;
            await Navigation.PushAsync(infoPage);
        }

        /// <summary>
        /// Orders rows by Bezeichnung using string.CompareTo, which compares by the current
        /// culture.
        /// </summary>
        private int InfoSort(clRow x, clRow y)
        {
            return x.Bezeichnung.CompareTo(y.Bezeichnung);
        }

        /// <summary>
        /// The selection is cleared first, so a null row or a row without Tag leaves
        /// AuswahlMaOderTeam empty and shows the gray placeholder text.
        /// </summary>
        void Info_OnSelection(object sender, PageInfo.RowEventArgs e)
        {
            AuswahlMaOderTeam = string.Empty;

            if (e.Row != null)
            {
                if (e.Row.Tag != null)
                {
                    AuswahlMaOderTeam = e.Row.Tag.ToString();
                    lblMitarbeiter.Text = e.Row.Bezeichnung;
                    lblMitarbeiter.TextColor = Color.White;
                }
                else
                {
                    lblMitarbeiter.Text = "(keine Auswahl getroffen)";
                    lblMitarbeiter.TextColor = Color.Gray;
                }
            }
            else
            {
                lblMitarbeiter.Text = "(keine Auswahl getroffen)";
                lblMitarbeiter.TextColor = Color.Gray;
            }
        }

        /// <summary>
        /// Walks the full Termine list rather than the filtered view, so ticked appointments hidden
        /// by the search are forwarded too.
        /// </summary>
        private async void Weiterleiten_Clicked(object sender, EventArgs e)
        {
            String Meldung = string.Empty;
            List<String> ablist_und_tourenplan_ids = new List<String>(); //für den Server
            List<long> ablist_ids = new List<long>(); //für die lokale Datenbank

            foreach (clDaten.clTermin Termin in Termine)
            {
                if (Termin.Checked == true)
                {
                    // The server gets "Ablist_id,Tourenplan_id" pairs, e.g. "17,4", while the
                    // local deletion needs only Ablist_id.
                    ablist_und_tourenplan_ids.Add(Termin.Ablist_id.ToString() + "," + Termin.Tourenplan_id.ToString());
                    ablist_ids.Add(Termin.Ablist_id);
                }
            }


            // The recipient is checked before the appointments, so with both missing only the
            // recipient alert appears.
            if (AuswahlMaOderTeam == string.Empty)
            {
                await DisplayAlert("Keine Auswahl!", "Sie haben keinen Mitarbeiten und kein Team ausgewählt.", "OK");
                return;
            }

            if (ablist_und_tourenplan_ids.Count == 0)
            {
                await DisplayAlert("Kein Termin!", "Sie haben keinen Termin ausgewählt.", "OK");
                return;
            }

            long an_team_id = 0;
            long an_personal_id = 0;

            // Removes the prefix by its length: "Team_id=" has 8 characters and "Personal_id=" 12,
            // so "Personal_id=42" yields 42. Only the matching id is set and the other stays 0.
            if (AuswahlMaOderTeam.StartsWith("Team_id="))
            {
                an_team_id = clFunktionen.StringToInt64(AuswahlMaOderTeam.Remove(0, 8));

            }

            if (AuswahlMaOderTeam.StartsWith("Personal_id="))
            {
                an_personal_id = clFunktionen.StringToInt64(AuswahlMaOderTeam.Remove(0, 12));
            }


            // One appointment reads "den Termin"; three read "die 3 Termine".
            if (ablist_und_tourenplan_ids.Count == 1)
                Meldung = "den Termin";
            else
                Meldung = "die " + ablist_und_tourenplan_ids.Count.ToString() + " Termine";


            // Nothing is sent unless the user answers "Ja"; the label text names the recipient in
            // the question.
            if (await DisplayAlert("Termine weiterleiten?", "Möchten Sie " + Meldung + " an " + lblMitarbeiter.Text + " weiterleiten?", "Ja", "Nein") == true)
            {
                //Termine weiterleiten
                ShowLoading("Die Termine werden weitergeleitet.");

                XmlTextWriter XmlString = clXML.GetXmlStringOpen();

                Dictionary<string, string> Dic = new Dictionary<string, string>();

                clXML.AddPersonalLogin(XmlString, Dic, false);

                //Termine weiterleiten
                Dic.Clear();
                Dic.Add("aktion", "TermineWeiterleiten");
                // The daten value is newline-separated key=value text; the pairs are passed
                // through StringListeToString with ";" as separator.
                Dic.Add("daten",
                          "ablist_ids=" + clFunktionen.StringListeToString(ablist_und_tourenplan_ids, ";") + Environment.NewLine
                       + "an_team_id=" + an_team_id.ToString() + Environment.NewLine
                       + "an_personal_id=" + an_personal_id.ToString());
                clXML.GetXmlStringAddToDo(XmlString, "SetDatenAusZENLEVIA", Dic);

                //An den Server senden
                string Ergebnis = await clSenden.Senden(clXML.GetXmlStringClose(XmlString), false);

                // A failed send is reported and the page stays open with its ticks unchanged.
                if (Ergebnis.StartsWith("ERROR:"))
                {
                    //Fehler
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", Ergebnis, "OK");
                    return;
                }


                XmlDocument xmlDoc = clXML.GetXmlDokument(Ergebnis);

                HideLoading();

                if (xmlDoc != null)
                {
                    XmlNode LoginNode = clXML.TabelleOpen(xmlDoc, null, "Login");

                    if (LoginNode != null)
                    {
                        if (clXML.GetElementAlsString(xmlDoc, LoginNode, "Result").ToLower() == "true")
                        {
                            //Sie sind angemeldet
                            XmlNode IstdatenNode = clXML.TabelleOpen(xmlDoc, null, "SetDatenAusZENLEVIA");

                            // Handles each SetDatenAusZENLEVIA node in the reply in turn; success
                            // or failure is judged per node from its result element, again
                            // ignoring case.
                            while (IstdatenNode != null)
                            {
                                if (clXML.GetElementAlsString(xmlDoc, IstdatenNode, "result").ToLower() == "true")
                                {
                                    //Daten wurden übernommen

                                    EsWurdenTermineWeitergeleitet = true;

                                    // The local SQLite connection comes from the platform service
                                    // registered for ISQLiteDb.
                                    SQLite.SQLiteConnection con = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

                                    foreach (long Ablist_id in ablist_ids)
                                    {
                                        // Rows in the four dependent tables are deleted for each
                                        // forwarded Ablist_id before the Termin row itself.
                                        con.Execute("delete from TerminFotos where Ablist_id=?", Ablist_id);
                                        con.Execute("delete from TerminMitarbeiter where Ablist_id=?", Ablist_id);
                                        con.Execute("delete from TerminArtikel where Ablist_id=?", Ablist_id);
                                        con.Execute("delete from TerminDienstleistung where Ablist_id=?", Ablist_id);

                                        con.Execute("delete from Termin where Ablist_id=?", Ablist_id);
                                    }

                                    // The alert is awaited, so the page is popped only after the
                                    // user confirms it.
                                    await DisplayAlert("Weitergeleitet", "Die Termine wurden weitergeleitet.", "OK");

                                    await Navigation.PopAsync();


                                }
                                else
                                {
                                    //Daten wurden nicht übernommen
                                    await DisplayAlert("nicht übernommen", "Die Termine wurden nicht weitergeleitet." + Environment.NewLine + clXML.GetElementAlsString(xmlDoc, IstdatenNode, "resulttext"), "OK");
                                }

                                // Moves to the next SetDatenAusZENLEVIA node; the loop ends when
                                // TabelleNext returns null.
                                IstdatenNode = clXML.TabelleNext(xmlDoc, "SetDatenAusZENLEVIA", IstdatenNode);
                            }


                        }
                        else
                        {
                            string Fehler = clXML.GetElementAlsString(xmlDoc, LoginNode, "ERROR");

                            if (Fehler == string.Empty)
                                Fehler = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";

                            await DisplayAlert("Kein Login möglich!", Fehler, "OK");
                        }
                    }
                    else
                    {
                        //Ungültige Antwort vom Server erhalten.
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
                else
                {
                    //Keine gültige Antwort vom Server erhalten.
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }


            }

        }

        /// <summary>
        /// Leaves without forwarding, so the flag keeps whatever value it already had.
        /// </summary>
        private async void Abbruch_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }
}
