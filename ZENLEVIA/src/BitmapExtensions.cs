/*
 * Draws a bitmap scaled to fit entirely inside a destination rectangle, keeping its aspect ratio
 * and centring it on the axis with space left over.
 */
using System;
using SkiaSharp;

namespace ZENLEVIA
{
    public enum BitmapStretch
    {
        Uniform
    }

    public enum BitmapAlignment
    {
        Center
    }

    public static class BitmapExtensions
    {
        /// <summary>
        /// Zeichnet das Bitmap mit Seitenverhältnis ganz sichtbar (Uniform) und mittig (Center) in das Zielrechteck.
        /// </summary>
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect dest, BitmapStretch stretch,
                                      BitmapAlignment horizontal, BitmapAlignment vertical)
        {
            // The smaller ratio wins so both sides fit: a 200x100 bitmap in a 100x100 rectangle
            // gives min(0.5, 1.0) = 0.5 and is drawn 100x50.
            float scale = Math.Min(dest.Width / bitmap.Width, dest.Height / bitmap.Height);
            float breite = bitmap.Width * scale;
            float hoehe = bitmap.Height * scale;
            // Half the leftover space goes on each side, so in that example x = Left and y = Top +
            // 25.
            float x = dest.Left + (dest.Width - breite) / 2;
            float y = dest.Top + (dest.Height - hoehe) / 2;

            canvas.DrawBitmap(bitmap, new SKRect(x, y, x + breite, y + hoehe));
        }
    }
}
