using System;
using SkiaSharp;

namespace ZENLEVIA
{
    public enum BitmapStretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
        AspectFit,
        AspectFill
    }

    public enum BitmapAlignment
    {
        Start,
        Center,
        End
    }

    public static class BitmapExtensions
    {
        /// <summary>
        /// Zeichnet das Bitmap in das Zielrechteck: gestreckt (Fill), mit Seitenverhältnis ganz sichtbar
        /// (Uniform/AspectFit), mit Seitenverhältnis füllend und beschnitten (UniformToFill/AspectFill)
        /// oder in Originalgröße (None); der freie Rest wird nach der Ausrichtung verteilt.
        /// </summary>
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect dest, BitmapStretch stretch,
                                      BitmapAlignment horizontal, BitmapAlignment vertical)
        {
            if (stretch == BitmapStretch.Fill)
            {
                canvas.DrawBitmap(bitmap, dest);
                return;
            }

            float breite = bitmap.Width;
            float hoehe = bitmap.Height;
            if (stretch != BitmapStretch.None)
            {
                float scaleX = dest.Width / bitmap.Width;
                float scaleY = dest.Height / bitmap.Height;
                float scale = (stretch == BitmapStretch.Uniform || stretch == BitmapStretch.AspectFit) ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
                breite *= scale;
                hoehe *= scale;
            }

            float x = Ausrichten(dest.Left, dest.Width, breite, horizontal);
            float y = Ausrichten(dest.Top, dest.Height, hoehe, vertical);

            canvas.Save();
            canvas.ClipRect(dest);
            canvas.DrawBitmap(bitmap, new SKRect(x, y, x + breite, y + hoehe));
            canvas.Restore();
        }

        static float Ausrichten(float start, float verfuegbar, float groesse, BitmapAlignment ausrichtung)
        {
            switch (ausrichtung)
            {
                case BitmapAlignment.Start: return start;
                case BitmapAlignment.End: return start + verfuegbar - groesse;
                default: return start + (verfuegbar - groesse) / 2;
            }
        }
    }
}
