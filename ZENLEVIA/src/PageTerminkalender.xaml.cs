/*
 * Builds a month calendar page for appointments. The grid has a week-number column and up to six
 * week rows, and each day cell shows either appointment counts and hours or appointment names,
 * plus holiday, vacation and absence markers. OnAppearing and the month buttons load Terminliste
 * through TermineLesen and then call KalenderFuellen, which rebuilds the whole grid, records in
 * Tagesliste which cell stands for which day, and finally selects a day through
 * TermineFuerTagAnzeigen. Taps on day cells and list entries go through OnDayTapped or
 * LvTermine_ItemTapped to the day list or to other pages. Moving an appointment through
 * PageDatumZeit writes the new date to SQLite, queues a Sendeprotokoll entry, triggers sending and
 * rebuilds the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTerminkalender : ContentPage
    {
        /// <summary>
        /// The appointment passed in on construction, possibly null; it decides the start month,
        /// the header labels and which day is selected after each rebuild.
        /// </summary>
        clDaten.clTermin Termin;
        /// <summary>
        /// Maps the Id of each day-cell StackLayout of the shown month to its day number. It is
        /// cleared and refilled on every rebuild because the cells are recreated, and OnDayTapped
        /// and TagImKalenderMarkieren read it to tell real day cells from padding cells.
        /// </summary>
        Dictionary<Guid, int> Tagesliste = new Dictionary<Guid, int>();
        /// <summary>
        /// Vacation, absence and holiday entries are only read here, to set the UR, FZ and FT
        /// markers and to fill the holiday list; while a list is empty, none of its markers appear.
        /// </summary>
        List<clUrlaub> Urlaubsliste = new List<clUrlaub>();
        List<clFehlzeit> Fehlzeitenliste = new List<clFehlzeit>();
        /// <summary>
        /// Appointments as returned by TermineLesen, reloaded on first appearance and on each month
        /// change; KalenderFuellen and TermineFuerTagAnzeigen both read from it.
        /// </summary>
        List<clDaten.clTermin> Terminliste = new List<clDaten.clTermin>();
        List<clFeiertag> Feiertagsliste = new List<clFeiertag>();
        /// <summary>
        /// Month being shown. KalenderFuellen uses only its year and month, but
        /// TermineFuerTagAnzeigen also uses its day when no passed appointment falls in the month.
        /// </summary>
        DateTime AktuellerMonat = DateTime.MinValue;
        DateTime AktuellerTag = DateTime.MinValue;
        /// <summary>
        /// True shows per-day count and hours in the cells plus the appointment list below the
        /// grid; false shows the appointment names inside the cells and hides the list.
        /// </summary>
        bool MitListe = true;
        bool TerminWurdeVerschobenOderhinzugefuegt;
        /// <summary>
        /// Set after the first OnAppearing so that coming back from pushed pages does not reload
        /// and rebuild the calendar again.
        /// </summary>
        bool KalenderFuellenUnterOnAppearingBereitsAufgerufen;

        /// <summary>
        /// Picks the start month. With no appointment, the current date and time is kept as is;
        /// otherwise nt_termin, or today while nt_termin is still DateTime.MinValue, is passed
        /// through clFunktionen.GetErstenTagDesMonats. Loading waits for OnAppearing.
        /// </summary>
        public PageTerminkalender(clDaten.clTermin Termin)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.Termin = Termin;
            if (Termin == null)
                AktuellerMonat = DateTime.Now;
            else
            {
                if (Termin.nt_termin == DateTime.MinValue)
                    AktuellerMonat = clFunktionen.GetErstenTagDesMonats(DateTime.Now);
                else
                    AktuellerMonat = clFunktionen.GetErstenTagDesMonats(Termin.nt_termin);
            }
        }

        protected override async void OnAppearing()
        {
            // Only the first appearance loads and builds; later appearances, such as after
            // PageTermin or PageObjektdetails are popped, keep the existing grid.
            if (!KalenderFuellenUnterOnAppearingBereitsAufgerufen)
            {
                Terminliste = await TermineLesen();
                KalenderFuellen();
            }
            this.KalenderFuellenUnterOnAppearingBereitsAufgerufen = true;

            base.OnAppearing();
        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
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

        void KalenderFuellen()
        {
            // Everything is recreated, so the old Id mapping, grid rows and children go first;
            // without this, stale Ids would stay in Tagesliste and rows would pile up on each
            // rebuild.
            Tagesliste.Clear();
            Kalender.RowDefinitions.Clear();
            Kalender.Children.Clear();

            // With no appointment, the three header labels are hidden. With one that has no
            // nt_termin yet, fixed texts are shown; otherwise its date and time.
            if (Termin == null)
            {
                lblTerminUeberschrift.IsVisible = false;
                lblTermin.IsVisible = false;
                lblTerminHierhinVerschieben.IsVisible = false;
            }
            else if (Termin.nt_termin == DateTime.MinValue)
            {
                lblTermin.Text = "Es wurde noch kein Termin angegeben.";
                lblTerminHierhinVerschieben.Text = "Den nächsten Termin an diesen Tag anlegen.";
            }
            else
                lblTermin.Text = Termin.nt_termin.ToShortDateString() + " " + Termin.nt_uhrzeit;

            lblMonat.Text = clFunktionen.BezeichnungMonat(AktuellerMonat.Month, 0) + " " + AktuellerMonat.Year.ToString();
            clTag[,] ArrKalender;
            // Row 0 of the array stays unused and column 0 only carries the week number, so array
            // indices 1 to 6 and 1 to 7 match grid rows and columns directly.
            ArrKalender = new clTag[7, 8]; //Zeile, Spalte; null-te Spalte ist KW

            DateTime Datum = new DateTime(AktuellerMonat.Year, AktuellerMonat.Month, 1);

            // Steps back to the start of the first row. If GetTagDerWoche returns 4, Tag becomes
            // 3, the grid starts three days before the first, columns 1 to 3 hold days of the
            // previous month, and the first lands in column 4.
            int Tag = clFunktionen.GetTagDerWoche(Datum);
            if (Tag > 1)
            {
                Tag--;
                Datum = Datum.AddDays(-Tag);
            }

            DateTime DatumString = Datum;
            // Fills 42 consecutive days, six rows of seven. The week number comes from the row's
            // first date, and columns 6 and 7 are flagged as weekend.
            for (int Zei = 1; Zei < 7; Zei++)
            {
                int KW = clFunktionen.DateTimeToKw(DatumString);
                clTag neuTag = new clTag();
                neuTag.KW = KW;
                ArrKalender[Zei, 0] = neuTag;
                for (int Spa = 1; Spa < 8; Spa++)
                {
                    neuTag = new clTag();
                    neuTag.KW = KW;
                    neuTag.Tag = DatumString.Day;
                    neuTag.Monat = DatumString.Month;
                    neuTag.Jahr = DatumString.Year;
                    if (Spa > 5)
                        neuTag.Wochenende = true;
                    else
                        neuTag.Wochenende = false;

                    neuTag.Datum = DatumString;
                    ArrKalender[Zei, Spa] = neuTag;
                    DatumString = DatumString.AddDays(1);
                }
            }

            // Adds each appointment whose date matches a cell to that cell: the count, a
            // bullet-prefixed name with hours for name mode, and the summed hours. The sum is
            // replaced rather than added while it is 0 or less, so appointments of 2 and 1.5 hours
            // give 3.5.
            for (int Zei = 1; Zei <= 6; Zei++)
                for (int Spa = 1; Spa <= 7; Spa++)
                {
                    clTag t = ArrKalender[Zei, Spa];
                    foreach (clDaten.clTermin u in Terminliste)
                        if (u.Datum.Date == t.Datum.Date)
                        {
                            t.AnzahlTermine++;
                            t.TerminBezeichnung += "•" + u.Bezeichnung + " " + clFunktionen.AlsBetrag(u.Stunden);

                            if (t.Stunden > 0)
                                t.Stunden = t.Stunden + u.Stunden;
                            else
                                t.Stunden = u.Stunden;
                        }
                }

            Style TagesStyleA = new Style(typeof(Label))
            {
                Setters = {
                    new Setter() { Property = Label.BackgroundColorProperty, Value = Color.FromHex("#263286") },
                    new Setter() { Property = Label.TextColorProperty,       Value = Color.White           },
                    new Setter() { Property = Label.FontSizeProperty,        Value = Device.GetNamedSize( NamedSize.Small, typeof( Label ) ) },
                }
            };

            Label neuLabel = null;

            // Grid row 0 is the header, with KW in column 0 and the weekday names in columns 1 to
            // 7, all in the shared dark style.
            Kalender.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            neuLabel = new Label { Text = "KW", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            neuLabel.Style = TagesStyleA;
            Kalender.Children.Add(neuLabel, 0, 0);

            for (int wSpa = 1; wSpa <= 7; wSpa++)
            {
                neuLabel = new Label { Text = clFunktionen.BezeichnungTag(wSpa, 2), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                neuLabel.Style = TagesStyleA;
                Kalender.Children.Add(neuLabel, wSpa, 0);
            }
            // AnzahlZeilen ends as the last array row holding a day of the shown month, so
            // trailing rows made only of next-month days are not drawn. For example, a 30-day
            // month whose first lands in column 1 ends in row 5, column 2, giving five rows.
            int AnzahlZeilen = 0;

            for (int wZei = 1; wZei <= 6; wZei++)
                for (int wSpa = 1; wSpa <= 7; wSpa++)
                {
                    if (ArrKalender[wZei, wSpa].Jahr == AktuellerMonat.Year && ArrKalender[wZei, wSpa].Monat == AktuellerMonat.Month)
                        AnzahlZeilen = wZei;
                }

            for (int wZei = 1; wZei <= AnzahlZeilen; wZei++)
            {
                Kalender.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                neuLabel = new Label { Text = ArrKalender[wZei, 0].KW.ToString(), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                neuLabel.Style = TagesStyleA;
                Kalender.Children.Add(neuLabel, 0, wZei);
            }

            for (int wZei = 1; wZei <= AnzahlZeilen; wZei++)
                for (int wSpa = 1; wSpa <= 7; wSpa++)
                {
                    var adjLayout = new StackLayout();
                    // Only days of the shown month get an Id entry and a tap handler. Comparing
                    // the month alone is enough, because 42 days span at most three consecutive
                    // months.
                    if (ArrKalender[wZei, wSpa].Monat == AktuellerMonat.Month)
                    {
                        Tagesliste.Add(adjLayout.Id, ArrKalender[wZei, wSpa].Datum.Day);
                        // The lambda captures this cell's layout and passes it as sender, which
                        // OnDayTapped then resolves through Tagesliste.
                        adjLayout.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => OnDayTapped(adjLayout, EventArgs.Empty)) });
                    }
                    adjLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                    adjLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                    adjLayout.BackgroundColor = Color.FromHex("#eee");

                    neuLabel = new Label();

                    // Markers are assigned in the order holiday, vacation, absence, each
                    // overwriting the previous one, so absence wins over vacation and vacation
                    // over holiday. A holiday matches only when its Datum equals the cell date
                    // exactly, time included; cell dates are at midnight.
                    foreach (clFeiertag wFeiertag in Feiertagsliste)
                    {
                        if (wFeiertag.Datum == ArrKalender[wZei, wSpa].Datum)
                            ArrKalender[wZei, wSpa].BU = "FT";
                    }

                    foreach (clUrlaub wUrlaub in Urlaubsliste)
                    {
                        // A vacation covers von to bis inclusive, and a bis of DateTime.MinValue
                        // counts as open-ended; absences below follow the same rule.
                        if (wUrlaub.von <= ArrKalender[wZei, wSpa].Datum)
                            if (wUrlaub.bis >= ArrKalender[wZei, wSpa].Datum || wUrlaub.bis.Date == DateTime.MinValue.Date)
                                ArrKalender[wZei, wSpa].BU = "UR";
                    }

                    foreach (clFehlzeit wFehlzeit in Fehlzeitenliste)
                    {
                        if (wFehlzeit.von <= ArrKalender[wZei, wSpa].Datum)
                            if (wFehlzeit.bis >= ArrKalender[wZei, wSpa].Datum || wFehlzeit.bis.Date == DateTime.MinValue.Date)
                                ArrKalender[wZei, wSpa].BU = "FZ";
                    }

                    // Padding cells of other months keep an empty label. The first span holds the
                    // cell text, which TagImKalenderMarkieren compares with the day number to
                    // highlight the selected day, so it must stay the first span.
                    if (ArrKalender[wZei, wSpa].Monat == AktuellerMonat.Month)
                    {
                        FormattedString wFontTag = new FormattedString();
                        wFontTag.Spans.Add(new Span
                        {
                            Text = ArrKalender[wZei, wSpa].ToString(),
                            ForegroundColor = Color.Gray,
                            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                        });

                        switch (ArrKalender[wZei, wSpa].BU)
                        {
                            case "UR":
                                wFontTag.Spans.Add(new Span
                                {
                                    Text = " (UR)",
                                    ForegroundColor = Color.Green,
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                                });
                                break;
                            case "FZ":
                                wFontTag.Spans.Add(new Span
                                {
                                    Text = " (FZ)",
                                    ForegroundColor = Color.Red,
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                                });
                                break;
                            case "FT":
                                wFontTag.Spans.Add(new Span
                                {
                                    Text = " (FT)",
                                    ForegroundColor = Color.Blue,
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                                });
                                break;
                            default:

                                break;
                        }

                        neuLabel.FormattedText = wFontTag;
                    }
                    neuLabel.HorizontalTextAlignment = TextAlignment.Start;
                    neuLabel.VerticalTextAlignment = TextAlignment.Start;
                    neuLabel.Margin = new Thickness(0);
                    adjLayout.Children.Add(neuLabel);

                    if (ArrKalender[wZei, wSpa].Monat == AktuellerMonat.Month && ArrKalender[wZei, wSpa].AnzahlTermine > 0)
                    {
                        if (MitListe)
                        {
                            // List mode shows the count and the summed hours, such as 2 / followed
                            // by AlsBetrag of 3.5.
                            Label neuStunden = new Label { Text = ArrKalender[wZei, wSpa].AnzahlTermine.ToString() + " / " + clFunktionen.AlsBetrag(ArrKalender[wZei, wSpa].Stunden) };
                            neuStunden.HorizontalTextAlignment = TextAlignment.Start;
                            neuStunden.VerticalTextAlignment = TextAlignment.End;
                            neuStunden.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                            neuStunden.TextColor = Color.Black;
                            neuStunden.Margin = new Thickness(0);
                            adjLayout.Children.Add(neuStunden);
                        }
                        else
                        {
                            if (ArrKalender[wZei, wSpa].TerminBezeichnung != string.Empty)
                            {
                                FormattedString wFontTerminBez = new FormattedString();
                                // Every entry was appended with a leading bullet, so the split
                                // yields one piece before the first bullet at index 0, then one
                                // piece per appointment. Index 0 and even indices are blue and odd
                                // ones green: with two appointments the pieces 0, 1 and 2 are
                                // blue, green and blue.
                                string[] ArrTerminBez = ArrKalender[wZei, wSpa].TerminBezeichnung.Split('•');
                                for (int wI = 0; wI < ArrTerminBez.Length; wI++)
                                {
                                    string wTerminBezeichnung = ArrTerminBez[wI] + System.Environment.NewLine;
                                    if (wI == 0 || (wI % 2 == 0))
                                    {
                                        wFontTerminBez.Spans.Add(new Span
                                        {
                                            Text = wTerminBezeichnung,
                                            ForegroundColor = Color.Blue
                                        });
                                    }
                                    else
                                        wFontTerminBez.Spans.Add(new Span
                                        {
                                            Text = wTerminBezeichnung,
                                            ForegroundColor = Color.Green,
                                        });
                                }

                                Label neuTerminBezeichnung = new Label { FormattedText = wFontTerminBez };
                                neuTerminBezeichnung.HorizontalTextAlignment = TextAlignment.Start;
                                neuTerminBezeichnung.VerticalTextAlignment = TextAlignment.End;
                                neuTerminBezeichnung.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                                neuTerminBezeichnung.TextColor = Color.Black;
                                neuTerminBezeichnung.Margin = new Thickness(0);
                                adjLayout.Children.Add(neuTerminBezeichnung);
                            }
                        }
                    }

                    // Cells of other months are added as well, as gray filler without a tap
                    // handler.
                    Kalender.Children.Add(adjLayout, wSpa, wZei);
                }

            slFeiertage.Children.Clear();
            // The first loop only checks whether any holiday falls in the shown year and month, so
            // the bold heading is added once, before the matching entries.
            bool wExistdenFeiertagIm = false;
            foreach (clFeiertag wFeiertag in Feiertagsliste)
            {
                if (wFeiertag.Datum.Year == AktuellerMonat.Year && wFeiertag.Datum.Month == AktuellerMonat.Month)
                {
                    wExistdenFeiertagIm = true;
                    break;
                }
            }

            if (wExistdenFeiertagIm)
            {
                neuLabel = new Label { Text = "Feiertage", FontAttributes = FontAttributes.Bold, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
                slFeiertage.Children.Add(neuLabel);
                foreach (clFeiertag wFeiertag in Feiertagsliste)
                {
                    if (wFeiertag.Datum.Year == AktuellerMonat.Year && wFeiertag.Datum.Month == AktuellerMonat.Month)
                    {
                        neuLabel = new Label { Text = wFeiertag.Datum.ToLongDateString() + " - " + wFeiertag.Feiertag, TextColor = Color.Gray, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
                        slFeiertage.Children.Add(neuLabel);
                    }
                }
            }

            // Without a passed appointment the first of the month is selected. If the passed
            // appointment's next date, or else its Datum, falls in the shown month, that day is
            // selected; otherwise the first of the month.
            if (Termin == null)
                TermineFuerTagAnzeigen(AktuellerMonat);
            else if (Termin.nt_termin.Year == AktuellerMonat.Year && Termin.nt_termin.Month == AktuellerMonat.Month)
                TermineFuerTagAnzeigen(Termin.nt_termin);
            else if (Termin.Datum.Year == AktuellerMonat.Year && Termin.Datum.Month == AktuellerMonat.Month)
                TermineFuerTagAnzeigen(this.Termin.Datum);
            else
                TermineFuerTagAnzeigen(AktuellerMonat);

            // Not awaited; scrolls back to the top of the grid after each rebuild.
            svScrollView.ScrollToAsync(Kalender, ScrollToPosition.Start, false);
        }

        private void MitOhneListe_Clicked(object sender, EventArgs e)
        {
            // Flips MitListe and swaps the icon and the list visibility. The grid is then rebuilt
            // because the cell contents depend on the mode.
            if (MitListe)
                MitListe = false;
            else
                MitListe = true;

            if (MitListe)
            {
                imgMitOhneListe.Source = ImageSource.FromResource("ZENLEVIA.Images.Liste_aus.png", System.Reflection.Assembly.GetExecutingAssembly());
                lblTerminedestages.IsVisible = true;
                lvTermine.IsVisible = true;
            }
            else
            {
                imgMitOhneListe.Source = ImageSource.FromResource("ZENLEVIA.Images.Liste_an.png", System.Reflection.Assembly.GetExecutingAssembly());
                lblTerminedestages.IsVisible = false;
                lvTermine.IsVisible = false;
            }

            KalenderFuellen();
        }

        private async void BtnVorigerMonat_Clicked(object sender, EventArgs e)
        {
            // Steps from the first of the month, so AktuellerMonat is again a first, and day 1 is
            // selected when no passed appointment falls in the new month. The list is reread
            // before the rebuild.
            AktuellerMonat = clFunktionen.GetErstenTagDesMonats(AktuellerMonat).AddMonths(-1);
            Terminliste = await TermineLesen();
            KalenderFuellen();
        }

        private async void BtnNaechsterMonat_Clicked(object sender, EventArgs e)
        {
            AktuellerMonat = clFunktionen.GetErstenTagDesMonats(AktuellerMonat).AddMonths(1);
            Terminliste = await TermineLesen();
            KalenderFuellen();
        }

        /// <summary>
        /// Rebuilds a date from the tapped cell's day and the shown month. The range checks keep
        /// the DateTime constructor from throwing on a day outside the month.
        /// </summary>
        void OnDayTapped(object sender, EventArgs e)
        {
            var stackLayout = sender as StackLayout;
            if (stackLayout == null)
                return;

            if (Tagesliste.ContainsKey(stackLayout.Id))
            {
                int wDay = Tagesliste[stackLayout.Id];

                if (wDay <= 0)
                    return;

                if (wDay > DateTime.DaysInMonth(AktuellerMonat.Year, AktuellerMonat.Month))
                    return;

                var wDate = new DateTime(AktuellerMonat.Year, AktuellerMonat.Month, wDay);

                TermineFuerTagAnzeigen(wDate);
            }
        }

        /// <summary>
        /// Walks all grid children, and only StackLayouts listed in Tagesliste count as day cells.
        /// A match on the first span's text, or on Text when there is no FormattedText, gets light
        /// blue and bold; every other day cell is reset to the default look, so only one day stays
        /// highlighted.
        /// </summary>
        private void TagImKalenderMarkieren(int Tag)
        {
            foreach (var Child in Kalender.Children)
                if (Child is StackLayout)
                {
                    var stackLayout = Child as StackLayout;

                    if (Tagesliste.ContainsKey(stackLayout.Id) && stackLayout.Children.Count > 0) //Ensure stacklayout is actual calendar day
                    {
                        var child = stackLayout.Children[0] as Label;
                        if (child != null)
                        {
                            if ((child.FormattedText?.Spans[0].Text ?? child.Text) == Tag.ToString())
                            {
                                stackLayout.BackgroundColor = Color.LightBlue;
                                child.TextColor = Color.Black;
                                child.FontAttributes = FontAttributes.Bold;
                            }
                            else
                            {
                                stackLayout.BackgroundColor = Color.FromHex("#eee");
                                child.TextColor = Color.Gray;
                                child.FontAttributes = FontAttributes.None;
                            }
                        }
                    }
                }
        }

        void TermineFuerTagAnzeigen(DateTime Datum)
        {
            AktuellerTag = Datum;
            TagImKalenderMarkieren(Datum.Day);

            // Cleared first so that in name mode, which returns right after, no stale list stays
            // bound.
            lvTermine.ItemsSource = null;

            if (!MitListe)
                return;

            List<clDaten.clTermin> TermineDieserTag = new List<clDaten.clTermin>();
            foreach (clDaten.clTermin wTermin in this.Terminliste)
            {
                // Only the day of month is compared; month and year are not checked here.
                if (wTermin.Datum.Day == Datum.Day)
                    TermineDieserTag.Add(wTermin);
            }

            if (TermineDieserTag.Count > 0)
            {
                // Sorted with clDaten.TerminSort before binding, so the list order comes from that
                // comparer and not from load order.
                TermineDieserTag.Sort(clDaten.TerminSort);

                lblTerminedestages.Text = "Termine für " + Datum.ToLongDateString();
                lvTermine.ItemsSource = TermineDieserTag;
                lvTermine.IsVisible = true;
            }
            else
            {
                lblTerminedestages.Text = "Keine Termine am " + Datum.ToLongDateString() + " vorhanden.";
                lvTermine.IsVisible = false;
            }
        }

        private async void LvTermine_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            clDaten.clTermin Termin = e.Item as clDaten.clTermin;
            clDaten.clPersonal Personal = clDaten.ListePersonal.Find(x => x.Personal_id == Termin.Personal_id);

            if (Termin == null)
                return;
            else
            {
                // An appointment with Status 3 dated before today is refused with a notice. Any
                // other past appointment gets a warning and still opens in PageTermin.
                if (Termin.Status == 3 && Termin.Datum < DateTime.Today)
                {
                    await DisplayAlert("Hinweis", "Beendete Termine in der Vergangenheit können nicht mehr geändert werden!", "OK");
                    return;
                }

                if (Termin.Datum < DateTime.Today)
                    await DisplayAlert("Hinweis", "Der Termin liegt in der Vergangenheit!", "OK");

                ASAnzeigen(Termin);
            }
        }

        public void Details_Clicked(object sender, EventArgs e)
        {
            // The tapped button's CommandParameter carries the appointment, which DetailsAnzeigen
            // hands to PageObjektdetails.
            var tappedItem = (ImageButton)sender;
            if (tappedItem == null)
                return;

            DetailsAnzeigen(tappedItem.CommandParameter);
        }

        async void DetailsAnzeigen(object cm)
        {
            if (cm == null)
                return;

            var Termin = cm as clDaten.clTermin;
            if (Termin == null)
                return;

            await Navigation.PushAsync(new PageObjektdetails(Termin));
        }

        async void ASAnzeigen(object cm)
        {
            if (cm == null)
                return;

            var Termin = cm as clDaten.clTermin;
            if (Termin == null)
                return;

            await Navigation.PushAsync(new PageTermin(Termin));
        }

        public void DatumZeit_Clicked(object sender, EventArgs e)
        {
            // The tapped button's CommandParameter carries the appointment to be moved, which
            // DatumZeit hands to PageDatumZeit.
            var tappedItem = (ImageButton)sender;

            if (tappedItem == null)
                return;

            DatumZeit(tappedItem.CommandParameter);
        }

        async void DatumZeit(object cm)
        {
            if (cm == null)
                return;

            var Termin = cm as clDaten.clTermin;
            if (Termin == null)
                return;

            PageDatumZeit wDatumZeit = new PageDatumZeit(Termin, "Datum und Uhrzeit verschieben.");
            // The handler subscribed here applies the change when PageDatumZeit disappears.
            wDatumZeit.Disappearing += PageDatumZeit_Disappearing;
            await Navigation.PushAsync(wDatumZeit);


        }

        private async void PageDatumZeit_Disappearing(object sender, EventArgs e)
        {
            // Continues only if the top of the navigation stack is still a PageDatumZeit when the
            // event fires; otherwise nothing is written.
            var CurPage = Navigation.NavigationStack.Last();

            var IsPageDatumZeit = CurPage is PageDatumZeit;
            if (!IsPageDatumZeit)
                return;

            var wPageDatumZeit = sender as PageDatumZeit;
            if (wPageDatumZeit != null)
            {
                // Nothing happens unless the page reports the change as saved.
                if (wPageDatumZeit.WurdeDieAenderungGespeichert())
                {
                    clDaten.clTermin wTermin = wPageDatumZeit.GetTermin();
                    DateTime DatumZeit = wPageDatumZeit.GetDatetime();
                    // The in-memory appointment and the Termin table row keyed by Ablist_id both
                    // get the date part and the short time string.
                    wTermin.Datum = DatumZeit.Date;
                    wTermin.Uhrzeit = DatumZeit.ToShortTimeString();

                    var SQLiteConnection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
                    SQLiteConnection.Execute("update Termin set Datum=?, Uhrzeit=? where Ablist_id=?", DatumZeit.Date, DatumZeit.ToShortTimeString(),wTermin.Ablist_id);

                    // A Sendeprotokoll row queues the move as key=value lines, ablist_id, datum
                    // and uhrzeit, using the device's short date and time formats.
                    // OffeneDatenSenden is awaited before the rebuild.
                    Sendeprotokoll neuSendeprotokoll = new Sendeprotokoll();
                    neuSendeprotokoll.ErstelltAm = DateTime.Now;
                    neuSendeprotokoll.Aktion = "TerminVerschieben";
                    neuSendeprotokoll.Daten = "ablist_id=" + wTermin.Ablist_id.ToString() + Environment.NewLine + "datum=" + DatumZeit.ToShortDateString()
                        + Environment.NewLine + "uhrzeit=" + DatumZeit.ToShortTimeString();
                    SQLiteConnection.Insert(neuSendeprotokoll);
                    await clSenden.OffeneDatenSenden();
                    this.TerminWurdeVerschobenOderhinzugefuegt = true;
                    // The rebuild uses the Terminliste already in memory without rereading it, so
                    // the moved date shows in the grid only if wTermin is an entry of that list.
                    KalenderFuellen();
                }
            }
        }

    }
}
