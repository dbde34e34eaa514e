/*
 * Shows the technician's appointment list and keeps it in step with the server and the local
 * SQLite store. A 10-second timer reads GPS when it is enabled. It also pulls server data when a
 * push arrived or every ten minutes, and sends open data at most once a minute.
 * TermineAusDerDatenbankLesen is the central step: it reads the rows for the chosen period, merges
 * them into the shared clDaten.ListeTermine and refreshes the list view. Menu choices, period
 * buttons and the Disappearing handlers of pushed pages all route back into that method or into
 * TerminlisteFuellen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using OneSignalSDK.Xamarin;
using Xamarin.Essentials;
using MainThread = Xamarin.Essentials.MainThread;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTerminuebersicht : ContentPage
    {
        private App app;
        /// <summary>
        /// Timestamps of the last receive, send and location read; DateTime.MinValue stands for
        /// "not yet", which makes the timer act on its first tick.
        /// </summary>
        DateTime ZuletztDatenEmpfangen = DateTime.MinValue;
        DateTime ZuletztDatenGesendet = DateTime.MinValue;
        DateTime ZuletztStandortGelesen = DateTime.MinValue;
        private SQLiteConnection _connection;
        /// <summary>
        /// Set after the first full load in OnAppearing, so returning from a pushed page does not
        /// reload everything; the Disappearing handlers refresh instead.
        /// </summary>
        private bool TermineBereitsGeladen = false;
        private bool doSearchBarEvent = true;
        /// <summary>
        /// Selects the date filter in TermineAusDerDatenbankLesen: "Tag", "Woche", "Monat",
        /// "Monat1bis31" or "NichtBeendet".
        /// </summary>
        private string TerminZeitraum = "Tag";
        public PageTerminuebersicht()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            app = Application.Current as App;

            // One synchronous connection is used for every query and update on this page.
            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

            // The callback returns true, so the timer repeats every 10 seconds for as long as the
            // app runs; the intervals below are therefore checked at 10-second granularity.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (App.GpsButtonAn)
                {
                    // The location is read at most once per 60 seconds. For example, with the last
                    // read at 12:00:00, ticks at 12:00:50 skip and the tick at 12:01:00 or later
                    // reads again.
                    if (ZuletztStandortGelesen == DateTime.MinValue || new TimeSpan(DateTime.Now.Ticks - ZuletztStandortGelesen.Ticks).TotalSeconds > 60)
                    {
                        StandortAbfragen();
                        ZuletztStandortGelesen = DateTime.Now;
                    }
                }

                // The network work runs off the UI thread so the timer callback returns at once;
                // DatenEmpfangen hops back to the main thread by itself.
                Task.Run(async () =>
                {
                    // A receive is due when a push message was flagged, on the first tick, or when
                    // more than 10 minutes have passed since ZuletztDatenEmpfangen.
                    if (App.NeuePushNachrichten
                    || ZuletztDatenEmpfangen == DateTime.MinValue || new TimeSpan(DateTime.Now.Ticks - ZuletztDatenEmpfangen.Ticks).TotalMinutes > 10)
                    {
                        DatenEmpfangen();
                    }

                    // Offline forms and working times are sent together, and the timestamp is set
                    // only after both awaits complete; an exception in either leaves it unchanged,
                    // so the next tick tries again.
                    if (ZuletztDatenGesendet == DateTime.MinValue || new TimeSpan(DateTime.Now.Ticks - ZuletztDatenGesendet.Ticks).TotalSeconds > 60)
                    {
                        await clSenden.OffeneDatenSenden();
                        await clSenden.ArbeitszeitenSenden();
                        ZuletztDatenGesendet = DateTime.Now;
                    }
                });

                return true;
            });
        }

        /// <summary>
        /// Fetches server data and rebuilds the list, but only while this page is the visible top
        /// of the navigation stack.
        /// </summary>
        private async void DatenEmpfangen()
        {
            // When called from the background task, the method re-queues itself on the main thread
            // and returns; the second call then passes this check and does the work there, since
            // it touches Navigation and UI.
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DatenEmpfangen();
                });
                return;
            }

            if (Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack.Last() is PageTerminuebersicht)
            {
                // Open data is sent before reading so that local changes reach the server first;
                // setting ZuletztDatenGesendet also postpones the timer's own send by 60 seconds.
                await clSenden.OffeneDatenSenden();
                ZuletztDatenGesendet = DateTime.Now;

                await TermineVomServerLesen(false);
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the OneSignal notifications in the tray are cleared once their
                    // data has been fetched.
                    OneSignal.Default.ClearOneSignalNotifications();
                }
                TermineAusDerDatenbankLesen();
            }
        }

        /// <summary>
        /// Opens the other appointments of the same customer/object in info mode with every status;
        /// the list is redrawn when that page closes.
        /// </summary>
        private async void WeitereTermineZumKndObjAnzeigen(clDaten.clTermin t)
        {
            Page termineauswahl = new PageTerminauswahlZumKndObj(t, PageTerminauswahlZumKndObj.enMode.Info, PageTerminauswahlZumKndObj.enStatus.Alle, true);
            termineauswahl.Disappearing += PageTerminauswahlZumKndObj_Disappearing;
            await Navigation.PushAsync(termineauswahl);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs only once per page instance. It warns about signed offline forms that are still
            // unsent, then loads from the server and builds the list.
            if (!TermineBereitsGeladen)
            {
                CheckArbeitszeitImage();
                List<Termin> OfflineTermine = _connection.Query<Termin>($"select * from Termin where offlineunterschrieben=? and offlineversendet=?", true, false);
                if (OfflineTermine.Count > 0)
                {
                    // Singular and plural messages; for example, 3 stored rows give "Es gibt noch
                    // 3 nicht versendete…".
                    if (OfflineTermine.Count == 1)
                    {
                        await DisplayAlert("Hinweis", "Es gibt noch einen nicht versendeten, unterschriebenen Offlineformular im Speicher!", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Hinweis", "Es gibt noch " + OfflineTermine.Count.ToString() + " nicht versendete, unterschriebene Offlineformulare im Speicher!", "OK");
                    }
                }
                await TermineVomServerLesen(true);
                TermineAusDerDatenbankLesen();
                TermineBereitsGeladen = true;
            }
        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Menu_Clicked(object sender, EventArgs e)
        {
            Page Menu = new PageMenu(PageMenu.enWoher.Uebersicht);
            Menu.Disappearing += Menu_Disappearing;
            await Navigation.PushAsync(Menu);
        }

        /// <summary>
        /// PageMenu records which entry was tapped, and the action runs here after the menu page
        /// has gone. An empty or unknown text matches no case and does nothing.
        /// </summary>
        private async void Menu_Disappearing(object sender, EventArgs e)
        {
            switch ((sender as PageMenu).GetOnClickText())
            {
                case "Mitarbeiter":
                    await Navigation.PushAsync(new PagePersonalUebersicht());
                    break;
                case "TermineAbrufen":
                    await TermineVomServerLesen(true);
                    TermineAusDerDatenbankLesen();
                    break;
                case "InfoSenden":
                    await Navigation.PushAsync(new PageBemerkung());
                    break;
                case "Antworten":
                    await Navigation.PushAsync(new PageRueckmeldungen());
                    break;
                case "Abruftermine":
                    AbrufterminHinzufuegen();
                    break;
                case "ArbeitsscheinUebernehmen":
                    ArbeitsscheinUebernehmen();
                    break;
                case "TermineWeiterleiten":
                    TermineWeiterleiten();
                    break;
                case "TermineFreigeben":
                    TermineFreigeben();
                    break;
                case "Kartenuebersicht":
                    Kartenuebersicht();
                    break;
                case "Urlaubsantrag":
                    await Navigation.PushAsync(new PageUrlaub());
                    break;
                case "Krankheit":
                    await Navigation.PushAsync(new PageFehlzeit());
                    break;
                case "ProtokollUrlaubKrank":
                    await Navigation.PushAsync(new PageAppInfoProtokoll());
                    break;

            }
        }

        /// <summary>
        /// Shows the overlay with the given text; HideLoading hides it and stops the spinner but
        /// leaves the text in place.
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
        /// Checks for network access and a confirmation, then goes through the appointments
        /// currently in the list view. Only those with Status 3 are handled, and already-sent
        /// offline forms are skipped.
        /// </summary>
        private async void btnOffeneDatenSenden_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return;
            }
            if (!await DisplayAlert("Hinweis", "Wollen Sie alle beendeten Termine zur Übermittlung prüfen und senden?\nDies kann einen Moment in Anspruch nehmen.", "JA", "NEIN"))
            {
                return;
            }
            ShowLoading("Die offenen Daten werden verarbeitet...");

            try
            {
                // Only items bound to lvTermine are processed, so the selected period decides
                // which finished appointments are sent.
                foreach (clDaten.clTermin termin in lvTermine.ItemsSource)
                {
                    if (termin.Status == 3)
                    {
                        if (termin.OfflineUnterschrieben && !termin.OfflineVersendet)
                        {
                            // The offline form is built, then the flag is set both on the in-memory
                            // item and on the stored row, so it is not sent again. The row lookup
                            // expects a match for Ablist_id plus Tourenplan_id; an empty result throws
                            // at ofTermin[0], and the catch below reports it.
                            OfflineASErstellen(termin);
                            termin.OfflineVersendet = true;
                            List<Termin> ofTermin = _connection.Query<Termin>($"select * from Termin where Ablist_id=? and Tourenplan_id=?", termin.Ablist_id, termin.Tourenplan_id);
                            ofTermin[0].OfflineVersendet = true;
                            _connection.Update(ofTermin[0]);
                            await clDaten.TerminAenderungenPruefenAsync(termin);
                        }
                        else if (!termin.OfflineVersendet)
                        {
                            // Finished appointments without an offline form go straight to the
                            // change check.
                            await clDaten.TerminAenderungenPruefenAsync(termin);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HideLoading();
                await DisplayAlert("Fehler", ex.Message, "OK");
                return;
            }
            HideLoading();
            await DisplayAlert("Hinweis", "Die Übermittlung war erfolgreich.", "OK");
        }

        /// <summary>
        /// Rebuilds the staff list, loads the appointments of the period in TerminZeitraum from
        /// SQLite and merges them into clDaten.ListeTermine. It then updates the unfinished counter
        /// and redraws the list.
        /// </summary>
        private void TermineAusDerDatenbankLesen()
        {
            // The shared staff list is emptied and refilled from the Personal table on every call.
            clDaten.ListePersonal.Clear();
            List<clDaten.clTermin> alleTermine = new List<clDaten.clTermin>();

            List<Personal> personaldaten = _connection.Query<Personal>($"select * from Personal");
            foreach (Personal p in personaldaten)
            {
                clDaten.ListePersonal.Add(new clDaten.clPersonal(p));
            }

            DateTime Datum1 = DateTime.Now.Date;
            DateTime Datum2 = Datum1;

            List<Termin> daten = null;
            switch (TerminZeitraum)
            {
                // "Tag" and "Woche" both load today plus six days. For example, a run on the 10th
                // covers the 10th to the 16th inclusive.
                case "Tag":
                case "Woche":
                    Datum2 = Datum1.AddDays(6);
                    daten = _connection.Query<Termin>($"select * from Termin where datum>=? and datum<=?", Datum1.Date, Datum2.Date);
                    break;
                case "Monat":
                    // From today to one day short of the same day next month; on 15 January this
                    // gives 15 January to 14 February.
                    Datum2 = Datum1.AddMonths(1).AddDays(-1);
                    daten = _connection.Query<Termin>($"select * from Termin where datum>=? and datum<=?", Datum1.Date, Datum2.Date);
                    break;
                case "Monat1bis31":
                    Datum1 = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
                    Datum2 = clFunktionen.GetLetztenTagDesMonats(DateTime.Now);
                    daten = _connection.Query<Termin>($"select * from Termin where datum>=? and datum<=?", Datum1.Date, Datum2.Date);
                    break;
                case "NichtBeendet":
                    // Unfinished appointments (Status not 3) from one month ago up to yesterday;
                    // today is excluded by the strict "<".
                    daten = _connection.Query<Termin>($"select * from Termin where datum>=? and datum<? and Status<>3", DateTime.Now.AddMonths(-1).Date, DateTime.Now.Date);
                    break;
            }
            foreach (Termin d in daten)
            {
                clDaten.clTermin t = new clDaten.clTermin(d);

                List<TerminMitarbeiter> tm = _connection.Query<TerminMitarbeiter>($"select * from TerminMitarbeiter where Ablist_id=?", d.Ablist_id);
                // A Personal_id can appear in several TerminMitarbeiter rows for one Ablist_id;
                // istZugefuegt stays true only for ids not yet in t.Mitarbeiter, so each employee
                // is added once.
                foreach (TerminMitarbeiter clMit in tm)
                {
                    // Wenn es noch nicht diesen Mitarbeiter gibt dann hinzufügen.
                    bool istZugefuegt = true;
                    foreach (clDaten.clMitarbeiter clMit_schon_da in t.Mitarbeiter)
                    {
                        if (clMit_schon_da.Personal.Personal_id == clMit.Personal_id)
                        {
                            istZugefuegt = false;
                            break;
                        }
                    }
                    if (istZugefuegt)
                    {
                        t.Mitarbeiter.Add(new clDaten.clMitarbeiter(clMit));
                    }
                }

                if (t.OfflineUnterschrieben)
                {
                    //Wenn es die Unterschrift für Offline-Termin Vorhanden nochmal aktualsieren
                    List<TerminFotos> tf = _connection.Query<TerminFotos>($"select * from TerminFotos where Ablist_id=? and Art=1 order by Id", t.Ablist_id);
                    if (tf.Count > 0 && !String.IsNullOrEmpty(tf[0].FotoAlsBase64))
                    {
                        t.FormularIniString = tf[0].FotoAlsBase64;
                    }
                }


                alleTermine.Add(t);
            }

            // On the first load the list is filled directly; afterwards existing entries are
            // updated in place and new ones appended, so objects already held in ListeTermine stay
            // the same instances.
            if (clDaten.ListeTermine.Count == 0)
            {
                clDaten.ListeTermine.AddRange(alleTermine);

            }
            else
            {
                foreach (clDaten.clTermin TerminNeu in alleTermine)
                {
                    // A match needs the same Ablist_id and Tourenplan_id; a changed date is
                    // copied onto the kept entry below.
                    clDaten.clTermin TerminAlt = clDaten.ListeTermine.Find(x => x.Ablist_id == TerminNeu.Ablist_id && x.Tourenplan_id == TerminNeu.Tourenplan_id);
                    if (TerminAlt == null)
                    {
                        clDaten.ListeTermine.Add(TerminNeu);
                    }
                    else
                    {
                        TerminAlt.Position_id = TerminNeu.Position_id;
                        TerminAlt.Status = TerminNeu.Status;
                        TerminAlt.AnAbmeldungen = TerminNeu.AnAbmeldungen;
                        TerminAlt.Kunde_id = TerminNeu.Kunde_id;
                        TerminAlt.Kunde_nummer = TerminNeu.Kunde_nummer;
                        TerminAlt.Kunde_bezeichnung = TerminNeu.Kunde_bezeichnung;
                        TerminAlt.Kunde_adresse = TerminNeu.Kunde_adresse;
                        TerminAlt.Kunde_latitude = TerminNeu.Kunde_latitude;
                        TerminAlt.Kunde_longitude = TerminNeu.Kunde_longitude;
                        TerminAlt.Objekt_id = TerminNeu.Objekt_id;
                        TerminAlt.Objekt_nummer = TerminNeu.Objekt_nummer;
                        TerminAlt.Objekt_bezeichnung = TerminNeu.Objekt_bezeichnung;
                        TerminAlt.Objekt_adresse = TerminNeu.Objekt_adresse;
                        TerminAlt.Objekt_latitude = TerminNeu.Objekt_latitude;
                        TerminAlt.Objekt_longitude = TerminNeu.Objekt_longitude;
                        TerminAlt.Kostenstelle_id = TerminNeu.Kostenstelle_id;
                        TerminAlt.Kostenstelle_bez = TerminNeu.Kostenstelle_bez;
                        TerminAlt.Personal_id = TerminNeu.Personal_id;
                        TerminAlt.Personal_bezeichnung = TerminNeu.Personal_bezeichnung;
                        TerminAlt.Team_id = TerminNeu.Team_id;
                        TerminAlt.Team_bezeichnung = TerminNeu.Team_bezeichnung;
                        TerminAlt.mobas_email = TerminNeu.mobas_email;

                        TerminAlt.Datum = TerminNeu.Datum;
                        TerminAlt.Uhrzeit = TerminNeu.Uhrzeit;
                        TerminAlt.Stunden = TerminNeu.Stunden;
                        TerminAlt.Pos_Bezeichnung = TerminNeu.Pos_Bezeichnung;
                        TerminAlt.Pos_Metafile = TerminNeu.Pos_Metafile;

                        TerminAlt.Dlg_Bezeichnung = TerminNeu.Dlg_Bezeichnung;

                        TerminAlt.nt_id = TerminNeu.nt_id;
                        TerminAlt.nt_termin = TerminNeu.nt_termin;
                        TerminAlt.nt_uhrzeit = TerminNeu.nt_uhrzeit;
                        // Employees are copied only when the kept entry's status is not 0; entries
                        // with status 0 keep their current employee list.
                        if (TerminAlt.Status != 0)
                        {
                            TerminAlt.Mitarbeiter = TerminNeu.Mitarbeiter;

                        }
                        TerminAlt.Kommentar = TerminNeu.Kommentar;
                        TerminAlt.BemerkungFuerASApp = TerminNeu.BemerkungFuerASApp;

                        TerminAlt.Akkord_id = TerminNeu.Akkord_id;
                        TerminAlt.Akkord_von = TerminNeu.Akkord_von;
                        TerminAlt.Akkord_art = TerminNeu.Akkord_art;
                        TerminAlt.Akkord_wert = TerminNeu.Akkord_wert;

                        TerminAlt.OfflineUnterschrieben = TerminNeu.OfflineUnterschrieben;
                        TerminAlt.OfflineVersendet = TerminNeu.OfflineVersendet;

                        // The signed form data is taken over only while the offline form is still
                        // unsent.
                        if (TerminAlt.OfflineUnterschrieben && !TerminAlt.OfflineVersendet)
                        {
                            //Wenn es die Unterschrift für Offline-Termin Vorhanden nochmal aktualsieren
                            TerminAlt.FormularIniString = TerminNeu.FormularIniString;
                        }

                    }
                }
                // Entries not found in the new query result are removed. The loop runs backwards
                // so RemoveAt does not shift indices that are still to be visited; switching from
                // "Monat" to "Tag", for example, drops the later days.
                for (int i = clDaten.ListeTermine.Count - 1; i >= 0; i--)
                {
                    if (!alleTermine.Exists(x => x.Ablist_id == clDaten.ListeTermine[i].Ablist_id && x.Tourenplan_id == clDaten.ListeTermine[i].Tourenplan_id))
                    {
                        clDaten.ListeTermine.RemoveAt(i);
                    }
                }

            }

            // Computed after the merge, so the flag reflects the whole current list.
            foreach (clDaten.clTermin t in clDaten.ListeTermine)
            {
                t.KundeObjektHatWeitereTermine = clDaten.GibtEsMehrereTermineZumKundenObjekt(t);
            }

            // The counter uses the same filter as "NichtBeendet", whatever period is selected.
            int Anzahl = _connection.ExecuteScalar<int>("SELECT count(*) from Termin where datum>=? and datum<? and Status<>3", DateTime.Now.AddMonths(-1).Date, DateTime.Now.Date);
            lblNichtBeendetAnzahl.FormattedText = Anzahl.ToString();

            TerminlisteFuellen();
        }


        /// <summary>
        /// Redraws the list after an appointment page closes, but only when the top of the stack is
        /// a PageTermin at that moment; otherwise nothing is refreshed.
        /// </summary>
        private void Termine_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageTermin))
            {
                return;
            }
            TerminlisteFuellen();
        }

        /// <summary>
        /// Same guard as Termine_Disappearing, for the page listing appointments of one
        /// customer/object.
        /// </summary>
        private void PageTerminauswahlZumKndObj_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageTerminauswahlZumKndObj))
            {
                return;
            }
            TerminlisteFuellen();
        }

        private void Kalender_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageTerminkalender))
            {
                return;
            }

            // The list is rebuilt from the database only when the calendar reports that an
            // appointment was moved.
            if ((sender as PageTerminkalender).WurdeDerTerminVerschoben())
            {
                TermineAusDerDatenbankLesen();
            }
        }

        private async void LvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on anything other than a clTermin are ignored.
            if (!(e.Item is clDaten.clTermin TappedTermin))
            {
                return;
            }
            Page termin = new PageTermin(TappedTermin);
            termin.Disappearing += Termine_Disappearing;
            await Navigation.PushAsync(termin);
        }

        private void MenuItemInfo_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Switches to the day view: highlights the day icon, shows the send button (only this view
        /// does), resets the "not finished" frame colours and rebuilds from the database without
        /// contacting the server.
        /// </summary>
        private void Tag_Clicked(object sender, EventArgs e)
        {
            TerminZeitraum = "Tag";
            imgKalenderTag.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_01_blau.png", Assembly.GetExecutingAssembly());
            imgKalenderWoche.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_07_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender31.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_31_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderMonat.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_M_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png", Assembly.GetExecutingAssembly());
            btnOffeneDatenSenden.IsVisible = true;

            frameNichtBeendet.BackgroundColor = Xamarin.Forms.Color.FromHex("#5965A4");
            lblNichtBeendet.TextColor = Xamarin.Forms.Color.White;
            lblNichtBeendetAnzahl.TextColor = Xamarin.Forms.Color.White;
            TermineAusDerDatenbankLesen();
        }

        /// <summary>
        /// Week view: same as the day view, but the send button is hidden.
        /// </summary>
        private void Woche_Clicked(object sender, EventArgs e)
        {
            TerminZeitraum = "Woche";
            imgKalenderTag.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_01_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderWoche.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_07_blau.png", Assembly.GetExecutingAssembly());
            imgKalender31.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_31_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderMonat.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_M_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png", Assembly.GetExecutingAssembly());
            btnOffeneDatenSenden.IsVisible = false;

            frameNichtBeendet.BackgroundColor = Xamarin.Forms.Color.FromHex("#5965A4");
            lblNichtBeendet.TextColor = Xamarin.Forms.Color.White;
            lblNichtBeendetAnzahl.TextColor = Xamarin.Forms.Color.White;
            TermineAusDerDatenbankLesen();
        }

        /// <summary>
        /// Unlike day and week, the month views fetch from the server before rebuilding from the
        /// database.
        /// </summary>
        private async void Monat_Clicked(object sender, EventArgs e)
        {
            TerminZeitraum = "Monat";
            imgKalenderTag.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_01_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderWoche.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_07_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender31.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_31_blau.png", Assembly.GetExecutingAssembly());
            imgKalenderMonat.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_M_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png", Assembly.GetExecutingAssembly());
            btnOffeneDatenSenden.IsVisible = false;

            frameNichtBeendet.BackgroundColor = Xamarin.Forms.Color.FromHex("#5965A4");
            lblNichtBeendet.TextColor = Xamarin.Forms.Color.White;
            lblNichtBeendetAnzahl.TextColor = Xamarin.Forms.Color.White;
            await TermineVomServerLesen(true);
            TermineAusDerDatenbankLesen();
        }

        private async void Monat1bis31_Clicked(object sender, EventArgs e)
        {
            TerminZeitraum = "Monat1bis31";
            imgKalenderTag.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_01_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderWoche.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_07_weiss.png", Assembly.GetExecutingAssembly());
            imgKalender31.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_31_weiss.png", Assembly.GetExecutingAssembly());
            imgKalenderMonat.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_M_blau.png", Assembly.GetExecutingAssembly());
            imgKalender.Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png", Assembly.GetExecutingAssembly());
            btnOffeneDatenSenden.IsVisible = false;

            frameNichtBeendet.BackgroundColor = Xamarin.Forms.Color.FromHex("#5965A4");
            lblNichtBeendet.TextColor = Xamarin.Forms.Color.White;
            lblNichtBeendetAnzahl.TextColor = Xamarin.Forms.Color.White;
            await TermineVomServerLesen(true);
            TermineAusDerDatenbankLesen();
        }

        private async void Kalender_Clicked(object sender, EventArgs e)
        {
            // The calendar is opened with null, and Kalender_Disappearing decides afterwards
            // whether a reload is needed.
            Page kalender = new PageTerminkalender(null);
            kalender.Disappearing += Kalender_Disappearing;
            await Navigation.PushAsync(kalender);
        }

        /// <summary>
        /// Toggles the global GPS flag that the timer checks, and swaps the icon to match.
        /// </summary>
        private async void Gps_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (App.GpsButtonAn)
                {
                    App.GpsButtonAn = false;
                    btnGps.Source = ImageSource.FromResource("ZENLEVIA.Images.GpsAus_weiss.png", Assembly.GetExecutingAssembly());
                    // With GPS off, every listed appointment gets Entfernung -3. This cast expects
                    // ItemsSource to be an ObservableCollection of clTermin.
                    foreach (clDaten.clTermin Termin in lvTermine.ItemsSource as ObservableCollection<clDaten.clTermin>)
                    {
                        Termin.Entfernung = -3;
                    }
                }
                else
                {
                    App.GpsButtonAn = true;
                    btnGps.Source = ImageSource.FromResource("ZENLEVIA.Images.GpsAn_weiss.png", Assembly.GetExecutingAssembly());
                    // With GPS on, the location is read at once instead of waiting up to 60
                    // seconds for the timer.
                    await StandortAbfragenAsync();
                }
            }
            catch
            {
            }

        }



    }
}
