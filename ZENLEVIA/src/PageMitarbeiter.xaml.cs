/*
 * Shows one worker of one appointment on a Xamarin.Forms page and records that worker's start,
 * pause and stop times in SQLite. The button handlers change Status and the AnAbmeldungen time
 * list on the in-memory worker, and sometimes on the appointment too. They then write the
 * TerminMitarbeiter and Termin rows through the shared connection. Each handler then clears
 * DatenWurdenErstellt and calls PersonaldatenLesen, which rebuilds gdGesamt in code from the
 * current values. Status values are used as 0 not begun, 1 started, 2 paused and 3 ended. Editing
 * the time list happens on a pushed PageDatumZeitAendern, whose result is saved when that page
 * disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMitarbeiter : ContentPage
    {
        /// <summary>
        /// The appointment this worker belongs to. Its Mitarbeiter list decides whether pausing or
        /// stopping also changes the appointment itself.
        /// </summary>
        private clDaten.clTermin Termin;
        /// <summary>
        /// The worker shown and changed here. The handlers write its Status and AnAbmeldungen
        /// straight into the object passed to the constructor.
        /// </summary>
        private clDaten.clMitarbeiter Mitarbeiter;
        /// <summary>
        /// Set true at the end of PersonaldatenLesen, which returns early while it is true. Every
        /// handler sets it false first, so returning to the page rebuilds the grid only after a
        /// change.
        /// </summary>
        private bool DatenWurdenErstellt;
        /// <summary>
        /// One synchronous connection, fetched through DependencyService when the page is created.
        /// Every read and write below runs on it, on the UI thread.
        /// </summary>
        private readonly SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        private App app;

        /// <summary>
        /// Only stores the two objects. Nothing is read or drawn until OnAppearing.
        /// </summary>
        public PageMitarbeiter(clDaten.clTermin Termin,clDaten.clMitarbeiter Mitarbeiter)
        {
            InitializeComponent();

            // With the bar hidden, going back runs through PfeilLinks_Clicked, which pops this
            // page.
            NavigationPage.SetHasNavigationBar(this, false);

            this.Termin = Termin;
            this.Mitarbeiter = Mitarbeiter;

            this.app = Application.Current as App; //Zugriff auf app.xaml.cs wie z.B. OnStart,OnSleep,OnResume

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On the first appearance this builds the grid. When the page reappears after a pushed
            // page closes, it does nothing unless a handler has reset DatenWurdenErstellt.
            PersonaldatenLesen();
        }

        /// <summary>
        /// Attached to each PageDatumZeitAendern that TapGestureRecognizer_LabelDatumAendernTapped
        /// opens. It saves the edited time list only when that page reports a stored change.
        /// </summary>
        private void DatumUhrzeit_Disappearing(object sender, EventArgs e)
        {
            // Goes on only while the last page on the navigation stack is a PageDatumZeitAendern.
            // Otherwise it returns without saving.
            if (Navigation.NavigationStack.Last() is PageDatumZeitAendern == false)
            { return; }

            PageDatumZeitAendern pdta = sender as PageDatumZeitAendern;
            if (pdta == null)
            { return; }

            // The edited list is turned back into the stored string form and written only to this
            // worker's TerminMitarbeiter row, found by Ablist_id, Tourenplan_id and Personal_id.
            // The appointment's own list and both Status values stay as they were.
            if (pdta.WurdeDieAenderungGespeichert() == true)
            {
                //Die Datumsliste wurde geändert, daher muss der AnAbmeldungen neugeschrieben werden.
                Mitarbeiter.AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsString(pdta.GetAnAbmeldungen());
                _connection.Execute("update TerminMitarbeiter set AnAbmeldungen=? where Ablist_id=? and Tourenplan_id=? and Personal_id=?", Mitarbeiter.AnAbmeldungen, Termin.Ablist_id, Termin.Tourenplan_id, Mitarbeiter.Personal.Personal_id);

                // Forces the rebuild so the timeline shows the edited times.
                DatenWurdenErstellt = false;
                PersonaldatenLesen();
            }
        }

        //Laden Anzeigen/Ausblenden
        private void ShowLoading(string Text)
        {
            // Puts the given text on the overlay, then shows it and starts the indicator.
            // HideLoading undoes both.
            MyLoadingText.Text = Text;

            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }
        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Serves the first start (status 0), resuming from a pause (2) and starting again after an
        /// end (3). If the appointment is not already running, the user must confirm. The start is
        /// refused if clDaten.IstBereitsEinTerminGestartet reports another started appointment.
        /// </summary>
        private async void Start_Clicked(object sender, EventArgs e)
        {
            if(Termin.Status != 1) //Termin wurden noch nicht gestartet
            {
                //Nachfragen ob der Termin gestartet werden soll
                bool answer = await DisplayAlert("Termin starten?", "Soll der Termin gestartet werden?", "Ja", "Nein");
                // Answering "Nein" returns before anything changes, so the worker stays in its old
                // state.
                if (answer == true)
                {
                    //Prüfen ob bereits ein anderer Termin gestartet wurde
                    if (clDaten.IstBereitsEinTerminGestartet(Termin) == true)
                    {
                        //Achtung es wurde bereits ein anderer Termin gestartet.
                        await DisplayAlert("Offener Termin", "Es wurde bereits ein anderer Termin gestartet.", "OK");
                        return;
                    }

                    //Termin auf gestartet setzen und abspeichern
                    Termin.Status = 1;
                    // Adds the current time to the appointment's list and stores Status 1 together
                    // with it in the Termin row. A second worker starting later skips this block
                    // because the appointment is already 1.
                    Termin.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Termin.AnAbmeldungen, DateTime.Now);
                    _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?", Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
                }
                else
                { return; }
            }

            //Mitarbeiter auf gestartet setzen und abspeichern
             Mitarbeiter.Status = 1;
            // Adds the current time to the worker's list. Each start, pause or stop adds one
            // entry, and PersonaldatenLesen reads the entries in turns as start and break.
            Mitarbeiter.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Mitarbeiter.AnAbmeldungen, DateTime.Now);

            // SQL narrows the rows to this appointment, then List.Find picks the first row with
            // this worker's Personal_id. It yields null when there is none.
            var TerminMitarbeiterAlt = _connection.Query<TerminMitarbeiter> ("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?",Termin.Ablist_id,Termin.Tourenplan_id).Find(x => x.Personal_id == Mitarbeiter.Personal.Personal_id);
            // No row yet, so a new one is inserted. Its Ablist_id and Tourenplan_id come from the
            // worker object, and they must match the appointment's for the lookup above to find
            // the row next time.
            if (TerminMitarbeiterAlt == null)
                {
                //Eintragen 
                    TerminMitarbeiter TMitarbeiter = new TerminMitarbeiter();
                TMitarbeiter.Termin_id = Termin.Id;
                TMitarbeiter.Personal_id = Mitarbeiter.Personal.Personal_id;
                TMitarbeiter.Status = Mitarbeiter.Status;
                TMitarbeiter.AnAbmeldungen = Mitarbeiter.AnAbmeldungen;
                TMitarbeiter.Ablist_id = Mitarbeiter.Ablist_id;
                TMitarbeiter.Tourenplan_id = Mitarbeiter.Tourenplan_id;
                _connection.Insert(TMitarbeiter);
            }
            else
            {
                //Update
                bool soll_updaten = false;
                // An update is written only if Personal_id, Status or the time string differs from
                // the stored row. The UPDATE finds the row by its own Id.
                if (TerminMitarbeiterAlt.Personal_id != Mitarbeiter.Personal.Personal_id)
                {
                    soll_updaten = true;
                }
                if (TerminMitarbeiterAlt.Status != Mitarbeiter.Status)
                {
                    soll_updaten = true;
                }
                if (TerminMitarbeiterAlt.AnAbmeldungen != Mitarbeiter.AnAbmeldungen)
                {
                    soll_updaten = true;
                }
                if (soll_updaten == true)
                {
                    _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?", Mitarbeiter.Personal.Personal_id, Mitarbeiter.Status, Mitarbeiter.AnAbmeldungen, TerminMitarbeiterAlt.Id);
                }
            }

            // Rebuilds the page so the new status header, timeline and buttons appear.
            DatenWurdenErstellt = false;
            PersonaldatenLesen();

        }

        /// <summary>
        /// Only offered while the worker is started. It sets the worker to 2 and adds the current
        /// time, which closes the running interval.
        /// </summary>
        private void Pause_Clicked(object sender, EventArgs e)
        {
            Mitarbeiter.Status = 2;
            Mitarbeiter.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Mitarbeiter.AnAbmeldungen, DateTime.Now);

            //Da bei einer Pausierung ehe nur ein Mitarbeiter beteiligt sein kann wird auch der Termin auf Pausiert gesetzt.
            if (Termin.Mitarbeiter.Count == 1)
            {
                //Auch bei Termin auf pausiert setzen
                Termin.Status = 2;
                // With exactly one worker, the appointment gets the same pause time and Status 2.
                // With two or more workers, the appointment stays as it is; for example, pausing
                // one of two leaves it at 1.
                Termin.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Termin.AnAbmeldungen, DateTime.Now);
            }


                //Prüfen ob Mitarbeiter bereits vorhanden ist: TerminMitarbeiter
                var TerminMitarbeiterAlt = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == Mitarbeiter.Personal.Personal_id);
                // Same insert-or-update of the worker's TerminMitarbeiter row as in Start_Clicked.
                if (TerminMitarbeiterAlt == null)
                {
                    //Insert
                    TerminMitarbeiter TMitarbeiter = new TerminMitarbeiter();
                    TMitarbeiter.Termin_id = Termin.Id;
                    TMitarbeiter.Personal_id = Mitarbeiter.Personal.Personal_id;
                    TMitarbeiter.Status = Mitarbeiter.Status;
                    TMitarbeiter.AnAbmeldungen = Mitarbeiter.AnAbmeldungen;
                    TMitarbeiter.Ablist_id = Mitarbeiter.Ablist_id;
                    TMitarbeiter.Tourenplan_id = Mitarbeiter.Tourenplan_id;
                    _connection.Insert(TMitarbeiter);
                }
                else
                {
                    //Update
                    bool soll_updaten = false;
                    if (TerminMitarbeiterAlt.Personal_id != Mitarbeiter.Personal.Personal_id)
                    {
                        soll_updaten = true;
                    }
                    if (TerminMitarbeiterAlt.Status != Mitarbeiter.Status)
                    {
                        soll_updaten = true;
                    }
                    if (TerminMitarbeiterAlt.AnAbmeldungen != Mitarbeiter.AnAbmeldungen)
                    {
                        soll_updaten = true;
                    }
                    if (soll_updaten == true)
                    {
                        _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?", Mitarbeiter.Personal.Personal_id, Mitarbeiter.Status, Mitarbeiter.AnAbmeldungen, TerminMitarbeiterAlt.Id);
                    }
                }

            // The Termin row is written only in the single-worker case, matching the in-memory
            // change above.
            if (Termin.Mitarbeiter.Count == 1)
            {
                //Update Termin auf Pausiert
                _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?", Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
            }

            // Rebuilds so the paused worker gets Stop and Start buttons.
            DatenWurdenErstellt = false;
            PersonaldatenLesen();
        }

        /// <summary>
        /// Ends the worker. With several workers on a running appointment, another worker must
        /// still be started, or the stop is refused. The last worker also ends the appointment.
        /// </summary>
        private async void Stop_Clicked(object sender, EventArgs e)
        {
            //Prüfen ob mehr wie einer angemeldet ist. Wenn mehr wie einer angemeldet muss auch 
            //mehr wie einer angemeldet bleiben oder zumindest einer auf Pause sein!
            if (Termin.Mitarbeiter.Count > 1 && Termin.Status == 1)
            {
                //Nun darf nur fortgefahren werden wenn zumindest noch einer außer der aktuell selektierte Termin
                //gestartet ist. Ansonsten muss der terminbeendet werden.
                bool einer_gestartet = false;
                // Compares by Personal_id, so the worker being stopped never counts. Example: A
                // started and B paused; stopping A finds no one and is refused, while stopping B
                // finds A and goes on.
                foreach (clDaten.clMitarbeiter M in Termin.Mitarbeiter)
                {
                    //Mitabeiter auf gestartet prüfen ob auch eine andere Person außer den akuell selektierte eine Person
                    //ist welche gestared ist.
                    if (M.Status == 1 && M.Personal.Personal_id != Mitarbeiter.Personal.Personal_id)
                    {
                        einer_gestartet = true;
                    }
                }
                // When refused, nothing is written to the database. The page is only rebuilt from
                // the in-memory values.
                if (einer_gestartet == false)
                {
                    await DisplayAlert("Achtung", "Es muss solange der Termin gestartet ist auch mindestens\neine Person angemeldet sein!\nUm alle Mitarbeiter beenden zu können, müssen Sie den Termin beenden.", "Okay");
                    // Puts the in-memory status back to started before the rebuild so the worker
                    // keeps its Pause and Stop buttons; a paused worker stays paused.
                    if (Mitarbeiter.Status != 2)
                    {
                        Mitarbeiter.Status = 1; //wieder auf gestartet zurücksetzen um ihn auch wieder in der Liste darzustellen
                    }
                    
                    DatenWurdenErstellt = false;
                    PersonaldatenLesen();

                    return;
                }

            }

            //Falls der Person noch nicht pausiert wurde, dann muss auch die Pausierung zusätzlich eingetragen werden
            if(Mitarbeiter.Status == 2)
            {
                Mitarbeiter.Status = 3;
            }
            else
            {
                Mitarbeiter.Status = 3;
                Mitarbeiter.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Mitarbeiter.AnAbmeldungen, DateTime.Now);
            }

            //Falls einzigster Termin-Mitarbeiter den Termin auch auf beendet setzen
            if (Termin.Mitarbeiter.Count == 1)
            {
                //Falls Termin noch nicht pausiert wurde, dann muss auch die Pausierung zusätzlich eingetragen werden
                if (Termin.Status == 2)
                {
                    Termin.Status = 3;
                }
                else
                {
                    Termin.Status = 3;
                    Termin.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Termin.AnAbmeldungen, DateTime.Now);
                }

            }

            //Mitarbeiter in Datenbank schreiben
            var TerminMitarbeiterAlt = _connection.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id).Find(x => x.Personal_id == Mitarbeiter.Personal.Personal_id);
            // Same insert-or-update of the worker's TerminMitarbeiter row as in Start_Clicked and
            // Pause_Clicked.
            if (TerminMitarbeiterAlt == null)
            {
                //Insert
                TerminMitarbeiter TMitarbeiter = new TerminMitarbeiter();
                TMitarbeiter.Termin_id = Termin.Id;
                TMitarbeiter.Personal_id = Mitarbeiter.Personal.Personal_id;
                TMitarbeiter.Status = Mitarbeiter.Status;
                TMitarbeiter.AnAbmeldungen = Mitarbeiter.AnAbmeldungen;
                TMitarbeiter.Ablist_id = Mitarbeiter.Ablist_id;
                TMitarbeiter.Tourenplan_id = Mitarbeiter.Tourenplan_id;
                _connection.Insert(TMitarbeiter);
            }
            else
            {
                //Update
                bool soll_updaten = false;
                if (TerminMitarbeiterAlt.Personal_id != Mitarbeiter.Personal.Personal_id)
                {
                    soll_updaten = true;
                }
                if (TerminMitarbeiterAlt.Status != Mitarbeiter.Status)
                {
                    soll_updaten = true;
                }
                if (TerminMitarbeiterAlt.AnAbmeldungen != Mitarbeiter.AnAbmeldungen)
                {
                    soll_updaten = true;
                }
                if (soll_updaten == true)
                {
                    _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?", Mitarbeiter.Personal.Personal_id, Mitarbeiter.Status, Mitarbeiter.AnAbmeldungen, TerminMitarbeiterAlt.Id);
                }
            }

            //Termin auf beendet setzen
            _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?", Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);


            // Rebuilds so the ended worker shows only the Start button and "beendet" on the last
            // time entry.
            DatenWurdenErstellt = false;
            PersonaldatenLesen();
        }

        /// <summary>
        /// Opens the time editor with the parsed list and the current status. Each tap creates a
        /// new page and adds DatumUhrzeit_Disappearing to it.
        /// </summary>
        private async void TapGestureRecognizer_LabelDatumAendernTapped(object sender, EventArgs e)
        {
            PageDatumZeitAendern DatumUhrzeit;

            DatumUhrzeit = new PageDatumZeitAendern(clFunktionen.GetAnAbmeldungenAlsDatTimeListe(Mitarbeiter.AnAbmeldungen), Mitarbeiter.Status);
            DatumUhrzeit.Disappearing += DatumUhrzeit_Disappearing;
            await Navigation.PushAsync(DatumUhrzeit);

        }


        /// <summary>
        /// Chooses the action from the label text. Text with "@" opens mailto. Text with a "."
        /// opens only if it begins with "http", and does nothing otherwise. Any other text is
        /// passed to clFunktionen.StringToZahlenString and dialled as tel. So a number written with
        /// dots is treated as a web address and ignored.
        /// </summary>
        private void TapGestureRecognizer_LabelTapped(object sender, EventArgs e)
        {
            //Kontakt anrufen
            Label Lbl = sender as Label;
            if (Lbl == null)
            { return; }
            if (string.IsNullOrWhiteSpace(Lbl.Text) == true)
            { return; }
            if (Lbl.Text.Contains("@") == true)
            {
                //mail
                Device.OpenUri(new Uri("mailto:" + Lbl.Text));
            }
            else if (Lbl.Text.Contains(".") == true)
            {
                //Website?
                if (Lbl.Text.StartsWith("http") == true)
                {
                    Device.OpenUri(new Uri(Lbl.Text));
                }
            }
            else
            {
                //telefon
                Device.OpenUri(new Uri("tel:" + clFunktionen.StringToZahlenString(Lbl.Text)));
            }
        }



        /// <summary>
        /// Rebuilds gdGesamt in this order: status header, then a start row or the timeline with
        /// buttons, then the date edit link, worker header and name, then the contact header with
        /// phone rows. AktZeile is the next free row in gdGesamt. Each block adds a RowDefinition
        /// before placing its view there.
        /// </summary>
        private void PersonaldatenLesen()
        {

            // Without this guard, every OnAppearing would redraw the page.
            if (DatenWurdenErstellt == true)
            { return; }

            // Both the children and the row definitions are cleared. If only the children were
            // cleared, rows would pile up with each rebuild.
            gdGesamt.Children.Clear();
            gdGesamt.RowDefinitions.Clear();

            lblUeberschrift.Text = "Termin (" + Termin.TerminFormatiert + ")";

            int AktZeile = 0;
            Label lbl;


            //1. Zeile:
            //------------
            //Status: ....
            gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lbl = new Label { Text = "Status (" + Mitarbeiter.StatusText + ")", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White };
            lbl.BackgroundColor = Mitarbeiter.StatusColor;
            lbl.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
            gdGesamt.Children.Add(lbl, 0, AktZeile);
            // The status header spans both columns of gdGesamt, with its background taken from
            // Mitarbeiter.StatusColor.
            Grid.SetColumnSpan(lbl, 2);
            AktZeile += 1;



            // A worker not yet begun gets a hint and a Start button instead of a timeline.
            // AktZeile moves past this row at the shared increment after the if/else.
            if (Mitarbeiter.Status == 0)
            {
                //Der Termin wurde noch nicht gestartet!
                //StartLogo darstellen
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                StackLayout sl = new StackLayout { Orientation = StackOrientation.Horizontal };

                lbl = new Label { Text = "Der Termin wurde noch nicht begonnen.", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)) };
                sl.Children.Add(lbl);

                ImageButton IBStart = new ImageButton { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start.png", System.Reflection.Assembly.GetExecutingAssembly()), BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
                IBStart.Clicked += Start_Clicked;
                sl.Children.Add(IBStart);

                gdGesamt.Children.Add(sl, 0, AktZeile);
            }
            else
            {

                //2. Zeile:
                //-------------
                //Datum, Uhrzeit
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The nested grid holds label/time pairs. Columns 0–1 hold start entries and
                // columns 2–3 hold break or end entries, sized 20:25:20:25 in star units.
                Grid gridDatumUhrzeit = new Grid { RowSpacing = 2 };
                gridDatumUhrzeit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                gridDatumUhrzeit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                gridDatumUhrzeit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                gridDatumUhrzeit.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                gdGesamt.Children.Add(gridDatumUhrzeit, 0, AktZeile);

                int iRow = 0;
                int iZeile = 0;
                List<DateTime> AnAbmeldungen;
                // Each pass uses up to two list entries: an even index goes on the left and the
                // next odd index on the right. iRow indexes the list and iZeile the grid row. An
                // empty list breaks at once and leaves the nested grid empty.
                while (true)
                {
                    AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(Mitarbeiter.AnAbmeldungen);
                    if (iRow > AnAbmeldungen.Count - 1)
                    { break; }

                    gridDatumUhrzeit.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    //1. Spalte
                    string Text_1sp = "gestartet";
                    string Text_3sp = string.Empty;

                    if (AnAbmeldungen.Count >= iRow + 1)
                    {
                        if (iRow > 0)
                        { Text_1sp = "weitergeführt"; }
                        else
                        { Text_1sp = "gestartet"; }
                    }
                    // Example: three entries with status 1 give row 0 "gestartet t0 | unterbrochen
                    // t1" and row 1 "weitergeführt t2". The loop then breaks after the left pair.
                    Text_3sp = AnAbmeldungen[iRow].ToShortDateString() + " " + AnAbmeldungen[iRow].ToShortTimeString();

                    lbl = new Label { Text = Text_1sp, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                    gridDatumUhrzeit.Children.Add(lbl, 0, iZeile);

                    lbl = new Label { Text = Text_3sp, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                    gridDatumUhrzeit.Children.Add(lbl, 1, iZeile);

                    iRow += 1;

                    if (iRow > AnAbmeldungen.Count - 1)
                    { break; }

                    //3. Spalte
                    if (AnAbmeldungen.Count >= iRow + 1)
                    {
                        // An odd entry is shown as "beendet" only when it is the last one and the
                        // worker is ended. Example: four entries with status 3 show t3 as
                        // "beendet", while the same list with status 2 shows "unterbrochen".
                        if (iRow < AnAbmeldungen.Count - 1 || Mitarbeiter.Status != 3)
                        {
                            Text_1sp = "unterbrochen";
                        }
                        else
                        {
                            Text_1sp = "beendet";
                        }
                    }
                    Text_3sp = AnAbmeldungen[iRow].ToShortDateString() + " " + AnAbmeldungen[iRow].ToShortTimeString();

                    lbl = new Label { Text = Text_1sp, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                    gridDatumUhrzeit.Children.Add(lbl, 2, iZeile);

                    lbl = new Label { Text = Text_3sp, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                    gridDatumUhrzeit.Children.Add(lbl, 3, iZeile);

                    iRow += 1;
                    iZeile += 1;

                }



                // The buttons sit in column 1 of the same row as the timeline. Status 1 gives
                // Pause and Stop, 2 gives Stop and Start, and 3 gives Start. Any other value gets
                // no buttons.
                switch (Mitarbeiter.Status)
                {
                    case 1:
                        //gestartet-> Pause und Stop Darstellen
                        StackLayout sl = new StackLayout { Orientation = StackOrientation.Vertical };
                        ImageButton IBPause = new ImageButton { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_stop_weiss.png", System.Reflection.Assembly.GetExecutingAssembly()), BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
                        IBPause.Clicked += Pause_Clicked;
                        sl.Children.Add(IBPause);

                        ImageButton IBStop = new ImageButton { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_weiss.png", System.Reflection.Assembly.GetExecutingAssembly()), BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
                        IBStop.Clicked += Stop_Clicked;
                        sl.Children.Add(IBStop);

                        gdGesamt.Children.Add(sl, 1, AktZeile);
                        break;
                    case 2: //pausiert -> Start und Stop Darstellen
                        sl = new StackLayout { Orientation = StackOrientation.Vertical };

                        IBStop = new ImageButton { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_weiss.png", System.Reflection.Assembly.GetExecutingAssembly()), BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
                        IBStop.Clicked += Stop_Clicked;
                        sl.Children.Add(IBStop);

                        ImageButton IBStart = new ImageButton { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_weiss.png", System.Reflection.Assembly.GetExecutingAssembly()), BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
                        IBStart.Clicked += Start_Clicked;
                        sl.Children.Add(IBStart);

                        gdGesamt.Children.Add(sl, 1, AktZeile);
                        break;
                    case 3: //beendet -> Start
                        sl = new StackLayout { Orientation = StackOrientation.Vertical };

                        IBStart = new ImageButton { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_weiss.png", System.Reflection.Assembly.GetExecutingAssembly()), BackgroundColor = Color.Transparent, WidthRequest = 40, HeightRequest = 40 };
                        IBStart.Clicked += Start_Clicked;
                        sl.Children.Add(IBStart);

                        gdGesamt.Children.Add(sl, 1, AktZeile);
                        break;
                }
            }
            AktZeile += 1;


            // The link to change date and time appears only once the worker has begun, so the
            // editor never opens for an empty list.
            if (Mitarbeiter.Status > 0)
            {
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                lbl = new Label { Text = "Änderung Datum/Uhrzeit", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#E8AD00"), FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
                TapGestureRecognizer TapGestureRecognizerDatumAendern = new TapGestureRecognizer();
                TapGestureRecognizerDatumAendern.Tapped += TapGestureRecognizer_LabelDatumAendernTapped;
                lbl.GestureRecognizers.Add(TapGestureRecognizerDatumAendern);
                gdGesamt.Children.Add(lbl, 0, AktZeile);
                AktZeile += 1;
            }

            //Mitarbeiter                
            //------------
            //Mitarbeiter: ....
            gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // A dark blue header spanning both columns, showing the worker's Nummer.
            lbl = new Label { Text = "Arbeitnehmer (" + Mitarbeiter.Personal.Nummer + ")", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White };
            lbl.BackgroundColor = Color.FromHex("#263286"); // Darstellung einer dunkelblauen Zeile
            lbl.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            gdGesamt.Children.Add(lbl, 0, AktZeile);
            Grid.SetColumnSpan(lbl, 2);
            AktZeile += 1;


            //1. Zeile: Bezeichnung
            gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The worker's Bezeichnung in the first column.
            lbl = new Label { Text = Mitarbeiter.Personal.Bezeichnung, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            gdGesamt.Children.Add(lbl, 0, AktZeile);
            AktZeile += 1;


            //Kummunikation                
            //------------
            gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lbl = new Label { Text = "Kommunikation", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White };
            lbl.BackgroundColor = Color.FromHex("#263286"); // Darstellung einer dunkelblauen Zeile
            lbl.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            gdGesamt.Children.Add(lbl, 0, AktZeile);
            Grid.SetColumnSpan(lbl, 2);
            AktZeile += 1;


            //1. Zeile: Telefon
            if (Mitarbeiter.Personal.Telefon != string.Empty)
            {
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                lbl = new Label { Text = Mitarbeiter.Personal.Telefon, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += TapGestureRecognizer_LabelTapped;
                lbl.GestureRecognizers.Add(gestureRecognizer);
                gdGesamt.Children.Add(lbl, 0, AktZeile);
                AktZeile += 1;
            }

            //2. Zeile: Mobilnummer
            if (Mitarbeiter.Personal.Mobiltelefon != string.Empty)
            {
                // Same as the phone row: tapping it goes through TapGestureRecognizer_LabelTapped.
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                lbl = new Label { Text = Mitarbeiter.Personal.Mobiltelefon, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += TapGestureRecognizer_LabelTapped;
                lbl.GestureRecognizers.Add(gestureRecognizer);
                gdGesamt.Children.Add(lbl, 0, AktZeile);
                AktZeile += 1;
            }

            // Set only after the whole grid is built, so a later OnAppearing leaves it alone until
            // a handler resets the flag.
            DatenWurdenErstellt = true;
        }

    }
}
