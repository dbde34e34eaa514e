/*
 * Lets the user edit a list of DateTime entries on a grid of date and time pickers, then hands the
 * edited list back to the caller that pushed the page. The constructor copies the given list into
 * an internal working list. OnAppearing builds the grid once, pairing even-index entries with a
 * start or resume header and odd-index entries with an interruption or end header. Each picker's
 * Id maps to its entry index, so the two change handlers can merge the picked date or time into
 * that entry and reject values that break ascending order against its neighbours. Save or cancel
 * sets a flag and pops the page; the caller then reads WurdeDieAenderungGespeichert and
 * GetAnAbmeldungen.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageDatumZeitAendern : ContentPage
    {
        private App app;
        /// <summary>
        /// Working copy that the pickers edit; GetAnAbmeldungen returns this same list object, so
        /// the caller sees every accepted change.
        /// </summary>
        private List<DateTime> AnAbmeldungenIntern = new List<DateTime>();
        /// <summary>
        /// The caller's list, kept so AnAbmeldungenInternBelegen can refill the working copy from
        /// it; this page never writes to it.
        /// </summary>
        private List<DateTime> AnAbmeldungenExtern;
        /// <summary>
        /// Used only to choose the header of the last odd-index entry: beendet when Status equals
        /// 3, unterbrochen otherwise.
        /// </summary>
        private int Status;
        /// <summary>
        /// Maps each picker's Element Id to the index of the entry it edits; the date picker and
        /// the time picker of one entry share the same index.
        /// </summary>
        private Dictionary<Guid, int> Guidliste = new Dictionary<Guid, int>();
        /// <summary>
        /// Set once the grid is built, so a later OnAppearing does not rebuild it and discard the
        /// user's edits; OnClearButtonClicked resets it to force a rebuild.
        /// </summary>
        private bool DatenWurdenErstellt;
        /// <summary>
        /// Stays false unless Speichern was pressed; the back arrow leaves it unchanged.
        /// </summary>
        private bool WurdeGespeichert;

        public PageDatumZeitAendern(List<DateTime> AnAbmeldungen, int Status)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // Globale Variablen zuweisen
            app = Application.Current as App;

            // The working copy is filled element by element, so edits on this page do not change
            // the caller's list.
            AnAbmeldungenExtern = AnAbmeldungen;
            AnAbmeldungenInternBelegen();

            this.Status = Status;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The grid is built here rather than in the constructor; the guard inside
            // TermindatenLesen turns repeated appearances into a no-op.
            TermindatenLesen();
        }

        //-----------------------------------------------------------
        async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            // Leaves without touching WurdeGespeichert, so the flag keeps its default false and
            // the caller treats this like a cancel.
            await Navigation.PopAsync();
        }

        //-----------------------------------------------------------
        private void ShowLoading(string Text)
        {
            // Anzeige der Animation
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }

        //-----------------------------------------------------------
        private void HideLoading()
        {
            // Anzeige der Animation beenden
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }

        //-----------------------------------------------------------
        private void AnAbmeldungenInternBelegen()
        {
            // Clearing first lets OnClearButtonClicked call this repeatedly without appending
            // duplicate entries.
            AnAbmeldungenIntern.Clear();

            foreach (DateTime dt in AnAbmeldungenExtern)
            {
                AnAbmeldungenIntern.Add(dt);
            }
        }

        //-----------------------------------------------------------
        public bool WurdeDieAenderungGespeichert()
        {
            return WurdeGespeichert;
        }

        //-----------------------------------------------------------
        private void TermindatenLesen()
        {
            if (DatenWurdenErstellt == true)
            {
                return;
            }

            // Pickers from an earlier build are discarded below, so their Ids are dropped too;
            // only the new pickers' Ids are added.
            Guidliste.Clear();

            // ----------------------------
            gdGesamt.Children.Clear();
            gdGesamt.RowDefinitions.Clear();

            // Lfd is the grid row counter. Each entry takes three rows: a header spanning both
            // columns, a date row and a time row. Two entries therefore fill rows 0 to 5, with
            // pickers in rows 1, 2, 4 and 5.
            int Lfd = 0;
            Label lbl = null;

            // Each pass handles two entries: the even index i and, after the i++ inside the body,
            // the odd index i plus one; the for increment then moves on to the next even index.
            // With three entries, pass one shows entries 0 and 1, and pass two shows entry 2 and
            // breaks.
            for (int i = 0; i <= AnAbmeldungenIntern.Count - 1; i++)
            {
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                string StrStart = "gestartet";
                string StrDatum = string.Empty;

                if (AnAbmeldungenIntern.Count >= i + 1)
                {
                    // Only the first entry is labelled gestartet; every later even-index entry is
                    // labelled weitergeführt.
                    if (i > 0)
                    {
                        // Nach einer Unterbrechung
                        StrStart = "weitergeführt";
                    }
                    else
                    {
                        StrStart = "gestartet";
                    }
                }

                lbl = new Label
                {
                    Text = StrStart,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#E8AD00"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                gdGesamt.Children.Add(lbl, 0, Lfd);
                Grid.SetColumnSpan(lbl, 2);

                Lfd++;
                // ---
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                lbl = new Label
                {
                    Text = "Datum",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                gdGesamt.Children.Add(lbl, 0, Lfd);


                // Format D shows the culture's long date pattern; only the date part of the entry
                // goes here, and the time goes to the TimePicker below.
                DatePicker dp = new DatePicker { Date = AnAbmeldungenIntern[i].Date, Format = "D", BackgroundColor = Color.FromHex("#5965A4"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DatePicker)) };
                gdGesamt.Children.Add(dp, 1, Lfd);
                // The handler is attached after Date is set in the initializer, so the initial
                // assignment does not fire it.
                dp.DateSelected += Dp_DateSelected;

                // The date and time pickers of one entry map to the same index i, so either
                // handler finds the same list slot.
                Guidliste.Add(dp.Id, i);

                Lfd++;
                // ---
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                lbl = new Label
                {
                    Text = "Uhrzeit",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                gdGesamt.Children.Add(lbl, 0, Lfd);


                TimePicker tp = new TimePicker { Time = AnAbmeldungenIntern[i].TimeOfDay, BackgroundColor = Color.FromHex("#5965A4"), Format = "HH:mm", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker)) };
                gdGesamt.Children.Add(tp, 1, Lfd);

                // TimePicker changes are caught through PropertyChanged and filtered to the Time
                // property in Tp_PropertyChanged. Subscribing after the initializer keeps the
                // initial Time assignment from firing it.
                tp.PropertyChanged += Tp_PropertyChanged;

                Guidliste.Add(tp.Id, i);

                // Advances to the odd-index entry; with an odd count, the last even entry has no
                // partner and the loop ends at the break below.
                i++;
                Lfd++;

                if (i > AnAbmeldungenIntern.Count - 1)
                {
                    break;
                }
                // ---
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                if (AnAbmeldungenIntern.Count >= i + 1)
                {
                    // With Status 3 and four entries, index 1 is not last, so it reads
                    // unterbrochen, and index 3 is last, so it reads beendet. With any other
                    // Status, every odd-index header reads unterbrochen.
                    if (i < AnAbmeldungenIntern.Count - 1 || Status != 3)
                    {
                        // Unterbrochen (Wenn ein weitere auf den Ende-Status folgt oder direkt auf das Ende un nur eine Abmeldung vorhanden ist, dann ist es eine Unterbrechung)
                        StrStart = "unterbrochen";
                    }
                    else
                    {
                        StrStart = "beendet";
                    }
                }

                lbl = new Label
                {
                    Text = StrStart,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#E8AD00"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                gdGesamt.Children.Add(lbl, 0, Lfd);
                Grid.SetColumnSpan(lbl, 2);

                Lfd++;
                // ---
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                lbl = new Label
                {
                    Text = "Datum",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                gdGesamt.Children.Add(lbl, 0, Lfd);


                DatePicker dp2 = new DatePicker { Date = AnAbmeldungenIntern[i].Date, BackgroundColor = Color.FromHex("#5965A4"), Format = "D", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DatePicker)) };
                gdGesamt.Children.Add(dp2, 1, Lfd);
                dp2.DateSelected += Dp_DateSelected;

                Guidliste.Add(dp2.Id, i);

                Lfd++;
                // ---
                gdGesamt.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                lbl = new Label
                {
                    Text = "Uhrzeit",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                gdGesamt.Children.Add(lbl, 0, Lfd);


                TimePicker tp2 = new TimePicker { Time = AnAbmeldungenIntern[i].TimeOfDay, Format = "HH:mm", BackgroundColor = Color.FromHex("#5965A4"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker)) };
                gdGesamt.Children.Add(tp2, 1, Lfd);

                tp2.PropertyChanged += Tp_PropertyChanged;

                Guidliste.Add(tp2.Id, i);

                Lfd++;
            }

            DatenWurdenErstellt = true;
        }

        //-----------------------------------------------------------
        async private void Tp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications for any other property are ignored.
            if (e.PropertyName == "Time")
            {
                TimePicker picker = sender as TimePicker;
                picker.Format = "HH:mm";

                if (picker == null)
                {
                    return;
                }

                // Pickers whose Id is not in the map are ignored.
                if (!Guidliste.ContainsKey(picker.Id))
                {
                    // Key nicht gefunden
                    return;
                }

                int PlatzInListe = Guidliste[picker.Id];

                int year = AnAbmeldungenIntern[PlatzInListe].Year;
                int month = AnAbmeldungenIntern[PlatzInListe].Month;
                int day = AnAbmeldungenIntern[PlatzInListe].Day;
                int hour = picker.Time.Hours;
                int minute = picker.Time.Minutes;

                // The new value keeps the entry's stored date, takes only hour and minute from the
                // picker, and sets seconds to 0.
                DateTime dt = new DateTime(year, month, day, hour, minute, 0);

                // Entries must stay in non-decreasing order. With entries 08:00, 08:30 and 12:00
                // on one day, changing the middle time to 07:45 fails this check against 08:00,
                // 12:30 fails the next check against 12:00, and 08:00 or 12:00 are accepted.
                if (PlatzInListe > 0)
                {
                    if (dt < AnAbmeldungenIntern[PlatzInListe - 1])
                    {
                        await DisplayAlert("Falsches Datum.", "Das Datum muss größer oder gleich als das vorige Datum sein.", "OK");
                        // On rejection the list keeps its previous value for this entry and the picker shows it again.
                        picker.Time = AnAbmeldungenIntern[PlatzInListe].TimeOfDay;
                        return;
                    }
                }

                if (PlatzInListe < AnAbmeldungenIntern.Count - 1)
                {
                    if (dt > AnAbmeldungenIntern[PlatzInListe + 1])
                    {
                        await DisplayAlert("Falsches Datum.", "Das Datum muss kleiner oder gleich als das nächste Datum sein.", "OK");
                        // Restoring the stored time raises the Time notification again; the stored
                        // value passes both checks because each neighbour change was checked
                        // against it, so it is written back unchanged.
                        picker.Time = AnAbmeldungenIntern[PlatzInListe].TimeOfDay;
                        return;
                    }
                }

                // Only a value that passed both neighbour checks reaches the working list.
                AnAbmeldungenIntern[PlatzInListe] = dt;
            }
        }

        //-----------------------------------------------------------
        async private void Dp_DateSelected(object sender, DateChangedEventArgs e)
        {
            DatePicker picker = sender as DatePicker;

            if (picker == null)
            {
                return;
            }

            if (!Guidliste.ContainsKey(picker.Id))
            {
                // Key nicht gefunden
                return;
            }

            int PlatzInListe = Guidliste[picker.Id];

            int year = picker.Date.Year;
            int month = picker.Date.Month;
            int day = picker.Date.Day;
            int hour = AnAbmeldungenIntern[PlatzInListe].Hour;
            int minute = AnAbmeldungenIntern[PlatzInListe].Minute;

            // Mirrors the time handler: the picked date is combined with the stored hour and
            // minute, so changing an entry's date moves it by whole days.
            DateTime dt = new DateTime(year, month, day, hour, minute, 0);

            if (PlatzInListe > 0)
            {
                if (dt < AnAbmeldungenIntern[PlatzInListe - 1])
                {
                    await DisplayAlert("Falsches Datum.", "Das Datum muss größer oder gleich als das vorige Datum sein.", "OK");
                    // Setting Date back raises DateSelected again with the stored value, which
                    // passes the checks and is written back unchanged.
                    picker.Date = AnAbmeldungenIntern[PlatzInListe].Date;
                    return;
                }
            }

            if (PlatzInListe < AnAbmeldungenIntern.Count - 1)
            {
                if (dt > AnAbmeldungenIntern[PlatzInListe + 1])
                {
                    await DisplayAlert("Falsches Datum.", "Das Datum muss kleiner oder gleich als das nächste Datum sein.", "OK");
                    picker.Date = AnAbmeldungenIntern[PlatzInListe].Date;
                    return;
                }
            }

            AnAbmeldungenIntern[PlatzInListe] = dt;
        }

        //-----------------------------------------------------------
        private void OnClearButtonClicked(object sender, EventArgs args)
        {
            // Discards all edits by refilling the working copy from the caller's list, then forces
            // a full rebuild of the grid with fresh pickers.
            AnAbmeldungenInternBelegen();

            DatenWurdenErstellt = false;
            TermindatenLesen();
        }

        //-----------------------------------------------------------
        private async void OnSpeichernButtonClicked(object sender, EventArgs args)
        {
            // The flag is set before popping, so it is already true when the caller regains
            // control.
            WurdeGespeichert = true;
            await Navigation.PopAsync();
        }

        //-----------------------------------------------------------
        private async void OnAbbrechenButtonClicked(object sender, EventArgs args)
        {
            // The edits stay in the working list; only this flag tells the caller to ignore them.
            WurdeGespeichert = false;
            await Navigation.PopAsync();
        }

        //-----------------------------------------------------------
        public List<DateTime> GetAnAbmeldungen()
        {
            // Returns the working list itself, not a copy, including any edits made before a
            // cancel.
            return AnAbmeldungenIntern;
        }
    }
}
