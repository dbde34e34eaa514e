/*
 * Handles an appointment page's form refresh from the server, checks on other appointments for the
 * same customer and object, undoing of accidental check-in/check-out taps, and adding, editing and
 * deleting articles and services. The methods share the page's Termin, the local SQLite connection
 * _connection and the DatenWurdenErstellt flag. After data changes they set DatenWurdenErstellt to
 * false and call TermindatenLesen, and the article and service handlers then await
 * clDaten.TerminAenderungenPruefenAsync. Editor pages are pushed with a Disappearing handler
 * attached beforehand, and those handlers act only when the navigation stack's last page is still
 * of the editor's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Xml;
using System.Security.Cryptography;
using Xamarin.Essentials;
using SQLite;

namespace ZENLEVIA
{
    public partial class PageTermin
    {
        /***********************************************************************************************
         * FormularNeuVomServerLesen
         * Das Kundenformular wird einmalig in der Datenbank gespeichert.
         * Wenn bei einer Serveranfrage dann ein neueres Formular verfügbar ist, wird es an dieser Stelle neu gezogen.
         * 
         * Ob ein neues Formular verfügbar ist, kann leider nicht überprüft werden.
         *      Formulare können bisher nur vom Kunden zurückgesendet werden, wenn die Mitarbeiter auch signiert hat.
         *      Die Bilder sind in der Datenbank in Gruppen geordnet, in denen der Erstkontakt (aufablist_id, kunden_id, objekt_id) gleich ist
         *      Alle Bilder dieser Gruppe die vom Kunden unterschrieben sind, haben auch die Unterschrift (Blob im DB-Feld) von mindestens einem Mitarbeiter.
         *      Dadurch können "neuere" Formulare als das lokal gefundene erkannt werden.
         * */
        private async void FormularNeuVomServerLesen(clDaten.clTermin Termin)
        {
            // The request is built in a fixed order: open the writer, add the personal login, then
            // add the GetDbSingleSelect step with its key/value pairs, then close the writer and
            // send.
            XmlTextWriter Xtw = clXML.GetXmlStringOpen();
            Dictionary<string, string> KeyValuePairs = new Dictionary<string, string>();
            clXML.AddPersonalLogin(Xtw, KeyValuePairs, false);
            // The same dictionary was handed to AddPersonalLogin, so it is cleared here and only
            // Info and Abfrage go with the select step.
            KeyValuePairs.Clear();
            KeyValuePairs.Add("Info", "Formular");
            // Selects the signed form (unterschrift=1, anm_art=3) of this employee for the
            // appointment's list, object, customer and position. The subquery repeats every filter
            // and takes max(datumzeit), so only the newest matching entry is returned. All values
            // are integer ids joined straight into the text.
            string AbfrageStr = "select fotoalsbase64 from mabfotos where aufablist_id=" + Termin.Ablist_id.ToString() +
                " and unterschrift=1 and anm_art=3 and anm_id=" + clDaten.Personal_id.ToString() + " and objekt_id=" + Termin.Objekt_id.ToString() +
                " and kunden_id=" + Termin.Kunde_id.ToString() + " and position_id=" + Termin.Position_id.ToString() +
                " and datumzeit=(select max(datumzeit) from mabfotos where aufablist_id=" + Termin.Ablist_id.ToString() +
                " and unterschrift=1 and anm_art=3 and anm_id=" + clDaten.Personal_id.ToString() + " and objekt_id=" + Termin.Objekt_id.ToString() +
                " and kunden_id=" + Termin.Kunde_id.ToString() + " and position_id=" + Termin.Position_id.ToString() + ")";
            KeyValuePairs.Add("Abfrage", AbfrageStr);

            clXML.GetXmlStringAddToDo(Xtw, "GetDbSingleSelect", KeyValuePairs);
            string antwort = await clSenden.Senden(clXML.GetXmlStringClose(Xtw), false);
            // A reply starting with "ERROR:" hides the loading indicator and shows the reply text;
            // nothing is stored.
            if (antwort.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", antwort, "OK");
                return;
            }
            // Only a parsed reply whose Login table has Result "true" (any letter case) and that
            // contains a Formular table is used; every other case ends silently with no message.
            XmlDocument xmldoc = clXML.GetXmlDokument(antwort);
            if (xmldoc != null)
            {
                XmlNode xmlNode = clXML.TabelleOpen(xmldoc, null, "Login");
                if (xmlNode != null)
                {
                    if (clXML.GetElementAlsString(xmldoc, xmlNode, "Result").ToLower() == "true")
                    {
                        xmlNode = clXML.TabelleOpen(xmldoc, null, "Formular");
                        if (xmlNode != null)
                        {
                            //Hier wurde ein Ergebnis gefunden
                            string FormularEncrypted = clXML.GetElementAlsString(xmldoc, xmlNode, "fotoalsbase64");
                            // The encrypted string is kept unchanged. The local write is an update
                            // of the Art=1 row for this Ablist_id, so when no such row exists the
                            // database keeps nothing while Termin still holds the new form.
                            Termin.FormularIniString = FormularEncrypted;
                            //in der lokalen Datenbank speichern
                            _connection.Execute("update TerminFotos set FotoAlsBase64=? where Ablist_id=? and Art=1",
                                Termin.FormularIniString, Termin.Ablist_id);
                            // Clearing the flag before TermindatenLesen makes the page rebuild
                            // with the new form.
                            DatenWurdenErstellt = false;
                            TermindatenLesen();
                        }
                    }
                }
            }
        }

        

        //Prüft ob es Weitere Aktive Termine zum Objekt gibt
        //Aktiv bedeutet auch dass die Termine in den Nächsten 7 Tagen sind
        private bool GibtEsWeitereAktiveTermineZumObjekt()
        {
            // Counts the other appointments in clDaten.ListeTermine with the same customer, object
            // and Ausfuehrung dated no later than today plus six days. There is no lower date
            // bound, so past appointments count too. Example: today the 10th, an appointment on
            // the 16th counts and one on the 17th does not. Status 1 or 2 counts. An empty list
            // gives false.
            int AnzahlAktiv = 0;
            foreach (clDaten.clTermin Termin_1 in clDaten.ListeTermine)
            {
                if (Termin_1.Id != Termin.Id 
                    && Termin_1.Kunde_id == Termin.Kunde_id 
                    && Termin_1.Objekt_id == Termin.Objekt_id
                    && Termin_1.Datum.Date <= DateTime.Now.Date.AddDays(6)
                    && Termin_1.Ausfuehrung == Termin.Ausfuehrung)
                {
                    if (Termin_1.Status > 0 && Termin_1.Status < 3)
                    {
                        AnzahlAktiv++;
                    }
                }
            }
            if (AnzahlAktiv > 0) { return true; }
            return false;
        }
        /// <summary>
        /// Same filter as the method above, but status 0 or 2 counts. Status 2 is matched here and
        /// also by the active check.
        /// </summary>
        private bool GibtEsWeitereOffeneOderPausierteTermineZumObjekt()
        {
            int AnzahlAktiv = 0;
            foreach (clDaten.clTermin Termin_1 in clDaten.ListeTermine)
            {
                if (Termin_1.Id != Termin.Id
                    && Termin_1.Kunde_id == Termin.Kunde_id
                    && Termin_1.Objekt_id == Termin.Objekt_id
                    && Termin_1.Datum.Date <= DateTime.Now.Date.AddDays(6)
                    && Termin_1.Ausfuehrung == Termin.Ausfuehrung)
                {
                    if (Termin_1.Status == 0 || Termin_1.Status == 2)
                    {
                        AnzahlAktiv++;
                    }
                }
            }
            if (AnzahlAktiv > 0) { return true; }
            return false;
        }
        /// <summary>
        /// Same filter again; only status 3 counts.
        /// </summary>
        private bool GibtEsWeitereBeendeteTermineZumObjekt()
        {
            int AnzahlAktiv = 0;
            foreach (clDaten.clTermin Termin_1 in clDaten.ListeTermine)
            {
                if (Termin_1.Id != Termin.Id 
                    && Termin_1.Kunde_id == Termin.Kunde_id 
                    && Termin_1.Objekt_id == Termin.Objekt_id
                    && Termin_1.Datum.Date <= DateTime.Now.Date.AddDays(6)
                    && Termin_1.Ausfuehrung == Termin.Ausfuehrung)
                {
                    if (Termin_1.Status == 3)
                    {
                        AnzahlAktiv++;
                    }
                }
            }
            if (AnzahlAktiv > 0) { return true; }
            return false;
        }
        //Wenn innerhalb einer Minute ein neues An <-> Abmelden passiert wird es wieder entfernt
        private bool WarEineKorrekturZuDenMitarbeiternErforderlich()
        {
            // Works on each employee's own timestamp list and never writes to the database; the
            // caller does that. Fewer than two entries leave the employee unchanged. The result is
            // true when at least one employee was corrected.
            bool Ok = false;
            foreach (clDaten.clMitarbeiter ma in Termin.Mitarbeiter)
            {
                List<DateTime> AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(ma.AnAbmeldungen);
                if (AnAbmeldungen.Count >= 2)
                {
                    if (AnAbmeldungen.Count == 2)
                    {
                        // Exactly two entries less than 60 seconds apart mean check-in and
                        // check-out came at once, so the employee goes back to status 0 with no
                        // entries. A negative gap, where the later entry holds the earlier time,
                        // is below the limit too.
                        if (TimeSpan.FromTicks(AnAbmeldungen[1].Ticks - AnAbmeldungen[0].Ticks).TotalSeconds < 60)
                        {
                            ma.Status = 0;
                            ma.AnAbmeldungen = string.Empty;
                            Ok = true;
                        }
                    }
                    else
                    {
                        // With three or more entries only the last pair is checked; if it is under
                        // 60 seconds, both entries are removed.
                        if (TimeSpan.FromTicks((AnAbmeldungen[AnAbmeldungen.Count - 1].Ticks - AnAbmeldungen[AnAbmeldungen.Count - 2].Ticks)).TotalSeconds < 60)
                        {
                            AnAbmeldungen.RemoveAt(AnAbmeldungen.Count - 1);
                            AnAbmeldungen.RemoveAt(AnAbmeldungen.Count - 1);
                            ma.AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsString(AnAbmeldungen);
                            // The new status comes from the remaining count: odd gives 1, even
                            // gives 2. Example: four entries with the last two 30 seconds apart
                            // leave two, so status 2; three entries leave one, so status 1.
                            if (AnAbmeldungen.Count == 1)
                            {
                                ma.Status = 1;
                            }
                            else if (AnAbmeldungen.Count % 2 == 0)
                            {
                                ma.Status = 2;
                            }
                            else
                            {
                                ma.Status = 1;
                            }
                            Ok = true;
                        }
                    }
                }
            }
            return Ok;
        }

        //Ist Notwendig bei Termine mit einer derart kurzen Leistungszeit, dass der Zeitunterschied unter 5s sein kann.
        //Die Gerät sind unter Umständen noch nicht synchronisiert oder haben einen anderen Zeitversatz.
        //Die Datenbanksynchronisation benötigt mehrere Sekunden. 
        private bool WarEineKorrekturZumTerminErforderlich(bool DatenBeiBedarfNeuLesen)
        {
            // The minimum gap is 5 seconds, or 1 second when Stunden is above 0 and below 0.25.
            // Example: 0.1 hours gives 1 second; 0 or exactly 0.25 keep 5 seconds.
            int MindestZeitabstandSec = 5;
            if (Termin.Stunden > 0 && Termin.Stunden < 0.25) { MindestZeitabstandSec = 1; } //Wenn die Stundenanzahl des Termins sehr kurz ist, muss auch der Abmelde-Anmeldezeitbstand sehr kurz sein können.
            bool Ok = false;
            List<DateTime> AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(Termin.AnAbmeldungen);
            if (AnAbmeldungen.Count >= 2)
            {
                if (AnAbmeldungen.Count == 2) //Der Termin wurde Aktiv geschaltet. Es wurde gleich ein falscher knopfdruck gemacht.
                {
                    // Two entries closer than the minimum gap reset the appointment to status 0
                    // with no entries, and every employee is reset the same way.
                    if (TimeSpan.FromTicks(AnAbmeldungen[1].Ticks - AnAbmeldungen[0].Ticks).TotalSeconds < MindestZeitabstandSec)
                    {
                        Termin.Status = 0;
                        Termin.AnAbmeldungen = string.Empty;
                        //Ein Termin wurde nur dann von allen Mitarbeitern geöffnet, wenn dieser Termin Aktiv geschaltet wurde
                        foreach (clDaten.clMitarbeiter ma in Termin.Mitarbeiter)
                        {
                            ma.Status = 0;
                            ma.AnAbmeldungen = string.Empty;
                        }
                        Ok = true;
                    }
                }
                else //Der Termin war bereits Aktiv und wurde dann pausiert. Oder der Termin war bereits pausiert und wurde wieder aktiviert.
                {
                    // With three or more entries the last pair is removed when closer than the
                    // minimum gap. The status rule matches the employee method: an odd remainder
                    // gives 1, an even one gives 2.
                    if (TimeSpan.FromTicks(AnAbmeldungen[AnAbmeldungen.Count - 1].Ticks - AnAbmeldungen[AnAbmeldungen.Count - 2].Ticks).TotalSeconds < MindestZeitabstandSec)
                    {
                        AnAbmeldungen.RemoveAt(AnAbmeldungen.Count - 1);
                        AnAbmeldungen.RemoveAt(AnAbmeldungen.Count - 1);
                        Termin.AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsString(AnAbmeldungen);
                        if (AnAbmeldungen.Count == 1)
                        {
                            Termin.Status = 1;
                        }
                        else if (AnAbmeldungen.Count % 2 == 0)
                        {
                            Termin.Status = 2;
                        }
                        else
                        {
                            Termin.Status = 1;
                        }
                        Ok = true;
                    }
                }
            }
            // The employee check runs even after the appointment was corrected. After a full reset
            // above, the employees have empty lists and nothing more changes.
            if (WarEineKorrekturZuDenMitarbeiternErforderlich())
            {
                Ok = true;
            }
            // The page reloads only when something was corrected and the caller asked for it.
            if (Ok && DatenBeiBedarfNeuLesen)
            {
                DatenWurdenErstellt = false;
                TermindatenLesen();
            }
            // The appointment row is written on every call, whether or not anything changed, and
            // after any reload. The row is matched by both Ablist_id and Tourenplan_id.
            _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?",
                                    Termin.AnAbmeldungen,
                                    Termin.Status,
                                    Termin.Ablist_id,
                                    Termin.Tourenplan_id);
            return Ok;
        }

        //Neuen Artikel einfügen
        private async void AddArtikel_Clicked(object sender, EventArgs e)
        {
            // A null article opens the editor for a new article. The handler is attached before
            // the push so it also fires when that page closes.
            PageArtikelBearbeitung PageBearbeitung = new PageArtikelBearbeitung(Termin, null);
            PageBearbeitung.Disappearing += PageArtikelBearbeitung_Disappearing;
            await Navigation.PushAsync(PageBearbeitung);
        }

        private async void Artikel_Clicked(object sender, EventArgs e)
        {
            PageWeitereArtikel PageWeitere = new PageWeitereArtikel(Termin);
            PageWeitere.Disappearing += Artikel_Disappearing;
            await Navigation.PushAsync(PageWeitere);
        }
        private async void Artikel_Disappearing(object sender, EventArgs e)
        {
            // Reloads and checks for changes whenever the article list page closes. Unlike the
            // editor handlers, it does not ask whether anything was saved.
            if (Navigation.NavigationStack.Last() is PageWeitereArtikel == false) { return; }
            if ((sender is PageWeitereArtikel) == false) { return; }
            DatenWurdenErstellt = false;
            TermindatenLesen();
            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }

        private async void Lv_Artikel_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items that are not articles are ignored.
            clDaten.clArtikel Artikel = e.Item as clDaten.clArtikel;
            if (Artikel == null) { return; }
            PageArtikelBearbeitung PageBearbeitung = new PageArtikelBearbeitung(Termin, Artikel);
            PageBearbeitung.Disappearing += PageArtikelBearbeitung_Disappearing;
            await Navigation.PushAsync(PageBearbeitung);
        }
        private async void PageArtikelBearbeitung_Disappearing(object sender, EventArgs e)
        {
            // Reloads and checks for changes only when the editor reports that the article was
            // saved.
            if (Navigation.NavigationStack.Last() is PageArtikelBearbeitung == false) { return; }
            PageArtikelBearbeitung PageBearbeitung = sender as PageArtikelBearbeitung;
            if (PageBearbeitung == null) { return; }
            if (PageBearbeitung.WurdeDerArtikelGespeichert())
            {
                DatenWurdenErstellt = false;
                TermindatenLesen();
                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        private async void ArtikelLoeschen_Clicked(object sender, EventArgs e)
        {
            // The article comes from the tapped image's BindingContext. The direct cast throws if
            // the sender is some other type; the null check covers only a missing sender.
            Image LoeschenImage = (Image)sender;
            if (LoeschenImage == null) { return; }
            clDaten.clArtikel Artikel = LoeschenImage.BindingContext as clDaten.clArtikel;
            if (Artikel == null) { return; }
            if (await DisplayAlert("Löschen!", "Soll der Artikel gelöscht werden?", "Ja", "Nein"))
            {
                // The article is removed from the in-memory list first. The delete then removes
                // every TerminArtikel row with this Ablist_id and Artikel_id.
                Termin.ArtikelListe.Remove(Artikel);
                _connection.Execute("delete from TerminArtikel where Ablist_id=? and Artikel_id=?",
                    Termin.Ablist_id,
                    Artikel.Artikel_id);
                // The page rebuilds from the changed list, then the change check runs.
                DatenWurdenErstellt = false;
                TermindatenLesen();
                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }


        //Neue Dienstleistung einfügen
        private async void AddDienstleistung_Clicked(object sender, EventArgs e)
        {
            // Mirrors the article flow: a null service opens the editor for a new service.
            PageDienstleistungBearbeitung PageBearbeitung = new PageDienstleistungBearbeitung(Termin, null);
            PageBearbeitung.Disappearing += PageDienstleistungBearbeitung_Disappearing;
            await Navigation.PushAsync(PageBearbeitung);
        }

        private async void Dienstleistung_Clicked(object sender, EventArgs e)
        {
            PageWeitereDienstleistungen PageWeitere = new PageWeitereDienstleistungen(Termin);
            PageWeitere.Disappearing += Dienstleistung_Disappearing;
            await Navigation.PushAsync(PageWeitere);
        }
        private async void Dienstleistung_Disappearing(object sender, EventArgs e)
        {
            // Like the article list handler, it reloads on every close without checking for saved
            // changes.
            if (Navigation.NavigationStack.Last() is PageWeitereDienstleistungen == false) { return; }
            if ((sender is PageWeitereDienstleistungen) == false) { return; }
            DatenWurdenErstellt = false;
            TermindatenLesen();
            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }

        private async void Lv_Dienstleistung_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items that are not services are ignored.
            clDaten.clDienstleistung Dienstleistung = e.Item as clDaten.clDienstleistung;
            if (Dienstleistung == null) { return; }
            PageDienstleistungBearbeitung PageBearbeitung = new PageDienstleistungBearbeitung(Termin, Dienstleistung);
            PageBearbeitung.Disappearing += PageDienstleistungBearbeitung_Disappearing;
            await Navigation.PushAsync(PageBearbeitung);
        }
        private async void PageDienstleistungBearbeitung_Disappearing(object sender, EventArgs e)
        {
            // Reloads only when the editor reports that the service was saved.
            if (Navigation.NavigationStack.Last() is PageDienstleistungBearbeitung == false) { return; }
            PageDienstleistungBearbeitung PageBearbeitung = sender as PageDienstleistungBearbeitung;
            if (PageBearbeitung == null) { return; }
            if (PageBearbeitung.WurdeDieDienstleistungGespeichert())
            {
                DatenWurdenErstellt = false;
                TermindatenLesen();
                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        private async void DienstleistungLoeschen_Clicked(object sender, EventArgs e)
        {
            // The service comes from the image's BindingContext; the hard cast throws if the
            // sender is some other type.
            Image LoeschenImage = (Image)sender;
            if (LoeschenImage == null) { return; }
            clDaten.clDienstleistung Dienstleistung = LoeschenImage.BindingContext as clDaten.clDienstleistung;
            if (Dienstleistung == null) { return; }
            if (await DisplayAlert("Löschen!", "Soll die Dienstleistung gelöscht werden?", "Ja", "Nein"))
            {
                // The service is removed from the in-memory list. The delete then removes every
                // TerminDienstleistung row with this Ablist_id and Dienstleistung_id, before the
                // page rebuilds and the change check runs.
                Termin.DienstleistungsListe.Remove(Dienstleistung);
                _connection.Execute("delete from TerminDienstleistung where Ablist_id=? and Dienstleistung_id=? ",
                    Termin.Ablist_id,
                    Dienstleistung.Dienstleistung_id);
                DatenWurdenErstellt = false;
                TermindatenLesen();
                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }
    }
}
