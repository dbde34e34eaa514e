/*
 * Loads the page's appointments from the server through one XML request, then builds the filtered
 * list the ListView shows from the shared clDaten.ListeTermine according to TerminZeitraum and the
 * search text. The same partial class opens detail, forwarding, release, booking and map pages,
 * and when one of them closes and reports a change, it reads from the server again and then calls
 * TermineAusDerDatenbankLesen. The map view collects each customer/object pair once from the
 * displayed rows and picks a start point through a chain of fallbacks. The rest keeps the
 * work-time icon in step with today's local Arbeitszeiten row and stores the device location in
 * App.Standort_latitude/longitude.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZENLEVIA
{
    public partial class PageTerminuebersicht : ContentPage
    {
        /// <summary>
        /// Returns true only when the response contains a Login table whose Result is "true" (any
        /// case), after the response document has been handed to clDaten.FillTermineFromXmlDoc;
        /// every other exit returns false. NachrichtenAnzeigen controls the loading indicator, the
        /// two count queries and every alert, so with false the method runs silently and only the
        /// return value tells the caller what happened.
        /// </summary>
        async Task<bool> TermineVomServerLesen(bool NachrichtenAnzeigen)
        {
            // Both assignments happen before the network check, so even an attempt that stops
            // offline clears the push flag and updates the receive time.
            App.NeuePushNachrichten = false;

            ZuletztDatenEmpfangen = DateTime.Now;

            bool TermineKonntenGelesenWerden = false;

            // Without network access nothing is sent and the result stays false.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (NachrichtenAnzeigen == true)
                {
                    await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                }
                return TermineKonntenGelesenWerden;
            }

            if (NachrichtenAnzeigen == true)
            {
                ShowLoading("Ihre Termine werden gelesen.");
            }

            // The writer is opened once, the login goes in first, and each following
            // GetXmlStringAddToDo appends one request entry; all of them travel together when the
            // writer is closed and sent further down.
            XmlTextWriter tw = clXML.GetXmlStringOpen();
            Dictionary<string, string> els = new Dictionary<string, string>();
            clXML.AddPersonalLogin(tw, els, false);

            // The same dictionary is reused for every entry, so it is cleared before each one;
            // otherwise keys from the previous entry would be sent again and Dictionary.Add would
            // throw on a key that is already present.
            els.Clear();
            els.Add("Info", "Arbeitsscheintermine");
            bool bTrue = true;
            els.Add("PersonallisteFuellen", bTrue.ToString());
            els.Add("DienstleistungslisteFuellen", bTrue.ToString());
            els.Add("mitNichtBeendeteTermine", "true");

            // Range traced from today: "Tag" and "Woche" both ask for today through today+6, so
            // "Tag" also fetches a week; "Monat" asks from today to the day before the same day
            // next month, e.g. the 15th through the 14th; "Monat1bis31" asks for the whole
            // calendar month; any other value, "NichtBeendet" included, sends today as both
            // bounds.
            DateTime tVon = DateTime.Now.Date;
            DateTime tBis = tVon;

            switch (TerminZeitraum)
            {
                case "Tag":
                    tBis = tVon.AddDays(6);
                    break;
                case "Woche":
                    tBis = tVon.AddDays(6);
                    break;
                case "Monat":
                    tBis = tVon.AddMonths(1).AddDays(-1);
                    break;
                case "Monat1bis31":
                    tVon = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
                    tBis = clFunktionen.GetLetztenTagDesMonats(DateTime.Now);
                    break;
                default:
                    break;
            }
            // ToShortDateString formats with the device's current culture, so the server receives
            // the dates in that culture's short pattern.
            els.Add("von", tVon.ToShortDateString());
            els.Add("bis", tBis.ToShortDateString());

            clXML.GetXmlStringAddToDo(tw, "GetArbeitsscheintermine", els);

            if (NachrichtenAnzeigen == true)
            {
                // Prüfen ob vom Büro Rückmeldungen oder Infotexte anstehen
                els.Clear();
                els.Add("Info", "AnzahlInfotexte");
                // The [Personal_id] placeholder is sent as literal text; this method does not
                // substitute it.
                string sAbfrageInfotexte = "select count(id) from mabinfotext " +
                    "where personal_id=[Personal_id] and dsstat=0 and status=0";
                els.Add("Abfrage", sAbfrageInfotexte);
                clXML.GetXmlStringAddToDo(tw, "GetDbCount", els);

                els.Clear();
                els.Add("Info", "AnzahlRueckmeldungen");
                // Counts this user's entries for this application whose rmstatus is 2; the answer
                // comes back under the Info name AnzahlRueckmeldungen.
                els.Add("Abfrage", "select count(id) from perappinfo where personal_id=[Personal_id] and appname='" + app.AppName + "' " +
                    "and rmstatus=2");
                clXML.GetXmlStringAddToDo(tw, "GetDbCount", els);
            }

            // An "ERROR:" prefix on the response means no XML result; the indicator is hidden
            // unconditionally here, and the response text itself is shown as the alert message.
            string xmlErgebnis = await clSenden.Senden(clXML.GetXmlStringClose(tw), false);

            if (xmlErgebnis.StartsWith("ERROR:"))
            {
                HideLoading();
                if (NachrichtenAnzeigen == true)
                {
                    await DisplayAlert("Kein Login möglich!", xmlErgebnis, "OK");
                }
                return TermineKonntenGelesenWerden;
            }

            // A null document and a response without a Login table both end in the same "no
            // connection" alert with a false result.
            XmlDocument xmlDoc = clXML.GetXmlDokument(xmlErgebnis);

            if (xmlDoc != null)
            {
                XmlNode xnTable = clXML.TabelleOpen(xmlDoc, null, "Login");
                if (xnTable != null)
                {
                    // Only this branch fills the appointment data; a login that fails leaves the
                    // existing data untouched.
                    if (clXML.GetElementAlsString(xmlDoc, xnTable, "Result").ToLower() == "true")
                    {
                        clDaten.FillTermineFromXmlDoc(xmlDoc);
                        TermineKonntenGelesenWerden = true;
                        if (NachrichtenAnzeigen == true)
                        {
                            // Prüfen ob vom Büro Rückmeldungen oder Infotexte anstehen
                            int iWarten = 0;
                            XmlNode xn = clXML.TabelleOpen(xmlDoc, null, "AnzahlRueckmeldungen");
                            if (xn != null)
                            {
                                iWarten = clFunktionen.ToInt32(clXML.GetElementAlsString(xmlDoc, xn, "Anzahl"));
                            }
                            xn = clXML.TabelleOpen(xmlDoc, null, "AnzahlInfotexte");
                            if (xn != null)
                            {
                                iWarten += clFunktionen.ToInt32(clXML.GetElementAlsString(xmlDoc, xn, "Anzahl"));
                            }

                            // The indicator is hidden before any alert so it does not stay visible
                            // behind or after the message.
                            HideLoading();
                            if (iWarten > 0)
                            {
                                if (iWarten == 1)
                                {
                                    await DisplayAlert("Rückmeldungen", "Sie haben einen Infotext oder eine Rückmeldung auf Ihre Anfragen erhalten.", "OK");
                                }
                                else
                                {
                                    await DisplayAlert("Rückmeldungen", "Sie haben " + iWarten.ToString() + " Infotexte oder Rückmeldungen auf Ihre Anfragen erhalten.", "OK");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (NachrichtenAnzeigen == true)
                        {
                            HideLoading();
                        }
                        // The server's ERROR text is preferred; an empty one is replaced by the
                        // generic login message.
                        string FehlermeldungTxt = clXML.GetElementAlsString(xmlDoc, xnTable, "ERROR");
                        if (FehlermeldungTxt == String.Empty)
                        {
                            FehlermeldungTxt = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        }
                        if (NachrichtenAnzeigen == true)
                        {
                            await DisplayAlert("Kein Login möglich!", FehlermeldungTxt, "OK");
                        }
                    }
                }
                else
                {
                    if (NachrichtenAnzeigen == true)
                    {
                        HideLoading();
                    }
                    if (NachrichtenAnzeigen == true)
                    {
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
            }
            else
            {
                if (NachrichtenAnzeigen == true)
                {
                    HideLoading();
                }
                if (NachrichtenAnzeigen == true)
                {
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }

            return TermineKonntenGelesenWerden;
        }

        /// <summary>
        /// doSearchBarEvent works as a reentrancy guard: while the list is refilled, further
        /// TextChanged events are dropped. When TerminlisteFuellen is reached off the main thread
        /// it only posts itself and returns, so the guard covers just that synchronous part.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (doSearchBarEvent == false)
            {
                return;
            }

            doSearchBarEvent = false;
            TerminlisteFuellen();
            doSearchBarEvent = true;
        }

        /// <summary>
        /// Rebuilds the displayed list from clDaten.ListeTermine: it sorts the shared list, sets
        /// the two header labels, tests each appointment against the period, always admits status 1
        /// and 2, and finally applies the search text. It touches UI controls, so a call from
        /// another thread is re-posted to the main thread and returns at once.
        /// </summary>
        void TerminlisteFuellen()
        {
            if (MainThread.IsMainThread == false)
            {
                MainThread.BeginInvokeOnMainThread(() => this.TerminlisteFuellen());
                return;
            }
            // The ListView gets a fresh collection at the end instead of an edited one, so every
            // call fully replaces its contents.
            lvTermine.ItemsSource = null;

            string sSuche = sbSuche.Text;

            ObservableCollection<clDaten.clTermin> Liste = new ObservableCollection<clDaten.clTermin>();

            // Sorts the shared list in place with clDaten.TerminSort, so the display order follows
            // that comparison and other users of ListeTermine also see the sorted order.
            clDaten.ListeTermine.Sort(clDaten.TerminSort);

            // Both bounds start at today; "Tag" keeps them equal, "Woche" gives today through
            // today+6, "Monat" gives today through the day before the same day next month, and
            // "Monat1bis31" the first through the last day of the current month. "NichtBeendet"
            // and unknown values leave the bounds at today; unknown values also leave the labels
            // unchanged.
            DateTime tAb = DateTime.Now.Date;
            DateTime tBis = tAb;

            switch (TerminZeitraum)
            {
                case "Tag":
                    lblZusatzTermine.Text = "Heute ";
                    lblArtDerTermine.Text = String.Format("{0:ddd dd.MM.yyyy}", tAb);
                    break;
                case "Woche":
                    tBis = tAb.AddDays(6);
                    lblZusatzTermine.Text = "Woche ";
                    lblArtDerTermine.Text = String.Format("{0:ddd dd.MM}", tAb) + " - " + String.Format("{0:ddd dd.MM}", tBis);
                    break;
                case "Monat":
                    tBis = tAb.AddMonths(1).AddDays(-1);
                    lblZusatzTermine.Text = "Monat ";
                    lblArtDerTermine.Text = String.Format("{0:ddd dd.MM}", tAb) + " - " + String.Format("{0:ddd dd.MM}", tBis);
                    break;
                case "Monat1bis31":
                    tAb = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
                    tBis = clFunktionen.GetLetztenTagDesMonats(DateTime.Now);
                    lblZusatzTermine.Text = "Monat ";
                    lblArtDerTermine.Text = String.Format("{0:ddd dd.MM}", tAb) + " - " + String.Format("{0:ddd dd.MM}", tBis);
                    break;
                case "NichtBeendet":
                    lblZusatzTermine.Text = "Nicht beendete ";
                    lblArtDerTermine.Text = "Termine der letzten 30 Tage.";
                    break;
                default:
                    break;
            }

            foreach (clDaten.clTermin t in clDaten.ListeTermine)
            {
                bool bInListe = false;
                // The bounds are inclusive and compared on the date part only, so an appointment
                // late on tBis still counts. "NichtBeendet" admits every loaded appointment, and
                // an unknown TerminZeitraum admits none through this switch.
                switch (TerminZeitraum)
                {
                    case "Tag":
                        if (t.Datum.Date == tAb)
                        {
                            bInListe = true;
                        }
                        break;
                    case "Woche":
                        if (t.Datum.Date >= tAb)
                        {
                            if (t.Datum.Date <= tBis)
                            {
                                bInListe = true;
                            }
                        }
                        break;
                    case "Monat":
                        if (t.Datum.Date >= tAb)
                        {
                            if (t.Datum.Date <= tBis)
                            {
                                bInListe = true;
                            }
                        }
                        break;
                    case "Monat1bis31":
                        if (t.Datum.Date >= tAb)
                        {
                            if (t.Datum.Date <= tBis)
                            {
                                bInListe = true;
                            }
                        }
                        break;
                    case "NichtBeendet":
                        bInListe = true;
                        break;
                    default:
                        break;
                }
                // Appointments with status 1 or 2 are added whatever the period, so they appear in
                // every view, though still subject to the search text.
                if (t.Status == 1 || t.Status == 2)
                {
                    bInListe = true;
                }

                if (bInListe == true)
                {
                    // Empty or whitespace-only search text admits everything that passed the
                    // period test; otherwise a case-insensitive substring match in any one of the
                    // five customer, object or position fields is enough.
                    if (String.IsNullOrWhiteSpace(sSuche))
                    {
                        Liste.Add((clDaten.clTermin)t);
                    }
                    else
                    {
                        if (t.Kunde_nummer.IndexOf(sSuche, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            t.Kunde_bezeichnung.IndexOf(sSuche, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            t.Objekt_nummer.IndexOf(sSuche, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            t.Objekt_bezeichnung.IndexOf(sSuche, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            t.Pos_Bezeichnung.IndexOf(sSuche, StringComparison.OrdinalIgnoreCase) >= 0
                            )
                        {
                            Liste.Add((clDaten.clTermin)t);
                        }
                    }
                }
            }

            lvTermine.ItemsSource = Liste;
        }

        /// <summary>
        /// Only the CommandParameter matters here; DetailsAnzeigen ignores anything that is not a
        /// clTermin.
        /// </summary>
        public void Details_Clicked(object sender, EventArgs e)
        {
            ImageButton i = (ImageButton)sender;
            if (i == null)
            {
                return;
            }

            DetailsAnzeigen(i.CommandParameter);
        }

        /// <summary>
        /// Opens the list of further appointments only for a clTermin whose
        /// KundeObjektHatWeitereTermine is set; every other case returns without any feedback.
        /// </summary>
        public void WeitereTermine_Clicked(object sender, EventArgs e)
        {
            ImageButton i = (ImageButton)sender;
            if (i == null)
            {
                return;
            }

            clDaten.clTermin Termin = i.CommandParameter as clDaten.clTermin;
            if (Termin == null)
            {
                return;
            }
            if (!Termin.KundeObjektHatWeitereTermine)
            {
                return;
            }

            WeitereTermineZumKndObjAnzeigen(Termin);
        }

        void MenuItem_Info_Clicked(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
            {
                return;
            }

            DetailsAnzeigen(mi.CommandParameter);
        }

        /// <summary>
        /// async void, so the push is not awaited by the event handlers that call it; null and
        /// non-clTermin parameters are ignored.
        /// </summary>
        async void DetailsAnzeigen(object cm)
        {
            if (cm == null)
            {
                return;
            }
            clDaten.clTermin t = cm as clDaten.clTermin;
            if (t == null) return;

            PageObjektdetails page = new PageObjektdetails(t);
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Switches the view to unfinished appointments: all five calendar icons get their white
        /// variants, the frame and its labels get the highlighted colours, and
        /// TermineAusDerDatenbankLesen is called.
        /// </summary>
        private void NichtBeendet_Tapped(object sender, EventArgs e)
        {
            TerminZeitraum = "NichtBeendet";
            imgKalenderTag.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_01_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderWoche.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_07_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender31.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_31_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderMonat.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_M_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png", Assembly.GetExecutingAssembly());
            frameNichtBeendet.BackgroundColor = Color.White;
            lblNichtBeendet.TextColor = Color.FromHex("#263286");
            lblNichtBeendetAnzahl.TextColor = Color.FromHex("#263286");
            TermineAusDerDatenbankLesen();
        }

        private async void AbrufterminHinzufuegen()
        {
            PageAbruftermineHinzufuegen page = new PageAbruftermineHinzufuegen();
            // The Disappearing handler is what reacts to the sub page's result; the same
            // push-and-subscribe pattern is used for each sub page below.
            page.Disappearing += PageAbruftermineHinzufuegen_Disappearing;

            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Continues only while the top of this page's navigation stack is a
        /// PageAbruftermineHinzufuegen; if another page was pushed over it, Last is that page and
        /// nothing happens. The server read is awaited, so TermineAusDerDatenbankLesen starts only
        /// after it has finished.
        /// </summary>
        async void PageAbruftermineHinzufuegen_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is PageAbruftermineHinzufuegen == false)
            {
                return;
            }
            {
                PageAbruftermineHinzufuegen PageAbruftermine = sender as PageAbruftermineHinzufuegen;
                if (PageAbruftermine != null)
                {
                    if (PageAbruftermine.GetWurdeEinTerminHinzugefuegt() == true)
                    {
                        await TermineVomServerLesen(true);
                        TermineAusDerDatenbankLesen();
                    }
                }
            }
        }

        private async void ArbeitsscheinUebernehmen()
        {
            PageArbeitsscheinUebernehmen page = new PageArbeitsscheinUebernehmen();
            page.Disappearing += PageArbeitsscheinUebernehmen_Disappearing;

            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Same check and refresh order as for the booking page, triggered when a work order was
        /// taken over.
        /// </summary>
        async void PageArbeitsscheinUebernehmen_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is PageArbeitsscheinUebernehmen == false)
            {
                return;
            }
            {
                PageArbeitsscheinUebernehmen page = sender as PageArbeitsscheinUebernehmen;
                if (page != null)
                {
                    if (page.GetWurdeEinArbeitsscheinUebernommen() == true)
                    {
                        await TermineVomServerLesen(true);
                        TermineAusDerDatenbankLesen();
                    }
                }
            }
        }

        /// <summary>
        /// Passes only status 0 appointments from the list the user currently sees, which is
        /// already narrowed by period and search text, not the whole of ListeTermine.
        /// </summary>
        private async void TermineWeiterleiten()
        {
            List<clDaten.clTermin> Liste = new List<clDaten.clTermin>();

            foreach (clDaten.clTermin t in lvTermine.ItemsSource)
            {
                if (t.Status == 0)
                {
                    Liste.Add(t);
                }
            }

            PageTermineWeiterleiten page = new PageTermineWeiterleiten(Liste);
            page.Disappearing += PageTermineWeiterleiten_Disappearing;

            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Reloads from the server and then calls TermineAusDerDatenbankLesen, but only when the
        /// forwarding page reports that appointments were forwarded.
        /// </summary>
        async void PageTermineWeiterleiten_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is PageTermineWeiterleiten == false)
            {
                return;
            }
            {
                PageTermineWeiterleiten page = sender as PageTermineWeiterleiten;
                if (page != null)
                {
                    if (page.GetWurdenTermineWeitergeleitet() == true)
                    {
                        await TermineVomServerLesen(true);
                        TermineAusDerDatenbankLesen();
                    }
                }
            }
        }

        /// <summary>
        /// Like forwarding: only status 0 rows of the visible list are offered for release.
        /// </summary>
        private async void TermineFreigeben()
        {
            List<clDaten.clTermin> Liste = new List<clDaten.clTermin>();

            foreach (clDaten.clTermin t in lvTermine.ItemsSource)
            {
                if (t.Status == 0)
                {
                    Liste.Add(t);
                }
            }

            PageTermineFreigeben page = new PageTermineFreigeben(Liste);
            page.Disappearing += PageTermineFreigeben_Disappearing;

            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Refreshes after the release page closes, and only if it reports that appointments were
        /// released.
        /// </summary>
        async void PageTermineFreigeben_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is PageTermineFreigeben == false)
            {
                return;
            }
            {
                PageTermineFreigeben page = sender as PageTermineFreigeben;
                if (page != null)
                {
                    if (page.GetWurdenTermineFreigegeben() == true)
                    {
                        await TermineVomServerLesen(true);
                        TermineAusDerDatenbankLesen();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a map of the visible appointments. The start point falls back in order: own
        /// location, the first pair with positive coordinates, the first row of the local firma
        /// table, then a fixed pair. The location is requested only when both stored coordinates
        /// are 0, but the later own-location warning already fires when either one is 0.
        /// </summary>
        private async void Kartenuebersicht()
        {
            if (App.Standort_latitude == 0 && App.Standort_longitude == 0)
            {
                await StandortAbfragenAsync();
            }

            List<clDaten.clKundeObjekt> Liste = new List<clDaten.clKundeObjekt>();

            // Termine, Kunden + Objekte sammeln
            foreach (clDaten.clTermin t in lvTermine.ItemsSource)
            {
                // Deduplicates on the Kunde_id/Objekt_id pair, so three appointments at the same
                // object give one entry, filled from the first of them in list order.
                if (!Liste.Exists(x => x.Kunde_id == t.Kunde_id && x.Objekt_id == t.Objekt_id))
                {
                    Liste.Add(new clDaten.clKundeObjekt
                    {
                        Kunde_id = t.Kunde_id,
                        Kunde_nummer = t.Kunde_nummer,
                        Kunde_bezeichnung = t.Kunde_bezeichnung,
                        Kunde_adresse = t.Kunde_adresse,
                        Kunde_latitude = t.Kunde_latitude,
                        Kunde_longitude = t.Kunde_longitude,
                        Objekt_id = t.Objekt_id,
                        Objekt_nummer = t.Objekt_nummer,
                        Objekt_bezeichnung = t.Objekt_bezeichnung,
                        Objekt_adresse = t.Objekt_adresse,
                        Objekt_latitude = t.Objekt_latitude,
                        Objekt_longitude = t.Objekt_longitude,
                        Entfernung = t.EntfernungAlsString,
                        mobas_email = t.mobas_email
                    });
                }
            }

            double Start_longitude = App.Standort_longitude;
            double Start_latitude = App.Standort_latitude;

            // Counts entries whose Latitude and Longitude are both 0; an entry with only one of
            // them 0 is not counted here but still gets no pin, because pins need both values
            // positive.
            int iZaehler = Liste.Count(x => x.Latitude == 0 && x.Longitude == 0);
            {
                if (iZaehler > 0)
                {
                    await DisplayAlert("Ohne Koordinaten", "Es gibt " + iZaehler.ToString() + " Adressen ohne Koordinaten.", "OK");
                }
            }

            if (App.Standort_latitude == 0 || App.Standort_longitude == 0)
            {
                await DisplayAlert("Ohne Standort", "Der eigene Standort konnte nicht ermittelt werden.", "OK");
                foreach (clDaten.clKundeObjekt k in Liste)
                {
                    // Only strictly positive values qualify, so negative coordinates are treated
                    // like missing ones here and when pins are placed.
                    if (k.Longitude > 0 && k.Latitude > 0)
                    {
                        Start_longitude = k.Longitude;
                        Start_latitude = k.Latitude;
                        break;
                    }
                }
            }

            if (Start_latitude == 0 || Start_longitude == 0)
            {
                await DisplayAlert("Ohne Koordinaten", "Es wurden keine Koordinaten gefunden.", "OK");
                try
                {
                    // An empty result makes firmaList[0] throw; that exception and any query
                    // failure are swallowed, leaving the zeros for the fixed fallback below.
                    List<Firma> firmaList = _connection.Query<Firma>("select latitude,longitude from firma LIMIT 1");
                    if (firmaList != null)
                    {
                        Start_latitude = firmaList[0].Latitude;
                        Start_longitude = firmaList[0].Longitude;
                    }
                }
                catch
                {
                }
                if (Start_latitude == 0 || Start_longitude == 0)
                {
                    // Fixed start point used when every other source gave a zero coordinate.
                    Start_latitude = 51.2192837517419;
                    Start_longitude = 6.945823375;
                }
            }

            PageMap page = new PageMap(true); // zeigt immer die Standort position an!
            page.Title = "Karten-/Terminübersicht";
            page.SetStartpunkt(Start_longitude, Start_latitude, 12);

            // In this case the start point is the own location itself (neither fallback branch
            // ran), so the red pin marks the device position.
            if (App.Standort_latitude > 0 && App.Standort_longitude > 0)
            {
                page.AddPinMarker(Start_longitude, Start_latitude, "Standort", PageMap.enMapPin.MapPinRed, new Mapsui.Styles.Brush(Mapsui.Styles.Color.Red), Mapsui.Styles.Color.White, null);
            }

            foreach (clDaten.clKundeObjekt k in Liste)
            {
                if (k.Longitude > 0 && k.Latitude > 0)
                {
                    // Each blue pin carries its clKundeObjekt as tag;
                    // Kartenuebersicht_Disappearing reads it back after the map closes.
                    page.AddPinMarker(k.Longitude, k.Latitude, k.Bezeichnung, PageMap.enMapPin.MapPinBlue, new Mapsui.Styles.Brush(Mapsui.Styles.Color.Blue), Mapsui.Styles.Color.White, k);
                }
            }

            page.Disappearing += Kartenuebersicht_Disappearing;

            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// After the user confirms on the map, the name of the last tapped customer/object goes
        /// into the search bar. Setting the text raises TextChanged, which refills the list through
        /// SearchBar_TextChanged; the own-location pin has a null tag and is ignored.
        /// </summary>
        private void Kartenuebersicht_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is PageMap == false)
            {
                return;
            }
            {
                PageMap Karte = sender as PageMap;
                if (Karte != null)
                {
                    if (Karte.WurdeUebernehmenGeklickt == true)
                    {
                        PageMap.clTag pmTag = Karte.GetLastTag();
                        {
                            if (pmTag != null)
                            {
                                if (pmTag.Tag is clDaten.clKundeObjekt)
                                {
                                    sbSuche.Text = (pmTag.Tag as clDaten.clKundeObjekt).Bezeichnung;
                                }
                            }
                        }
                    }
                }
            }
        }

        private async void Arbeitszeit_Clicked(object sender, EventArgs e)
        {
            PageArbeitszeiten arbeitszeiten = new PageArbeitszeiten();
            arbeitszeiten.Disappearing += Arbeitszeit_Disappearing;
            await Navigation.PushAsync(arbeitszeiten);
        }

        /// <summary>
        /// The icon is updated from the local table first, then the work times are sent; the send
        /// is awaited, but nothing waits for this async void handler.
        /// </summary>
        private async void Arbeitszeit_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is PageArbeitszeiten == false)
            {
                return;
            }

            CheckArbeitszeitImage();
            await clSenden.ArbeitszeitenSenden();
        }

        /// <summary>
        /// Returns all rows of the given calendar day whose geloescht_kz is 0; the date and flag
        /// are bound as query parameters.
        /// </summary>
        List<Arbeitszeiten> GetUhrzeiten(DateTime Datum)
        {
            // Heutige Arbeitszeiten rausfinden
            return _connection.Query<Arbeitszeiten>("select * from Arbeitszeiten where Datum=? and geloescht_kz=?",
                Datum.Date, 0);
        }

        /// <summary>
        /// kz 1 and 2 test begin and end, 3 to 8 the begin/end pairs of p1, p2 and p3; a field
        /// counts as present when it is later than DateTime.MinValue, and any other kz returns
        /// false.
        /// </summary>
        bool IstUhrzeitVorhanden(Arbeitszeiten t, int kz)
        {
            switch (kz)
            {
                case 1:
                    if (t.beginn_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 2:
                    if (t.ende_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 3:
                    if (t.p1_beginn_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 4:
                    if (t.p1_ende_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 5:
                    if (t.p2_beginn_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 6:
                    if (t.p2_ende_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 7:
                    if (t.p3_beginn_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
                case 8:
                    if (t.p3_ende_uhrzeit > DateTime.MinValue)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless App_Arbeitszeit is set. Only the first of today's rows is checked: a
        /// set end gives termin_offen, otherwise a set begin gives termin_gestartet, and otherwise,
        /// or with no row at all, termin_beendet.
        /// </summary>
        void CheckArbeitszeitImage()
        {
            if (clDaten.App_Arbeitszeit == false)
            {
                return;
            }

            List<Arbeitszeiten> liste = GetUhrzeiten(DateTime.Now);
            if (liste.Count > 0)
            {
                if (IstUhrzeitVorhanden(liste[0], 2) == true)
                {
                    btnArbeitszeit.Source = ImageSource.FromResource("ZENLEVIA.Images.termin_offen_weiss.png", Assembly.GetExecutingAssembly());
                    return;
                }
                if (IstUhrzeitVorhanden(liste[0], 1) == true)
                {
                    btnArbeitszeit.Source = ImageSource.FromResource("ZENLEVIA.Images.termin_gestartet_weiss.png", Assembly.GetExecutingAssembly());
                    return;
                }
                btnArbeitszeit.Source = ImageSource.FromResource("ZENLEVIA.Images.termin_beendet_weiss.png", Assembly.GetExecutingAssembly());
                return;
            }
            btnArbeitszeit.Source = ImageSource.FromResource("ZENLEVIA.Images.termin_beendet_weiss.png", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Wrapper without a result, so the location query can be posted to the main thread as a
        /// plain action.
        /// </summary>
        private async void StandortAbfragen()
        {
            await StandortAbfragenAsync();
        }

        /// <summary>
        /// Off the main thread it re-posts itself and returns false at once, before any location is
        /// known. A denied permission returns false and leaves the stored coordinates unchanged,
        /// while an exception from the permission request is swallowed and the query goes ahead.
        /// </summary>
        private async Task<bool> StandortAbfragenAsync()
        {
            if (MainThread.IsMainThread == false)
            {
                MainThread.BeginInvokeOnMainThread(() => this.StandortAbfragen());
                return false;
            }

            try
            {
                var location = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.LocationPermission>();
                if (location != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    return false;
                }
            }
            catch
            {
            }

            // Item1 values 1 and 2 store Item2 as latitude and Item3 as longitude; any other value
            // resets both to 0, which later code treats as no location. Item5, when not empty, is
            // shown as a note.
            Tuple<int, double, double, double, string> ret = await clGEO.GetKoordinatenAsync();
            if (ret.Item1 == 1 || ret.Item1 == 2)
            {
                App.Standort_latitude = ret.Item2;
                App.Standort_longitude = ret.Item3;
            }
            else
            {
                App.Standort_latitude = 0;
                App.Standort_longitude = 0;
            }

            // Die Terminliste aktualisieren
            try
            {
                // Resets the distance of each displayed appointment to 0; if ItemsSource is not an
                // ObservableCollection the as-cast yields null, and the resulting exception is
                // swallowed by the empty catch.
                foreach (clDaten.clTermin t in lvTermine.ItemsSource as ObservableCollection<clDaten.clTermin>)
                {
                    t.Entfernung = 0;
                }
            }
            catch
            {
            }

            if (String.IsNullOrEmpty(ret.Item5) == false)
            {
                await DisplayAlert("Hinweis", ret.Item5, "OK");
            }

            // Returns true whenever it got this far, even when the coordinates were reset to 0.
            return true;
        }
    }
}
