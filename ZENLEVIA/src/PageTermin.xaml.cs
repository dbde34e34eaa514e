/*
 * Tracks the working time of one appointment (clDaten.clTermin) on a Xamarin.Forms page, and lets
 * the user edit and send its e-mail addresses. Start, Pause and Stop run either now or at a
 * back-dated time picked on a PageDatumZeit. Each checks the time and the current status, then
 * appends a time entry to the appointment's AnAbmeldungen and to those of the staff concerned, and
 * writes staff rows to the TerminMitarbeiter table over the page's one SQLite connection. Each
 * then rereads the page data and hands the appointment to clDaten.TerminAenderungenPruefenAsync.
 * When further appointments of the same object exist, a PageTerminauswahlZumKndObj can be opened,
 * and its Disappearing handler applies the same change to the chosen appointments at the time kept
 * in LetztesVerwendetesDatum. The status values used are 0 (not started), 1 (running), 2 (paused)
 * and 3 (stopped).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using Xamarin.Essentials;
using static ZENLEVIA.clFunktionen;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTermin : ContentPage
    {
        /// <summary>
        /// One synchronous connection from the platform's ISQLiteDb service, obtained when the page
        /// is built, serves every TerminMitarbeiter query, insert and update and every Termin
        /// update on this page.
        /// </summary>
        private SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        /// <summary>
        /// Set from Application.Current with an as-cast, so it is null if the running application
        /// is not an App.
        /// </summary>
        private App app;
        /// <summary>
        /// The appointment edited by this page; Start, Pause and Stop change its Status,
        /// AnAbmeldungen, Mitarbeiter and Kommentar directly on this object.
        /// </summary>
        private clDaten.clTermin Termin;
        /// <summary>
        /// Both sizes are set to the same Small label size in the constructor.
        /// </summary>
        private double FontSizeUeberschrift, FontSizeInhalt;
        /// <summary>
        /// Time of the last Start, Pause or Stop request; the selection handlers give the chosen
        /// appointments this same time. It stays MinValue until the first request.
        /// </summary>
        private DateTime LetztesVerwendetesDatum = DateTime.MinValue;
        /// <summary>
        /// Checked only after TermindatenLesen has run again; a value above zero is required before
        /// Start, Pause or Stop look for further appointments of the same object.
        /// </summary>
        private int AnzahlWeitereTermine = 0;
        private int AnzahlGestarteteTermine = 0;
        /// <summary>
        /// Only keeps the appointment and hides the navigation bar; all data reading happens in
        /// OnAppearing.
        /// </summary>
        public PageTermin(clDaten.clTermin Termin)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            app = Application.Current as App;
            this.Termin = Termin;
            FontSizeUeberschrift = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            FontSizeInhalt = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        }
        /// <summary>
        /// When true at the end of OnAppearing, the whole grid gdGesamt is disabled, so none of its
        /// buttons can be used.
        /// </summary>
        private bool Rueckmeldung = false;
        /// <summary>
        /// Every Start, Pause and Stop resets this to false right before TermindatenLesen is called
        /// again.
        /// </summary>
        private bool DatenWurdenErstellt = false;
        /// <summary>
        /// Runs whenever the page comes to the front, which includes returning from a date picker,
        /// selection page or text page pushed from here, so the data is read again each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Rueckmeldung is evaluated only after RueckmeldungChecken and TermindatenLesen have
            // both run.
            RueckmeldungChecken();
            TermindatenLesen();
            // The location permission is only checked here, not requested; when it is missing the
            // user just sees a notice and the page stays usable.
            if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationPermission>() != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await DisplayAlert("Achtung!", "Die GPS-Lokalisierung muss erlaubt sein , um die Daten korrekt zu versenden.\nBitte schauen Sie in den Einstellungen ihres Geräts nach.", "OK");
            }
            // Both branches set the grid state on every appearance, so the page is enabled or
            // disabled again whenever Rueckmeldung has changed in between.
            if (Rueckmeldung == true)
            {
                gdGesamt.IsEnabled = false;
            }
            else
            {
                gdGesamt.IsEnabled = true;
            }
        }
        /// <summary>
        /// Shows the overlay with the given text and starts the spinner; HideLoading undoes only
        /// visibility and spinner and leaves the text in place.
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
        /// Opens the date/time picker; the start itself happens in Start_Rueckwirkend_Disappearing
        /// once the picker goes away.
        /// </summary>
        private async void Start_Rueckwirkend_Clicked(object sender, EventArgs e)
        {
            PageDatumZeit pg = new PageDatumZeit("Rückwirkender Start");
            pg.Disappearing += Start_Rueckwirkend_Disappearing;
            await Navigation.PushAsync(pg);
        }
        private void Start_Rueckwirkend_Disappearing(object sender, EventArgs e)
        {
            // Goes on only if the last page on the navigation stack is still a PageDatumZeit when
            // the event fires; with any other page on top the handler returns without starting.
            if (!(Navigation.NavigationStack.Last() is PageDatumZeit))
            {
                return;
            }
            PageDatumZeit pg = sender as PageDatumZeit;
            if (pg != null)
            {
                // Only a saved picker result starts the appointment, and cancelling changes
                // nothing. The back-date mark is set before Start runs, and Start clears it when
                // it reaches its end.
                if (pg.WurdeDieAenderungGespeichert())
                {
                    Termin.RueckwirkendGestartet = true;
                    Start(pg.GetDatetime());
                }
            }
        }
        /// <summary>
        /// An immediate start uses the current time, which also passes the future-date check.
        /// </summary>
        private void Start_Clicked(object sender, EventArgs e)
        {
            Start(DateTime.Now);
        }
        /// <summary>
        /// async void, so the caller continues at the first await. The checks run in this order:
        /// confirmation after a long gap, a time in the future, no staff, already running, and
        /// another appointment running.
        /// </summary>
        private async void Start(DateTime StartDatum)
        {
            DateTime dt = GetLetztesDatumDerAnAbmeldungen(Termin.AnAbmeldungen);
            // GetLetztesDatumDerAnAbmeldungen gives MinValue when there is no earlier entry, which
            // skips the question. Example: last entry 07:00 and start 18:30 gives 11.5 hours,
            // which is above 10, so the user must confirm with Ja or the start is dropped.
            if (dt > DateTime.MinValue && clFunktionen.ZeitDifferenzAlsDouble(dt, StartDatum, 2) > 10)
            {
                if (!await DisplayAlert("Über 10 Stunden", "Der letzte Stop/Pause ist " + clFunktionen.ZeitDifferenzAlsDouble(dt, StartDatum, 2) + " Stunden her. Möchten Sie den Termin trotzdem erneut starten?", "Ja", "Nein"))
                    return;
            }
            // Stored before the other checks; the follow-up selection handler starts the chosen
            // appointments at exactly this time.
            LetztesVerwendetesDatum = StartDatum;
            if (StartDatum > DateTime.Now)
            {
                await DisplayAlert("Falsches Datum", "Das Startdatum darf nicht in der Zukunft liegen.", "OK");
                return;
            }
            if (Termin.Mitarbeiter.Count == 0)
            {
                await DisplayAlert("Keine Mitarbeiter", "Es wurden noch keine Mitarbeiter erfasst.", "OK");
                return;
            }
            // Only a running appointment is refused here; paused (2) and stopped (3) appointments
            // pass this check and can be started again.
            if (Termin.Status == 1)
            {
                await DisplayAlert("Nicht gestartet", "Der Termin wurde bereits gestartet.", "OK");
                return;
            }
            // clDaten decides whether some other appointment is already running; if one is, this
            // appointment is not started.
            if (clDaten.IstBereitsEinTerminGestartet(Termin))
            {
                await DisplayAlert("Offener Termin", "Es wurde bereits ein anderer Termin gestartet.", "OK"); 
                return;
            }
            // Status and the opening entry are set in memory first; the Termin row itself is
            // written only near the end of the method.
            Termin.Status = 1;
            Termin.AnAbmeldungen = AddAnAbmeldung(Termin.AnAbmeldungen, StartDatum);
            // With a single staff member no question is asked, and that member is handled like the
            // Ja branch.
            if (Termin.Mitarbeiter.Count > 1)
            {
                // Ja starts every member who is not yet running; Nein starts only the member
                // matching clDaten.Personal_id.
                if (await DisplayAlert("Mitarbeiter starten?", "Sollen alle Mitarbeiter gestartet werden?", "Ja", "Nein"))
                {
                    foreach (var m in Termin.Mitarbeiter)
                    {
                        // Members who are already running keep their entries, so no second opening
                        // entry is added for them.
                        if (m.Status != 1)
                        {
                            m.Status = 1;
                            m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, StartDatum);
                            // Loads all TerminMitarbeiter rows with this Ablist_id and
                            // Tourenplan_id and picks the one for this person. If none is found, a
                            // new row is inserted that links to the appointment through its Id as
                            // Termin_id.
                            TerminMitarbeiter tm = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == m.Personal.Personal_id);
                            if (tm == null)
                            {
                                TerminMitarbeiter ma = new TerminMitarbeiter();
                                ma.Termin_id = Termin.Id;
                                ma.Personal_id = m.Personal.Personal_id;
                                ma.Status = m.Status;
                                ma.AnAbmeldungen = m.AnAbmeldungen;
                                ma.Ablist_id = m.Ablist_id;
                                ma.Tourenplan_id = m.Tourenplan_id;
                                _connection.Insert(ma);
                            }
                            else
                            {
                                // The row is written only when one of the compared values differs,
                                // so unchanged rows are not updated.
                                bool bChange = false;
                                if (tm.Personal_id != m.Personal.Personal_id) bChange = true;
                                if (tm.Status != m.Status) bChange = true;
                                if (tm.AnAbmeldungen != m.AnAbmeldungen) bChange = true;
                                if (bChange)
                                {
                                    _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?",
                                                    m.Personal.Personal_id, m.Status, m.AnAbmeldungen, tm.Id);
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var m in Termin.Mitarbeiter)
                    {
                        // Everyone else keeps their status and entries, so they can be started
                        // later on their own.
                        if (m.Personal.Personal_id == clDaten.Personal_id && m.Status != 1)
                        {
                            m.Status = 1;
                            m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, StartDatum);
                            TerminMitarbeiter tm = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == m.Personal.Personal_id);
                            if (tm == null)
                            {
                                TerminMitarbeiter ma = new TerminMitarbeiter();
                                ma.Termin_id = Termin.Id;
                                ma.Personal_id = m.Personal.Personal_id;
                                ma.Status = m.Status;
                                ma.AnAbmeldungen = m.AnAbmeldungen;
                                ma.Ablist_id = m.Ablist_id;
                                ma.Tourenplan_id = m.Tourenplan_id;
                                _connection.Insert(ma);
                            }
                            else
                            {
                                bool bChange = false;
                                if (tm.Personal_id != m.Personal.Personal_id) bChange = true;
                                if (tm.Status != m.Status) bChange = true;
                                if (tm.AnAbmeldungen != m.AnAbmeldungen) bChange = true;
                                if (bChange)
                                {
                                    _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?",
                                                    m.Personal.Personal_id, m.Status, m.AnAbmeldungen, tm.Id);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var m in Termin.Mitarbeiter)
                {
                    // The single member gets the same insert-or-update treatment as in the Ja
                    // branch.
                    if (m.Status != 1)
                    {
                        m.Status = 1;
                        m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, StartDatum);
                        TerminMitarbeiter tm = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == m.Personal.Personal_id);
                        if (tm == null)
                        {
                            TerminMitarbeiter ma = new TerminMitarbeiter();
                            ma.Termin_id = Termin.Id;
                            ma.Personal_id = m.Personal.Personal_id;
                            ma.Status = m.Status;
                            ma.AnAbmeldungen = m.AnAbmeldungen;
                            ma.Ablist_id = m.Ablist_id;
                            ma.Tourenplan_id = m.Tourenplan_id;
                            _connection.Insert(ma);
                        }
                        else
                        {
                            bool bChange = false;
                            if (tm.Personal_id != m.Personal.Personal_id) bChange = true;
                            if (tm.Status != m.Status) bChange = true;
                            if (tm.AnAbmeldungen != m.AnAbmeldungen) bChange = true;
                            if (bChange)
                            {
                                _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?",
                                                m.Personal.Personal_id, m.Status, m.AnAbmeldungen, tm.Id);
                            }
                        }
                    }
                }
            }
            // Marks the page data as outdated and reads it again, so the display and the
            // AnzahlWeitereTermine check below work on the new status before
            // TerminAenderungenPruefenAsync receives the appointment.
            DatenWurdenErstellt = false;
            TermindatenLesen();
            await clDaten.TerminAenderungenPruefenAsync(Termin);
            if (AnzahlWeitereTermine > 0)
            {
                // Only offered when another appointment of the same object is open or paused; the
                // selection page is filtered to exactly those.
                if (GibtEsWeitereOffeneOderPausierteTermineZumObjekt())
                {
                    if (await DisplayAlert("Weitere Termine", "Sollen noch weitere Termine gestartet werden?", "Ja", "Nein"))
                    {
                        PageTerminauswahlZumKndObj p = new PageTerminauswahlZumKndObj(Termin,
                                                                                PageTerminauswahlZumKndObj.enMode.MehrfachAuswahl,
                                                                                PageTerminauswahlZumKndObj.enStatus.OffeneOderPausierte,
                                                                                false);
                        p.Disappearing += StartTerminauswahlZumKndObj_Disappearing;
                        await Navigation.PushAsync(p);
                    }
                }
            }
            // PushAsync returns once the selection page is shown, so this Termin update runs
            // before the user has chosen anything. The chosen appointments are handled later in
            // StartTerminauswahlZumKndObj_Disappearing.
            _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?",
                                Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
            // Clears the back-date mark that Start_Rueckwirkend_Disappearing set.
            Termin.RueckwirkendGestartet = false;
        }
        /// <summary>
        /// Starts every appointment picked on the selection page at LetztesVerwendetesDatum,
        /// together with all of its staff who are not yet running, and adds a note about the
        /// simultaneous start to each comment, including this page's appointment.
        /// </summary>
        private async void StartTerminauswahlZumKndObj_Disappearing(object sender, EventArgs e)
        {
            // Same guard as for the date picker: only a PageDatumZeit-like top page of the
            // expected type lets the handler go on.
            if (!(Navigation.NavigationStack.Last() is PageTerminauswahlZumKndObj))
            {
                return;
            }
            PageTerminauswahlZumKndObj pg = sender as PageTerminauswahlZumKndObj;
            if (pg != null)
            {
                if (pg.SollenTermineUebernommenWerden())
                {
                    List<clDaten.clTermin> Termine = pg.GetTermineDerAuswahl();
                    if (Termine.Count() > 0)
                    {
                        // The note is appended to the existing Kommentar with no separator in
                        // between.
                        Termin.Kommentar += "Es wurden mehrere Termine zeitgleich gestartet. Bitte prüfen Sie, ob die Stunden entsprechend angepasst werden müssen.";
                        PageKommentar pgKommentar = new PageKommentar();
                        pgKommentar.SetKommentar(Termin.Kommentar);
                    }
                    // Unlike Start, no question about staff is asked here and no TerminMitarbeiter
                    // row is written directly; each changed appointment goes through
                    // clDaten.TerminAenderungenPruefenAsync instead.
                    foreach (var t in Termine)
                    {
                        t.Status = 1;
                        t.AnAbmeldungen = AddAnAbmeldung(t.AnAbmeldungen, LetztesVerwendetesDatum);
                        t.Kommentar += "Es wurden mehrere Termine zeitgleich gestartet. Bitte prüfen Sie, ob die Stunden entsprechend angepasst werden müssen.";
                        foreach (var m in t.Mitarbeiter)
                        {
                            if (m.Status != 1)
                            {
                                m.Status = 1;
                                m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, LetztesVerwendetesDatum);
                            }
                        }
                        await clDaten.TerminAenderungenPruefenAsync(t);
                    }
                    // This page's appointment is read and checked again because its Kommentar may
                    // have changed above.
                    DatenWurdenErstellt = false;
                    TermindatenLesen();
                    await clDaten.TerminAenderungenPruefenAsync(Termin);
                }
            }
        }
        private async void Pause_Rueckwirkend_Clicked(object sender, EventArgs e)
        {
            // The pause itself happens in Pause_Rueckwirkend_Disappearing once the picker closes
            // with a saved time.
            PageDatumZeit pg = new PageDatumZeit("Rückwirkende Pause/Unterbrechung");
            pg.Disappearing += Pause_Rueckwirkend_Disappearing;
            await Navigation.PushAsync(pg);
        }
        private void Pause_Rueckwirkend_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageDatumZeit))
            {
                return;
            }
            PageDatumZeit pg = sender as PageDatumZeit;
            if (pg != null)
            {
                if (pg.WurdeDieAenderungGespeichert())
                {
                    // Marks the pause as back-dated; Pause clears the mark when it reaches its
                    // end.
                    Termin.RueckwirkendGestoppt = true;
                    Pause(pg.GetDatetime());
                }
            }
        }
        private void Pause_Clicked(object sender, EventArgs e)
        {
            Pause(DateTime.Now);
        }
        /// <summary>
        /// Moves a running appointment to status 2 and adds a closing entry, and does the same for
        /// its running staff, so the next Start can add a fresh opening entry for both. Example:
        /// start 08:00, pause 10:15, start 10:45 and stop 12:00 leave four entries.
        /// </summary>
        private async void Pause(DateTime PauseDatum)
        {
            DateTime dt = GetLetztesDatumDerAnAbmeldungen(Termin.AnAbmeldungen);
            // The same 10-hour confirmation as in Start, measured from the last entry up to the
            // pause time.
            if (dt > DateTime.MinValue && clFunktionen.ZeitDifferenzAlsDouble(dt, PauseDatum, 2) > 10)
            {
                if (!await DisplayAlert("Über 10 Stunden", "Der letzte Start ist " + clFunktionen.ZeitDifferenzAlsDouble(dt, PauseDatum, 2) + " Stunden her. Möchten Sie den Termin trotzdem pausieren?", "Ja", "Nein"))
                    return;
            }
            LetztesVerwendetesDatum = PauseDatum;
            if (PauseDatum > DateTime.Now)
            {
                await DisplayAlert("Falsches Datum", "Das Pause-/Unterbrechungsdatum darf nicht in der Zukunft liegen.", "OK");
                return;
            }
            // Unstarted (0), paused (2) and stopped (3) appointments are all refused; only a
            // running one can be paused.
            if (Termin.Status != 1)
            {
                await DisplayAlert("Nicht gestartet", "Der Termin wurde noch nicht gestartet.", "OK");
                return;
            }
            Termin.Status = 2;
            Termin.AnAbmeldungen = AddAnAbmeldung(Termin.AnAbmeldungen, PauseDatum);
            foreach (var m in Termin.Mitarbeiter)
            {
                // Only running members get a closing entry; members who were never started or are
                // already stopped keep their state.
                if (m.Status == 1)
                {
                    m.Status = 2;
                    m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, PauseDatum);
                    // The insert-or-update of the staff row follows the same rules as in Start.
                    TerminMitarbeiter tm = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == m.Personal.Personal_id);
                    if (tm == null)
                    {
                        TerminMitarbeiter ma = new TerminMitarbeiter();
                        ma.Termin_id = Termin.Id;
                        ma.Personal_id = m.Personal.Personal_id;
                        ma.Status = m.Status;
                        ma.AnAbmeldungen = m.AnAbmeldungen;
                        ma.Ablist_id = m.Ablist_id;
                        ma.Tourenplan_id = m.Tourenplan_id;
                        _connection.Insert(ma);
                    }
                    else
                    {
                        bool bChange = false;
                        if (tm.Personal_id != m.Personal.Personal_id) bChange = true;
                        if (tm.Status != m.Status) bChange = true;
                        if (tm.AnAbmeldungen != m.AnAbmeldungen) bChange = true;
                        if (bChange)
                        {
                            _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?",
                                            m.Personal.Personal_id, m.Status, m.AnAbmeldungen, tm.Id);
                        }
                    }
                }
            }
            DatenWurdenErstellt = false;
            TermindatenLesen();
            await clDaten.TerminAenderungenPruefenAsync(Termin);
            if (AnzahlWeitereTermine > 0)
            {
                // Only running appointments of the same object are offered for the pause.
                if (GibtEsWeitereAktiveTermineZumObjekt())
                {
                    if (await DisplayAlert("Weitere Termine", "Sollen noch weitere Termine unterbrochen werden?", "Ja", "Nein"))
                    {
                        PageTerminauswahlZumKndObj p = new PageTerminauswahlZumKndObj(Termin,
                                                                                PageTerminauswahlZumKndObj.enMode.MehrfachAuswahl,
                                                                                PageTerminauswahlZumKndObj.enStatus.Gestartete,
                                                                                false);
                        p.Disappearing += PauseTerminauswahlZumKndObj_Disappearing;
                        await Navigation.PushAsync(p);
                    }
                }
            }
            // As in Start, this runs while the selection page may still be open.
            _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?",
                                Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
            Termin.RueckwirkendGestoppt = false;
        }
        /// <summary>
        /// Pauses every chosen appointment at LetztesVerwendetesDatum and closes the entries of its
        /// running staff. There is no status check here, so only the selection page's Gestartete
        /// filter decides which appointments arrive.
        /// </summary>
        private async void PauseTerminauswahlZumKndObj_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageTerminauswahlZumKndObj))
            {
                return;
            }
            PageTerminauswahlZumKndObj pg = sender as PageTerminauswahlZumKndObj;
            if (pg != null)
            {
                if (pg.SollenTermineUebernommenWerden())
                {
                    List<clDaten.clTermin> Termine = pg.GetTermineDerAuswahl();
                    foreach (var t in Termine)
                    {
                        t.Status = 2;
                        t.AnAbmeldungen = AddAnAbmeldung(t.AnAbmeldungen, LetztesVerwendetesDatum);
                        foreach (var m in t.Mitarbeiter)
                        {
                            if (m.Status == 1)
                            {
                                m.Status = 2;
                                m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, LetztesVerwendetesDatum);
                            }
                        }
                        await clDaten.TerminAenderungenPruefenAsync(t);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the start and pause paths, this back-dated path sets no back-date mark on the
        /// appointment.
        /// </summary>
        private async void Stop_Rueckwirkend_Clicked(object sender, EventArgs e)
        {
            PageDatumZeit pg = new PageDatumZeit("Rückwirkender Stop");
            pg.Disappearing += Stop_Rueckwirkend_Disappearing;
            await Navigation.PushAsync(pg);
        }
        private void Stop_Rueckwirkend_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageDatumZeit))
            {
                return;
            }
            PageDatumZeit pg = sender as PageDatumZeit;
            if (pg != null)
            {
                if (pg.WurdeDieAenderungGespeichert())
                {
                    Stop(pg.GetDatetime());
                }
            }
        }
        private void Stop_Clicked(object sender, EventArgs e)
        {
            Stop(DateTime.Now);
        }
        /// <summary>
        /// Only status 0 is refused. A running appointment gets its closing entry here, then the
        /// status becomes 3 and the affected staff follow.
        /// </summary>
        private async void Stop(DateTime StopDatum)
        {
            DateTime dt = GetLetztesDatumDerAnAbmeldungen(Termin.AnAbmeldungen);
            // The same 10-hour confirmation as in Start and Pause, measured up to the stop time.
            if (dt > DateTime.MinValue && clFunktionen.ZeitDifferenzAlsDouble(dt, StopDatum, 2) > 10)
            {
                if (!await DisplayAlert("Über 10 Stunden", "Der letzte Start ist " + clFunktionen.ZeitDifferenzAlsDouble(dt, StopDatum, 2) + " Stunden her. Möchten Sie den Termin trotzdem beenden?", "Ja", "Nein"))
                    return;
            }
            LetztesVerwendetesDatum = StopDatum;
            if (StopDatum > DateTime.Now)
            {
                await DisplayAlert("Falsches Datum", "Das Stopdatum darf nicht in der Zukunft liegen.", "OK");
                return;
            }
            if (Termin.Status == 0)
            {
                await DisplayAlert("Nicht gestartet", "Der Termin wurde noch nicht gestartet.", "OK");
                return;
            }
            // A paused appointment already has its closing entry from the pause, as its staff do.
            if (Termin.Status != 2)
                Termin.AnAbmeldungen = AddAnAbmeldung(Termin.AnAbmeldungen, StopDatum);
            Termin.Status = 3;
            foreach (var m in Termin.Mitarbeiter)
            {
                // Members still at 0 were never started and members at 3 are already stopped; both
                // are skipped completely.
                if (m.Status > 0 && m.Status < 3)
                {
                    if (m.Status != 2)
                    {
                        m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, StopDatum);
                        TerminMitarbeiter tm = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == m.Personal.Personal_id);
                        if (tm == null)
                        {
                            TerminMitarbeiter ma = new TerminMitarbeiter();
                            ma.Termin_id = Termin.Id;
                            ma.Personal_id = m.Personal.Personal_id;
                            ma.Status = m.Status;
                            ma.AnAbmeldungen = m.AnAbmeldungen;
                            ma.Ablist_id = m.Ablist_id;
                            ma.Tourenplan_id = m.Tourenplan_id;
                            _connection.Insert(ma);
                        }
                        else
                        {
                            bool bChange = false;
                            if (tm.Personal_id != m.Personal.Personal_id) bChange = true;
                            if (tm.Status != m.Status) bChange = true;
                            if (tm.AnAbmeldungen != m.AnAbmeldungen) bChange = true;
                            if (bChange)
                            {
                                _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?",
                                                m.Personal.Personal_id, m.Status, m.AnAbmeldungen, tm.Id);
                            }
                        }
                    }
                    // Status 3 is set after the row was written; TerminAenderungenPruefenAsync
                    // below writes the staff rows again with it.
                    m.Status = 3;
                }
            }
            DatenWurdenErstellt = false;
            TermindatenLesen();
            await clDaten.TerminAenderungenPruefenAsync(Termin);
            if (AnzahlWeitereTermine > 0)
            {
                // Uses the same running-appointments check and Gestartete filter as Pause; the
                // stop handler also deals with appointments that arrive paused.
                if (GibtEsWeitereAktiveTermineZumObjekt())
                {
                    if (await DisplayAlert("Weitere Termine", "Sollen noch weitere Termine gestoppt werden?", "Ja", "Nein"))
                    {
                        PageTerminauswahlZumKndObj p = new PageTerminauswahlZumKndObj(Termin,
                                                                                PageTerminauswahlZumKndObj.enMode.MehrfachAuswahl,
                                                                                PageTerminauswahlZumKndObj.enStatus.Gestartete,
                                                                                false);
                        p.Disappearing += StopTerminauswahlZumKndObj_Disappearing;
                        await Navigation.PushAsync(p);
                    }
                }
            }
            // Called after the optional selection page has been pushed and before this
            // appointment's Termin row is written.
            FehlendenArbeitsscheinAnzeigen();
            // Writes status 3 and the final entries to the Termin row, which is matched by
            // Ablist_id and Tourenplan_id.
            _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?",
                                Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
        }
        /// <summary>
        /// In the selected appointments, paused ones get status 3 without a new entry. Running ones
        /// also get the stop time. So do their staff: running ones get an entry, paused ones only status 3.
        /// </summary>
        private async void StopTerminauswahlZumKndObj_Disappearing(object sender, EventArgs e)
        {
            if (!(Navigation.NavigationStack.Last() is PageTerminauswahlZumKndObj))
            {
                return;
            }
            PageTerminauswahlZumKndObj pg = sender as PageTerminauswahlZumKndObj;
            if (pg != null)
            {
                if (pg.SollenTermineUebernommenWerden())
                {
                    List<clDaten.clTermin> Termine = pg.GetTermineDerAuswahl();
                    foreach (var t in Termine)
                    {
                        if (t.Status == 2)
                        {
                            t.Status = 3;
                        }
                        else
                        {
                            t.Status = 3;
                            t.AnAbmeldungen = AddAnAbmeldung(t.AnAbmeldungen, LetztesVerwendetesDatum);
                        }
                        foreach (var m in t.Mitarbeiter)
                        {
                            if (m.Status > 0 && m.Status < 3)
                            {
                                if (m.Status != 2)
                                    m.AnAbmeldungen = AddAnAbmeldung(m.AnAbmeldungen, LetztesVerwendetesDatum);
                                m.Status = 3;
                            }
                        }
                        await clDaten.TerminAenderungenPruefenAsync(t);
                    }
                }
            }
        }
        /// <summary>
        /// Shows the semicolon-separated mobas_email value with one address per line, so
        /// "first;second" becomes "first", a newline, then "second". What happens to the edited
        /// text is left to EMailBearbeiten_Disappearing.
        /// </summary>
        private async void EMailBearbeiten_Clicked(object sender, EventArgs e)
        {
            PageTexteingabe pg = new PageTexteingabe();
            string[] MobASmails = Termin.mobas_email.Split(';');
            string EMails = string.Empty;
            foreach (var m in MobASmails)
            {
                // A newline is only put before the second and later parts, so the text never
                // starts with an empty line; an empty mobas_email gives an empty text.
                if (EMails != string.Empty) EMails += System.Environment.NewLine;
                EMails += m;
            }
            pg.SetUeberschrift("Jede weitere E-Mail Adresse in eine neue Zeile.");
            pg.SetText(EMails);
            pg.Disappearing += EMailBearbeiten_Disappearing;
            await Navigation.PushAsync(pg);
        }
        /// <summary>
        /// Three checks run in order, each ending with a notice: no address at all, a form that was
        /// signed offline while OfflineVersendet is still false, and no network access.
        /// </summary>
        private async void EMailSenden_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Termin.mobas_email))
            {
                await DisplayAlert("Keine e-Mail Adresse", "Es wurde keine e-Mail Adresse angegeben. ", "OK");
                return;
            }
            if (Termin.OfflineUnterschrieben && !Termin.OfflineVersendet)
            {
                await DisplayAlert("Kein Formular", "Das Offlineformular wurde noch nicht erstellt.\nBitte erstellen Sie eins. Dafür müssen Sie nachdem es unterschrieben wurde,\nim selben Fenster auf den grünen Button klicken. Für diesen Schritt wird wieder eine Internetverbindung benötigt.", "OK");
                return;
            }
            // Only NetworkAccess.None blocks sending; local or limited access passes this check.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung. ", "OK");
                return;
            }
            EMailSenden(Termin);
        }
    }
}
