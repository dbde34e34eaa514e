/*
 * Shows and edits the working times of one day, stored as Arbeitszeiten rows in SQLite. Each day
 * has day sections, each with a start, an end and up to three breaks, and the page itself adds at
 * most a second section. DatenLesen loads the rows for AktuellesDatum into Tagesabschnitte, and
 * ArbeitszeitenAnzeigen rebuilds the grid from that list. Every control it builds is registered in
 * Controlliste with its section and a time code from 1 to 8, which the click, tap and time-change
 * handlers use to reach the field through SetUhrzeit. Edits stay in memory, flagged by
 * DatenGeaendert, until DatenSpeichern writes them, and ArbeitszeitenPruefen shows the first
 * inconsistency in lblFehlerhinweise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using SQLite;
using System.Reflection;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageArbeitszeiten : ContentPage
    {
        /// <summary>
        /// Editable in-memory copy of one day section. DateTime.MinValue in a time field means not
        /// entered. An id of 0 with az null marks a section that has no database row yet, so
        /// DatenSpeichern inserts it instead of updating it.
        /// </summary>
        public class clTagesabschnitt
        {
            public int id { get; set; }
            public DateTime datum { get; set; }
            /// <summary>
            /// Section number within the day: 1 for the first section, 2 for the one added by
            /// BtnHinzufuegen_Clicked. Rows are loaded ordered by it, and BtnEntfernen_Clicked
            /// relies on index 1 of Tagesabschnitte being section 2.
            /// </summary>
            public int tagesabschnitt { get; set; } = 1;
            public DateTime beginn_uhrzeit { get; set; } = DateTime.MinValue;
            public DateTime ende_uhrzeit { get; set; } = DateTime.MinValue;
            /// <summary>
            /// The pause fields p1 to p3 correspond to codes 3/4, 5/6 and 7/8 in GetUhrzeit and
            /// SetUhrzeit. Code 1 is beginn_uhrzeit and code 2 is ende_uhrzeit.
            /// </summary>
            public DateTime p1_beginn_uhrzeit { get; set; } = DateTime.MinValue;
            public DateTime p1_ende_uhrzeit { get; set; } = DateTime.MinValue;
            public DateTime p2_beginn_uhrzeit { get; set; } = DateTime.MinValue;
            public DateTime p2_ende_uhrzeit { get; set; } = DateTime.MinValue;
            public DateTime p3_beginn_uhrzeit { get; set; } = DateTime.MinValue;
            public DateTime p3_ende_uhrzeit { get; set; } = DateTime.MinValue;
            /// <summary>
            /// Set by SetUhrzeit on any write, including clearing to MinValue. DatenSpeichern only
            /// writes sections where it is true, and WurdenDatenGeaendert reads it to decide
            /// whether to ask before switching days.
            /// </summary>
            public bool DatenGeaendert;
            /// <summary>
            /// Row loaded by DatenLesen. DatenSpeichern compares each time field against this row's
            /// values and copies changed times into it before updating it.
            /// </summary>
            public Arbeitszeiten az;
        }

        /// <summary>
        /// Links one generated control to what it edits: the section t and the time code kz (1
        /// begin, 2 end, 3 to 8 pause begin/end pairs). For the add and remove buttons, kz selects
        /// the action instead of a field.
        /// </summary>
        public class clGuidObjekt
        {
            public clTagesabschnitt t;
            public int kz;

            public clGuidObjekt(clTagesabschnitt t, int kz)
            {
                this.t = t;
                this.kz = kz;
            }
        }

        /// <summary>
        /// Day being shown. It is set to now on first appearance and moved one day at a time by the
        /// arrow buttons, and its Date part is the query key in DatenLesen and in the section 2
        /// delete.
        /// </summary>
        DateTime AktuellesDatum = DateTime.MinValue;
        private SQLiteConnection _connection;
        /// <summary>
        /// Sections of the current day in display order, replaced as a whole by DatenLesen.
        /// </summary>
        List<clTagesabschnitt> Tagesabschnitte = new List<clTagesabschnitt>();
        /// <summary>
        /// Keyed by the Id of each control created in ArbeitszeitenAnzeigen. It is cleared at the
        /// start of each rebuild, so a control from an earlier build finds no entry and its handler
        /// does nothing.
        /// </summary>
        Dictionary<Guid, clGuidObjekt> Controlliste = new Dictionary<Guid, clGuidObjekt>();
        /// <summary>
        /// Number of sections rendered in the last ArbeitszeitenAnzeigen run.
        /// </summary>
        public int TagesabschnittCounter;
        /// <summary>
        /// Limits loading to the first OnAppearing, so coming back to this page from a page pushed
        /// on top keeps the chosen day and any unsaved edits.
        /// </summary>
        bool FirstOnAppearing = true;

        //=====================================================================================
        public PageArbeitszeiten()
        {
            InitializeComponent();
            
            NavigationPage.SetHasNavigationBar(this, false);

            // One synchronous connection from the platform service, used by every read and write
            // on this page.
            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        }

        //============================================================
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (FirstOnAppearing)
            {
                // Includes the time of day; the queries use only the Date part.
                AktuellesDatum = DateTime.Now;

                // Loading must come before display, because ArbeitszeitenAnzeigen renders only
                // what is in Tagesabschnitte.
                DatenLesen();

                ArbeitszeitenAnzeigen();
            }
            FirstOnAppearing = false;
        }

        //=====================================================================================
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            // Pops without calling DatenSpeichern, so edits held only in memory are not written.
            await Navigation.PopAsync();
        }
        //=====================================================================================
        private void ShowLoading(string Text)
        {
            // Shows the overlay with the given text and starts the spinner; HideLoading stops the
            // spinner before hiding the overlay.
            MyLoadingText.Text = Text;

            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }
        //====================================================================================
        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }
        //=====================================================================================
        private bool WurdenDatenGeaendert()
        {
            // True as soon as one section is flagged; an empty list gives false.
            if (Tagesabschnitte.Count(x => x.DatenGeaendert == true) >= 1)
                return true;

            return false;
        }
        //=====================================================================================
        private async Task<bool> DatenSpeichern(bool mitAbfrage, bool AllesLoeschen = false)
        {
            // With mitAbfrage the user is asked first, and answering no returns true without
            // writing while the DatenGeaendert flags stay set. Every path returns true, so callers
            // cannot tell a declined save from a written one.
            if (mitAbfrage)
            {
                bool answer = await DisplayAlert("Eingaben Speichern", "Es wurde Eingaben vorgenommen. Sollen die Eingaben gespeichert werden?", "Ja", "Nein");
                if (!answer)
                    return true;
            }

            // Each section is handled on its own. In delete mode every section is marked deleted
            // and emptied; otherwise only flagged sections are written, updating an existing row
            // or inserting a new one.
            foreach (var item in Tagesabschnitte)
            {
                //--- Wenn alles gelöscht werden soll ---
                if (AllesLoeschen)
                {
                    // Only sections with a loaded row are marked in the database, and a section
                    // never saved is just emptied. gesendet_kz is reset to 0 here, as on the
                    // update and insert paths.
                    if (item.id > 0 && item.az != null)
                    {
                        item.az.geloescht_kz = 1;
                        item.az.gesendet_kz = 0;
                        _connection.Update(item.az);
                    }

                    try
                    {
                        // Clearing every code from 1 to 8 goes through SetUhrzeit, which also sets
                        // DatenGeaendert on each section; it is reset below, so a later save does
                        // not write the cleared section back.
                        SetUhrzeit(item, 1, DateTime.MinValue);
                        SetUhrzeit(item, 2, DateTime.MinValue);
                        SetUhrzeit(item, 3, DateTime.MinValue);
                        SetUhrzeit(item, 4, DateTime.MinValue);
                        SetUhrzeit(item, 5, DateTime.MinValue);
                        SetUhrzeit(item, 6, DateTime.MinValue);
                        SetUhrzeit(item, 7, DateTime.MinValue);
                        SetUhrzeit(item, 8, DateTime.MinValue);
                    }
                    catch { }
                    item.DatenGeaendert = false;

                    // The continue skips the normal save path, so a section that was flagged
                    // before the delete is not written again.
                    continue;
                }
                //--- Wenn Datensatz geändert wurde ---
                if (item.DatenGeaendert == true)
                {
                    // For an existing row, each field is compared with the loaded value, and only
                    // a differing field gets its value and an erfasst stamp of now. Example: if
                    // only p1_ende_uhrzeit changed, only p1_ende_erfasst moves and the other
                    // erfasst values keep their old times.
                    if (item.id > 0 && item.az != null)
                    {
                        //--- Feld einzeln prüfen ---
                        if (item.beginn_uhrzeit != item.az.beginn_uhrzeit)
                        {
                            item.az.beginn_uhrzeit = item.beginn_uhrzeit;
                            item.az.beginn_erfasst = DateTime.Now;
                        }
                        if (item.ende_uhrzeit != item.az.ende_uhrzeit)
                        {
                            item.az.ende_uhrzeit = item.ende_uhrzeit;
                            item.az.ende_erfasst = DateTime.Now;
                        }
                        if (item.p1_beginn_uhrzeit != item.az.p1_beginn_uhrzeit)
                        {
                            item.az.p1_beginn_uhrzeit = item.p1_beginn_uhrzeit;
                            item.az.p1_beginn_erfasst = DateTime.Now;
                        }
                        if (item.p1_ende_uhrzeit != item.az.p1_ende_uhrzeit)
                        {
                            item.az.p1_ende_uhrzeit = item.p1_ende_uhrzeit;
                            item.az.p1_ende_erfasst = DateTime.Now;
                        }
                        if (item.p2_beginn_uhrzeit != item.az.p2_beginn_uhrzeit)
                        {
                            item.az.p2_beginn_uhrzeit = item.p2_beginn_uhrzeit;
                            item.az.p2_beginn_erfasst = DateTime.Now;
                        }
                        if (item.p2_ende_uhrzeit != item.az.p2_ende_uhrzeit)
                        {
                            item.az.p2_ende_uhrzeit = item.p2_ende_uhrzeit;
                            item.az.p2_ende_erfasst = DateTime.Now;
                        }
                        if (item.p3_beginn_uhrzeit != item.az.p3_beginn_uhrzeit)
                        {
                            item.az.p3_beginn_uhrzeit = item.p3_beginn_uhrzeit;
                            item.az.p3_beginn_erfasst = DateTime.Now;
                        }
                        if (item.p3_ende_uhrzeit != item.az.p3_ende_uhrzeit)
                        {
                            item.az.p3_ende_uhrzeit = item.p3_ende_uhrzeit;
                            item.az.p3_ende_erfasst = DateTime.Now;
                        }
                        // Writing also clears the deleted flag and the sent flag.
                        item.az.geloescht_kz = 0;
                        item.az.gesendet_kz = 0;
                        _connection.Update(item.az);
                    }
                    else
                    {
                        // A new row takes the section's date without time, its section number and
                        // only the times that were entered, each with an erfasst stamp of now.
                        // Fields still at MinValue are not assigned on az.
                        Arbeitszeiten az = new Arbeitszeiten();
                        az.datum = item.datum.Date;
                        az.tagesabschnitt = item.tagesabschnitt;
                        if (item.beginn_uhrzeit > DateTime.MinValue)
                        {
                            az.beginn_uhrzeit = item.beginn_uhrzeit;
                            az.beginn_erfasst = DateTime.Now;
                        }
                        if (item.ende_uhrzeit > DateTime.MinValue)
                        {
                            az.ende_uhrzeit = item.ende_uhrzeit;
                            az.ende_erfasst = DateTime.Now;
                        }
                        if (item.p1_beginn_uhrzeit > DateTime.MinValue)
                        {
                            az.p1_beginn_uhrzeit = item.p1_beginn_uhrzeit;
                            az.p1_beginn_erfasst = DateTime.Now;
                        }
                        if (item.p1_ende_uhrzeit > DateTime.MinValue)
                        {
                            az.p1_ende_uhrzeit = item.p1_ende_uhrzeit;
                            az.p1_ende_erfasst = DateTime.Now;
                        }
                        if (item.p2_beginn_uhrzeit > DateTime.MinValue)
                        {
                            az.p2_beginn_uhrzeit = item.p2_beginn_uhrzeit;
                            az.p2_beginn_erfasst = DateTime.Now;
                        }
                        if (item.p2_ende_uhrzeit > DateTime.MinValue)
                        {
                            az.p2_ende_uhrzeit = item.p2_ende_uhrzeit;
                            az.p2_ende_erfasst = DateTime.Now;
                        }
                        if (item.p3_beginn_uhrzeit > DateTime.MinValue)
                        {
                            az.p3_beginn_uhrzeit = item.p3_beginn_uhrzeit;
                            az.p3_beginn_erfasst = DateTime.Now;
                        }
                        if (item.p3_ende_uhrzeit > DateTime.MinValue)
                        {
                            az.p3_ende_uhrzeit = item.p3_ende_uhrzeit;
                            az.p3_ende_erfasst = DateTime.Now;
                        }
                        az.geloescht_kz = 0;
                        az.gesendet_kz = 0;

                        _connection.Insert(az);
                    }
                }

            }

            // The grid is rebuilt from the in-memory sections rather than reloaded, so after a
            // delete the day shows its emptied sections.
            ArbeitszeitenAnzeigen();

            return true;
        }
        //=====================================================================================
        private void DatenLesen()
        {
            // The list is rebuilt from the database, so unsaved edits of the day shown before are
            // discarded here.
            Tagesabschnitte.Clear();

            // Only rows not marked deleted are read, ordered by section number so that index 0 is
            // section 1.
            var stbSelect = "select * from Arbeitszeiten where Datum=? and geloescht_kz=? order by tagesabschnitt";
            // The date parameter is AktuellesDatum.Date, matching the date-only value
            // DatenSpeichern stores in az.datum.
            var bAZ = _connection.Query<Arbeitszeiten>(stbSelect, AktuellesDatum.Date, 0);
            foreach (var item in bAZ)
            {
                clTagesabschnitt ta = new clTagesabschnitt();
                ta.id = item.id;
                ta.datum = item.datum;
                ta.tagesabschnitt = item.tagesabschnitt;
                ta.beginn_uhrzeit = item.beginn_uhrzeit;
                ta.ende_uhrzeit = item.ende_uhrzeit;
                ta.p1_beginn_uhrzeit = item.p1_beginn_uhrzeit;
                ta.p1_ende_uhrzeit = item.p1_ende_uhrzeit;
                ta.p2_beginn_uhrzeit = item.p2_beginn_uhrzeit;
                ta.p2_ende_uhrzeit = item.p2_ende_uhrzeit;
                ta.p3_beginn_uhrzeit = item.p3_beginn_uhrzeit;
                ta.p3_ende_uhrzeit = item.p3_ende_uhrzeit;
                ta.DatenGeaendert = false;
                ta.az = item;

                Tagesabschnitte.Add(ta);
            }

            // With no row for the day, an empty section 1 is added so the grid always shows at
            // least one section. It stays unflagged until a time is entered, so an untouched day
            // writes nothing.
            if(Tagesabschnitte.Count == 0)
            {
                clTagesabschnitt ta = new clTagesabschnitt();
                ta.id = 0;
                ta.datum = AktuellesDatum;
                ta.tagesabschnitt = 1;
                ta.DatenGeaendert = false;
                ta.az = null;

                Tagesabschnitte.Add(ta);
            }
        }
        //=====================================================================================
        private int GetAnzahlPausen(int Tagesabschnitt)
        {
            // Counts the entered pause begins in all sections with the given number; pause ends
            // alone are not counted. Example: a section with p1 and p2 begins set and p3 empty
            // gives 2.
            int i = 0;

            foreach (var item in Tagesabschnitte)
            {
                if (item.tagesabschnitt == Tagesabschnitt)
                {
                    if(item.p1_beginn_uhrzeit > DateTime.MinValue)
                        i++;
                    if (item.p2_beginn_uhrzeit > DateTime.MinValue)
                        i++;
                    if (item.p3_beginn_uhrzeit > DateTime.MinValue)
                        i++;
                }
            }

            return i;
        }
        //=====================================================================================
        private void ArbeitszeitenAnzeigen()
        {
            // Rebuilds the whole grid from Tagesabschnitte, and row 0 stays unused. Each section
            // takes a header row, a begin row, two rows per shown pause and an end row. Example:
            // one section with no pause times gives header 1, begin 2, pause 1 begin 3, pause 1
            // end 4 and end 5.
            int row = 0;
            TagesabschnittCounter = 0;

            var UeberschriftColor = Color.FromHex("#E8AD00");
            var ArbeitszeitenColor = Color.FromHex("#99CCFF");
            var PausenColor = Color.FromHex("#CCFFCC");

            
            lblTag.Text = AktuellesDatum.ToLongDateString();

            // Old control ids are dropped before the new controls register theirs, so Controlliste
            // holds only the controls of this build.
            Controlliste.Clear();

            gdGesamt.Children.Clear();
            gdGesamt.RowDefinitions.Clear();

            //------------------------------------------------------------
            foreach (var item in Tagesabschnitte)
            {
                TagesabschnittCounter++;

                row++;
               
                Label lblTagesabschnitt = new Label
                {
                    Text = "Arbeitstag Beginn / Ende",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = 5,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#263286"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                };
                gdGesamt.Children.Add(lblTagesabschnitt, 0, row);

                Label lblUhrzeit = new Label
                {
                    Text = "Uhrzeit",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("#263286"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                };
                gdGesamt.Children.Add(lblUhrzeit, 1, row);

                // The placeholder in column 2 is added only when the section has at least one
                // pause begin.
                if (GetAnzahlPausen(item.tagesabschnitt) > 0)
                {
                    Label lblTeilempty = new Label
                    {
                        Text = "---",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromHex("#263286"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    };
                    gdGesamt.Children.Add(lblTeilempty, 2, row);
                }

                row++;
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                AddLabel(item, 1, row, "Arbeitstag Beginn", ArbeitszeitenColor);
                AddZeiteingabe(item, 1, row);

                row++;
                // Pause i pairs code k1 (begin) with code k2 (end): 3/4, 5/6 and 7/8.
                for (int i=1; i<=3; i++)
                {
                    int k1 = 0;
                    int k2 = 0;

                    switch (i)
                    {
                        case 1:
                            k1 = 3;
                            k2 = 4;
                            break;
                        case 2:
                            k1 = 5;
                            k2 = 6;
                            break;
                        case 3:
                            k1 = 7;
                            k2 = 8;
                            break;
                    }
                    // Pause 1 is always shown. Pause 2 appears only once pause 1 has an end time
                    // (code 4), and pause 3 only once pause 2 has one (code 6). Example: with the
                    // p1 begin set and the p1 end empty, only the pause 1 rows are built.
                    if (i > 1 && GetUhrzeit(item, k1-1) == DateTime.MinValue)
                        continue;

                    gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    AddLabel(item, k1, row, "Pause Beginn", PausenColor);
                    AddZeiteingabe(item, k1, row);
                    // The remove button goes next to the pause begin whenever either time of that
                    // pause is set.
                    if ((k1 == 3 && (item.p1_beginn_uhrzeit != DateTime.MinValue || item.p1_ende_uhrzeit != DateTime.MinValue)) ||
                        (k1 == 5 && (item.p2_beginn_uhrzeit != DateTime.MinValue || item.p2_ende_uhrzeit != DateTime.MinValue)) ||
                        (k1 == 7 && (item.p3_beginn_uhrzeit != DateTime.MinValue || item.p3_ende_uhrzeit != DateTime.MinValue)))
                    {
                        AddEntfernenImage(item, k1, row);
                    }

                    row++;
                    gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    AddLabel(item, k2, row, "Pause Ende", PausenColor);
                    AddZeiteingabe(item, k2, row);

                    row++;
                }

                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                AddLabel(item, 2, row, "Arbeitstag Ende", ArbeitszeitenColor);
                AddZeiteingabe(item, 2, row);

                row++;

                // Validation runs after each section is built. Each call checks all sections, so
                // the message from the last call is what stays visible.
                ArbeitszeitenPruefen();
            }
        }
        //================================================================================
        private void AddEntfernenImage(clTagesabschnitt t, int kz, int Zeile)
        {
            // Remove button in column 2 of the given row. Its kz decides what BtnEntfernen_Clicked
            // clears: 2 removes section 2, while 3, 5 or 7 clears that pause's begin and end.
            ImageButton btnEntfernen = new ImageButton();
            btnEntfernen.HeightRequest = 30;
            btnEntfernen.WidthRequest = 30;
            btnEntfernen.Aspect = Aspect.AspectFit;
            // Button images are loaded as embedded resources of this assembly.
            btnEntfernen.Source = ImageSource.FromResource("ZENLEVIA.Images.Minus.png", Assembly.GetExecutingAssembly());
            btnEntfernen.BackgroundColor = Color.Transparent;
            btnEntfernen.Margin = 5;
            btnEntfernen.Clicked += BtnEntfernen_Clicked;
            Controlliste.Add(btnEntfernen.Id, new clGuidObjekt(t, kz));
            gdGesamt.Children.Add(btnEntfernen, 2, Zeile);
        }
        //================================================================================
        private void AddHinzufuegenImage(clTagesabschnitt t, int kz, int Zeile)
        {
            // Add button in column 2 of the given row; only kz 2 has an action in
            // BtnHinzufuegen_Clicked, which adds section 2.
            ImageButton btnHinzufuegen = new ImageButton();
            btnHinzufuegen.HeightRequest = 30;
            btnHinzufuegen.WidthRequest = 30;
            btnHinzufuegen.Aspect = Aspect.AspectFit;
            btnHinzufuegen.Source = ImageSource.FromResource("ZENLEVIA.Images.Plus.png", Assembly.GetExecutingAssembly());
            btnHinzufuegen.BackgroundColor = Color.Transparent;
            btnHinzufuegen.Margin = 5;
            btnHinzufuegen.Clicked += BtnHinzufuegen_Clicked;
            Controlliste.Add(btnHinzufuegen.Id, new clGuidObjekt(t, kz));
            gdGesamt.Children.Add(btnHinzufuegen, 2, Zeile);
        }
        //================================================================================
        private bool IstUhrzeitVorhanden(clTagesabschnitt t, int kz)
        {
            // A time counts as present when it is later than MinValue; an unknown code returns
            // false.
            switch (kz)
            {
                case 1:
                    if (t.beginn_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 2:
                    if (t.ende_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 3:
                    if (t.p1_beginn_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 4:
                    if (t.p1_ende_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 5:
                    if (t.p2_beginn_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 6:
                    if (t.p2_ende_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 7:
                    if (t.p3_beginn_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
                case 8:
                    if (t.p3_ende_uhrzeit > DateTime.MinValue)
                        return true;
                    break;
            }

            return false;
        }
        //================================================================================
        private DateTime GetUhrzeit(clTagesabschnitt t, int kz)
        {
            // Maps a code from 1 to 8 to its field; any other code reads as MinValue, meaning not
            // entered.
            switch (kz)
            {
                case 1:
                    return t.beginn_uhrzeit;
                case 2:
                    return t.ende_uhrzeit;
                case 3:
                    return t.p1_beginn_uhrzeit;
                case 4:
                    return t.p1_ende_uhrzeit;
                case 5:
                    return t.p2_beginn_uhrzeit;
                case 6:
                    return t.p2_ende_uhrzeit;
                case 7:
                    return t.p3_beginn_uhrzeit;
                case 8:
                    return t.p3_ende_uhrzeit;
            }

            return DateTime.MinValue;
        }
        //================================================================================
        private void SetUhrzeit(clTagesabschnitt t, int kz, DateTime Uhrzeit)
        {
            // An unknown code changes no field, but the section is still flagged below.
            switch (kz)
            {
                case 1:
                    t.beginn_uhrzeit = Uhrzeit;
                    break;
                case 2:
                    t.ende_uhrzeit = Uhrzeit;
                    break;
                case 3:
                    t.p1_beginn_uhrzeit = Uhrzeit;
                    break;
                case 4:
                    t.p1_ende_uhrzeit = Uhrzeit;
                    break;
                case 5:
                    t.p2_beginn_uhrzeit = Uhrzeit;
                    break;
                case 6:
                    t.p2_ende_uhrzeit = Uhrzeit;
                    break;
                case 7:
                    t.p3_beginn_uhrzeit = Uhrzeit;
                    break;
                case 8:
                    t.p3_ende_uhrzeit = Uhrzeit;
                    break;
            }

            // The section is flagged on every call, even when the new value equals the old one or
            // is MinValue.
            t.DatenGeaendert = true;
        }
        //================================================================================
        private void AddLabel(clTagesabschnitt t, int kz, int Zeile, string LabelText, Color BackColor)
        {
            Label l = new Label
            {
                Text = LabelText,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            var f = new Frame
            {
                Content = l,
                Opacity = 0.7,
                BackgroundColor = BackColor,
                HasShadow = false,
                Margin = 5,
                CornerRadius = 15
            };
            // Only an empty time makes its label tappable, and tapping stamps the current time
            // like the clock button. Once a time exists the label is plain, and the time is
            // changed through the TimePicker.
            if (IstUhrzeitVorhanden(t, kz) == false)
            {
                var tgr = new TapGestureRecognizer();
                tgr.Tapped += TapGestureRecognizer_LabelTapped;
                l.GestureRecognizers.Add(tgr);
                Controlliste.Add(l.Id, new clGuidObjekt(t, kz));
            }

            gdGesamt.Children.Add(f, 0, Zeile);
        }
        //================================================================================
        private void AddZeiteingabe(clTagesabschnitt t, int kz, int Zeile)
        {
            string Format = "HH:mm";

            // An entered time shows a TimePicker; an empty one shows a clock button that sets the
            // current time.
            if (IstUhrzeitVorhanden(t, kz))
            {
                TimePicker tp = new TimePicker()
                {
                    Format = Format,
                    TextColor = Color.Black,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(TimePicker)),
                };
                // Time is set before the handler is attached, so filling the picker does not count
                // as an edit.
                tp.Time = GetUhrzeit(t, kz).TimeOfDay;
                tp.PropertyChanged += TimePicker_PropertyChanged;
                Controlliste.Add(tp.Id, new clGuidObjekt(t, kz));
                gdGesamt.Children.Add(tp, 1, Zeile);

                // The add or remove button for section 2 goes in column 2 of the row below section
                // 1's end, and appears only once that end time is entered. With two sections it
                // removes the second one; otherwise it adds one.
                if (kz == 2) // letzte TimePicker in Reihe
                {
                    Zeile++;
                    if (t.tagesabschnitt == 1) // erste Tagesabschnitt
                    {
                        if (Tagesabschnitte.Count == 2) // Bereits für den 2. vorhanden - zweiten löschen
                        {
                            AddEntfernenImage(t, kz, Zeile);
                        }
                        else // Noch nicht für zweiten vorhanden - Hinzufügen
                        {
                            AddHinzufuegenImage(t, kz, Zeile);
                        }
                    }
                }
            }
            else
            {
                ImageButton btnUhrzeit = new ImageButton();
                btnUhrzeit.HeightRequest = 40;
                btnUhrzeit.WidthRequest = 40;
                btnUhrzeit.Aspect = Aspect.AspectFit;
                btnUhrzeit.Source = ImageSource.FromResource("ZENLEVIA.Images.erinnerungen_weiss.png", Assembly.GetExecutingAssembly());
                btnUhrzeit.BackgroundColor = Color.Transparent;
                btnUhrzeit.Margin = 5;
                btnUhrzeit.VerticalOptions = LayoutOptions.CenterAndExpand;
                btnUhrzeit.HorizontalOptions = LayoutOptions.CenterAndExpand;
                btnUhrzeit.Clicked += BtnUhrzeit_Clicked;
                Controlliste.Add(btnUhrzeit.Id, new clGuidObjekt(t, kz));
                gdGesamt.Children.Add(btnUhrzeit, 1, Zeile);
            }
        }
        //================================================================================
        async void TimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Time changes are handled. The section's own date is combined with the picked
            // hour and minute, with seconds set to 0.
            if (e.PropertyName == "Time")
            {
                TimePicker tp = sender as TimePicker;
                if (tp == null)
                    return;

                if (Controlliste.ContainsKey(tp.Id) == false)
                    return;

                clGuidObjekt go = Controlliste[tp.Id];
                if (go != null)
                {
                    int Jahr = go.t.datum.Year;
                    int Monat = go.t.datum.Month;
                    int Tag = go.t.datum.Day;
                    int Std = tp.Time.Hours;
                    int Min = tp.Time.Minutes;

                    DateTime dat = new DateTime(Jahr, Monat, Tag, Std, Min, 0);
                    // A time later than now is refused and the picker is reset to the stored
                    // value, and that reset fires this handler again with the stored time.
                    // Example: on today at 10:15, picking 11:00 is refused, while on an earlier
                    // day any time passes.
                    if (dat > DateTime.Now)
                    {
                        await DisplayAlert("Uhrzeit falsch", "Die Uhrzeit darf nicht in der Zukunft liegen.", "OK");

                        tp.Time = GetUhrzeit(go.t, go.kz).TimeOfDay;
                        return;
                    }

                    // Here the grid is only validated, not rebuilt, so buttons or pause rows that
                    // depend on this time appear at the next rebuild.
                    SetUhrzeit(go.t, go.kz, dat);

                    ArbeitszeitenPruefen();
                }
            }
        }
        //================================================================================
        private void BtnUhrzeit_Clicked(object sender, EventArgs e)
        {
            ImageButton b = sender as ImageButton;
            if (b == null)
                return;

            // Handlers look the control up by its Id, and a sender with no entry, such as one from
            // an earlier build, is ignored.
            if (Controlliste.ContainsKey(b.Id))
            {
                clGuidObjekt go = Controlliste[b.Id];
                if (go != null)
                {
                    // Stamps the current time on the date of the displayed day.
                    SetUhrzeit(go.t, go.kz, go.t.datum.Date.Add(DateTime.Now.TimeOfDay));
                    // A rebuild is needed because the clock button turns into a TimePicker, and
                    // further pause rows or buttons may now appear.
                    ArbeitszeitenAnzeigen();
                }
            }
        }
        //================================================================================
        private void TapGestureRecognizer_LabelTapped(object sender, EventArgs e)
        {
            Label b = sender as Label;
            if (b == null)
                return;

            if (Controlliste.ContainsKey(b.Id))
            {
                clGuidObjekt go = Controlliste[b.Id];
                if (go != null)
                {
                    // Same stamping as the clock button: the shown day's date plus the current
                    // clock time, seconds included.
                    SetUhrzeit(go.t, go.kz, go.t.datum.Date.Add(DateTime.Now.TimeOfDay));
                    ArbeitszeitenAnzeigen();
                }
            }
        }
        //================================================================================
        private void BtnEntfernen_Clicked(object sender, EventArgs e)
        {
            ImageButton b = sender as ImageButton;
            if (b == null)
                return;

            if (Controlliste.ContainsKey(b.Id))
            {
                clGuidObjekt go = Controlliste[b.Id];
                if (go != null)
                {
                    // kz 2 comes only from the remove button below section 1's end, which is shown
                    // when two sections exist, so index 1 is section 2.
                    switch (go.kz)
                    {
                        case 2:
                            Tagesabschnitte.RemoveAt(1);
                            // Unlike other edits, this is written at once: every section 2 row of
                            // the day is marked deleted and unsent without waiting for
                            // DatenSpeichern.
                            _connection.Execute("update Arbeitszeiten set  geloescht_kz=1 , gesendet_kz = 0 where Datum=? and tagesabschnitt = 2 ", AktuellesDatum.Date);
                            break;
                        case 3:
                            // Clearing a pause goes through SetUhrzeit, so the section is flagged
                            // and the cleared times are written on the next save.
                            SetUhrzeit(go.t, 3, DateTime.MinValue);
                            SetUhrzeit(go.t, 4, DateTime.MinValue);
                            break;
                        case 5:
                            SetUhrzeit(go.t, 5, DateTime.MinValue);
                            SetUhrzeit(go.t, 6, DateTime.MinValue);
                            break;
                        case 7:
                            SetUhrzeit(go.t, 7, DateTime.MinValue);
                            SetUhrzeit(go.t, 8, DateTime.MinValue);
                            break;
                    }

                    ArbeitszeitenAnzeigen();
                }
            }
        }
        //================================================================================
        private void BtnHinzufuegen_Clicked(object sender, EventArgs e)
        {
            ImageButton b = sender as ImageButton;
            if (b == null)
                return;

            if (Controlliste.ContainsKey(b.Id))
            {
                clGuidObjekt go = Controlliste[b.Id];
                if (go != null)
                {
                    // Adds an empty, unflagged section 2 dated to AktuellesDatum; it is only
                    // written once a time is entered and saved.
                    if (go.kz == 2)
                    {
                        clTagesabschnitt ta = new clTagesabschnitt();
                        ta.id = 0;
                        ta.datum = AktuellesDatum;
                        ta.tagesabschnitt = 2;
                        ta.DatenGeaendert = false;
                        ta.az = null;

                        Tagesabschnitte.Add(ta);

                        ArbeitszeitenAnzeigen();
                    }
                }
            }
        }

        //================================================================================
        private async void BtnVorigerTag_Clicked(object sender, EventArgs e)
        {
            // Going back is allowed down to six days before today. From today minus 5 the step to
            // today minus 6 works, and at today minus 6 the method returns.
            DateTime dt = AktuellesDatum.Date;
            var aktdat = DateTime.Now; aktdat = aktdat.Date;
            if (dt <= aktdat.AddDays(-6))
                return;

            // Pending edits are offered for saving before the day changes, since DatenLesen then
            // replaces the sections; declining drops them.
            if (WurdenDatenGeaendert())
            {
                await DatenSpeichern(true, false);
            }

            AktuellesDatum = AktuellesDatum.AddDays(-1);

            DatenLesen();

            ArbeitszeitenAnzeigen();
        }
        //================================================================================
        private async void BtnNaechsterTag_Clicked(object sender, EventArgs e)
        {
            // Stepping past today is blocked.
            if (AktuellesDatum.Date == DateTime.Now.Date)
                return;

            if (WurdenDatenGeaendert())
            {
                await DatenSpeichern(true, false);
            }

            AktuellesDatum = AktuellesDatum.AddDays(1);

            DatenLesen();

            ArbeitszeitenAnzeigen();
        }
        //================================================================================
        private void ArbeitszeitenPruefen()
        {
            // Checks each section in order and shows the first problem found, clearing the message
            // when a section passes. AlleUhrzeitenNull is not reset per section, so it stays true
            // only while every section seen so far is empty; an empty first section ends the check
            // without looking at the second.
            bool AlleUhrzeitenNull = true;
            int i = 0;
            

            foreach (var item in Tagesabschnitte)
            {
                i++;

                for (int j=1; j <= 8; j++)
                {
                    if(GetUhrzeit(item, j) > DateTime.MinValue)
                        AlleUhrzeitenNull = false;
                }
                if (AlleUhrzeitenNull)
                {
                    lblFehlerhinweise.Text = String.Empty;
                    lblFehlerhinweise.IsVisible = false;

                    return;
                }

                // An end time without a begin time is reported first.
                if (item.ende_uhrzeit > DateTime.MinValue && item.beginn_uhrzeit == DateTime.MinValue)
                {
                    lblFehlerhinweise.Text = "Es ist eine Arbeitstag Ende Uhrzeit vorhanden aber keine Arbeitstag Beginn Uhrzeit.";
                    lblFehlerhinweise.IsVisible = true;
                    return;
                }
                // Times compare as full DateTime values; times entered on this page lie on the
                // section's date.
                if (item.ende_uhrzeit > DateTime.MinValue && item.beginn_uhrzeit > DateTime.MinValue && item.beginn_uhrzeit > item.ende_uhrzeit)
                {
                    lblFehlerhinweise.Text = "Die Arbeitstag Ende Uhrzeit ist kleiner als die Arbeitstag Beginn Uhrzeit.";
                    lblFehlerhinweise.IsVisible = true;
                    return;
                }

                int AnzahlPausen = GetAnzahlPausen(item.tagesabschnitt);
                // Any pause begin needs a section begin. Only begins are counted, so a pause end
                // on its own passes this check.
                if (item.beginn_uhrzeit == DateTime.MinValue && AnzahlPausen > 0)
                {
                    lblFehlerhinweise.Text = "Es sind Pausenzeiten vorhanden aber keine Arbeitstag Beginn Uhrzeit.";
                    lblFehlerhinweise.IsVisible = true;
                    return;
                }

                for (int k = 1; k <= 3; k++)
                {
                    int k1 = 0;
                    int k2 = 0;

                    switch (k)
                    {
                        case 1:
                            k1 = 3;
                            k2 = 4;
                            break;
                        case 2:
                            k1 = 5;
                            k2 = 6;
                            break;
                        case 3:
                            k1 = 7;
                            k2 = 8;
                            break;
                    }

                    // Each pause must have a begin no later than its end, with both times inside
                    // the section's begin and end. Example: begin 08:00, end 16:00 and a pause
                    // from 12:30 to 12:00 gives the begin-after-end message.
                    DateTime v1 = GetUhrzeit(item, k1);
                    DateTime v2 = GetUhrzeit(item, k2);
                    if (v1 > DateTime.MinValue && v2 > DateTime.MinValue && v1 > v2)
                    {
                        lblFehlerhinweise.Text = "Eine Beginn Pausenzeit darf nicht größer als die Ende Pausenzeit sein.";
                        lblFehlerhinweise.IsVisible = true;
                        return;
                    }
                    if (v1 > DateTime.MinValue)
                    {
                        // For v1, beginn_uhrzeit is set at this point, because a pause begin
                        // without a section begin already returned above.
                        if (v1 < item.beginn_uhrzeit)
                        {
                            lblFehlerhinweise.Text = "Eine Beginn Pausenzeit ist kleiner als die Arbeitstag Beginn Uhrzeit.";
                            lblFehlerhinweise.IsVisible = true;
                            return;
                        }
                        if (item.ende_uhrzeit > DateTime.MinValue && v1 > item.ende_uhrzeit)
                        {
                            lblFehlerhinweise.Text = "Eine Beginn Pausenzeit ist größer als die Arbeitstag Ende Uhrzeit.";
                            lblFehlerhinweise.IsVisible = true;
                            return;
                        }
                    }
                    if(v2 > DateTime.MinValue)
                    {
                        if (v2 < item.beginn_uhrzeit)
                        {
                            lblFehlerhinweise.Text = "Eine Ende Pausenzeit ist kleiner als die Arbeitstag Beginn Uhrzeit.";
                            lblFehlerhinweise.IsVisible = true;
                            return;
                        }
                        if (item.ende_uhrzeit > DateTime.MinValue && v2 > item.ende_uhrzeit)
                        {
                            lblFehlerhinweise.Text = "Eine Ende Pausenzeit ist größer als die Arbeitstag Ende Uhrzeit.";
                            lblFehlerhinweise.IsVisible = true;
                            return;
                        }
                    }
                }

                // Reached when this section passes; a later section may set a message again.
                lblFehlerhinweise.Text = String.Empty;
                lblFehlerhinweise.IsVisible = false;
            }

            // With two sections, section 1 must end no later than section 2 begins. This is only
            // reached when no section returned early.
            if(i == 2)
            {
                if(Tagesabschnitte[0].ende_uhrzeit > Tagesabschnitte[1].beginn_uhrzeit)
                {
                    lblFehlerhinweise.Text = "Die zweite Arbeitstag Beginn Uhrzeit ist kleiner , als die erste Arbeitstag Ende Uhrzeit.";
                    lblFehlerhinweise.IsVisible = true;
                    return;
                }
            }
        }
        //=====================================================================================
        private async void OnAbbrechenButtonClicked(object sender, EventArgs args)
        {
            // Leaves without saving; of the edits, only a section 2 removal, which was written at
            // once, persists.
            await Navigation.PopAsync();
        }
        //=====================================================================================
        private async void OnSpeichernButtonClicked(object sender, EventArgs args)
        {
            // Saves without asking, then leaves the page.
            await DatenSpeichern(false, false);

            await Navigation.PopAsync();
        }
        //=====================================================================================
        private async void OnLoeschenButtonClicked(object sender, EventArgs args)
        {
            // Marks all of the day's loaded rows deleted and empties the sections, staying on the
            // page.
            await DatenSpeichern(false, true);
        }
    }
}
