/*
 * Captures a finger-drawn signature on a SkiaSharp canvas and can render it again as a Base64 PNG.
 * Points are stored as fractions of the canvas size, so the same strokes are drawn on screen and
 * on the fixed-size bitmap. SetTag and GetTag carry an object for the caller.
 * WurdeDieUnterschriftGespeichert separates leaving through Speichern from leaving through the
 * arrow, which leaves the flag false.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageUnterschrift : ContentPage
    {
        /// <summary>
        /// Größe des Bildes, das GetB64String liefert
        /// </summary>
        const int BildBreite = 600;
        /// <summary>
        /// Fractions scale each axis on its own. A signature drawn on a 1000x300 canvas is
        /// therefore squeezed horizontally in the 600x300 PNG.
        /// </summary>
        const int BildHoehe = 300;

        /// <summary>
        /// Striche der Unterschrift; die Punkte sind Anteile (0..1) der Zeichenfläche
        /// </summary>
        List<List<SKPoint>> Striche = new List<List<SKPoint>>();
        /// <summary>
        /// The stroke currently being drawn, which is also held in Striche. It is null between
        /// strokes, so Moved or Released events without a Pressed add nothing.
        /// </summary>
        List<SKPoint> AktuellerStrich;

        bool WurdeGespeichert;
        /// <summary>
        /// An object the page only stores and hands back; it never reads it.
        /// </summary>
        object Tag;

        public PageUnterschrift()
        {
            InitializeComponent();

            // Navigationsleiste ausblenden
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Pfeil links (Aus Navigationsleiste), verlässt die Seite ohne zu speichern
        /// </summary>
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public void SetTag(object Tag)
        {
            this.Tag = Tag;
        }

        public object GetTag()
        {
            return Tag;
        }

        /// <summary>
        /// Wurde die Unterschrift mit Speichern übernommen?
        /// </summary>
        public bool WurdeDieUnterschriftGespeichert()
        {
            return WurdeGespeichert;
        }

        /// <summary>
        /// Die Unterschrift als PNG (schwarz auf weiß, BildBreite x BildHoehe) in Base64
        /// </summary>
        public string GetB64String()
        {
            // Drawing into an offscreen surface of fixed size makes the PNG independent of the
            // screen's pixel size.
            using (SKSurface surface = SKSurface.Create(new SKImageInfo(BildBreite, BildHoehe)))
            {
                Zeichnen(surface.Canvas, BildBreite, BildHoehe);
                // PNG is lossless, so the quality value does not change the pixels.
                using (SKImage image = surface.Snapshot())
                using (SKData png = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return Convert.ToBase64String(png.ToArray());
                }
            }
        }

        private void Zeichnen(SKCanvas canvas, float breite, float hoehe)
        {
            canvas.Clear(SKColors.White);
            // Stroke width scales with the target: 4 px at 600 wide and 2 px on a canvas 300
            // pixels wide, so the screen and the PNG match.
            using (SKPaint paint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Stroke, StrokeWidth = 4 * breite / BildBreite, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            {
                foreach (List<SKPoint> strich in Striche)
                {
                    using (SKPath path = new SKPath())
                    {
                        // Every stroke starts with its Pressed point, so strich[0] always exists.
                        // Because the loop repeats that point, a single tap becomes a zero-length
                        // line that the round cap shows as a dot.
                        path.MoveTo(strich[0].X * breite, strich[0].Y * hoehe);
                        foreach (SKPoint p in strich)
                        {
                            path.LineTo(p.X * breite, p.Y * hoehe);
                        }
                        canvas.DrawPath(path, paint);
                    }
                }
            }
        }

        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // e.Info gives the size in pixels, the same unit CanvasSize uses when touches are
            // mapped to fractions.
            Zeichnen(e.Surface.Canvas, e.Info.Width, e.Info.Height);
        }

        /// <summary>
        /// Pressed beginnt einen Strich, Moved und Released verlängern ihn
        /// </summary>
        private void CanvasView_Touch(object sender, SKTouchEventArgs e)
        {
            SKSize groesse = canvasView.CanvasSize;
            // Before layout the canvas has no size, and returning here avoids dividing by zero.
            if (groesse.Width <= 0 || groesse.Height <= 0) { return; }
            // For example, a touch at (300, 150) on a 600x300 canvas is stored as (0.5, 0.5).
            SKPoint punkt = new SKPoint(e.Location.X / groesse.Width, e.Location.Y / groesse.Height);

            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    AktuellerStrich = new List<SKPoint> { punkt };
                    Striche.Add(AktuellerStrich);
                    break;
                case SKTouchAction.Moved:
                    AktuellerStrich?.Add(punkt);
                    break;
                case SKTouchAction.Released:
                    // The final point is added before the stroke is closed, so the next Pressed
                    // starts a new one.
                    AktuellerStrich?.Add(punkt);
                    AktuellerStrich = null;
                    break;
                case SKTouchAction.Cancelled:
                    // Points already collected stay part of the signature.
                    AktuellerStrich = null;
                    break;
            }
            // Ohne Handled kommen auf Android nach Pressed keine weiteren Ereignisse
            e.Handled = true;
            // Each event redraws every stroke from Striche.
            canvasView.InvalidateSurface();
        }

        private void Loeschen_Clicked(object sender, EventArgs e)
        {
            Striche.Clear();
            AktuellerStrich = null;
            canvasView.InvalidateSurface();
        }

        private async void Speichern_Clicked(object sender, EventArgs e)
        {
            // Counts strokes, so a single tap is enough to save.
            if (Striche.Count == 0)
            {
                await DisplayAlert("Achtung", "Es wurde noch keine Unterschrift erfasst.", "OK");
                return;
            }
            // Vor dem Schließen setzen, damit der Aufrufer es beim Disappearing sieht
            WurdeGespeichert = true;
            await Navigation.PopAsync();
        }
    }
}
