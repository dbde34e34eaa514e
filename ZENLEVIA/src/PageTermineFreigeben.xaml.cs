/*
 * Lets the user pick appointments from a list, filter them by text and send the chosen ones to the
 * server to be released or returned. The constructor shows a checkbox on every appointment passed
 * in, clears all of them, and fills the list. Taps toggle an appointment's Checked flag and refill
 * the list with the current search text. The release button builds an XML request with the login
 * data and a "TermineFreigeben" action, sends it, and on a true result deletes those appointments
 * and their child rows from the local SQLite database. Afterwards the caller can read
 * GetWurdenTermineFreigegeben to learn whether the server reported a success.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTermineFreigeben : ContentPage
    {
        /// <summary>
        /// Holds the caller's own list, not a copy, so Checked flags set on this page stay on those
        /// objects. Freigeben_Clicked walks this full list, not the filtered view.
        /// </summary>
        List<clDaten.clTermin> Termine;
        /// <summary>
        /// Becomes true when a server result node reports success and is never reset. The caller
        /// reads it through GetWurdenTermineFreigegeben.
        /// </summary>
        bool EsWurdenTermineFreigegeben = false;

        public PageTermineFreigeben(List<clDaten.clTermin> Termine)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.Termine = Termine;

            // Every appointment gets a visible checkbox and starts unselected, even if it was
            // checked on an earlier visit.
            foreach (clDaten.clTermin termin in Termine)
            {
                termin.CheckboxAnzeigen = true;
                termin.Checked = false;
            }

            // With no search text, all appointments are shown.
            TerminlisteFuellen();
        }

        async void PfeilLinks_Clicked(object sender, EventArgs e)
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

        public bool GetWurdenTermineFreigegeben()
        {
            return EsWurdenTermineFreigegeben;
        }

        void lvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything that is not a clTermin are ignored.
            if (e.Item == null) return;

            clDaten.clTermin termin = e.Item as clDaten.clTermin;

            if (termin == null)
            {
                return;
            }

            // Toggles the selection of the tapped appointment.
            if(termin.Checked)
            {
                termin.Checked = false;
            }
            else
            {
                termin.Checked = true;
            }

            // Refilling with the current search text keeps the filter in place while the list
            // picks up the changed Checked state. A null or blank text shows every appointment.
            TerminlisteFuellen(sbSuche.Text);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            TerminlisteFuellen(e.NewTextValue);
        }

        void TerminlisteFuellen(string SearchText = null)
        {
            // The list is rebuilt from scratch on every call. Items keep their Checked state
            // because the same objects are reused.
            lvTermine.ItemsSource = null;

            List<ZENLEVIA.clDaten.clTermin> Termine_Suche = new List<clDaten.clTermin>();

            foreach (clDaten.clTermin termin in Termine)
            {
                // Blank or whitespace search shows all items. Otherwise an item is kept when
                // Pos_Bezeichnung or BezeichnungUndAdresse contains the text, ignoring case; for
                // example, "str" matches "Hauptstraße 5".
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    Termine_Suche.Add(termin);
                }
                else if (termin.Pos_Bezeichnung.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       termin.BezeichnungUndAdresse.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Termine_Suche.Add(termin);
                }
            }

            lvTermine.ItemsSource = Termine_Suche;
        }

        async void Freigeben_Clicked(object sender, EventArgs e)
        {
            string zusatz = string.Empty;

            //welche Ablistpositionen wurden ausgesucht


            List<string> ablist_und_tourenplan_ids = new List<string>();
            List<long> ablist_ids = new List<long>();


            // The selection is read from the full list, so checked items hidden by the current
            // filter are still sent.
            foreach (clDaten.clTermin termin in Termine)
            {
                if (termin.Checked)
                {
                    // Each entry pairs the two ids as "Ablist_id,Tourenplan_id"; for example, ids
                    // 17 and 4 become "17,4".
                    ablist_und_tourenplan_ids.Add(termin.Ablist_id.ToString() + "," + termin.Tourenplan_id.ToString());
                    // Only the Ablist ids are kept for the local delete, which finds the Termin
                    // rows and their child rows by Ablist_id.
                    ablist_ids.Add(termin.Ablist_id);
                }
            }


            // With nothing selected, an alert is shown and no request is sent.
            if (ablist_und_tourenplan_ids.Count == 0)
            {
                await DisplayAlert("Kein Termin!", "Sie haben keinen Termin ausgewählt.", "OK");
                return;
            }

            // Builds the wording of the confirmation question; for example, 3 selections give "die
            // 3 Termine".
            if (ablist_und_tourenplan_ids.Count == 1)
            {
                zusatz = "den Termin";
            }
            else
            {
                zusatz = "die " + ablist_und_tourenplan_ids.Count.ToString() + " Termine";
            }

            bool Ergebnis = await DisplayAlert("Termine freigeben?", "Möchten Sie " + zusatz + " freigeben/zurückschicken?", "Ja", "Nein");

            if (Ergebnis == true)
            {
                // The loading overlay stays up until the reply arrives, and every path after
                // sending hides it before showing an alert.
                ShowLoading("Die Termine werden weitergeleitet.");

                App app = (App)Xamarin.Forms.Application.Current;

                // The request is written in sequence: the writer is opened, login data is added,
                // then the action, and finally it is closed into a string.
                XmlTextWriter XMLDatensatz = ZENLEVIA.clXML.GetXmlStringOpen();

                Dictionary<string, string> AttributListe1 = new Dictionary<string, string>();
                ZENLEVIA.clXML.AddPersonalLogin(XMLDatensatz, AttributListe1, false);

                // The dictionary is reused, and clearing it leaves only the two action attributes,
                // whatever AddPersonalLogin put into it.
                AttributListe1.Clear();
                AttributListe1.Add("aktion", "TermineFreigeben");
                // The id pairs are joined by StringListeToString with ";" as the separator and
                // sent under the key "ablist_ids".
                AttributListe1.Add("daten", "ablist_ids=" + clFunktionen.StringListeToString(ablist_und_tourenplan_ids, ";"));


                ZENLEVIA.clXML.GetXmlStringAddToDo(XMLDatensatz, "SetDatenAusZENLEVIA", AttributListe1);

                string XML_Inhalt = ZENLEVIA.clXML.GetXmlStringClose(XMLDatensatz);

                string XMLtext = await ZENLEVIA.clSenden.Senden(XML_Inhalt, false);

                // A reply starting with "ERROR:" is shown to the user as it stands, and processing
                // stops.
                if (XMLtext.StartsWith("ERROR:"))
                {
                    HideLoading();

                    await DisplayAlert("Kein Login möglich!", XMLtext, "OK");
                    return;
                }

                //Ergebnissstring in einzelnen XML-Datensatz auftrennen
                XmlDocument XMLDatenDok = ZENLEVIA.clXML.GetXmlDokument(XMLtext);

                HideLoading();

                if (XMLDatenDok != null)
                {
                    // The Login node's Result must equal "true", ignoring case, before any action
                    // results are read.
                    XmlNode LoginNode = ZENLEVIA.clXML.TabelleOpen(XMLDatenDok, null, "Login");

                    if (LoginNode != null)
                    {
                        string result = ZENLEVIA.clXML.GetElementAlsString(XMLDatenDok, LoginNode, "Result");

                        if (result.ToLower() == "true")
                        {
                            //hole dort alle Istdaten zu der freigegebenen Ablistposition
                            XmlNode IstdatenNode = ZENLEVIA.clXML.TabelleOpen(XMLDatenDok, null, "SetDatenAusZENLEVIA");

                            // Each "SetDatenAusZENLEVIA" result node is handled in turn. A true
                            // result deletes the local rows; any other result shows the server's
                            // resulttext.
                            while (IstdatenNode != null)
                            {
                                string SetIstZeitenResult = ZENLEVIA.clXML.GetElementAlsString(XMLDatenDok, IstdatenNode, "result");

                                if (SetIstZeitenResult.ToLower() == "true")
                                {
                                    EsWurdenTermineFreigegeben = true;

                                    // Uses the synchronous SQLite connection from the platform's
                                    // ISQLiteDb service for the deletes below.
                                    SQLite.SQLiteConnection MyDatenbank = ((ISQLiteDb)Xamarin.Forms.DependencyService.Get<ISQLiteDb>()).GetSyncConnection();

                                    foreach (long id in ablist_ids)
                                    {
                                        // Children are deleted before the Termin row so nothing is
                                        // left pointing at a missing appointment. The delete runs
                                        // once for every "SetDatenAusZENLEVIA" node whose result is
                                        // true, so a repeat only finds rows already gone.
                                        MyDatenbank.Execute("delete from TerminFotos where Ablist_id=?", id);
                                        MyDatenbank.Execute("delete from TerminMitarbeiter where Ablist_id=?", id);
                                        MyDatenbank.Execute("delete from TerminArtikel where Ablist_id=?", id);
                                        MyDatenbank.Execute("delete from TerminDienstleistung where Ablist_id=?", id);
                                        MyDatenbank.Execute("delete from Termin where Ablist_id=?", id);
                                    }

                                    await DisplayAlert("freigegeben", "Die Termine wurden freigegeben/zurückgeschickt.", "OK");
                                    await Navigation.PopAsync();
                                }
                                else
                                {
                                    // The server's explanation is appended below the fixed failure
                                    // message.
                                    string SetIstZeitenResulttext = ZENLEVIA.clXML.GetElementAlsString(XMLDatenDok, IstdatenNode, "resulttext");

                                    await DisplayAlert("nicht freigegeben", "Die Termine wurden nicht freigegeben." + Environment.NewLine +
                                        SetIstZeitenResulttext, "OK");
                                }

                                IstdatenNode = ZENLEVIA.clXML.TabelleNext(XMLDatenDok, "SetDatenAusZENLEVIA", IstdatenNode);
                            }
                        }
                        else
                        {
                            //Konnte sich nicht anmelden wegen Benutzerkennung nicht korrekt
                            var ERROR = ZENLEVIA.clXML.GetElementAlsString(XMLDatenDok, LoginNode, "ERROR");

                            // If the server sends no ERROR text, a generic login hint is shown
                            // instead.
                            if (ERROR == string.Empty)
                            {
                                ERROR = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            }
                            await DisplayAlert("Kein Login möglich!", ERROR, "OK");
                        }
                    }
                    else
                    {
                        // A reply without a Login node shows the same connection message as a
                        // reply that could not be parsed.
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
        }

        /// <summary>
        /// Cancelling leaves the Checked flags on the shared objects and EsWurdenTermineFreigegeben
        /// as they are.
        /// </summary>
        async void Abbruch_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
