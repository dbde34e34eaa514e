/*
 * Builds the appointment detail view of PageTermin in code by filling the grid gdGesamt row by
 * row, and skips the work while DatenWurdenErstellt is true. It first loads the photos, the
 * work-sheet form string, the articles and the services of the current appointment from the local
 * SQLite database into this.Termin. Each of these lists is read only once per appointment object,
 * guarded by its own flag on Termin. It then lays out the sections in a fixed order, from status
 * and time log down to piecework, and each section moves the shared row counter iRow forward.
 * Tappable images and list views only attach handler methods of the page class, so user actions
 * leave this method through those handlers.
 */
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZENLEVIA.Controls;
using System;

namespace ZENLEVIA {
    public partial class PageTermin : ContentPage {

        /// <summary>
        /// Termindaten werden gelesen und in der Darstellung angezeigt
        /// </summary>
        private void TermindatenLesen() {

            // DatenWurdenErstellt is set to true only after the last section has been added. A
            // call that stops with an exception halfway therefore leaves it false, and the next
            // call starts again from an empty grid. To force a rebuild, the flag must be false
            // before this method is called.
            if (DatenWurdenErstellt == true) {
                return; // Die Daten wurden schon gelesen
            };


            // The connection comes from the platform implementation of ISQLiteDb, resolved through
            // DependencyService. It is used synchronously on the calling thread for up to three
            // queries below. If all three lists were already loaded, it is fetched but not
            // queried.
            SQLite.SQLiteConnection conn;
            var service = DependencyService.Get<ISQLiteDb>();
            conn = service.GetSyncConnection();

            // Both the children and the row definitions are cleared, so the rows added below start
            // at index 0, matching iRow = 0. If only the children were cleared, every rebuild
            // would append another full set of Auto rows after the old, now empty, ones.
            gdGesamt.Children.Clear();
            gdGesamt.RowDefinitions.Clear();

            // Überschrift wird gesetzt
            lblUeberschrift.Text = "Termin " + "(" + this.Termin.TerminFormatiert + ")";

            #region Fotos, Artikel und Dienstleistungen aus DB holen
            // Photos are read from the database only while FotosAusDBgelesen is false. After that,
            // the in-memory list on this.Termin is used as it stands. Changes other handlers make
            // to that list therefore show up on the next rebuild without another query.
            if (!this.Termin.FotosAusDBgelesen) {

                // The ? placeholder is bound to this.Termin.Ablist_id, so only rows of this
                // appointment are returned. sqlite-net maps the two selected columns onto
                // TerminFotos properties by name. Every other property of the returned objects
                // keeps its default value.
                var lFotos = conn.Query<TerminFotos>("select FotoAlsBase64,art from TerminFotos where " +
                    " Ablist_id=? order by Ablist_id", this.Termin.Ablist_id);

                var lBase64ImageListe = new List<string>();

                foreach (var fo in lFotos) {
                    // A row whose Art equals the FormularIni document kind holds the work-sheet
                    // form, not a picture, so it is kept apart from the image list. If several
                    // such rows exist, each assignment overwrites the previous one and the last
                    // row read wins. This string later decides which variant the work-sheet and
                    // e-mail sections show.
                    if (fo.Art == (int)clDaten.DokumentArt.FormularIni) {
                        this.Termin.FormularIniString = fo.FotoAlsBase64;
                    } else {
                        // All rows of any other Art are treated as images and keep their query
                        // order. This order is the order in which the image strip further down
                        // shows them.
                        lBase64ImageListe.Add(fo.FotoAlsBase64); // Fotos in Liste stellen
                    };

                }

                // The list is assigned even when the query returned nothing. The photo section can
                // then test Count == 0 and show its placeholder row instead of the image strip.
                this.Termin.FotosBase64ImageListe = lBase64ImageListe;

                // Setting the flag here, after the list is assigned, means a failed query leaves
                // it false, so the next build tries the read again.
                this.Termin.FotosAusDBgelesen = true;
            };

            // Articles are loaded in the same way as the photos: once per appointment object,
            // guarded by ArtikelAusDBgelesen. Afterwards the cached list is used and may be
            // changed by the add and delete handlers.
            if (!this.Termin.ArtikelAusDBgelesen) {

                // Only the listed columns are read. These are exactly the fields copied into
                // clDaten.clArtikel in the loop below, including the Manuell marker and the
                // picture string.
                var lArtikel = conn.Query<TerminArtikel>("select Artikel_id,Nummer,EAN,Bezeichnung,Menge,Mengeneinheit,Bildalsbase64, Manuell from TerminArtikel where " +
                    " Ablist_id =? order by Ablist_id", this.Termin.Ablist_id);

                var lArtikelListe = new List<clDaten.clArtikel>();

                foreach (var ar in lArtikel) {
                    // Each database row is copied field by field into a new clDaten.clArtikel, the
                    // type the article ListView is bound to. The bindings Bild, NummerUndEan and
                    // ImgMinus used in its cell template are read from this type, not from the
                    // database row.
                    var artikel = new clDaten.clArtikel();
                    artikel.Artikel_id = ar.Artikel_id;
                    artikel.Nummer = ar.Nummer;
                    artikel.EAN = ar.EAN;
                    artikel.Bezeichnung = ar.Bezeichnung;
                    artikel.Mengeneinheit = ar.Mengeneinheit;
                    artikel.Menge = ar.Menge;
                    artikel.Bildalsbase64 = ar.Bildalsbase64;
                    artikel.Manuell = ar.Manuell;
                    lArtikelListe.Add(artikel);
                }

                // The new list replaces any earlier one. An empty result gives an empty list, and
                // the article section then shows its "Es wurden keine Artikel erfasst." row.
                this.Termin.ArtikelListe = lArtikelListe;

                this.Termin.ArtikelAusDBgelesen = true;
            };

            // Services follow the same load-once rule, guarded by DienstleistungAusDBgelesen and
            // keyed by the same Ablist_id.
            if (!this.Termin.DienstleistungAusDBgelesen) {

                var lDienstleistung = conn.Query<TerminDienstleistung>("select Dienstleistung_id,Nummer,Bezeichnung,Text,Menge,Mengeneinheit from TerminDienstleistung where " +
                    " Ablist_id=? order by Ablist_id", this.Termin.Ablist_id);

                var lDienstleistungsListe = new List<clDaten.clDienstleistung>();

                foreach (var dl in lDienstleistung) {
                    // Each row becomes a clDaten.clDienstleistung carrying number, description,
                    // text, unit and quantity. The service list template binds Menge,
                    // Mengeneinheit, Bezeichnung and Text on these objects.
                    var dienstleistung = new clDaten.clDienstleistung();
                    dienstleistung.Dienstleistung_id = dl.Dienstleistung_id;
                    dienstleistung.Nummer = dl.Nummer;
                    dienstleistung.Bezeichnung = dl.Bezeichnung;
                    dienstleistung.Text = dl.Text;
                    dienstleistung.Mengeneinheit = dl.Mengeneinheit;
                    dienstleistung.Menge = dl.Menge;
                    lDienstleistungsListe.Add(dienstleistung);
                }

                // Assigned even when empty, so the later Count == 0 test selects the placeholder
                // row with only an add button.
                this.Termin.DienstleistungsListe = lDienstleistungsListe;

                this.Termin.DienstleistungAusDBgelesen = true;
            };
            #endregion


            // iRow always holds the index of the next free row in gdGesamt. The rule throughout
            // is: add one Auto RowDefinition, place the view at iRow, then increment. Sections
            // with a button column first save iRow, so their side buttons land on the same row as
            // their list.
            int iRow = 0;

            #region Ausführung
            // Ausführungsart

            var boxViewG1 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex("#263286"),
                Margin = 5
            };

            // First row of the grid: a frame coloured by the appointment status, spanning both
            // columns.
            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // The frame and the label inside it both take Termin.StatusColor as background, so the
            // status text sits on one uniform coloured strip 30 units high.
            var frStatus = new Frame { CornerRadius = 3 };
            frStatus.BackgroundColor = this.Termin.StatusColor;
            frStatus.HorizontalOptions = LayoutOptions.FillAndExpand;
            frStatus.Margin = 5;
            frStatus.HeightRequest = 30;
            frStatus.HasShadow = false;

            var lbStatus = new Label();
            // The text colour is the fixed hex value used for headings on this page. Only in the
            // angetreten state does it switch to white.
            Color lColor = Color.FromHex("#263286");
            if (this.Termin.Status == (int)clDaten.StatusArt.angetreten) {
              lColor = Color.White;
            }

            // The heading shows the status text of the appointment in parentheses after the word
            // Status.
            lbStatus.Text = "Status (" + this.Termin.StatusText + ")";
            lbStatus.HorizontalOptions = LayoutOptions.Center;
            lbStatus.HorizontalTextAlignment = TextAlignment.Center;
            lbStatus.VerticalTextAlignment = TextAlignment.Center;
            lbStatus.FontAttributes = FontAttributes.Bold;
            lbStatus.Margin = 5;
            lbStatus.TextColor = lColor;
            lbStatus.BackgroundColor = this.Termin.StatusColor;

            lbStatus.FontSize = FontSizeUeberschrift;

            frStatus.Content = lbStatus;

            // Column 0 with a span of 2 stretches the status strip across the full width of
            // gdGesamt.
            gdGesamt.Children.Add(frStatus, 0, iRow);
            Grid.SetColumnSpan(frStatus, 2);
            iRow++;

            // This separator is placed after the status block at the end of this region. In the
            // branch for a begun appointment it is replaced by a fresh BoxView with the same
            // settings before it is added.
            var boxViewG2 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            // Status 0 means no time entries exist yet. This branch shows a single row with a
            // notice and two start buttons instead of the time log grid.
            if (this.Termin.Status == 0)
            {
                gdGesamt.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                // A horizontal stack keeps the notice text and both buttons on one line. The label
                // uses FillAndExpand, so it pushes the images to the end.
                var lStackStatus = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 5
                };

                var lbStatus1 = new Label();
                lbStatus1.Text = "Der Termin wurde noch nicht begonnen.";
                lbStatus1.HorizontalTextAlignment = TextAlignment.Start;
                lbStatus1.VerticalTextAlignment = TextAlignment.Center;
                lbStatus1.TextColor = Color.White;
                lbStatus1.FontSize = FontSizeInhalt;
                lbStatus1.FontAttributes = FontAttributes.Bold;
                lbStatus1.HorizontalOptions = LayoutOptions.FillAndExpand;

                lStackStatus.Children.Add(lbStatus1);

                // This button starts the appointment with a time earlier than now. Its tap is
                // routed to Start_Rueckwirkend_Clicked.
                var imgRuecwirkend = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_rueckwirkend2_weiss.png")
                };
                imgRuecwirkend.BackgroundColor = Color.Transparent;
                imgRuecwirkend.WidthRequest = 40;
                imgRuecwirkend.HeightRequest = 40;
                imgRuecwirkend.HorizontalOptions = LayoutOptions.End;

                var tagImgRuecwirkend = new TapGestureRecognizer();
                tagImgRuecwirkend.NumberOfTapsRequired = 1;
                // Each tappable image gets its own TapGestureRecognizer, set to a single tap.
                // Start_Rueckwirkend_Clicked and Start_Clicked therefore receive the tapped image
                // as sender.
                tagImgRuecwirkend.Tapped += Start_Rueckwirkend_Clicked;

                imgRuecwirkend.GestureRecognizers.Add(tagImgRuecwirkend);
                lStackStatus.Children.Add(imgRuecwirkend);

                var imgAnTreten = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_weiss.png")
                };
                imgAnTreten.BackgroundColor = Color.Transparent;
                imgAnTreten.WidthRequest = 40;
                imgAnTreten.HeightRequest = 40;
                imgAnTreten.HorizontalOptions = LayoutOptions.End;

                var tagImgAnTreten = new TapGestureRecognizer();
                tagImgAnTreten.NumberOfTapsRequired = 1;
                // The plain start button goes to Start_Clicked, the same handler used by the start
                // buttons shown for the pausiert and beendet states.
                tagImgAnTreten.Tapped += Start_Clicked;

                imgAnTreten.GestureRecognizers.Add(tagImgAnTreten);
                lStackStatus.Children.Add(imgAnTreten);

                gdGesamt.Children.Add(lStackStatus, 0 , iRow);
                Grid.SetColumnSpan(lStackStatus, 2);

                iRow++;
            }
            else
            {
                // Every non-zero status is handled here. The time log grid is always built, but
                // buttons only appear for angetreten, pausiert and beendet.
                gdGesamt.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                // The sub-grid has four star columns in the ratio 20:25:20:25 of a total of 90.
                // With a width of 360 units this gives 80, 100, 80 and 100. Columns 0 and 1 hold a
                // start or resume label and its time, columns 2 and 3 the matching interruption or
                // end.
                var lGriAngetreten = new Grid { RowSpacing = 2 };
                lGriAngetreten.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                lGriAngetreten.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                lGriAngetreten.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                lGriAngetreten.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                // The sub-grid occupies only column 0 of the outer row. Column 1 of that same row
                // is left for the button stack added by the switch further down.
                gdGesamt.Children.Add(lGriAngetreten, 0, iRow);

                // lzeile is the index into the list of timestamps. lzeile2 is the sub-grid row,
                // which advances once for every pair of timestamps.
                int lzeile = 0;
                int lzeile2 = 0;
                // Each pass consumes up to two timestamps: an even index goes into the left half,
                // the following odd index into the right half. Trace with 3 timestamps and status
                // angetreten: row 0 shows gestartet t0 and unterbrochen t1, row 1 shows
                // weitergeführt t2, and the loop leaves with the right half of row 1 empty.
                while (true)
                {
                    // The timestamp list is converted from the stored string Termin.AnAbmeldungen
                    // by clFunktionen on every pass of the loop. The index checks below compare
                    // against its Count.
                    List<DateTime> AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(this.Termin.AnAbmeldungen);

                    // This exit handles both an empty log, which leaves the sub-grid without rows,
                    // and the end after an even number of timestamps has been used up.
                    if (lzeile > AnAbmeldungen.Count - 1)
                        break;

                    // A row is added to the sub-grid before any label is placed in it, so each
                    // pair of timestamps gets its own Auto-height row.
                    lGriAngetreten.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    string lStatusTxt = "gestartet";
                    string lDatum = string.Empty;
                    if(AnAbmeldungen.Count >= lzeile + 1)
                    {
                        // The first entry of the log is labelled gestartet. Every later
                        // even-indexed entry is a resumption and is labelled weitergeführt.
                        if(lzeile > 0)
                        {
                            lStatusTxt = "weitergeführt";
                        }
                        else
                        {
                            lStatusTxt = "gestartet";
                        }
                    }


                    // The date and time are formatted with the current culture's short date and
                    // short time patterns, joined by a space.
                    lDatum = AnAbmeldungen[lzeile].ToShortDateString() + " " + AnAbmeldungen[lzeile].ToShortTimeString();
                    var lbStatus1 = new Label();
                    lbStatus1.Text = lStatusTxt;
                    lbStatus1.HorizontalTextAlignment = TextAlignment.Start;
                    lbStatus1.VerticalTextAlignment = TextAlignment.Center;
                    lbStatus1.TextColor = Color.White;
                    lbStatus1.FontSize = FontSizeInhalt;
                    // The status word goes into column 0 of the current sub-grid row, and the
                    // timestamp next to it into column 1.
                    lGriAngetreten.Children.Add(lbStatus1, 0, lzeile2);

                    lbStatus1 = new Label();
                    lbStatus1.Text = lDatum;
                    lbStatus1.HorizontalTextAlignment = TextAlignment.Start;
                    lbStatus1.VerticalTextAlignment = TextAlignment.Center;
                    lbStatus1.TextColor = Color.White;
                    lbStatus1.FontSize = FontSizeInhalt;
                    lGriAngetreten.Children.Add(lbStatus1, 1, lzeile2);

                    lzeile++;

                    // With an odd number of timestamps, the last one is a start or resumption. The
                    // loop stops here and leaves columns 2 and 3 of that row empty.
                    if (lzeile > AnAbmeldungen.Count - 1)
                        break;

                    if (AnAbmeldungen.Count >= lzeile + 1)
                    {
                        // Only the very last timestamp of an appointment in the beendet state is
                        // labelled beendet. Every other odd-indexed entry is unterbrochen. Example
                        // with 4 timestamps and status beendet: index 1 is unterbrochen because 1
                        // < 3, and index 3 is beendet. With status pausiert, index 3 would read
                        // unterbrochen.
                        if (lzeile < AnAbmeldungen.Count - 1 || this.Termin.Status != (int) clDaten.StatusArt.beendet)
                        {
                            lStatusTxt = "unterbrochen";
                        }
                        else
                        {
                            lStatusTxt = "beendet";
                        }
                    }


                    // Same culture-dependent format as the left-hand timestamp.
                    lDatum = AnAbmeldungen[lzeile].ToShortDateString() + " " + AnAbmeldungen[lzeile].ToShortTimeString();
                    lbStatus1 = new Label();
                    lbStatus1.Text = lStatusTxt;
                    lbStatus1.HorizontalTextAlignment = TextAlignment.Start;
                    lbStatus1.VerticalTextAlignment = TextAlignment.Center;
                    lbStatus1.TextColor = Color.White;
                    lbStatus1.FontSize = FontSizeInhalt;

                    lGriAngetreten.Children.Add(lbStatus1, 2, lzeile2);

                    lbStatus1 = new Label();
                    lbStatus1.Text = lDatum;
                    lbStatus1.HorizontalTextAlignment = TextAlignment.Start;
                    lbStatus1.VerticalTextAlignment = TextAlignment.Center;
                    lbStatus1.TextColor = Color.White;
                    lbStatus1.FontSize = FontSizeInhalt;

                    // The right-hand pair goes into columns 2 and 3 of the same sub-grid row as
                    // the start label.
                    lGriAngetreten.Children.Add(lbStatus1, 3, lzeile2);

                    // lzeile moves on to the next even index, and lzeile2 to the next sub-grid
                    // row. This is why lzeile2 is about half of lzeile.
                    lzeile++;
                    lzeile2++;
                }

                // The action buttons depend on the current status and go into column 1 of the
                // outer row that holds the time log. A status value not listed here gets no
                // buttons.
                switch (this.Termin.Status)
                {
                    // While running, three actions are offered: pause (Pause_Clicked), stop
                    // (Stop_Clicked) and a stop with an earlier time (Stop_Rueckwirkend_Clicked).
                    // They are stacked vertically.
                    case (int)clDaten.StatusArt.angetreten:
                        {
                            var lStackAngetreten = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical
                            };

                            var imgPause = new Image
                            {
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_stop_weiss.png")
                            };
                            imgPause.BackgroundColor = Color.Transparent;
                            imgPause.WidthRequest = 40;
                            imgPause.HeightRequest = 40;

                            var tagImgPause = new TapGestureRecognizer();
                            tagImgPause.NumberOfTapsRequired = 1;
                            tagImgPause.Tapped += Pause_Clicked;

                            imgPause.GestureRecognizers.Add(tagImgPause);
                            lStackAngetreten.Children.Add(imgPause);

                            var imgEnde = new Image
                            {
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_weiss.png")
                            };
                            imgEnde.BackgroundColor = Color.Transparent;
                            imgEnde.WidthRequest = 40;
                            imgEnde.HeightRequest = 40;

                            var tagImgEnde = new TapGestureRecognizer();
                            tagImgEnde.NumberOfTapsRequired = 1;
                            tagImgEnde.Tapped += Stop_Clicked;

                            imgEnde.GestureRecognizers.Add(tagImgEnde);
                            lStackAngetreten.Children.Add(imgEnde);

                            var imgRueckwirkend = new Image
                            {
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_rueckwirkend2_weiss.png")
                            };
                            imgRueckwirkend.BackgroundColor = Color.Transparent;
                            imgRueckwirkend.WidthRequest = 40;
                            imgRueckwirkend.HeightRequest = 40;

                            var tagImgRueckwirkend = new TapGestureRecognizer();
                            tagImgRueckwirkend.NumberOfTapsRequired = 1;
                            tagImgRueckwirkend.Tapped += Stop_Rueckwirkend_Clicked;

                            imgRueckwirkend.GestureRecognizers.Add(tagImgRueckwirkend);
                            lStackAngetreten.Children.Add(imgRueckwirkend);

                            gdGesamt.Children.Add(lStackAngetreten, 1, iRow);
                            break;
                        }
                    // While paused, only stop and start are offered. Start_Clicked is the same
                    // handler as for a new start.
                    case (int)clDaten.StatusArt.pausiert:
                        {
                            var lStackStatusPause = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical
                            };

                            var imgAngehalten = new Image
                            {
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_weiss.png")
                            };
                            imgAngehalten.BackgroundColor = Color.Transparent;
                            imgAngehalten.WidthRequest = 40;
                            imgAngehalten.HeightRequest = 40;

                            var tagImgAngehalten = new TapGestureRecognizer();
                            tagImgAngehalten.NumberOfTapsRequired = 1;
                            // The stop button here uses the same image and the same Stop_Clicked
                            // handler as the stop button in the angetreten case.
                            tagImgAngehalten.Tapped += Stop_Clicked;

                            imgAngehalten.GestureRecognizers.Add(tagImgAngehalten);
                            lStackStatusPause.Children.Add(imgAngehalten);

                            var imgStart= new Image
                            {
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_weiss.png")
                            };
                            imgStart.BackgroundColor = Color.Transparent;
                            imgStart.WidthRequest = 40;
                            imgStart.HeightRequest = 40;

                            var tagImgStart = new TapGestureRecognizer();
                            tagImgStart.NumberOfTapsRequired = 1;
                            tagImgStart.Tapped += Start_Clicked;

                            imgStart.GestureRecognizers.Add(tagImgStart);
                            lStackStatusPause.Children.Add(imgStart);

                            gdGesamt.Children.Add(lStackStatusPause, 1, iRow);
                            break;
                        }
                    // A finished appointment can only be started again. Its single button reuses
                    // Start_Clicked.
                    case (int)clDaten.StatusArt.beendet:
                        {
                            var lStackFertig = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical
                            };

                            var imgStart = new Image
                            {
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_weiss.png")
                            };
                            imgStart.BackgroundColor = Color.Transparent;
                            imgStart.WidthRequest = 40;
                            imgStart.HeightRequest = 40;

                            var tagImgStart = new TapGestureRecognizer();
                            tagImgStart.NumberOfTapsRequired = 1;
                            tagImgStart.Tapped += Start_Clicked;

                            imgStart.GestureRecognizers.Add(tagImgStart);
                            lStackFertig.Children.Add(imgStart);

                            gdGesamt.Children.Add(lStackFertig, 1, iRow);
                            break;
                        }
                }



                // Incremented once after the switch, because the time log grid and the button
                // stack share a single outer row.
                iRow++;

                // The option to change the date or time is only offered while the appointment is
                // running or paused. It is a small tappable label placed in column 0.
                if ((this.Termin.Status == (int)clDaten.StatusArt.angetreten) || (this.Termin.Status == (int)clDaten.StatusArt.pausiert))
                {
                    gdGesamt.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    var lbDatumZeit = new Label();
                    lbDatumZeit.Text = "Änderung Datum/Uhrzeit";
                    lbDatumZeit.HorizontalTextAlignment = TextAlignment.Start;
                    lbDatumZeit.VerticalTextAlignment = TextAlignment.Center;
                    lbDatumZeit.TextColor = Color.WhiteSmoke;
                    // Device.GetNamedSize with NamedSize.Micro gives the platform's smallest named
                    // font size for a Label. This keeps the link visually below the log entries.
                    lbDatumZeit.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                    var lTapGestureRecognizer = new TapGestureRecognizer();
                    // The lambda only forwards sender and arguments to
                    // TapGestureRecognizer_LabelDatumAendernTapped.
                    lTapGestureRecognizer.Tapped += (s, e) => {
                        // handle the tap
                        TapGestureRecognizer_LabelDatumAendernTapped(s, e);
                    };

                    lbDatumZeit.GestureRecognizers.Add(lTapGestureRecognizer);

                    gdGesamt.Children.Add(lbDatumZeit, 0, iRow);

                    iRow++;
                }

                // A new separator instance replaces the one created before the status branch, with
                // the same properties. The common code after the branch then adds whichever
                // instance boxViewG2 holds.
                boxViewG2 = new BoxView {
                    BackgroundColor = Color.FromHex("#263286"),
                    CornerRadius = 5,
                    HeightRequest = 0.5,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.White,
                    Margin = 5
                };
            }


            // Both the not-started branch and the started branch end here, with one separator row
            // spanning the grid.
            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG2, 0, iRow);
            Grid.SetColumnSpan(boxViewG2, 2);

            iRow++;
                #endregion

            #region Ausführungsdatum/Zeit
            // Termindatum/Zeit

            var lFrTerminDatumZeit = new Frame { CornerRadius = 5 };
            // Light card holding the planned date, time and duration. It spans both columns.
            lFrTerminDatumZeit.BackgroundColor = Color.WhiteSmoke;
            lFrTerminDatumZeit.Margin = 5;
            lFrTerminDatumZeit.HasShadow = false;
            lFrTerminDatumZeit.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The column span is an attached property of the frame, so it can be set before the
            // frame is added to gdGesamt at the end of this region.
            Grid.SetColumnSpan(lFrTerminDatumZeit, 2);

            var lStackTerminDatumZeit = new StackLayout {
                BackgroundColor = Color.Transparent,
                Margin = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var lbTermin = new Label();
            lbTermin.Text = "Termin";
            lbTermin.HorizontalTextAlignment = TextAlignment.Start;
            lbTermin.VerticalTextAlignment = TextAlignment.Center;
            lbTermin.TextColor = Color.FromHex("#263286");
            lbTermin.FontAttributes = FontAttributes.Bold;
            // The bottom margin of 20 separates the card heading from the detail lines below it.
            lbTermin.Margin = new Thickness(0, 0, 0, 20);
            lbTermin.FontSize = FontSizeUeberschrift;

            lStackTerminDatumZeit.Children.Add(lbTermin);

            // Only the value 1 shows the red notice that the appointment was split. Any other
            // value of Gestueckelt adds no line.
            if (Termin.Gestueckelt == 1)
            {
                lbTermin = new Label();
                lbTermin.Text = "Dieser Termin wurde gestückelt! ";
                lbTermin.HorizontalTextAlignment = TextAlignment.Start;
                lbTermin.VerticalTextAlignment = TextAlignment.Center;
                lbTermin.TextColor = Color.Red;
                // The notice uses a font two points smaller than the normal content size.
                lbTermin.FontSize = FontSizeInhalt - 2;

                lStackTerminDatumZeit.Children.Add(lbTermin);
            }

            lbTermin = new Label();
            lbTermin.Text = "Termin: " + this.Termin.TerminFormatiert;
            lbTermin.HorizontalTextAlignment = TextAlignment.Start;
            lbTermin.VerticalTextAlignment = TextAlignment.Center;
            lbTermin.TextColor = Color.Black;
            lbTermin.FontSize = FontSizeInhalt;

            lStackTerminDatumZeit.Children.Add(lbTermin);

            // Only an exact empty string takes the gray "nicht angegeben" line. Any other value,
            // including a null, goes to the else branch and is appended as it is after "Uhrzeit:
            // ".
            if (this.Termin.Uhrzeit == string.Empty) {
                lbTermin = new Label {
                    Text = "Uhrzeit: " + "nicht angegeben",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    FontSize = FontSizeInhalt
                };
            } else {
                lbTermin = new Label {
                    Text = "Uhrzeit: " + this.Termin.Uhrzeit,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = FontSizeInhalt
                };
            }

            lStackTerminDatumZeit.Children.Add(lbTermin);

            lbTermin = new Label();
            // The duration text comes ready formatted from the appointment's StundenFormatiert.
            lbTermin.Text = "Dauer: " + this.Termin.StundenFormatiert;
            lbTermin.HorizontalTextAlignment = TextAlignment.Start;
            lbTermin.VerticalTextAlignment = TextAlignment.Center;
            lbTermin.TextColor = Color.Black;
            lbTermin.FontSize = FontSizeInhalt;

            lStackTerminDatumZeit.Children.Add(lbTermin);

            lFrTerminDatumZeit.Content = lStackTerminDatumZeit;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // The frame carries its column span of 2 from earlier, so this single add places it
            // across the full width.
            gdGesamt.Children.Add(lFrTerminDatumZeit, 0, iRow);

            iRow++;
            #endregion

            #region Weitere Termine
            
            // AnzahlWeitereTermine belongs to the page instance and is reset on every build, so
            // the count never adds up over rebuilds. It holds the result of the nested filter
            // below.
            AnzahlWeitereTermine = 0;

            // An appointment from clDaten.ListeTermine counts when all of these hold: a different
            // Id, the same customer, the same object, a date no later than six days from today,
            // the same Ausfuehrung, and a status value below 3.
            foreach (var t in clDaten.ListeTermine) {
                if (t.Id != this.Termin.Id) {
                    if (t.Kunde_id == Termin.Kunde_id) {
                        if (t.Objekt_id == Termin.Objekt_id) {
                            // There is only an upper limit on the date. If today is day D, an
                            // appointment on D+6 counts and one on D+7 does not. An appointment
                            // dated before today also counts, as long as the other conditions
                            // hold.
                            if (t.Datum.Date <= DateTime.Now.Date.AddDays(6)) {
                                if (t.Ausfuehrung == Termin.Ausfuehrung) {
                                    if (t.Status < 3) {
                                        AnzahlWeitereTermine = AnzahlWeitereTermine + 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            
            // The whole further-appointments block, with heading, info line with calendar button
            // and separator, is added only when at least one match was found. Otherwise no rows
            // are used at all.
            if (AnzahlWeitereTermine > 0) {
                    gdGesamt.RowDefinitions.Add(new RowDefinition {
                        Height = GridLength.Auto
                    });

                    var lLbTermineUeberschrift = new Label();
                    lLbTermineUeberschrift.Text = "Weitere Termine zum Kunden/Objekt";
                    lLbTermineUeberschrift.HorizontalTextAlignment = TextAlignment.Start;
                    lLbTermineUeberschrift.VerticalTextAlignment = TextAlignment.Center;
                    lLbTermineUeberschrift.Margin = 5;
                    lLbTermineUeberschrift.TextColor = Color.White;
                    lLbTermineUeberschrift.FontAttributes = FontAttributes.Bold;
                    lLbTermineUeberschrift.FontSize = FontSizeUeberschrift;

                    gdGesamt.Children.Add(lLbTermineUeberschrift, 0, iRow);
                    Grid.SetColumnSpan(lLbTermineUeberschrift, 2);

                    iRow++;

                    gdGesamt.RowDefinitions.Add(new RowDefinition {
                        Height = GridLength.Auto
                    });

                    string lInfoText = string.Empty;
                    // With exactly one match the singular sentence is used. For 3 matches the text
                    // reads "Es gibt noch 3 weitere Termine zum Kunden/Objekt."
                    if (AnzahlWeitereTermine == 1) {
                        lInfoText = "Es gibt noch einen weiteren Termin zum Kunden/Objekt.";
                    } else {
                        lInfoText = "Es gibt noch " + AnzahlWeitereTermine.ToString() + " weitere Termine zum Kunden/Objekt.";
                    }



                    var lLaoWeitereTermine = new StackLayout {
                        Orientation = StackOrientation.Horizontal
                    };

                    var lLbInfoText = new Label();
                    lLbInfoText.Text = lInfoText;
                    lLbInfoText.HorizontalTextAlignment = TextAlignment.Start;
                    lLbInfoText.VerticalTextAlignment = TextAlignment.Center;
                    lLbInfoText.TextColor = Color.White;
                    lLbInfoText.Margin = 5;
                    lLbInfoText.FontSize = FontSizeInhalt;

                    lLaoWeitereTermine.Children.Add(lLbInfoText);


                    // The calendar image sits at the end of the line and opens the list of these
                    // appointments through WeitereTermine_Clicked.
                    var imgKalender = new Image {
                        Aspect = Aspect.AspectFit,
                        Source = ImageSource.FromResource("ZENLEVIA.Images.kalender_button.png")
                    };
                    imgKalender.BackgroundColor = Color.Transparent;
                    imgKalender.WidthRequest = 40;
                    imgKalender.HeightRequest = 40;
                    imgKalender.HorizontalOptions = LayoutOptions.EndAndExpand;

                    var tagImgKalender = new TapGestureRecognizer();
                    tagImgKalender.NumberOfTapsRequired = 1;
                    tagImgKalender.Tapped += WeitereTermine_Clicked;

                    imgKalender.GestureRecognizers.Add(tagImgKalender);
                    lLaoWeitereTermine.Children.Add(imgKalender);


                    gdGesamt.Children.Add(lLaoWeitereTermine, 0, iRow);
                    Grid.SetColumnSpan(lLaoWeitereTermine, 2);

                    iRow++;

                    // Each separator is its own BoxView instance, one per section, placed in its
                    // own Auto row.
                    var lBoxViewWeitTermine = new BoxView {
                        BackgroundColor = Color.FromHex("#263286"),
                        CornerRadius = 5,
                        HeightRequest = 0.5,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.White,
                        Margin = 5
                    };

                    gdGesamt.RowDefinitions.Add(new RowDefinition {
                        Height = GridLength.Auto
                    });

                    gdGesamt.Children.Add(lBoxViewWeitTermine, 0, iRow);
                    Grid.SetColumnSpan(lBoxViewWeitTermine, 2);

                    iRow++;
            };

            #endregion

            #region Dienstleistung
            // Dienstleistung

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // Heading of the service section. Below it, the service description of the appointment
            // is shown as plain text.
            var lbDienstleistung = new Label();
            lbDienstleistung.Text = "Dienstleistung";
            lbDienstleistung.HorizontalTextAlignment = TextAlignment.Start;
            lbDienstleistung.VerticalTextAlignment = TextAlignment.Center;
            lbDienstleistung.TextColor = Color.White;
            lbDienstleistung.FontAttributes = FontAttributes.Bold;
            lbDienstleistung.Margin = 5;
            lbDienstleistung.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbDienstleistung, 0, iRow);
            Grid.SetColumnSpan(lbDienstleistung, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbDLTxt = new Label();
            // Dlg_Bezeichnung is placed in column 0 only, without a span, so it wraps within the
            // first column.
            lbDLTxt.Text = Termin.Dlg_Bezeichnung;
            lbDLTxt.HorizontalTextAlignment = TextAlignment.Start;
            lbDLTxt.VerticalTextAlignment = TextAlignment.Center;
            lbDLTxt.TextColor = Color.White;
            lbDLTxt.Margin = 5;
            lbDLTxt.FontSize = FontSizeInhalt;

            gdGesamt.Children.Add(lbDLTxt, 0, iRow);

            iRow++;

            var boxViewG4 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = new Thickness(5, 5, 5, 5)
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG4, 0, iRow);
            Grid.SetColumnSpan(boxViewG4, 2);
            iRow++;
            #endregion

            #region Ausführungsort
            // Ausführungsort

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbAusfuehrung = new Label();

            // The heading adds the customer or object name and its number in parentheses,
            // separated by a space.
            lbAusfuehrung.Text = "Ausführungsort"
                + " (" + this.Termin.BezeichnungKundeOderObjekt + " " + this.Termin.KundeObjekt_Nummer + ")";
            lbAusfuehrung.HorizontalTextAlignment = TextAlignment.Start;
            lbAusfuehrung.VerticalTextAlignment = TextAlignment.Center;
            lbAusfuehrung.Margin = 5;
            lbAusfuehrung.TextColor = Color.White;
            lbAusfuehrung.FontAttributes = FontAttributes.Bold;
            lbAusfuehrung.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbAusfuehrung, 0, iRow);
            Grid.SetColumnSpan(lbAusfuehrung, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lStackAusfuehrung = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = 5
            };

            var lbBezeichnungUndAdresse = new Label();
            // The name and address text fills the line. The info image at the end opens the
            // customer or object details through KundeObjektDetails_Clicked.
            lbBezeichnungUndAdresse.Text = Termin.BezeichnungUndAdresse;
            lbBezeichnungUndAdresse.HorizontalTextAlignment = TextAlignment.Start;
            lbBezeichnungUndAdresse.VerticalTextAlignment = TextAlignment.Center;
            lbBezeichnungUndAdresse.TextColor = Color.White;
            lbBezeichnungUndAdresse.FontSize = FontSizeInhalt;
            lbBezeichnungUndAdresse.HorizontalOptions = LayoutOptions.FillAndExpand;

            lStackAusfuehrung.Children.Add(lbBezeichnungUndAdresse);

            var imgInfo = new Image {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("ZENLEVIA.Images.info_blau.png")
            };
            imgInfo.BackgroundColor = Color.Transparent;
            imgInfo.WidthRequest = 40;
            imgInfo.HeightRequest = 40;
            imgInfo.HorizontalOptions = LayoutOptions.EndAndExpand;


            var tagImgInfo = new TapGestureRecognizer();
            tagImgInfo.NumberOfTapsRequired = 1;
            tagImgInfo.Tapped += KundeObjektDetails_Clicked;

            imgInfo.GestureRecognizers.Add(tagImgInfo);
            lStackAusfuehrung.Children.Add(imgInfo);

            gdGesamt.Children.Add(lStackAusfuehrung, 0, iRow);
            Grid.SetColumnSpan(lStackAusfuehrung, 2);

            iRow++;

            var boxViewG5 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG5, 0, iRow);
            Grid.SetColumnSpan(boxViewG5, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // Heading for the position and execution text. That text is shown by a metafile view
            // in the next row.
            var lbPosText = new Label();
            lbPosText.Text = "Positionstext, Ausführungstext";
            lbPosText.HorizontalTextAlignment = TextAlignment.Start;
            lbPosText.VerticalTextAlignment = TextAlignment.Center;
            lbPosText.TextColor = Color.White;
            lbPosText.FontAttributes = FontAttributes.Bold;
            lbPosText.Margin = 5;
            lbPosText.FontSize = FontSizeUeberschrift;


            gdGesamt.Children.Add(lbPosText, 0, iRow);
            Grid.SetColumnSpan(lbPosText, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // The metafile view receives a list with exactly one entry, the appointment's
            // Pos_Metafile. It is shown without its header, at a start zoom of 1.5 and a fixed
            // requested height of 150.
            var posText = new Controls.ViewMetafile {
                ShowHeader = false,
                MetafilesAsString = new List<string>() { Termin.Pos_Metafile },
                StartZoomValue = 1.5,
                Margin = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                HeightRequest = 150,
                FrameOutlineColor = Color.White
            };

            gdGesamt.Children.Add(posText, 0, iRow);


            // The notes image is placed in column 1 of the same row as the metafile view, which
            // occupies column 0. VerticalOptions Start keeps it at the top, next to the beginning
            // of the text.
            var imgNotes = new Image {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("ZENLEVIA.Images.notes_button.png")
            };
            imgNotes.BackgroundColor = Color.Transparent;
            imgNotes.WidthRequest = 40;
            imgNotes.HeightRequest = 40;
            imgNotes.HorizontalOptions = LayoutOptions.End;
            imgNotes.VerticalOptions = LayoutOptions.Start;



            var tagImgNotes = new TapGestureRecognizer();
            tagImgNotes.NumberOfTapsRequired = 1;
            // Positionstext_Clicked handles the tap on the notes image.
            tagImgNotes.Tapped += Positionstext_Clicked;

            imgNotes.GestureRecognizers.Add(tagImgNotes);
            gdGesamt.Children.Add(imgNotes, 1, iRow);

            iRow++;

            var boxViewG6 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG6, 0, iRow);
            Grid.SetColumnSpan(boxViewG6, 2);

            iRow++;
            #endregion

            #region Personal
            // Personal


            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // The heading states the staff count directly, for example "3 Mitarbeiter", read from
            // the size of Termin.Mitarbeiter at build time.
            var lbPersonalCount = new Label();

            lbPersonalCount.Text = Termin.Mitarbeiter.Count.ToString() + " Mitarbeiter";
            lbPersonalCount.HorizontalTextAlignment = TextAlignment.Start;
            lbPersonalCount.VerticalTextAlignment = TextAlignment.Center;
            lbPersonalCount.TextColor = Color.White;
            lbPersonalCount.FontAttributes = FontAttributes.Bold;
            lbPersonalCount.Margin = 5;
            lbPersonalCount.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbPersonalCount, 0, iRow);
            Grid.SetColumnSpan(lbPersonalCount, 2);

            iRow++;


            // With no staff assigned, a gray notice and a single person image are shown. The image
            // opens staff selection through Mitarbeiter_Clicked.
            if (Termin.Mitarbeiter.Count == 0) {
                gdGesamt.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Auto
                });

                var lStackKeinMitarbeiter = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };

                var lbKeinePersonal = new Label {
                    Text = "Es wurden keine Mitarbeiter erfasst.",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    FontSize = FontSizeInhalt,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                lStackKeinMitarbeiter.Children.Add(lbKeinePersonal);

                var imgNoPerson = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Login_person.png")
                };
                imgNoPerson.BackgroundColor = Color.Transparent;
                imgNoPerson.WidthRequest = 40;
                imgNoPerson.HeightRequest = 40;
                imgNoPerson.HorizontalOptions = LayoutOptions.End;

                var tagImgNoPerson = new TapGestureRecognizer();
                tagImgNoPerson.NumberOfTapsRequired = 1;
                tagImgNoPerson.Tapped += Mitarbeiter_Clicked;

                imgNoPerson.GestureRecognizers.Add(tagImgNoPerson);
                lStackKeinMitarbeiter.Children.Add(imgNoPerson);

                gdGesamt.Children.Add(lStackKeinMitarbeiter, 0 , iRow);
                Grid.SetColumnSpan(lStackKeinMitarbeiter, 2);

                iRow++;
            } else {

                // The current row is remembered, so that the staff button stack can be placed in
                // column 1 next to the list after iRow has already moved on.
                int iRowMitarbeiter = iRow;

                // The list gets 62 units per staff entry, capped at 248, which is exactly four
                // entries. For 2 entries the height is 124. For 6 entries 372 is cut to 248, and
                // the remaining entries have to be scrolled inside the list.
                int iHoehe = 62 * Termin.Mitarbeiter.Count;

                if (iHoehe > 248) {
                    iHoehe = 248;
                }

                #region ListView Mitarbeiter
                // The ListView is bound directly to Termin.Mitarbeiter, so its rows follow that
                // collection. HasUnevenRows lets each cell size itself from its template.
                var lvMitarbeiter = new ListView() {
                    HasUnevenRows = true,
                    BackgroundColor = Color.Transparent,
                    ItemsSource = Termin.Mitarbeiter,
                    Margin = 5,
                    HeightRequest = iHoehe,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = new DataTemplate(() => {
                        // Each cell is a two-column grid: a fixed 60-unit column for the photo and
                        // a star column for the text stack.
                        var lGriMitarbeiterLvIfo = new Grid { RowSpacing = 2, Margin = new Thickness(0, 4, 0, 4), HorizontalOptions = LayoutOptions.FillAndExpand };

                        lGriMitarbeiterLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = 60
                        });

                        lGriMitarbeiterLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                        lGriMitarbeiterLvIfo.RowDefinitions.Add(new RowDefinition {
                            Height = new GridLength(1, GridUnitType.Star)
                        });

                        var lStackMitarbeiterFoto = new StackLayout {
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.Fill
                        };

                        var ImgMithrbeiterFoto = new Image {
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            WidthRequest = 56,
                            HeightRequest = 56
                        };
                        // The binding paths go through the Personal member of each staff entry,
                        // for example Personal.Bild for the photo, and Personal.Nummer and
                        // Personal.Bezeichnung for the text lines.
                        ImgMithrbeiterFoto.SetBinding(Image.SourceProperty, "Personal.Bild");
                        lStackMitarbeiterFoto.Children.Add(ImgMithrbeiterFoto);

                        lGriMitarbeiterLvIfo.Children.Add(lStackMitarbeiterFoto, 0, 0);

                        var lStackMitarbeiter = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };


                        var lblMAnummer = new Label {
                            TextColor = Color.White,
                            FontSize = FontSizeInhalt
                        };
                        lblMAnummer.SetBinding(Label.TextProperty, "Personal.Nummer");
                        lStackMitarbeiter.Children.Add(lblMAnummer);

                        var lblMAname = new Label {
                            TextColor = Color.White,
                            FontSize = FontSizeInhalt
                        };
                        lblMAname.SetBinding(Label.TextProperty, "Personal.Bezeichnung");
                        lStackMitarbeiter.Children.Add(lblMAname);

                        var LblStatus = new Label {
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = Color.White,
                            FontSize = FontSizeInhalt
                        };
                        // Both the text and the background of the status line are bound to the
                        // staff entry itself, so each person's line shows its own status text and
                        // colour.
                        LblStatus.SetBinding(Label.TextProperty, "StatusMitTextDatumUndZeit");
                        LblStatus.SetBinding(Label.BackgroundColorProperty, "StatusColor");
                        lStackMitarbeiter.Children.Add(LblStatus);

                        lGriMitarbeiterLvIfo.Children.Add(lStackMitarbeiter, 1, 0);

                        // The cell's grid is wrapped in a horizontal StackLayout that fills the
                        // width, and this stack becomes the ViewCell's content.
                        var viewCell = new ViewCell();
                        var viewLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                        viewLayout.Children.Add(lGriMitarbeiterLvIfo);

                        viewCell.View = viewLayout;

                        return viewCell;
                    })
                };

                // Tapping a staff row calls Lv_Mitarbeiter_ItemTapped, which receives the tapped
                // item through the event arguments.
                lvMitarbeiter.ItemTapped += Lv_Mitarbeiter_ItemTapped;

                gdGesamt.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Auto
                });

                gdGesamt.Children.Add(lvMitarbeiter, 0, iRow);
                #endregion

                // After the list, iRow moves on. The button stack below goes back to the saved row
                // iRowMitarbeiter, not to iRow.
                iRow++;

                #region ImageButton für Personal...
                // Vertical stack of three buttons: manage staff (Mitarbeiter_Clicked), start staff
                // time (Mitarbeiter_Start_Clicked) and stop staff time (Mitarbeiter_Stop_Clicked).
                var lStackMitarbeiterAnAb = new StackLayout();
                lStackMitarbeiterAnAb.Orientation = StackOrientation.Vertical;

                var imgPersonal = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.team_weiss.png"),
                    HeightRequest = 40,
                    WidthRequest = 40,
                    BackgroundColor = Color.Transparent
                };

                var tagImgPersonal = new TapGestureRecognizer();
                tagImgPersonal.NumberOfTapsRequired = 1;
                tagImgPersonal.Tapped += Mitarbeiter_Clicked;

                imgPersonal.GestureRecognizers.Add(tagImgPersonal);
                lStackMitarbeiterAnAb.Children.Add(imgPersonal);


                var imgStarten = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_weiss.png"),
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagMitarbeiterStart_Clicked = new TapGestureRecognizer();
                tagMitarbeiterStart_Clicked.NumberOfTapsRequired = 1;
                tagMitarbeiterStart_Clicked.Tapped += Mitarbeiter_Start_Clicked;

                imgStarten.GestureRecognizers.Add(tagMitarbeiterStart_Clicked);
                lStackMitarbeiterAnAb.Children.Add(imgStarten);

                var imgStop = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_weiss.png"),
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagMitarbeiterStop_Clicked = new TapGestureRecognizer();
                tagMitarbeiterStop_Clicked.NumberOfTapsRequired = 1;
                tagMitarbeiterStop_Clicked.Tapped += Mitarbeiter_Stop_Clicked;

                imgStop.GestureRecognizers.Add(tagMitarbeiterStop_Clicked);
                lStackMitarbeiterAnAb.Children.Add(imgStop);


                // No RowDefinition is added here, because this row was already created for the
                // staff list.
                gdGesamt.Children.Add(lStackMitarbeiterAnAb, 1, iRowMitarbeiter);
                #endregion

            }


            // This separator closes the staff section for both branches, empty and filled.
            var boxViewG7 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG7, 0, iRow);
            Grid.SetColumnSpan(boxViewG7, 2);

            iRow++;

            #endregion

            #region Fotos, Bilder
            // Fotos

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbFotoTxt = new Label();
            lbFotoTxt.Text = "Fotos, Bilder";
            lbFotoTxt.HorizontalTextAlignment = TextAlignment.Start;
            lbFotoTxt.VerticalTextAlignment = TextAlignment.Center;
            lbFotoTxt.TextColor = Color.White;
            lbFotoTxt.FontAttributes = FontAttributes.Bold;
            lbFotoTxt.Margin = 5;
            lbFotoTxt.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbFotoTxt, 0, iRow);
            Grid.SetColumnSpan(lbFotoTxt, 2);

            iRow++;

            // This one Auto row serves whichever of the two photo branches below is taken.
            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // FotosBase64ImageListe was filled in the loading region, or earlier for this
            // appointment. When it is empty, a gray notice with camera and gallery buttons is
            // shown instead of the image strip.
            if (this.Termin.FotosBase64ImageListe.Count == 0) {

                var lStackG8 = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 5
                };

                var lbNoFoto = new Label();
                lbNoFoto.Text = "Es gibt noch keine Fotos/Bilder.";
                lbNoFoto.HorizontalTextAlignment = TextAlignment.Start;
                lbNoFoto.VerticalTextAlignment = TextAlignment.Center;
                lbNoFoto.TextColor = Color.Gray;
                lbNoFoto.FontSize = FontSizeInhalt;
                lbNoFoto.HorizontalOptions = LayoutOptions.FillAndExpand;

                lStackG8.Children.Add(lbNoFoto);

                var imgFoto = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Kamera_weiss.png")
                };
                imgFoto.WidthRequest = 40;
                imgFoto.HeightRequest = 40;
                imgFoto.HorizontalOptions = LayoutOptions.End;
                imgFoto.BackgroundColor = Color.Transparent;

                var tagImgFoto = new TapGestureRecognizer();
                tagImgFoto.NumberOfTapsRequired = 1;
                // Foto_Clicked and Galerie_Clicked are shared by both branches, so new pictures
                // can be added with or without existing ones.
                tagImgFoto.Tapped += Foto_Clicked;

                imgFoto.GestureRecognizers.Add(tagImgFoto);
                lStackG8.Children.Add(imgFoto);

                var imgGalerie = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.gallerie_weiss.png")
                };
                imgGalerie.WidthRequest = 40;
                imgGalerie.HeightRequest = 40;
                imgGalerie.HorizontalOptions = LayoutOptions.End;
                imgGalerie.BackgroundColor = Color.Transparent;

                var tagImgGalerie = new TapGestureRecognizer();
                tagImgGalerie.NumberOfTapsRequired = 1;
                tagImgGalerie.Tapped += Galerie_Clicked;

                imgGalerie.GestureRecognizers.Add(tagImgGalerie);
                lStackG8.Children.Add(imgGalerie);

                gdGesamt.Children.Add(lStackG8, 0, iRow);
                Grid.SetColumnSpan(lStackG8, 2);

                iRow++;
            } else {

                // The image strip gets the same list instance that is stored on the appointment.
                // Hil_ImageClicked is called when one of its images is tapped.
                var hil = new ViewHImagelist {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Base64ImageListe = this.Termin.FotosBase64ImageListe
                };
                hil.ImageClicked += Hil_ImageClicked;

                gdGesamt.Children.Add(hil, 0, iRow);

                // In the filled branch the buttons stand vertically in column 1, next to the strip
                // in column 0. A trash button is added that appears only here, handled by
                // Trash_Foto_Clicked.
                var lStackG81 = new StackLayout {
                    Orientation = StackOrientation.Vertical
                };

                var imgFoto = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Kamera_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgFoto = new TapGestureRecognizer();
                tagImgFoto.NumberOfTapsRequired = 1;
                tagImgFoto.Tapped += Foto_Clicked;

                imgFoto.GestureRecognizers.Add(tagImgFoto);
                lStackG81.Children.Add(imgFoto);

                var imgGalerie = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.gallerie_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgGalerie = new TapGestureRecognizer();
                tagImgGalerie.NumberOfTapsRequired = 1;
                tagImgGalerie.Tapped += Galerie_Clicked;

                imgGalerie.GestureRecognizers.Add(tagImgGalerie);
                lStackG81.Children.Add(imgGalerie);


                var imgFotoDelete = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.muelleimer_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgFotoDelete = new TapGestureRecognizer();
                tagImgFotoDelete.NumberOfTapsRequired = 1;
                tagImgFotoDelete.Tapped += Trash_Foto_Clicked;

                imgFotoDelete.GestureRecognizers.Add(tagImgFotoDelete);
                lStackG81.Children.Add(imgFotoDelete);

                gdGesamt.Children.Add(lStackG81, 1, iRow);

                iRow++;
            };

            var boxViewG9 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG9, 0, iRow);
            Grid.SetColumnSpan(boxViewG9, 2);

            iRow++;
            #endregion

            #region Kommentar/Bemerkung
            // Kommentar

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbKommentar = new Label();
            lbKommentar.Text = "Kommentar/Bemerkung";
            lbKommentar.HorizontalTextAlignment = TextAlignment.Start;
            lbKommentar.VerticalTextAlignment = TextAlignment.Center;
            lbKommentar.TextColor = Color.White;
            lbKommentar.Margin = 5;
            lbKommentar.FontAttributes = FontAttributes.Bold;
            lbKommentar.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbKommentar, 0, iRow);
            Grid.SetColumnSpan(lbKommentar, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // A comment made only of whitespace counts as missing, so it gets the gray notice and
            // a single edit button.
            if (string.IsNullOrWhiteSpace(this.Termin.Kommentar)) {
                var lStackKommentar = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 5
                };

                var lbNoKommentar = new Label();
                lbNoKommentar.Text = "Es wurde noch kein Kommentar erfasst.";
                lbNoKommentar.HorizontalTextAlignment = TextAlignment.Start;
                lbNoKommentar.VerticalTextAlignment = TextAlignment.Center;
                lbNoKommentar.TextColor = Color.Gray;
                lbNoKommentar.HorizontalOptions = LayoutOptions.FillAndExpand;
                lbNoKommentar.FontSize = FontSizeInhalt;

                lStackKommentar.Children.Add(lbNoKommentar);

                var imgKommentar = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.bemerkungen_weiss.png")
                };
                imgKommentar.BackgroundColor = Color.Transparent;
                imgKommentar.WidthRequest = 40;
                imgKommentar.HeightRequest = 40;
                imgKommentar.HorizontalOptions = LayoutOptions.End;

                var lTapImgKommentar = new TapGestureRecognizer();
                lTapImgKommentar.NumberOfTapsRequired = 1;
                lTapImgKommentar.Tapped += Kommentar_Clicked;

                imgKommentar.GestureRecognizers.Add(lTapImgKommentar);
                lStackKommentar.Children.Add(imgKommentar);

                gdGesamt.Children.Add(lStackKommentar, 0 , iRow);
                Grid.SetColumnSpan(lStackKommentar, 2);

                iRow++;
            } else {
                // An existing comment is shown in column 0 only. Its edit and delete buttons go
                // into column 1 of the same row.
                var lbKommentarTxt = new Label();
                lbKommentarTxt.Text = Termin.Kommentar;
                lbKommentarTxt.TextColor = Color.White;
                lbKommentarTxt.FontSize = FontSizeInhalt;

                gdGesamt.Children.Add(lbKommentarTxt, 0, iRow);

                var lStackKommentar = new StackLayout {
                    Orientation = StackOrientation.Vertical
                };

                var imgKommentar = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.bemerkungen_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgKommentar = new TapGestureRecognizer();
                tagImgKommentar.NumberOfTapsRequired = 1;
                tagImgKommentar.Tapped += Kommentar_Clicked;

                imgKommentar.GestureRecognizers.Add(tagImgKommentar);
                lStackKommentar.Children.Add(imgKommentar);

                var imgKommentarDelete = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.muelleimer_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgKommentarDelete = new TapGestureRecognizer();
                tagImgKommentarDelete.NumberOfTapsRequired = 1;
                // Trash_Kommentar_Clicked is only offered when there is a comment to delete.
                tagImgKommentarDelete.Tapped += Trash_Kommentar_Clicked;

                imgKommentarDelete.GestureRecognizers.Add(tagImgKommentarDelete);
                lStackKommentar.Children.Add(imgKommentarDelete);

                gdGesamt.Children.Add(lStackKommentar, 1, iRow);

                iRow++;
            }
            var boxViewG10 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG10, 0, iRow);
            Grid.SetColumnSpan(boxViewG10, 2);

            iRow++;
            #endregion

            #region Arbeitsschein
            // Arbeitsschein

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbArbeitsschein = new Label();

            lbArbeitsschein.Text = "Arbeitsschein/Unterschrift";

            lbArbeitsschein.HorizontalTextAlignment = TextAlignment.Start;
            lbArbeitsschein.VerticalTextAlignment = TextAlignment.Center;
            lbArbeitsschein.Margin = 5;
            lbArbeitsschein.TextColor = Color.White;
            lbArbeitsschein.FontAttributes = FontAttributes.Bold;
            lbArbeitsschein.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbArbeitsschein, 0, iRow);
            Grid.SetColumnSpan(lbArbeitsschein, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // The work-sheet section has three variants, checked in this order: a signed offline
            // form, no form string at all, or an existing form string. When OfflineUnterschrieben
            // is true, FormularIniString is not looked at here.
            if (this.Termin.OfflineUnterschrieben) {
                var lStackOfflineForm = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 5
                };

                // The default text says the offline form was signed. Once OfflineVersendet is also
                // true, the text says the form was created instead.
                string lTxtOfflineUnterschrieben = "Offlineformular wurde unterschrieben";
                if (this.Termin.OfflineVersendet) {
                    lTxtOfflineUnterschrieben = "Offlineformular wurde erstellt";
                }

                var lbOfflineTxt = new Label {
                    Text = lTxtOfflineUnterschrieben,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontSize = FontSizeInhalt,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                lStackOfflineForm.Children.Add(lbOfflineTxt);

                // The same edit image is created before the inner branch, and what its tap does
                // depends on that branch.
                var imgOffline = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.bearbeiten_stiftpapier_weiss.png")
                };
                imgOffline.BackgroundColor = Color.Transparent;
                imgOffline.WidthRequest = 40;
                imgOffline.HeightRequest = 40;
                imgOffline.HorizontalOptions = LayoutOptions.End;

                // When the offline form has been created, the image shows the work sheet through
                // Show_Arbeitsschein_Clicked, and a trash button is added for
                // Trash_Arbeitsschein_Clicked.
                if (this.Termin.OfflineVersendet) {
                    var tagImgOfflineEdit = new TapGestureRecognizer();
                    tagImgOfflineEdit.NumberOfTapsRequired = 1;
                    tagImgOfflineEdit.Tapped += Show_Arbeitsschein_Clicked;

                    imgOffline.GestureRecognizers.Add(tagImgOfflineEdit);
                    lStackOfflineForm.Children.Add(imgOffline);

                    var lbTrashArbeit = new Image {
                        Aspect = Aspect.AspectFit,
                        Source = ImageSource.FromResource("ZENLEVIA.Images.muelleimer_weiss.png")
                    };
                    lbTrashArbeit.BackgroundColor = Color.Transparent;
                    lbTrashArbeit.WidthRequest = 40;
                    lbTrashArbeit.HeightRequest = 40;
                    lbTrashArbeit.HorizontalOptions = LayoutOptions.End;

                    var lTapLbTrashArbeit = new TapGestureRecognizer();
                    lTapLbTrashArbeit.NumberOfTapsRequired = 1;
                    lTapLbTrashArbeit.Tapped += Trash_Arbeitsschein_Clicked;

                    lbTrashArbeit.GestureRecognizers.Add(lTapLbTrashArbeit);
                    lStackOfflineForm.Children.Add(lbTrashArbeit);

                    gdGesamt.Children.Add(lStackOfflineForm, 0, iRow);
                    Grid.SetColumnSpan(lStackOfflineForm, 2);

                    iRow++;
                } else {
                    // When the offline form is signed but not yet created, the image opens
                    // New_Arbeitsschein_Clicked, and no trash button is offered.
                    var lTapImgStackOffline = new TapGestureRecognizer();
                    lTapImgStackOffline.NumberOfTapsRequired = 1;
                    lTapImgStackOffline.Tapped += New_Arbeitsschein_Clicked;

                    imgOffline.GestureRecognizers.Add(lTapImgStackOffline);
                    lStackOfflineForm.Children.Add(imgOffline);

                    gdGesamt.Children.Add(lStackOfflineForm, 0, iRow);
                    Grid.SetColumnSpan(lStackOfflineForm, 2);

                    iRow++;
                }
            } else if (string.IsNullOrWhiteSpace(this.Termin.FormularIniString)) {
                // With no signed offline form and an empty or whitespace form string, the gray
                // notice is shown with a button that creates a new work sheet.
                var lStackNoArbeitsschein = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 5
                };


                var lbNoArbeitsschein = new Label();

                lbNoArbeitsschein.Text = "Es gibt noch keinen Arbeitsschein/Unterschrift.";

                lbNoArbeitsschein.HorizontalTextAlignment = TextAlignment.Start;
                lbNoArbeitsschein.VerticalTextAlignment = TextAlignment.Center;
                lbNoArbeitsschein.TextColor = Color.Gray;
                lbNoArbeitsschein.FontSize = FontSizeInhalt;
                lbNoArbeitsschein.HorizontalOptions = LayoutOptions.FillAndExpand;

                lStackNoArbeitsschein.Children.Add(lbNoArbeitsschein);

                var imgArbeitsschein = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.bearbeiten_stiftpapier_weiss.png")
                };
                imgArbeitsschein.BackgroundColor = Color.Transparent;
                imgArbeitsschein.WidthRequest = 40;
                imgArbeitsschein.HeightRequest = 40;
                imgArbeitsschein.HorizontalOptions = LayoutOptions.End;

                var tagImgArbeitsschein = new TapGestureRecognizer();
                tagImgArbeitsschein.NumberOfTapsRequired = 1;
                tagImgArbeitsschein.Tapped += New_Arbeitsschein_Clicked;

                imgArbeitsschein.GestureRecognizers.Add(tagImgArbeitsschein);
                lStackNoArbeitsschein.Children.Add(imgArbeitsschein);

                gdGesamt.Children.Add(lStackNoArbeitsschein, 0 , iRow);
                Grid.SetColumnSpan(lStackNoArbeitsschein, 2);

                iRow++;
            } else {
                // A non-empty form string, read from the form-type photo row or set elsewhere,
                // means a work sheet exists. It can be shown or deleted.
                var lStackArbeitsscheinVorhanden = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };


                var lbArbeitsscheinVorhanden = new Label();

                lbArbeitsscheinVorhanden.Text = "Es gibt einen Arbeitsschein/Unterschrift.";

                lbArbeitsscheinVorhanden.HorizontalTextAlignment = TextAlignment.Start;
                lbArbeitsscheinVorhanden.VerticalTextAlignment = TextAlignment.Center;
                lbArbeitsscheinVorhanden.TextColor = Color.White;
                lbArbeitsscheinVorhanden.FontSize = FontSizeInhalt;
                lbArbeitsscheinVorhanden.HorizontalOptions = LayoutOptions.FillAndExpand;

                lStackArbeitsscheinVorhanden.Children.Add(lbArbeitsscheinVorhanden);

                var imgArbeitsscheinEdit = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.bearbeiten_stiftpapier_weiss.png")
                };
                imgArbeitsscheinEdit.BackgroundColor = Color.Transparent;
                imgArbeitsscheinEdit.WidthRequest = 40;
                imgArbeitsscheinEdit.HeightRequest = 40;
                imgArbeitsscheinEdit.HorizontalOptions = LayoutOptions.End;

                var tagImgArbeitsscheinEdit = new TapGestureRecognizer();
                tagImgArbeitsscheinEdit.NumberOfTapsRequired = 1;
                tagImgArbeitsscheinEdit.Tapped += Show_Arbeitsschein_Clicked;

                imgArbeitsscheinEdit.GestureRecognizers.Add(tagImgArbeitsscheinEdit);
                lStackArbeitsscheinVorhanden.Children.Add(imgArbeitsscheinEdit);

                var lbTrashArbeit = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.muelleimer_weiss.png")
                };
                lbTrashArbeit.BackgroundColor = Color.Transparent;
                lbTrashArbeit.WidthRequest = 40;
                lbTrashArbeit.HeightRequest = 40;
                lbTrashArbeit.HorizontalOptions = LayoutOptions.End;

                var lTapLbTrashArbeit = new TapGestureRecognizer();
                lTapLbTrashArbeit.NumberOfTapsRequired = 1;
                lTapLbTrashArbeit.Tapped += Trash_Arbeitsschein_Clicked;

                lbTrashArbeit.GestureRecognizers.Add(lTapLbTrashArbeit);
                lStackArbeitsscheinVorhanden.Children.Add(lbTrashArbeit);

                gdGesamt.Children.Add(lStackArbeitsscheinVorhanden, 0 , iRow);
                Grid.SetColumnSpan(lStackArbeitsscheinVorhanden, 2);

                iRow++;
            }

            var boxViewG11 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG11, 0, iRow);
            Grid.SetColumnSpan(boxViewG11, 2);

            iRow++;
            #endregion

            #region Arbeitsschein per E-Mail
            // Arbeitsschein per E-Mail

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbArbeitsscheinMailS = new Label();

            lbArbeitsscheinMailS.Text = "Arbeitsschein per E-Mail versenden";

            lbArbeitsscheinMailS.HorizontalTextAlignment = TextAlignment.Start;
            lbArbeitsscheinMailS.VerticalTextAlignment = TextAlignment.Center;
            lbArbeitsscheinMailS.Margin = 5;
            lbArbeitsscheinMailS.FontAttributes = FontAttributes.Bold;
            lbArbeitsscheinMailS.TextColor = Color.White;
            lbArbeitsscheinMailS.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbArbeitsscheinMailS, 0, iRow);
            Grid.SetColumnSpan(lbArbeitsscheinMailS, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            // The e-mail section first needs a sender account in the central settings. Without
            // one, only a gray notice in column 0 is shown and no send buttons appear.
            if (! clDaten.IstAbsenderkontoInOnlineEinstellungenVorhanden) {
                var lbArbeitsscheinAbsenderkontoFehlt = new Label();
                lbArbeitsscheinAbsenderkontoFehlt.Text = "Es wurde in der Zentrale kein Absenderkonto eingetragen!";
                lbArbeitsscheinAbsenderkontoFehlt.HorizontalTextAlignment = TextAlignment.Start;
                lbArbeitsscheinAbsenderkontoFehlt.VerticalTextAlignment = TextAlignment.Center;
                lbArbeitsscheinAbsenderkontoFehlt.TextColor = Color.Gray;
                lbArbeitsscheinAbsenderkontoFehlt.FontSize = FontSizeInhalt;
                lbArbeitsscheinAbsenderkontoFehlt.Margin = 5;
                lbArbeitsscheinAbsenderkontoFehlt.HorizontalOptions = LayoutOptions.FillAndExpand;

                gdGesamt.Children.Add(lbArbeitsscheinAbsenderkontoFehlt, 0, iRow);

                iRow++;
            } else if (string.IsNullOrWhiteSpace(this.Termin.FormularIniString)) {
                // With an account but no form string, there is nothing to send, so the same text
                // as in the work-sheet section is repeated in gray.
                var lbNoArbeitsscheinMailS = new Label();

                lbNoArbeitsscheinMailS.Text = "Es gibt noch keinen Arbeitsschein/Unterschrift.";
                lbNoArbeitsscheinMailS.HorizontalTextAlignment = TextAlignment.Start;
                lbNoArbeitsscheinMailS.VerticalTextAlignment = TextAlignment.Center;
                lbNoArbeitsscheinMailS.TextColor = Color.Gray;
                lbNoArbeitsscheinMailS.Margin = 5;
                lbNoArbeitsscheinMailS.FontSize = FontSizeInhalt;
                lbNoArbeitsscheinMailS.HorizontalOptions = LayoutOptions.FillAndExpand;

                gdGesamt.Children.Add(lbNoArbeitsscheinMailS, 0, iRow);

                iRow++;
            } else {
                // The outer horizontal stack holds a vertical text column that fills the width,
                // followed by two 40-unit buttons for editing recipients and sending.
                var lStackArbeitsscheinMailS = new StackLayout {
                    Orientation = StackOrientation.Horizontal
                };

                var laoArbeitsscheinMailS = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                string lTxtArbScheinMailOfflineVorhanden = "Arbeitsschein/Unterschrift versenden.";
                // If the offline form is signed but not yet created, the text says it still has to
                // be created. The send button is still added.
                if (this.Termin.OfflineUnterschrieben && !this.Termin.OfflineVersendet) {
                    lTxtArbScheinMailOfflineVorhanden = "Offlineformular ist noch nicht erstellt.";
                }

                var lbArbeitsscheinAbsenderkonto = new Label();
                lbArbeitsscheinAbsenderkonto.Text = lTxtArbScheinMailOfflineVorhanden;
                lbArbeitsscheinAbsenderkonto.HorizontalTextAlignment = TextAlignment.Start;
                lbArbeitsscheinAbsenderkonto.VerticalTextAlignment = TextAlignment.Center;
                lbArbeitsscheinAbsenderkonto.TextColor = Color.White;
                lbArbeitsscheinAbsenderkonto.Margin = 5;
                lbArbeitsscheinAbsenderkonto.FontSize = FontSizeInhalt;
                lbArbeitsscheinAbsenderkonto.HorizontalOptions = LayoutOptions.FillAndExpand;
                laoArbeitsscheinMailS.Children.Add(lbArbeitsscheinAbsenderkonto);

                // The recipient field is split on ';', and every part becomes its own gray label.
                // Two addresses separated by one ';' give two labels. A trailing ';' gives an
                // extra empty label, and spaces around a ';' are kept in the text.
                if(!string.IsNullOrWhiteSpace(this.Termin.mobas_email))
                {
                    string[] mail = this.Termin.mobas_email.Split(';');
                    foreach (string lMail in mail)
                    {

                
                        var lbArbeitsscheinAbsenderkontoEmail = new Label();
                        lbArbeitsscheinAbsenderkontoEmail.Text = lMail;
                        lbArbeitsscheinAbsenderkontoEmail.HorizontalTextAlignment = TextAlignment.Start;
                        lbArbeitsscheinAbsenderkontoEmail.VerticalTextAlignment = TextAlignment.Center;
                        lbArbeitsscheinAbsenderkontoEmail.TextColor = Color.Gray;
                        lbArbeitsscheinAbsenderkontoEmail.FontSize = FontSizeInhalt;
                        lbArbeitsscheinAbsenderkontoEmail.HorizontalOptions = LayoutOptions.FillAndExpand;
                        laoArbeitsscheinMailS.Children.Add(lbArbeitsscheinAbsenderkontoEmail);
                    }
                    
                } else
                {
                    // With an empty or whitespace recipient field, a gray hint is shown in place
                    // of the address labels.
                    var lbArbeitsscheinAbsenderkontoEmail = new Label();
                    lbArbeitsscheinAbsenderkontoEmail.Text = "Es wurde keine E-Mail Adresse angegeben.";
                    lbArbeitsscheinAbsenderkontoEmail.HorizontalTextAlignment = TextAlignment.Start;
                    lbArbeitsscheinAbsenderkontoEmail.VerticalTextAlignment = TextAlignment.Center;
                    lbArbeitsscheinAbsenderkontoEmail.TextColor = Color.Gray;
                    lbArbeitsscheinAbsenderkontoEmail.FontSize = FontSizeInhalt;
                    lbArbeitsscheinAbsenderkontoEmail.Margin = 5;
                    lbArbeitsscheinAbsenderkontoEmail.HorizontalOptions = LayoutOptions.FillAndExpand;
                    laoArbeitsscheinMailS.Children.Add(lbArbeitsscheinAbsenderkontoEmail);
                }

                lStackArbeitsscheinMailS.Children.Add(laoArbeitsscheinMailS);
                
                var imgArbeitsscheinMailP = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Plus.png")
                };
                imgArbeitsscheinMailP.BackgroundColor = Color.Transparent;
                imgArbeitsscheinMailP.HeightRequest = 40;
                imgArbeitsscheinMailP.WidthRequest = 40;
                imgArbeitsscheinMailP.HorizontalOptions = LayoutOptions.End;

                var tagImgArbeitsscheinMailP = new TapGestureRecognizer();
                tagImgArbeitsscheinMailP.NumberOfTapsRequired = 1;
                // The plus image opens the recipient editing through EMailBearbeiten_Clicked.
                tagImgArbeitsscheinMailP.Tapped += EMailBearbeiten_Clicked;

                imgArbeitsscheinMailP.GestureRecognizers.Add(tagImgArbeitsscheinMailP);
                lStackArbeitsscheinMailS.Children.Add(imgArbeitsscheinMailP);

                var imgArbeitsscheinMailS = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.weiterleitenMail_weiss.png")
                };
                imgArbeitsscheinMailS.BackgroundColor = Color.Transparent;
                imgArbeitsscheinMailS.HeightRequest = 40;
                imgArbeitsscheinMailS.WidthRequest = 40;
                imgArbeitsscheinMailS.HorizontalOptions = LayoutOptions.End;

                var tagImgArbeitsscheinMailS = new TapGestureRecognizer();
                tagImgArbeitsscheinMailS.NumberOfTapsRequired = 1;
                // EMailSenden_Clicked does the actual sending.
                tagImgArbeitsscheinMailS.Tapped += EMailSenden_Clicked;

                imgArbeitsscheinMailS.GestureRecognizers.Add(tagImgArbeitsscheinMailS);
                lStackArbeitsscheinMailS.Children.Add(imgArbeitsscheinMailS);


                gdGesamt.Children.Add(lStackArbeitsscheinMailS, 0 , iRow);
                Grid.SetColumnSpan(lStackArbeitsscheinMailS, 2);

                iRow++;
            }

            // A fresh separator object is assigned to the same variable, so this section and the
            // next each add their own instance.
            boxViewG11 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG11, 0, iRow);
            Grid.SetColumnSpan(boxViewG11, 2);

            iRow++;
            #endregion

            #region Kalender/Nächste Termin
            // Nächster Termin

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbNaechsterTermin = new Label();

            lbNaechsterTermin.Text = "Nächster Termin";

            lbNaechsterTermin.HorizontalTextAlignment = TextAlignment.Start;
            lbNaechsterTermin.VerticalTextAlignment = TextAlignment.Center;
            lbNaechsterTermin.Margin = 5;
            lbNaechsterTermin.FontAttributes = FontAttributes.Bold;
            lbNaechsterTermin.TextColor = Color.White;
            lbNaechsterTermin.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbNaechsterTermin, 0, iRow);
            Grid.SetColumnSpan(lbNaechsterTermin, 2);

            iRow++;

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lStackNaechsterTermin = new StackLayout() { Orientation = StackOrientation.Horizontal };

            Label lbNaechsterTerminTxt = new Label();
            lbNaechsterTerminTxt.HorizontalTextAlignment = TextAlignment.Start;
            lbNaechsterTerminTxt.VerticalTextAlignment = TextAlignment.Center;
            lbNaechsterTerminTxt.TextColor = Color.Gray;
            lbNaechsterTerminTxt.FontSize = FontSizeInhalt;
            lbNaechsterTerminTxt.Margin = 5;
            lbNaechsterTerminTxt.HorizontalOptions = LayoutOptions.FillAndExpand;

            // DateTime.MinValue marks that no next appointment was entered. Any other value is
            // shown as its short date followed by the separate time string nt_uhrzeit.
            if (Termin.nt_termin == DateTime.MinValue) {
                lbNaechsterTerminTxt.Text = "Es wurde kein nächster Termin angegeben.";

            } else {
                lbNaechsterTerminTxt.Text = Termin.nt_termin.ToShortDateString() + " " + Termin.nt_uhrzeit;
            }

            lStackNaechsterTermin.Children.Add(lbNaechsterTerminTxt);

            var imgNaechsterTermin = new Image {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png")
            };
            imgNaechsterTermin.BackgroundColor = Color.Transparent;
            imgNaechsterTermin.WidthRequest = 40;
            imgNaechsterTermin.HeightRequest = 40;
            imgNaechsterTermin.HorizontalOptions = LayoutOptions.End;

            var tagImgNaechsterTermin = new TapGestureRecognizer();
            tagImgNaechsterTermin.NumberOfTapsRequired = 1;
            // The calendar image opens the next-appointment entry through Kalender_Clicked.
            tagImgNaechsterTermin.Tapped += Kalender_Clicked;

            imgNaechsterTermin.GestureRecognizers.Add(tagImgNaechsterTermin);
            lStackNaechsterTermin.Children.Add(imgNaechsterTermin);

            gdGesamt.Children.Add(lStackNaechsterTermin, 0, iRow);
            Grid.SetColumnSpan(lStackNaechsterTermin, 2);

            iRow++;

            boxViewG11 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG11, 0, iRow);
            Grid.SetColumnSpan(boxViewG11, 2);

            iRow++;
            #endregion

            #region Artikel/Verbrauchsmaterial
            // Artikel 

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbArtikel = new Label();

            lbArtikel.Text = "Artikel/Verbrauchsmaterial";

            lbArtikel.HorizontalTextAlignment = TextAlignment.Start;
            lbArtikel.VerticalTextAlignment = TextAlignment.Center;
            lbArtikel.Margin = 5;
            lbArtikel.FontAttributes = FontAttributes.Bold;
            lbArtikel.TextColor = Color.White;
            lbArtikel.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbArtikel, 0, iRow);
            Grid.SetColumnSpan(lbArtikel, 2);

            iRow++;

            // With no articles, a gray notice and a single plus button (AddArtikel_Clicked) fill
            // the row across both columns.
            if (this.Termin.ArtikelListe.Count == 0) {
                gdGesamt.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Auto
                });

                var lStackKeinArtikel = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = 5
                };

                var lbKeinArtikelTxt = new Label {
                    Text = "Es wurden keine Artikel erfasst.",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    FontSize = FontSizeInhalt,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                lStackKeinArtikel.Children.Add(lbKeinArtikelTxt);

                var imgKeinArtikel = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Plus.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.End
                };

                var tagImgKeinArtikel = new TapGestureRecognizer();
                tagImgKeinArtikel.NumberOfTapsRequired = 1;
                tagImgKeinArtikel.Tapped += AddArtikel_Clicked;

                imgKeinArtikel.GestureRecognizers.Add(tagImgKeinArtikel);
                lStackKeinArtikel.Children.Add(imgKeinArtikel);

                gdGesamt.Children.Add(lStackKeinArtikel, 0, iRow);
                Grid.SetColumnSpan(lStackKeinArtikel, 2);

                iRow++;
            } else {
                // The row is saved so the two article buttons can sit in column 1 beside the list
                // after iRow has moved on.
                int iRowArtikel = iRow;

                // Same sizing rule as the staff list: 62 units per article, at most 248. Three
                // articles give 186, and seven give 434, cut to 248.
                int iArtikelHoehe = 62 * this.Termin.ArtikelListe.Count;

                if (iArtikelHoehe > 248) {
                    iArtikelHoehe = 248;
                }

                // The vertical scroll bar is hidden. Once more than four articles are listed, the
                // list still scrolls inside its 248-unit height, but without a visible bar.
                var lvArtikel = new ListView() {
                    HasUnevenRows = true,
                    BackgroundColor = Color.Transparent,
                    ItemsSource = Termin.ArtikelListe,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    HeightRequest = iArtikelHoehe,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = new DataTemplate(() => {
                        // Article cells use four columns: 60 for the picture, 60 for quantity and
                        // unit, a star column for description and number, and an absolute 40 for
                        // the delete image.
                        var lGriArtikelLvIfo = new Grid { RowSpacing = 2, Margin = new Thickness(0, 4, 0, 4), HorizontalOptions = LayoutOptions.FillAndExpand };

                        lGriArtikelLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = 60
                        });

                        lGriArtikelLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = 60
                        });

                        lGriArtikelLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                        lGriArtikelLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = new GridLength(40, GridUnitType.Absolute)
                        });


                        lGriArtikelLvIfo.RowDefinitions.Add(new RowDefinition {
                            Height = new GridLength(1, GridUnitType.Star)
                        });

                        // A light frame laid behind all four columns gives each article a card
                        // look. The margin of -2 at top and bottom lets it reach 2 units past the
                        // grid on each side.
                        var fBackgroundGridBild = new Frame { CornerRadius = 3 };

                        fBackgroundGridBild.BackgroundColor = Color.WhiteSmoke;
                        fBackgroundGridBild.HasShadow = false;
                        fBackgroundGridBild.Margin = new Thickness(0, -2, 0, -2);

                        lGriArtikelLvIfo.Children.Add(fBackgroundGridBild, 0, 0);
                        Grid.SetColumnSpan(fBackgroundGridBild, 4);

                        var lStackArtikelBild = new StackLayout {
                            HeightRequest = 45,
                            VerticalOptions = LayoutOptions.Fill,
                            HorizontalOptions = LayoutOptions.Fill
                        };

                        var ImgArtikelFoto = new Image {
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            WidthRequest = 45,
                            Margin = 0,
                            HeightRequest = 45
                        };
                        // Image source, quantity, unit, description and NummerUndEan are all bound
                        // to the clDaten.clArtikel item of the cell.
                        ImgArtikelFoto.SetBinding(Image.SourceProperty, "Bild");
                        lStackArtikelBild.Children.Add(ImgArtikelFoto);

                        lGriArtikelLvIfo.Children.Add(lStackArtikelBild, 0, 0);

                        var lStackArtikelMenge = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };

                        var lLblArtikelMenge = new Label {
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt,
                            FontAttributes = FontAttributes.Bold
                        };
                        lLblArtikelMenge.SetBinding(Label.TextProperty, "Menge");
                        lStackArtikelMenge.Children.Add(lLblArtikelMenge);

                        var lLblArtikelMengeneinheit = new Label {
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt,
                            FontAttributes = FontAttributes.None
                        };
                        lLblArtikelMengeneinheit.SetBinding(Label.TextProperty, "Mengeneinheit");
                        lStackArtikelMenge.Children.Add(lLblArtikelMengeneinheit);


                        lGriArtikelLvIfo.Children.Add(lStackArtikelMenge, 1, 0);

                        var lStackArtikel = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };

                        var lLblArtikelBez = new Label {
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt,
                            FontAttributes = FontAttributes.Bold
                        };
                        lLblArtikelBez.SetBinding(Label.TextProperty, "Bezeichnung");
                        lStackArtikel.Children.Add(lLblArtikelBez);

                        var lLblArtikelNummerUndEan = new Label {
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt
                        };
                        lLblArtikelNummerUndEan.SetBinding(Label.TextProperty, "NummerUndEan");
                        lStackArtikel.Children.Add(lLblArtikelNummerUndEan);

                        lGriArtikelLvIfo.Children.Add(lStackArtikel, 2, 0);


                        var lStackArtikelDel = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };

                        var lImgArtikelLoes = new Image {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 30,
                            HeightRequest = 30,
                            Aspect = Aspect.AspectFit,
                            BackgroundColor = Color.Transparent
                        };
                        // The delete image is bound to ImgMinus on each article, so the picture
                        // can differ from one article to the next.
                        lImgArtikelLoes.SetBinding(Image.SourceProperty, "ImgMinus");

                        var tagLImgArtikelLoesClicked = new TapGestureRecognizer();
                        tagLImgArtikelLoesClicked.NumberOfTapsRequired = 1;
                        // A new recognizer is created for every cell the template produces.
                        // ArtikelLoeschen_Clicked receives the tapped image, whose binding context
                        // is that cell's article.
                        tagLImgArtikelLoesClicked.Tapped += ArtikelLoeschen_Clicked;

                        lImgArtikelLoes.GestureRecognizers.Add(tagLImgArtikelLoesClicked);
                        lStackArtikelDel.Children.Add(lImgArtikelLoes);

                        lGriArtikelLvIfo.Children.Add(lStackArtikelDel, 3, 0);

                        var viewCell = new ViewCell();
                        var viewLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                        viewLayout.Children.Add(lGriArtikelLvIfo);

                        viewCell.View = viewLayout;

                        return viewCell;
                    })
                };

                // Tapping the row itself, as opposed to the delete image, goes to
                // Lv_Artikel_ItemTapped.
                lvArtikel.ItemTapped += Lv_Artikel_ItemTapped;

                gdGesamt.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Auto
                });

                gdGesamt.Children.Add(lvArtikel, 0, iRow);

                iRow++;


                // Column 1 beside the article list holds the order button (Artikel_Clicked) and
                // the plus button (AddArtikel_Clicked). The same add handler is used as in the
                // empty case.
                var imgArtikel = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Transparent
                };

                var lImgArtikel = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Bestellung_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagLImgArtikelClicked = new TapGestureRecognizer();
                tagLImgArtikelClicked.NumberOfTapsRequired = 1;
                tagLImgArtikelClicked.Tapped += Artikel_Clicked;

                lImgArtikel.GestureRecognizers.Add(tagLImgArtikelClicked);
                imgArtikel.Children.Add(lImgArtikel);

                lImgArtikel = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Plus.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagLImgArtikelPlusClicked = new TapGestureRecognizer();
                tagLImgArtikelPlusClicked.NumberOfTapsRequired = 1;
                tagLImgArtikelPlusClicked.Tapped += AddArtikel_Clicked;

                lImgArtikel.GestureRecognizers.Add(tagLImgArtikelPlusClicked);
                imgArtikel.Children.Add(lImgArtikel);


                // No new row is needed here, because this stack shares the saved row iRowArtikel
                // with the list.
                gdGesamt.Children.Add(imgArtikel, 1, iRowArtikel);
            };


            var boxViewG12 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG12, 0, iRow);

            Grid.SetColumnSpan(boxViewG12, 2);

            iRow++;
            #endregion

            #region Dienstleistung/ Sonderreinigung
            // Dienstleistung 

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });


            var lbDienstLeistung = new Label();

            lbDienstLeistung.Text = "Dienstleistung/Sonderreinigung";

            lbDienstLeistung.HorizontalTextAlignment = TextAlignment.Start;
            lbDienstLeistung.VerticalTextAlignment = TextAlignment.Center;
            lbDienstLeistung.FontAttributes = FontAttributes.Bold;
            lbDienstLeistung.TextColor = Color.White;
            lbDienstLeistung.Margin = 5;
            lbDienstLeistung.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbDienstLeistung, 0, iRow);
            Grid.SetColumnSpan(lbDienstLeistung, 2);

            iRow++;

            // With no services, a gray notice and a plus button for AddDienstleistung_Clicked take
            // the row.
            if (this.Termin.DienstleistungsListe.Count == 0) {
                gdGesamt.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Auto
                });

                var lStackKeineDiLe = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent,
                    Margin = 5
                };

                var lbKeineDienstleitung = new Label {
                    Text = "Es wurden keine Dienstleistungen erfasst.",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    FontSize = FontSizeInhalt,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                lStackKeineDiLe.Children.Add(lbKeineDienstleitung);

                var imgKeineDiLe = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Plus.png"),
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.End
                };

                var tagImgKeineDiLe = new TapGestureRecognizer();
                tagImgKeineDiLe.NumberOfTapsRequired = 1;
                tagImgKeineDiLe.Tapped += AddDienstleistung_Clicked;

                imgKeineDiLe.GestureRecognizers.Add(tagImgKeineDiLe);
                lStackKeineDiLe.Children.Add(imgKeineDiLe);

                gdGesamt.Children.Add(lStackKeineDiLe, 0, iRow);

                Grid.SetColumnSpan(lStackKeineDiLe, 2);

                iRow++;
            } else {

                int iRowDienstleistung = iRow;

                // Same 62-per-entry rule with the 248 cap as for staff and articles. For example,
                // 4 services give exactly 248.
                int iDilHoehe = 62 * this.Termin.DienstleistungsListe.Count;

                if (iDilHoehe > 248) {
                    iDilHoehe = 248;
                }

                var lvDienstleistung = new ListView() {
                    HasUnevenRows = true,
                    BackgroundColor = Color.Transparent,
                    ItemsSource = Termin.DienstleistungsListe,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    HeightRequest = iDilHoehe,
                    SeparatorVisibility = SeparatorVisibility.None,
                    ItemTemplate = new DataTemplate(() => {

                        // Service cells have three columns: 60 for quantity and unit, a star
                        // column for description and text, and 40 for the delete image.
                        var lGriDienstleistungLvIfo = new Grid { RowSpacing = 2, Margin = new Thickness(0, 4, 0, 4), HorizontalOptions = LayoutOptions.FillAndExpand };

                        lGriDienstleistungLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = 60
                        });

                        lGriDienstleistungLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = new GridLength(1, GridUnitType.Star)
                        });

                        lGriDienstleistungLvIfo.ColumnDefinitions.Add(new ColumnDefinition {
                            Width = new GridLength(40, GridUnitType.Absolute)
                        });


                        lGriDienstleistungLvIfo.RowDefinitions.Add(new RowDefinition {
                            Height = new GridLength(1, GridUnitType.Star)
                        });
                        // The background frame spans all three columns. Unlike the article card,
                        // it has no negative margin and uses a corner radius of 5.
                        var fBackgroundGridDiL = new Frame { CornerRadius = 5 };

                        fBackgroundGridDiL.BackgroundColor = Color.WhiteSmoke;
                        fBackgroundGridDiL.HasShadow = false;

                        lGriDienstleistungLvIfo.Children.Add(fBackgroundGridDiL, 0, 0);

                        Grid.SetColumnSpan(fBackgroundGridDiL, 3);

                        var lStackDienstleistung = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };

                        var lLblDienstleistungMenge = new Label {
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt,
                            FontAttributes = FontAttributes.Bold
                        };
                        lLblDienstleistungMenge.SetBinding(Label.TextProperty, "Menge");
                        lStackDienstleistung.Children.Add(lLblDienstleistungMenge);

                        var lLblDienstleistungMengeit = new Label {
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt,
                            FontAttributes = FontAttributes.None
                        };
                        lLblDienstleistungMengeit.SetBinding(Label.TextProperty, "Mengeneinheit");
                        lStackDienstleistung.Children.Add(lLblDienstleistungMengeit);

                        lGriDienstleistungLvIfo.Children.Add(lStackDienstleistung, 0, 0);


                        var lStackDienstleistungBez = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };

                        var lLblDienstleistungBez = new Label {
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt,
                            FontAttributes = FontAttributes.Bold
                        };
                        lLblDienstleistungBez.SetBinding(Label.TextProperty, "Bezeichnung");
                        lStackDienstleistungBez.Children.Add(lLblDienstleistungBez);

                        var lLblDienstleistungText = new Label {
                            TextColor = Color.Black,
                            FontSize = FontSizeInhalt
                        };
                        lLblDienstleistungText.SetBinding(Label.TextProperty, "Text");
                        lStackDienstleistungBez.Children.Add(lLblDienstleistungText);

                        lGriDienstleistungLvIfo.Children.Add(lStackDienstleistungBez, 1, 0);

                        var lStackDienstleistungDel = new StackLayout {
                            Orientation = StackOrientation.Vertical,
                            BackgroundColor = Color.Transparent,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = 2
                        };

                        // The delete image here is the same fixed embedded picture for every
                        // service, not a per-item binding as in the article list.
                        var lImgDienstleistungLoes = new Image {
                            Source = ImageSource.FromResource("ZENLEVIA.Images.Minus.png"),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 30,
                            HeightRequest = 30,
                            Aspect = Aspect.AspectFit,
                            BackgroundColor = Color.Transparent
                        };

                        var lTapGrdBtnDele = new TapGestureRecognizer();
                        lTapGrdBtnDele.NumberOfTapsRequired = 1;
                        // Each service cell gets its own recognizer.
                        // DienstleistungLoeschen_Clicked receives the tapped image, whose binding
                        // context is that cell's service.
                        lTapGrdBtnDele.Tapped += DienstleistungLoeschen_Clicked;

                        lImgDienstleistungLoes.GestureRecognizers.Add(lTapGrdBtnDele);
                        lStackDienstleistungDel.Children.Add(lImgDienstleistungLoes);

                        lGriDienstleistungLvIfo.Children.Add(lStackDienstleistungDel, 2, 0);

                        var viewCell = new ViewCell();
                        var viewLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                        viewLayout.Children.Add(lGriDienstleistungLvIfo);

                        viewCell.View = viewLayout;

                        return viewCell;


                    })
                };

                // Tapping the row itself goes to Lv_Dienstleistung_ItemTapped.
                lvDienstleistung.ItemTapped += Lv_Dienstleistung_ItemTapped;

                gdGesamt.RowDefinitions.Add(new RowDefinition {
                    Height = GridLength.Auto
                });

                gdGesamt.Children.Add(lvDienstleistung, 0, iRow);

                iRow++;

                // The services button (Dienstleistung_Clicked) and the plus button
                // (AddDienstleistung_Clicked) are stacked in column 1 of the saved row
                // iRowDienstleistung.
                var lStackDienstleistungImg = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Transparent
                };

                var imgDienstleistung = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.dienstleistung_weiss.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgDienstleistungD = new TapGestureRecognizer();
                tagImgDienstleistungD.NumberOfTapsRequired = 1;
                tagImgDienstleistungD.Tapped += Dienstleistung_Clicked;

                imgDienstleistung.GestureRecognizers.Add(tagImgDienstleistungD);
                lStackDienstleistungImg.Children.Add(imgDienstleistung);

                imgDienstleistung = new Image {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromResource("ZENLEVIA.Images.Plus.png"),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 40,
                    WidthRequest = 40
                };

                var tagImgDienstleistungClicked = new TapGestureRecognizer();
                tagImgDienstleistungClicked.NumberOfTapsRequired = 1;
                tagImgDienstleistungClicked.Tapped += AddDienstleistung_Clicked;

                imgDienstleistung.GestureRecognizers.Add(tagImgDienstleistungClicked);
                lStackDienstleistungImg.Children.Add(imgDienstleistung);


                gdGesamt.Children.Add(lStackDienstleistungImg, 1, iRowDienstleistung);
            }

            var boxViewG13 = new BoxView {
                BackgroundColor = Color.FromHex("#263286"),
                CornerRadius = 5,
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.White,
                Margin = 5
            };

            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            gdGesamt.Children.Add(boxViewG13, 0, iRow);

            Grid.SetColumnSpan(boxViewG13, 2);

            iRow++;

            #endregion

            #region Bemerkung für Personal
            // Heading for the remark meant for staff. Its text follows in the next row.
            gdGesamt.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            var lbBemerkung = new Label();

            lbBemerkung.Text = "Bemerkung für Personal";

            lbBemerkung.HorizontalTextAlignment = TextAlignment.Start;
            lbBemerkung.VerticalTextAlignment = TextAlignment.Center;
            lbBemerkung.Margin = 5;
            lbBemerkung.FontAttributes = FontAttributes.Bold;
            lbBemerkung.TextColor = Color.White;
            lbBemerkung.FontSize = FontSizeUeberschrift;

            gdGesamt.Children.Add(lbBemerkung, 0, iRow);
            Grid.SetColumnSpan(lbBemerkung, 2);

            iRow++;

            var lbBemerkungText = new Label();
            var sText = string.Empty;
            var pColor = new Color();
            // Only null or an empty string counts as missing here. A remark of only spaces is
            // shown in white as it is, unlike the comment section, which tests for whitespace.
            if (!string.IsNullOrEmpty(this.Termin.BemerkungFuerASApp))
            {
                sText = this.Termin.BemerkungFuerASApp;
                pColor = Color.White;
            }
            else
            {
                sText = "Keine Bemerkung vorhanden.";
                pColor = Color.Gray;
            }

                lbBemerkungText.Text = sText;

                lbBemerkungText.TextColor = pColor;
                lbBemerkungText.Margin = 5;
                lbBemerkungText.FontSize = FontSizeInhalt;

                // iRow is not incremented after the remark label. When there is no piecework, this
                // remark is the last row of the page. Otherwise the piecework block steps past it
                // first.
                gdGesamt.Children.Add(lbBemerkungText, 0, iRow);
                Grid.SetColumnSpan(lbBemerkungText, 2);

            #endregion

            #region Akkord
            //Akkord 
            if (Termin.Akkord_id != 0)
            {
                // This increment moves past the row the remark label occupies, so the separator
                // below does not land on top of it.
                iRow++;

                var boxViewG14 = new BoxView {
                    BackgroundColor = Color.FromHex("#263286"),
                    CornerRadius = 5,
                    HeightRequest = 0.5,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.White,
                    Margin = 5
                };

                gdGesamt.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                gdGesamt.Children.Add(boxViewG14, 0, iRow);

                Grid.SetColumnSpan(boxViewG14, 2);

                iRow++;

                #region Info Akkord
                // Akkord

                gdGesamt.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                var lbAkkord = new Label();

                lbAkkord.Text = "Akkord Informationen";

                lbAkkord.HorizontalTextAlignment = TextAlignment.Start;
                lbAkkord.VerticalTextAlignment = TextAlignment.Center;
                lbAkkord.Margin = 5;
                lbAkkord.FontAttributes = FontAttributes.Bold;
                lbAkkord.TextColor = Color.White;
                lbAkkord.FontSize = FontSizeUeberschrift;

                gdGesamt.Children.Add(lbAkkord, 0, iRow);
                Grid.SetColumnSpan(lbAkkord, 2);

                iRow++;

                var lbAkkordArt = new Label();

                // The piecework type text is placed in its own row spanning both columns.
                lbAkkordArt.Text = Termin.Akkord_art;

                lbAkkordArt.TextColor = Color.White;
                lbAkkordArt.Margin = 5;
                lbAkkordArt.FontSize = FontSizeInhalt;

                gdGesamt.Children.Add(lbAkkordArt, 0, iRow);
                Grid.SetColumnSpan(lbAkkordArt, 2);

                // Akkord_wert is compared as a string with "0", the text of 0.ToString(). Only
                // exactly "0" hides the value line. A value such as "0.00" or "0,0" is still
                // shown.
                if (Termin.Akkord_wert != 0.ToString())
                {
                    iRow++;

                    var lbAkkordWert = new Label();

                    lbAkkordWert.Text = Termin.Akkord_wert;

                    lbAkkordWert.TextColor = Color.White;
                    lbAkkordWert.Margin = 5;
                    lbAkkordWert.FontSize = FontSizeInhalt;

                    gdGesamt.Children.Add(lbAkkordWert, 0, iRow);
                    Grid.SetColumnSpan(lbAkkordWert, 2);
                }

                #endregion
            }

            #endregion

            // Marks the view as built, so the check at the top skips the next call until the flag
            // is reset.
            DatenWurdenErstellt = true;

        }

    }

}
