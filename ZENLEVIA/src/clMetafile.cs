/*
 * Parses a text description made of bracketed section headers and key=value lines, then paints it
 * onto a SkiaSharp canvas. FromString clears all state and fills lookup tables of fonts, string
 * formats and pens, an optional list of markers, and an ordered list of drawing entries whose raw
 * lines are kept for later lookups. Paint records a shift offset in AddPoint, sends each entry by
 * its section name to a draw method, then outlines every marker on top. Each draw method resolves
 * geometry and an SKPaint on its first call and caches them on the entry, so later paints reuse
 * them. FromString must run before Paint, and GetMarkierung uses the offset from the most recent
 * Paint.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace ZENLEVIA
{
    /// <summary>
    /// Holds parsed state between FromString and Paint; the lists are filled only by FromString and
    /// emptied only by ClearMetaFile.
    /// </summary>
    public class clMetafile
    {

        /// <summary>
        /// Drawing entries in file order; Paint draws them in this order, so later entries are
        /// drawn over earlier ones.
        /// </summary>
        List<clEintrag> StringListe = new List<clEintrag>();
        /// <summary>
        /// The font, string format and pen tables are searched linearly by their ind value, and
        /// with duplicate ind values the first record added wins.
        /// </summary>
        List<clFont> FontListe = new List<clFont>();
        List<clStringFormat> StringFormatListe = new List<clStringFormat>();
        List<clPen> PenListe = new List<clPen>();
        /// <summary>
        /// Filled only when FromString is called with MitMarkierungen set to true.
        /// </summary>
        List<clMarkierung> MarkierungsListe = new List<clMarkierung>();

        /// <summary>
        /// Offset from the last Paint call, added to every drawn coordinate. SKPoint.Empty is
        /// (0,0), so treating it as "no offset" gives the same result as adding zero.
        /// </summary>
        SKPoint AddPoint = SKPoint.Empty;

        /// <summary>
        /// Returns the first font whose ind matches. When nothing matches, the name is empty, the
        /// size is 4 and the style is Regular. The size is returned unconverted, and the caller
        /// passes it through clFunktionen.MMToPixel.
        /// </summary>
        public void GetFontInfo(int FontId, out string SchriftArt, out float SchriftGroesse, out string SchriftStyle)
        {
            foreach (clFont mf in FontListe)
            {
                if (FontId == mf.ind)
                {
                    SchriftArt = mf.Name;
                    SchriftGroesse = mf.Size;
                    SchriftStyle = mf.Style;
                    return;
                }
            }
            // Size 4 matches the default that FromString and DrawStringToGraphics pass to GetFloat
            // for a missing Font.Size.
            SchriftArt = String.Empty;
            SchriftGroesse = 4;
            SchriftStyle = "Regular";
        }

        /// <summary>
        /// Linear lookup; the first match wins. The fallback trimming value differs from the
        /// clStringFormat field default of "None".
        /// </summary>
        public void GetStringFormatInfo(int SfId, out string LineAlignment, out string Alignment, out string FormatFlags, out string Trimming)
        {
            foreach (clStringFormat sf in StringFormatListe)
            {
                if (SfId == sf.ind)
                {
                    LineAlignment = sf.LineAlignment;
                    Alignment = sf.Alignment;
                    FormatFlags = sf.FormatFlags;
                    Trimming = sf.Trimming;
                    return;
                }
            }
            LineAlignment = "Near";
            Alignment = "Near";
            FormatFlags = "NoWrap";
            Trimming = "EllipsisCharacter";
        }

        /// <summary>
        /// The first matching pen wins. The fallback width is returned unconverted, like a stored
        /// one.
        /// </summary>
        public void GetPenInfo(int PenId, out string Color, out float Width)
        {
            foreach (clPen pn in PenListe)
            {
                if (PenId == pn.ind)
                {
                    Color = pn.Color;
                    Width = pn.Width;
                    return;
                }
            }
            Color = "Black";
            Width = 0.1f;
        }

        /// <summary>
        /// Hit test for a tap or click point given in shifted canvas coordinates. Marker rectangles
        /// are stored unshifted, so the last Paint offset is subtracted first. Example: with
        /// AddPoint (10,20), a point at (15,25) becomes (5,5) and matches a marker at (0,0,10,10).
        /// RectangleF.Contains includes the left and top edges but not the right and bottom ones.
        /// The first marker in list order that matches is returned; null if none.
        /// </summary>
        internal clMarkierung GetMarkierung(SKPoint mp)
        {
            var fp = new SKPoint(mp.X, mp.Y);
            if (AddPoint != SKPoint.Empty)
            {
                fp.X -= AddPoint.X;
                fp.Y -= AddPoint.Y;
            }
            foreach (clMarkierung eintrag in MarkierungsListe)
            {
                if (eintrag.Rectangle.Contains(fp.X, fp.Y))
                {
                    return eintrag;
                }
            }
            return null;
        }

        /// <summary>
        /// Inhalt is a list of whole lines, so Contains needs IdDaten to equal one complete line of
        /// an entry's content; it is not a substring search. The first such entry is returned, or
        /// null.
        /// </summary>
        internal clEintrag GetEintragZurEingabe(string IdDaten)
        {
            foreach (clEintrag eintrag in StringListe)
            {
                if (eintrag.Inhalt.Contains(IdDaten))
                {
                    return eintrag;
                }

            }
            return null;
        }

        /// <summary>
        /// The offset is stored before any drawing because every draw method reads the field
        /// instead of a parameter. Section names are compared in upper case, so "[drawline]" and
        /// "[DrawLine]" both draw a line. Unknown names are skipped silently.
        /// </summary>
        public void Paint(SKCanvas canvas, SKPoint AddPoint)
        {
            this.AddPoint = AddPoint;
            foreach (clEintrag eintrag in StringListe)
            {
                switch (eintrag.Bereich.ToUpper())
                {
                    case "DRAWSTRING":
                        DrawStringToGraphics(canvas, eintrag);
                        break;
                    case "DRAWLINE":
                        DrawLineToGraphics(canvas, eintrag);
                        break;
                    case "DRAWRECTANGLE":
                        DrawRectangleToGraphics(canvas, eintrag);
                        break;
                    case "FILLRECTANGLE":
                        FillRectangleToGraphics(canvas, eintrag);
                        break;
                    case "DRAWIMAGE":
                        DrawImageToGraphics(canvas, eintrag);
                        break;
                }
            }
            // Markers are drawn after all entries so their outlines stay visible above filled
            // areas and images.
            foreach (clMarkierung markierung in MarkierungsListe)
            {
                DrawMarkierungToGraphics(canvas, markierung);
            }
        }

        /// <summary>
        /// AddPoint is not reset here, so GetMarkierung keeps using the last Paint offset until the
        /// next Paint.
        /// </summary>
        public void ClearMetaFile()
        {
            FontListe.Clear();
            StringFormatListe.Clear();
            PenListe.Clear();
            StringListe.Clear();
            MarkierungsListe.Clear();
        }

        /// <summary>
        /// Looks up the value of key t in a list of key=value lines. The "=" is appended to the key
        /// so that "Font.Size" does not match "Font.SizeX=…". The prefix match ignores case. A line
        /// must be longer than the key plus "=", so "Key=" with an empty value is skipped and the
        /// search goes on. Example: key "Font.Size" and line "font.size=3.5" give "3.5". If no line
        /// matches, the result is empty.
        /// </summary>
        private string GetString(List<String> l, string t)
        {
            string s = String.Empty;
            t += "=";
            for (int i = 0; i < l.Count; i++)
            {
                string sz = l[i];
                if (sz.Length > t.Length)
                {
                    if (sz.StartsWith(t, StringComparison.OrdinalIgnoreCase))
                    {
                        s = sz.Substring(t.Length, sz.Length - t.Length);
                        break;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Default is returned only when the key is missing or its value is empty. Any present
        /// value goes through clFunktionen.StringToInt32.
        /// </summary>
        private int GetInteger(List<String> l, string t, int Default)
        {
            int s = Default;
            string stemp = GetString(l, t);
            if (stemp == String.Empty) return s;
            s = clFunktionen.StringToInt32(stemp);
            return s;
        }

        /// <summary>
        /// Same missing-key rule as GetInteger. When NK is positive, the parsed value goes through
        /// clFunktionen.Runden with NK before being narrowed back to float.
        /// </summary>
        private float GetFloat(List<String> l, string t, float Default, int NK = 0)
        {
            float s = Default;
            string stemp = GetString(l, t);
            if (stemp == String.Empty) return s;
            if (NK > 0)
            {
                s = Convert.ToSingle(clFunktionen.Runden(clFunktionen.StringToSingle(stemp), NK));
            }
            else
            {
                s = clFunktionen.StringToSingle(stemp);
            }
            return s;
        }

        /// <summary>
        /// These thin wrappers return the raw text; callers compare it against literal names such
        /// as "Bold" or "Center" with case-sensitive comparisons.
        /// </summary>
        private string GetFontStyle(List<String> l, string t)
        {
            return GetString(l, t);
        }

        private string GetColor(List<String> l, string t)
        {
            return GetString(l, t);
        }

        private string GetBrush(List<String> l, string t)
        {
            return GetString(l, t);
        }

        /// <summary>
        /// The value is four semicolon-separated fields, x;y;w;h. Each field is parsed as an
        /// integer, so a field such as "1.5" throws and the rectangle stays Empty. Extra fields are
        /// ignored, and fewer than four fields give Empty. Each number is passed through
        /// clFunktionen.MMToPixel.
        /// </summary>
        private System.Drawing.Rectangle GetRectangle(List<String> l, string t)
        {
            System.Drawing.Rectangle r = System.Drawing.Rectangle.Empty;
            string s = GetString(l, t);
            if (s == String.Empty) return r;
            try
            {
                string[] ss = s.Split(';');
                if (ss.Length >= 4)
                {
                    int x = clFunktionen.MMToPixel((float)Convert.ToInt32(ss[0]));
                    int y = clFunktionen.MMToPixel((float)Convert.ToInt32(ss[1]));
                    int w = clFunktionen.MMToPixel((float)Convert.ToInt32(ss[2]));
                    int h = clFunktionen.MMToPixel((float)Convert.ToInt32(ss[3]));
                    r = new System.Drawing.Rectangle(x, y, w, h);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clMetafile.GetRectangle " + ex.Message);
            }
            return r;
        }

        /// <summary>
        /// Like GetRectangle, but it accepts fractional values. Convert.ToSingle uses the current
        /// culture, so the decimal separator the input needs depends on the device settings.
        /// </summary>
        private System.Drawing.RectangleF GetRectangleF(List<String> l, string t)
        {
            System.Drawing.RectangleF r = System.Drawing.RectangleF.Empty;
            string s = GetString(l, t);
            if (s == String.Empty) return r;
            try
            {
                string[] ss = s.Split(';');
                if (ss.Length >= 4)
                {
                    float x = clFunktionen.MMToPixel(Convert.ToSingle(ss[0]));
                    float y = clFunktionen.MMToPixel(Convert.ToSingle(ss[1]));
                    float w = clFunktionen.MMToPixel(Convert.ToSingle(ss[2]));
                    float h = clFunktionen.MMToPixel(Convert.ToSingle(ss[3]));
                    r = new System.Drawing.RectangleF(x, y, w, h);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clMetafile.GetRectangleF " + ex.Message);
            }
            return r;
        }

        /// <summary>
        /// This overload takes the bare value text; FromString uses it for a "Rectangle=" line read
        /// directly under an entry header.
        /// </summary>
        private System.Drawing.RectangleF GetRectangleF(String s)
        {
            System.Drawing.RectangleF r = System.Drawing.RectangleF.Empty;
            if (s == String.Empty) return r;
            try
            {
                string[] ss = s.Split(';');
                if (ss.Length >= 4)
                {
                    float x = clFunktionen.MMToPixel(Convert.ToSingle(ss[0]));
                    float y = clFunktionen.MMToPixel(Convert.ToSingle(ss[1]));
                    float w = clFunktionen.MMToPixel(Convert.ToSingle(ss[2]));
                    float h = clFunktionen.MMToPixel(Convert.ToSingle(ss[3]));
                    r = new System.Drawing.RectangleF(x, y, w, h);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clMetafile.GetRectangleF " + ex.Message);
            }
            return r;
        }

        /// <summary>
        /// Needs at least two semicolon-separated integer fields. A parsed point of (0,0) equals
        /// Point.Empty, and callers treat that as "not given".
        /// </summary>
        private System.Drawing.Point GetPoint(List<String> l, string t)
        {
            System.Drawing.Point r = System.Drawing.Point.Empty;
            string s = GetString(l, t);
            if (s == String.Empty) return r;
            try
            {
                string[] ss = s.Split(';');
                if (ss.Length >= 2)
                {
                    int x = clFunktionen.MMToPixel((float)Convert.ToInt32(ss[0]));
                    int y = clFunktionen.MMToPixel((float)Convert.ToInt32(ss[1]));
                    r = new System.Drawing.Point(x, y);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clMetafile.GetPoint " + ex.Message);
            }
            return r;
        }

        /// <summary>
        /// This is the float version, and it shares the culture rule of GetRectangleF. A result of
        /// (0,0) cannot be told apart from a missing point.
        /// </summary>
        private System.Drawing.PointF GetPointF(List<String> l, string t)
        {
            System.Drawing.PointF r = System.Drawing.PointF.Empty;
            string s = GetString(l, t);
            if (s == String.Empty) return r;
            try
            {
                string[] ss = s.Split(';');
                if (ss.Length >= 2)
                {
                    float x = clFunktionen.MMToPixel(Convert.ToSingle(ss[0]));
                    float y = clFunktionen.MMToPixel(Convert.ToSingle(ss[1]));
                    r = new System.Drawing.PointF(x, y);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clMetafile.GetPointF " + ex.Message);
            }
            return r;
        }

        /// <summary>
        /// This overload takes the bare value text, as FromString reads it from the "Point",
        /// "Point1" and "Point2" lines.
        /// </summary>
        private System.Drawing.PointF GetPointF(String s)
        {
            System.Drawing.PointF r = System.Drawing.PointF.Empty;
            if (s == String.Empty) return r;
            try
            {
                string[] ss = s.Split(';');
                if (ss.Length >= 2)
                {
                    float x = clFunktionen.MMToPixel(Convert.ToSingle(ss[0]));
                    float y = clFunktionen.MMToPixel(Convert.ToSingle(ss[1]));
                    r = new System.Drawing.PointF(x, y);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clMetafile.GetPointF " + ex.Message);
            }
            return r;
        }

        private String GetStringAlignment(List<String> l, string t)
        {
            return GetString(l, t);
        }

        private String GetStringFormatFlags(List<String> l, string t)
        {
            return GetString(l, t);
        }

        private String GetStringTrimming(List<String> l, string t)
        {
            return GetString(l, t);
        }

        /// <summary>
        /// The value is Base64 text for encoded image bytes. A missing or blank value gives null. A
        /// decoding exception is written to the console and also gives null. DrawImageToGraphics
        /// calls this again on every paint while the bitmap stays null.
        /// </summary>
        private SKBitmap GetImage(List<String> l, string t)
        {
            string s = GetString(l, t);
            if (string.IsNullOrWhiteSpace(s)) return null;
            try
            {
                byte[] bytes = Convert.FromBase64String(s);
                return SKBitmap.Decode(new MemoryStream(bytes));
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
            return null;
        }

        // Methoden zur Paintausgabe
        private static List<string> ZeilenNachBreiteUndFontAufteilen(string TextZurAufteilung, SKFont Font, float VerfuegbareBreite,
            float VerfuegbareHoehe, SKCanvas Canvas, clMetafile.clEintrag Eintrag)
        {
            // Wraps text into lines that fit the available width, measured with Eintrag.Paint,
            // then cuts the list to fit the height. Empty text, or a width below 5, gives a single
            // empty line.
            List<string> Liste = new List<string>();
            if (string.IsNullOrEmpty(TextZurAufteilung))
            {
                Liste.Add(string.Empty);
                return Liste;
            }
            if (VerfuegbareBreite < 5)
            {
                Liste.Add(string.Empty);
                return Liste;
            }

            // Carriage returns are removed so that both "\r\n" and "\n" act as a single line
            // break.
            TextZurAufteilung = TextZurAufteilung.Trim();
            TextZurAufteilung = TextZurAufteilung.Replace("\r", "");
            var Zeilen = TextZurAufteilung.Split('\n');

            foreach (var Zeile in Zeilen)
            {
                // Lines that already fit are kept as they are, including inner spaces.
                if (Eintrag.Paint.MeasureText(Zeile) <= VerfuegbareBreite)
                {
                    // Zeile passt in die verfuegbare Breite
                    Liste.Add(Zeile);
                    continue;
                }
                // Zeile passt nicht in den Platz
                var ZeileTemp = string.Empty;
                var Teilpassend = false;
                var CZeile = Zeile;
                // Each hyphen gets a trailing space so that a break can fall after it. When the
                // parts are joined again with a space, "Mehrzweck-Halle" becomes "Mehrzweck-
                // Halle" on one line.
                if (CZeile.IndexOf('-') >= 0)
                {
                    CZeile = clFunktionen.StringAustauschen(CZeile, "-", "- ");
                }
                var Woerter = CZeile.Split(' ', '\n');
                // Greedy fill: each word is added to the current line while the line plus a space
                // plus the word still fits.
                foreach (var Wort in Woerter)
                {
                    Teilpassend = false;
                    if (ZeileTemp == string.Empty)
                    {
                        if (Eintrag.Paint.MeasureText(Wort) <= VerfuegbareBreite)
                        {
                            ZeileTemp = Wort;
                            Teilpassend = true;
                        }
                    }
                    else
                    {
                        if (Eintrag.Paint.MeasureText(ZeileTemp + " " + Wort) <= VerfuegbareBreite)
                        {
                            ZeileTemp += " " + Wort;
                            Teilpassend = true;
                        }
                    }
                    // The word did not fit on the current line. The line is flushed, and the word
                    // then starts a new line if it fits on its own.
                    if (!Teilpassend)
                    {
                        if (ZeileTemp != String.Empty)
                        {
                            Liste.Add(ZeileTemp);
                            ZeileTemp = String.Empty;
                        }
                        if (Eintrag.Paint.MeasureText(Wort) <= VerfuegbareBreite)
                        {
                            ZeileTemp = Wort;
                            Teilpassend = true;
                        }
                        // A single word wider than the whole width is split character by
                        // character. A new line starts whenever the next character would overflow.
                        // The measurement adds a space that is not put into the text, so the split
                        // is slightly conservative.
                        if (!Teilpassend)
                        {
                            if (ZeileTemp != string.Empty) ZeileTemp += " ";
                            for (string z = Wort; z.Length > 0; z = z.Remove(0, 1))
                            {
                                if (Eintrag.Paint.MeasureText(ZeileTemp + " " + z.Substring(0, 1)) > VerfuegbareBreite)
                                {
                                    Liste.Add(ZeileTemp);
                                    ZeileTemp = z.Substring(0, 1);
                                }
                                else
                                {
                                    ZeileTemp += z.Substring(0, 1);
                                }
                            }
                        }
                    }
                }
                // Leftover text from the last word, or from the character split, becomes the final
                // line.
                if (ZeileTemp != string.Empty)
                {
                    Liste.Add(ZeileTemp);
                }
            }
            // The height check uses Font.Size per line, with one extra line's worth already
            // counted, against half the available height. Example: size 10 and height 80 give a
            // limit of 40. Indexes 0, 1 and 2 reach 20, 30 and 40, so they are kept, and index 3
            // reaches 50, so the loop stops. Three lines remain.
            if (VerfuegbareHoehe > 0)
            {
                var HoeheTemp = Font.Size; // der erste Abstand wird schon addiert
                int ZeilenDaten = 0;
                for (int i = 0; i < Liste.Count; i++)
                {
                    HoeheTemp += Font.Size;
                    if (HoeheTemp <= (VerfuegbareHoehe / 2))
                    {
                        ZeilenDaten = i;
                        continue;
                    }
                    break;
                }
                // ZeilenDaten starts at 0, so at least the first line is always kept, even when it
                // alone goes past the limit.
                if (ZeilenDaten < Liste.Count - 1)
                {
                    for (int i = Liste.Count - 1; i > ZeilenDaten; i--)
                    {
                        Liste.RemoveAt(i);
                    }
                }
            }
            return Liste;
        }

        /// <summary>
        /// Works in two phases. The first call builds and caches the paint, the position and the
        /// alignment offset on the entry; every call then draws, unless canvas is null. A null
        /// canvas therefore only prepares the entry.
        /// </summary>
        private void DrawStringToGraphics(SKCanvas canvas, clMetafile.clEintrag Eintrag)
        {
            // Geometry is read from Inhalt only when FromString did not already set it from a
            // direct line. A rectangle is preferred, and a point is used only when no rectangle is
            // found.
            if (Eintrag.PaintRectangle == System.Drawing.RectangleF.Empty && Eintrag.PaintPoint == System.Drawing.PointF.Empty)
            {
                Eintrag.PaintRectangle = GetRectangleF(Eintrag.Inhalt, "Rectangle");
                if (Eintrag.PaintRectangle.IsEmpty)
                {
                    Eintrag.PaintPoint = GetPointF(Eintrag.Inhalt, "Point");
                }
            }

            if (Eintrag.Paint == null)
            {
                // A non-negative FtIndex refers to the font table; otherwise the font keys are
                // read from the entry's own lines.
                int ind = Eintrag.FtIndex;
                string SchriftArt; float SchriftGroesse; string SchriftStyle;
                if (ind >= 0)
                {
                    GetFontInfo(ind, out SchriftArt, out SchriftGroesse, out SchriftStyle);
                }
                else
                {
                    SchriftArt = GetString(Eintrag.Inhalt, "Font.Name");
                    SchriftGroesse = GetFloat(Eintrag.Inhalt, "Font.Size", 4);
                    SchriftStyle = GetFontStyle(Eintrag.Inhalt, "Font.Style");
                }
                SchriftGroesse = clFunktionen.MMToPixel(SchriftGroesse);
                string Brush = Eintrag.Brush;

                Eintrag.Paint = new SKPaint();
                Eintrag.Paint.TextSize = SchriftGroesse;
                Eintrag.Paint.IsAntialias = true;

                // An empty brush gives red text. The three-component SKColor is fully opaque, so
                // any alpha from the parsed colour is dropped.
                if (Brush == string.Empty)
                {
                    Eintrag.Paint.Color = new SKColor(255, 0, 0);
                }
                else
                {
                    var myColor = clFunktionen.StringToColor(Brush);
                    Eintrag.Paint.Color = new SKColor(myColor.R, myColor.G, myColor.B);
                }

                Eintrag.Paint.IsStroke = false;

                // The match is exact and case-sensitive, and only one style applies. "Strikeout"
                // only switches the paint to outline strokes. Any other value, including empty,
                // gives normal upright text.
                switch (SchriftStyle)
                {
                    case "Bold":
                        Eintrag.Paint.Typeface = SKTypeface.FromFamilyName(SchriftArt, SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                        break;
                    case "Italic":
                        Eintrag.Paint.Typeface = SKTypeface.FromFamilyName(SchriftArt, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Italic);
                        break;
                    case "Strikeout":
                        Eintrag.Paint.IsStroke = true;
                        Eintrag.Paint.Typeface = SKTypeface.FromFamilyName(SchriftArt, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                        break;
                    default:
                        Eintrag.Paint.Typeface = SKTypeface.FromFamilyName(SchriftArt, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                        break;
                }

                float LeftOffset = 0;
                float TopOffset = 0;
                var RectBounds = new SKRect();
                // DrawText takes a baseline y. Starting TopOffset at the measured height of a
                // sample with tall and descending glyphs pushes the first baseline down by about
                // one text height, so the text sits inside the box.
                Eintrag.Paint.MeasureText("XÄygW", ref RectBounds);
                TopOffset = RectBounds.Height;

                // Alignment offsets are computed only for rectangle entries. A point entry keeps
                // LeftOffset 0 and the sample height as TopOffset.
                if (Eintrag.PaintRectangle != System.Drawing.RectangleF.Empty)
                {
                    // ZeichenFormatBerechnungen
                    int ind2 = Eintrag.SfIndex;
                    string LineAlignment = string.Empty;
                    string Alignment = string.Empty;
                    string FormatFlags = string.Empty;
                    string Trimming = string.Empty;
                    if (ind2 >= 0)
                    {
                        GetStringFormatInfo(ind2, out LineAlignment, out Alignment, out FormatFlags, out Trimming);
                    }
                    else
                    {
                        LineAlignment = GetStringAlignment(Eintrag.Inhalt, "StringFormat.LineAlignment");
                        Alignment = GetStringAlignment(Eintrag.Inhalt, "StringFormat.Alignment");
                        Trimming = GetStringTrimming(Eintrag.Inhalt, "StringFormat.Trimming");
                        FormatFlags = GetStringFormatFlags(Eintrag.Inhalt, "StringFormat.FormatFlags");
                    }
                    // The paint always aligns left; horizontal centring and right alignment come
                    // from LeftOffset instead.
                    Eintrag.Paint.TextAlign = SKTextAlign.Left;
                    // Only the exact value "DirectionVertical" marks vertical text. Offsets for
                    // vertical text are not computed here; they are worked out on every draw from
                    // the rotated layout.
                    if (FormatFlags == "DirectionVertical")
                    {
                        Eintrag.IsVerticalText = true;
                    }
                    else
                    {
                        Eintrag.IsVerticalText = false;

                        // Center uses half the free width and Far uses all of it. Example: a
                        // rectangle 100 wide and text 40 wide give LeftOffset 30 for Center and 60
                        // for Far. Blank text is measured as "X". Near, or any other value, leaves
                        // the offset at 0.
                        switch (Alignment)
                        {
                            case "Center":
                                var RectBounds2 = new SKRect();
                                if (string.IsNullOrWhiteSpace(Eintrag.Text))
                                {
                                    Eintrag.Paint.MeasureText("X", ref RectBounds2);
                                }
                                else
                                {
                                    Eintrag.Paint.MeasureText(Eintrag.Text, ref RectBounds2);
                                }
                                LeftOffset = Eintrag.PaintRectangle.Width / 2 - RectBounds2.Width / 2;
                                break;
                            case "Far":
                                var RectBounds3 = new SKRect();
                                if (string.IsNullOrWhiteSpace(Eintrag.Text))
                                {
                                    Eintrag.Paint.MeasureText("X", ref RectBounds3);
                                }
                                else
                                {
                                    Eintrag.Paint.MeasureText(Eintrag.Text, ref RectBounds3);
                                }
                                LeftOffset = Eintrag.PaintRectangle.Width - RectBounds3.Width;
                                break;
                        }
                        // Centring is done against the rectangle height. For multi-line text, the
                        // block height is the number of lines times (Bottom − Top) minus Leading.
                        // Example: 3 lines of 12 with leading 0 give 36, so a box 60 high adds 12.
                        if (LineAlignment == "Center")
                        {
                            // Any character of Environment.NewLine counts as a line break, so a
                            // lone "\n" also switches to the multi-line path.
                            if (Eintrag.Text.IndexOfAny(Environment.NewLine.ToCharArray()) >= 0)
                            {
                                var zl = clFunktionen.StringToStringListe(Eintrag.Text, true);
                                var fm1 = Eintrag.Paint.FontMetrics;
                                float EinzelZeilenHoehe = fm1.Bottom - fm1.Top;
                                float ZeilenHoehe = (zl.Count * EinzelZeilenHoehe) - fm1.Leading;
                                TopOffset += Eintrag.PaintRectangle.Height / 2 - ZeilenHoehe / 2;
                            }
                            else
                            {
                                // For a single line, the ink bounds are used. Their Top is
                                // negative above the baseline, so adding half of it moves the
                                // baseline up to centre the glyphs rather than the sample height.
                                var RectBounds4 = new SKRect();
                                if (string.IsNullOrWhiteSpace(Eintrag.Text))
                                {
                                    Eintrag.Paint.MeasureText("X", ref RectBounds4);
                                }
                                else
                                {
                                    Eintrag.Paint.MeasureText(Eintrag.Text, ref RectBounds4);
                                }
                                TopOffset += Eintrag.PaintRectangle.Height / 2 - (RectBounds4.Height / 2)
                                     + (RectBounds4.Top / 2);
                            }
                        }
                    }
                }
                // The offset is stored once and then added on every paint.
                Eintrag.PaintOffset = new System.Drawing.PointF(LeftOffset, TopOffset);
            }

            // Preparation is done; without a canvas there is nothing to draw.
            if (canvas == null) return;
            var sText = Eintrag.Text;
            if (Eintrag.Paint != null)
            {
                if (Eintrag.PaintRectangle != System.Drawing.RectangleF.Empty)
                {
                    // RectangleF is a struct, so shifting this copy leaves the cached rectangle
                    // unchanged for the next paint.
                    var rect = Eintrag.PaintRectangle;
                    if (AddPoint != SKPoint.Empty)
                    {
                        rect.X += AddPoint.X;
                        rect.Y += AddPoint.Y;
                    }
                    if (Eintrag.PaintOffset != System.Drawing.PointF.Empty)
                    {
                        rect.X += Eintrag.PaintOffset.X;
                        rect.Y += Eintrag.PaintOffset.Y;
                    }
                    // Vertical text re-reads the format on every paint. It is drawn rotated −90
                    // degrees about the start point, so it reads upward. Because of the rotation,
                    // Alignment moves the start along x and LineAlignment moves it along y.
                    if (Eintrag.IsVerticalText)
                    {
                        int ind = Eintrag.SfIndex;
                        string LineAlignment = string.Empty;
                        string Alignment = string.Empty;
                        string FormatFlags = string.Empty;
                        string Trimming = string.Empty;
                        if (ind >= 0)
                        {
                            GetStringFormatInfo(ind, out LineAlignment, out Alignment, out FormatFlags, out Trimming);
                        }
                        else
                        {
                            LineAlignment = GetStringAlignment(Eintrag.Inhalt, "StringFormat.LineAlignment");
                            Alignment = GetStringAlignment(Eintrag.Inhalt, "StringFormat.Alignment");
                            Trimming = GetStringTrimming(Eintrag.Inhalt, "StringFormat.Trimming");
                            FormatFlags = GetStringFormatFlags(Eintrag.Inhalt, "StringFormat.FormatFlags");
                        }
                        float LineAlignOffset = 0;
                        float AlignOffset = 0;
                        var RectBounds = new SKRect();
                        Eintrag.Paint.MeasureText(Eintrag.Text, ref RectBounds);
                        // Text wider than the rectangle is split by
                        // clFunktionen.ZeilenNachBreiteUndZeilenAufteilen, using the width of "x"
                        // as the per-character estimate.
                        if (RectBounds.Width > Eintrag.PaintRectangle.Width)
                        {
                            var fm1 = Eintrag.Paint.FontMetrics;
                            Eintrag.Paint.MeasureText("x", ref RectBounds);
                            var zl = clFunktionen.ZeilenNachBreiteUndZeilenAufteilen(Eintrag.Text, Eintrag.PaintRectangle.Width, RectBounds.Width);
                            float EinzelZeilenHoehe = fm1.Bottom - fm1.Top;
                            if (Alignment == "Center")
                            {
                                // With Alignment Center, the start x moves by half the free
                                // rectangle height left after stacking all lines.
                                float ZeilenHoehe = (zl.Count * EinzelZeilenHoehe) - fm1.Leading;
                                LineAlignOffset = Eintrag.PaintRectangle.Height / 2 - ZeilenHoehe / 2;
                            }
                            if (LineAlignment == "Center")
                            {
                                float ZeilenBreite = 0;
                                for (int i = 0; i < zl.Count; i++)
                                {
                                    Eintrag.Paint.MeasureText(zl[i], ref RectBounds);
                                    if (RectBounds.Width > ZeilenBreite) ZeilenBreite = RectBounds.Width;
                                }
                                AlignOffset = Eintrag.PaintRectangle.Width - ZeilenBreite / 2;
                            }
                            rect.X += LineAlignOffset;
                            rect.Y += AlignOffset;

                            // Inside the rotated canvas, adding to y moves each following line one
                            // line height to the right on screen.
                            canvas.Save();
                            canvas.RotateDegrees(-90, rect.X, rect.Y);
                            foreach (var z in zl)
                            {
                                canvas.DrawText(z, rect.X, rect.Y, Eintrag.Paint);
                                rect.Y += EinzelZeilenHoehe;
                            }
                        }
                        else
                        {
                            // The single-line case uses one line height without leading and the
                            // width of the text, or of "X" when the text is blank.
                            if (Alignment == "Center")
                            {
                                var fm1 = Eintrag.Paint.FontMetrics;
                                float EinzelZeilenHoehe = fm1.Bottom - fm1.Top - fm1.Leading;
                                LineAlignOffset = Eintrag.PaintRectangle.Height / 2 - EinzelZeilenHoehe / 2;
                            }
                            if (LineAlignment == "Center")
                            {
                                if (string.IsNullOrWhiteSpace(Eintrag.Text))
                                {
                                    Eintrag.Paint.MeasureText("X", ref RectBounds);
                                }
                                else
                                {
                                    Eintrag.Paint.MeasureText(Eintrag.Text, ref RectBounds);
                                }
                                AlignOffset = Eintrag.PaintRectangle.Width - RectBounds.Width / 2;
                            }
                            rect.X += LineAlignOffset;
                            rect.Y += AlignOffset;

                            canvas.Save();
                            canvas.RotateDegrees(-90, rect.X, rect.Y);
                            canvas.DrawText(sText, rect.X, rect.Y, Eintrag.Paint);

                        }
                        // Matches the Save in whichever vertical branch ran, so the rotation does
                        // not affect later entries.
                        canvas.Restore();
                    }
                    else
                    {
                        // Horizontal text in a rectangle is wrapped to the rectangle width and cut
                        // by its height. It is drawn line by line, starting at the baseline set by
                        // TopOffset and stepping by Bottom − Top.
                        var zl = ZeilenNachBreiteUndFontAufteilen(sText, Eintrag.Paint.ToFont(), rect.Width, rect.Height, canvas, Eintrag);
                        var fm1 = Eintrag.Paint.FontMetrics;
                        float EinzelZeilenHoehe = fm1.Bottom - fm1.Top;
                        foreach (var ss in zl)
                        {
                            canvas.DrawText(ss, rect.X, rect.Y, Eintrag.Paint);
                            rect.Y += EinzelZeilenHoehe;
                        }
                    }
                }
                else
                {
                    // Point entries are not wrapped or clipped. They only break at newline
                    // characters, each line one line height below the one before.
                    var point = Eintrag.PaintPoint;
                    if (AddPoint != SKPoint.Empty)
                    {
                        point.X += AddPoint.X;
                        point.Y += AddPoint.Y;
                    }
                    if (Eintrag.PaintOffset != System.Drawing.PointF.Empty)
                    {
                        point.X += Eintrag.PaintOffset.X;
                        point.Y += Eintrag.PaintOffset.Y;
                    }
                    if (Eintrag.Text.IndexOfAny(Environment.NewLine.ToCharArray()) >= 0)
                    {
                        var zl = clFunktionen.StringToStringListe(Eintrag.Text, true);
                        var fm1 = Eintrag.Paint.FontMetrics;
                        float EinzelZeilenHoehe = fm1.Bottom - fm1.Top;
                        foreach (var z in zl)
                        {
                            canvas.DrawText(z, point.X, point.Y, Eintrag.Paint);
                            point.Y += EinzelZeilenHoehe;
                        }
                    }
                    else
                    {
                        canvas.DrawText(sText, point.X, point.Y, Eintrag.Paint);
                    }
                }
            }
        }

        /// <summary>
        /// Holds one drawing section. Inhalt keeps its raw lines, and the other fields are filled
        /// from direct lines in FromString or cached lazily by the draw methods. Empty values mean
        /// "not resolved yet".
        /// </summary>
        internal class clEintrag
        {
            internal string Bereich = string.Empty;
            internal List<string> Inhalt = new List<string>();
            internal string Text = string.Empty;
            /// <summary>
            /// PaintRectangle and PaintPoint are in pixel units after MMToPixel and do not include
            /// AddPoint, which is added at draw time.
            /// </summary>
            internal System.Drawing.RectangleF PaintRectangle = System.Drawing.RectangleF.Empty;
            internal System.Drawing.PointF PaintPoint = System.Drawing.PointF.Empty;
            internal System.Drawing.PointF PaintPoint2 = System.Drawing.PointF.Empty;
            /// <summary>
            /// Alignment shift for text, computed once in DrawStringToGraphics.
            /// </summary>
            internal System.Drawing.PointF PaintOffset = System.Drawing.PointF.Empty;
            /// <summary>
            /// A value of −1 means no table reference; the draw methods then use inline keys or
            /// fixed defaults.
            /// </summary>
            internal int FtIndex = -1;
            internal int SfIndex = -1;
            internal int PenIndex = -1;
            internal string Brush = string.Empty;
            internal string Color = string.Empty;
            /// <summary>
            /// Built on first draw and reused afterwards. Changing font or colour inputs after the
            /// first paint has no effect unless this is set back to null.
            /// </summary>
            internal SKPaint Paint;
            internal SKBitmap PaintBitmap;
            internal bool IsVerticalText = false;

            public clEintrag()
            {

            }
        }

        /// <summary>
        /// Font table record. Size stays in the file's units and is converted when the paint is
        /// built.
        /// </summary>
        internal class clFont
        {
            internal int ind;
            internal string Name = string.Empty;
            internal float Size;
            internal string Style = "Regular";

            public clFont()
            {

            }
        }

        /// <summary>
        /// These field defaults apply only to new instances. FromString overwrites every field with
        /// GetString, which returns an empty string for a missing key, so parsed records never fall
        /// back to "Near".
        /// </summary>
        internal class clStringFormat
        {
            internal int ind;
            internal string LineAlignment = "Near";
            internal string Alignment = "Near";
            internal string FormatFlags = "NoWrap";
            internal string Trimming = "None";

            public clStringFormat()
            {

            }
        }

        /// <summary>
        /// Width stays unconverted here; line and rectangle drawing convert it through MMToPixel.
        /// </summary>
        internal class clPen
        {
            internal int ind;
            internal float Width;
            internal string Color = "Black";

            public clPen()
            {

            }
        }

        /// <summary>
        /// Clickable area. The rectangle is unshifted, and Paint caches a blue outline on first
        /// draw.
        /// </summary>
        internal class clMarkierung
        {
            internal string IdKey = string.Empty;
            internal string IdDaten = string.Empty;
            internal System.Drawing.RectangleF Rectangle = System.Drawing.RectangleF.Empty;
            internal SKPaint Paint;
            public clMarkierung()
            {

            }
        }

        /// <summary>
        /// Endpoints come from Point1 and Point2 only if FromString set neither. Colour comes from
        /// the pen table when PenIndex is set, otherwise black; the stroke width is set to 1.
        /// </summary>
        private void DrawLineToGraphics(SKCanvas canvas, clMetafile.clEintrag Eintrag)
        {
            if (Eintrag.PaintRectangle == System.Drawing.RectangleF.Empty && Eintrag.PaintPoint == System.Drawing.PointF.Empty)
            {
                Eintrag.PaintPoint = GetPointF(Eintrag.Inhalt, "Point1");
                Eintrag.PaintPoint2 = GetPointF(Eintrag.Inhalt, "Point2");
            }

            if (Eintrag.Paint == null)
            {
                int ind = Eintrag.PenIndex;
                string Color;
                float Width;
                if (ind >= 0)
                {
                    GetPenInfo(ind, out Color, out Width);
                    Width = clFunktionen.MMToPixel(Width);
                }
                else
                {
                    Color = "Black";
                    Width = 1;
                }

                Eintrag.Paint = new SKPaint();
                var myColor = clFunktionen.StringToColor(Color);
                Eintrag.Paint.Color = new SKColor(myColor.R, myColor.G, myColor.B);
                Eintrag.Paint.StrokeWidth = 1;
            }

            if (canvas == null) return;
            // A first point equal to (0,0) counts as unset, so no line is drawn for it.
            if (Eintrag.Paint != null && Eintrag.PaintPoint != System.Drawing.PointF.Empty)
            {
                var c = Eintrag.PaintPoint;
                if (AddPoint != SKPoint.Empty)
                {
                    c.X += AddPoint.X;
                    c.Y += AddPoint.Y;
                }
                // Both endpoints get the same offset, so the line keeps its length and direction.
                var p2 = Eintrag.PaintPoint2;
                if (AddPoint != SKPoint.Empty)
                {
                    p2.X += AddPoint.X;
                    p2.Y += AddPoint.Y;
                }
                SKPoint a = new SKPoint(c.X, c.Y);
                SKPoint b = new SKPoint(p2.X, p2.Y);
                canvas.DrawLine(a, b, Eintrag.Paint);
            }
        }

        /// <summary>
        /// Draws only the outline of the rectangle, in the pen colour or black, with a stroke width
        /// of 1.
        /// </summary>
        private void DrawRectangleToGraphics(SKCanvas canvas, clMetafile.clEintrag Eintrag)
        {
            if (Eintrag.PaintRectangle == System.Drawing.RectangleF.Empty) Eintrag.PaintRectangle = GetRectangleF(Eintrag.Inhalt, "Rectangle");

            if (Eintrag.Paint == null)
            {
                Eintrag.Paint = new SKPaint();
                int ind = Eintrag.PenIndex;
                string Color;
                float Width;
                if (ind >= 0)
                {
                    GetPenInfo(ind, out Color, out Width);
                    Width = clFunktionen.MMToPixel(Width);
                }
                else
                {
                    Color = "Black";
                    Width = 1;
                }
                Eintrag.Paint = new SKPaint();
                var myColor = clFunktionen.StringToColor(Color);
                Eintrag.Paint.Color = new SKColor(myColor.R, myColor.G, myColor.B);
                Eintrag.Paint.Style = SKPaintStyle.Stroke;
                Eintrag.Paint.StrokeWidth = 1;
            }

            if (canvas == null) return;
            // An empty rectangle, from a missing or unparsable value, is skipped.
            if (Eintrag.PaintRectangle != System.Drawing.Rectangle.Empty)
            {
                var rect = Eintrag.PaintRectangle;

                if (AddPoint != SKPoint.Empty)
                {
                    rect.X += AddPoint.X;
                    rect.Y += AddPoint.Y;
                }
                canvas.DrawRect(rect.X, rect.Y, rect.Width, rect.Height, Eintrag.Paint);
            }
        }

        /// <summary>
        /// Fills with the brush colour, or red when the brush is empty; a new SKPaint uses fill
        /// style.
        /// </summary>
        private void FillRectangleToGraphics(SKCanvas canvas, clMetafile.clEintrag Eintrag)
        {
            if (Eintrag.PaintRectangle == System.Drawing.RectangleF.Empty) Eintrag.PaintRectangle = GetRectangleF(Eintrag.Inhalt, "Rectangle");

            if (Eintrag.Paint == null)
            {
                Eintrag.Paint = new SKPaint();
                string Brush = Eintrag.Brush;

                Eintrag.Paint = new SKPaint();

                if (Brush == string.Empty)
                {
                    Eintrag.Paint.Color = new SKColor(255, 0, 0);
                }
                else
                {
                    var myColor = clFunktionen.StringToColor(Brush);
                    Eintrag.Paint.Color = new SKColor(myColor.R, myColor.G, myColor.B);
                }
            }
            if (canvas == null) return;
            if (Eintrag.Paint != null && Eintrag.PaintRectangle != System.Drawing.Rectangle.Empty)
            {
                var rect = Eintrag.PaintRectangle;
                if (AddPoint != SKPoint.Empty)
                {
                    rect.X += AddPoint.X;
                    rect.Y += AddPoint.Y;
                }
                canvas.DrawRect(rect.X, rect.Y, rect.Width, rect.Height, Eintrag.Paint);
            }
        }

        /// <summary>
        /// The bitmap is decoded once and cached; a failed decode is retried on each paint. Unlike
        /// text, a point is preferred over a rectangle here.
        /// </summary>
        private void DrawImageToGraphics(SKCanvas canvas, clMetafile.clEintrag Eintrag)
        {
            if (Eintrag.PaintBitmap == null) Eintrag.PaintBitmap = GetImage(Eintrag.Inhalt, "Image");
            if (Eintrag.PaintRectangle == System.Drawing.RectangleF.Empty && Eintrag.PaintPoint == System.Drawing.PointF.Empty)
            {
                var p = GetPointF(Eintrag.Inhalt, "Point");
                if (p.IsEmpty)
                {
                    var r = GetRectangleF(Eintrag.Inhalt, "Rectangle");
                    Eintrag.PaintRectangle = r;
                }
                else
                {
                    Eintrag.PaintPoint = p;
                }
            }

            if (canvas == null) return;
            if (Eintrag.PaintBitmap != null)
            {
                if (Eintrag.PaintRectangle != System.Drawing.RectangleF.Empty)
                {
                    var rect = Eintrag.PaintRectangle;
                    if (AddPoint != SKPoint.Empty)
                    {
                        rect.X += AddPoint.X;
                        rect.Y += AddPoint.Y;
                    }
                    // In the rectangle case, the image is drawn with Uniform stretch and centre
                    // alignment inside the shifted rectangle.
                    var r = new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
                    canvas.DrawBitmap(Eintrag.PaintBitmap, r, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center);
                }
                else
                {
                    var point = Eintrag.PaintPoint;
                    if (AddPoint != SKPoint.Empty)
                    {
                        point.X += AddPoint.X;
                        point.Y += AddPoint.Y;
                    }
                    // In the point case, the bitmap is drawn at its own pixel size with its
                    // top-left corner at the shifted point.
                    canvas.DrawBitmap(Eintrag.PaintBitmap, point.X, point.Y);
                }
            }
        }

        /// <summary>
        /// The outline is blue and 1 wide, shifted like the drawn content, so it lines up with the
        /// area that GetMarkierung tests.
        /// </summary>
        private void DrawMarkierungToGraphics(SKCanvas canvas, clMetafile.clMarkierung Eintrag)
        {
            if (Eintrag.Paint == null)
            {
                Eintrag.Paint = new SKPaint();
                Eintrag.Paint.Color = SKColors.Blue;
                Eintrag.Paint.Style = SKPaintStyle.Stroke;
                Eintrag.Paint.StrokeWidth = 1;
            }

            if (Eintrag.Paint != null)
            {
                var rect = Eintrag.Rectangle;
                if (AddPoint != SKPoint.Empty)
                {
                    rect.X += AddPoint.X;
                    rect.Y += AddPoint.Y;
                }

                canvas.DrawRect(rect.X, rect.Y, rect.Width, rect.Height, Eintrag.Paint);
            }
        }

        /// <summary>
        /// Collects the lines after abIndex up to the next line starting with "[", or up to the
        /// end. Example: for ["[A]","x=1","y=2","[B]"] and index 0, the result is ["x=1","y=2"].
        /// The bracket check is case-sensitive and does not trim, so an indented header counts as
        /// content.
        /// </summary>
        private List<string> GetInhalt(int abIndex, List<string> Liste)
        {
            var Ergebnis = new List<string>();
            for (var i = abIndex + 1; i < Liste.Count; i++)
            {
                if (Liste[i].StartsWith("["))
                {
                    break;
                }
                Ergebnis.Add(Liste[i]);
            }
            return Ergebnis;
        }

        /// <summary>
        /// Replaces all state with the parsed text. The parse runs in one pass over the lines; each
        /// header consumes its content block, and those same lines are visited again by the loop.
        /// </summary>
        public void FromString(string Text, bool MitMarkierungen)
        {
            ClearMetaFile();
            var sendungsstring = clFunktionen.StringToStringListe(Text, false);
            clEintrag aktEintrag = null;
            for (int i = 0; i < sendungsstring.Count; i++)
            {
                var meta = sendungsstring[i];
                // The header prefixes are checked in this order and ignore case, so any header
                // starting with "[Sf", "[Ft", "[Pen" or "[Markierung" becomes a table record or
                // marker, not a drawing entry. The index number is taken from the header through
                // clFunktionen.StringToZahlenString and StringToInt32.
                if (meta.StartsWith("[Sf", StringComparison.OrdinalIgnoreCase))
                {
                    // Clearing the current entry stops the key lines of table sections from being
                    // applied to the drawing entry before them.
                    aktEintrag = null;
                    var l = GetInhalt(i, sendungsstring);
                    clStringFormat sf = new clStringFormat();
                    sf.ind = clFunktionen.StringToInt32(clFunktionen.StringToZahlenString(meta));
                    sf.LineAlignment = GetStringAlignment(l, "StringFormat.LineAlignment");
                    sf.Alignment = GetStringAlignment(l, "StringFormat.Alignment");
                    sf.FormatFlags = GetStringFormatFlags(l, "StringFormat.FormatFlags");
                    sf.Trimming = GetStringTrimming(l, "StringFormat.Trimming");
                    StringFormatListe.Add(sf);
                    continue;
                }
                if (meta.StartsWith("[Ft", StringComparison.OrdinalIgnoreCase))
                {
                    aktEintrag = null;
                    var l = GetInhalt(i, sendungsstring);
                    clFont f = new clFont();
                    f.ind = clFunktionen.StringToInt32(clFunktionen.StringToZahlenString(meta));
                    f.Name = GetString(l, "Font.Name");
                    f.Size = GetFloat(l, "Font.Size", 4);
                    f.Style = GetFontStyle(l, "Font.Style");
                    FontListe.Add(f);
                    continue;
                }
                if (meta.StartsWith("[Pen", StringComparison.OrdinalIgnoreCase))
                {
                    aktEintrag = null;
                    var l = GetInhalt(i, sendungsstring);
                    clPen p = new clPen();
                    p.ind = clFunktionen.StringToInt32(clFunktionen.StringToZahlenString(meta));
                    p.Color = GetColor(l, "Pen.Color");
                    p.Width = GetFloat(l, "Pen.Width", 0.1f);
                    PenListe.Add(p);
                    continue;
                }
                if (meta.StartsWith("[Markierung", StringComparison.OrdinalIgnoreCase))
                {
                    aktEintrag = null;
                    var l = GetInhalt(i, sendungsstring);
                    clMarkierung m = new clMarkierung();
                    m.IdKey = GetString(l, "IdKey");
                    m.IdDaten = GetString(l, "IdDaten");
                    m.Rectangle = GetRectangleF(l, "Rectangle");
                    // The marker is parsed in every case but kept only when markers are requested.
                    if (MitMarkierungen) MarkierungsListe.Add(m);
                    continue;
                }
                // Any other header starts a drawing entry named after the text inside the
                // brackets. Its content block is saved in Inhalt, and the loop then goes on to
                // parse the same lines one by one below.
                if (meta.StartsWith("["))
                {
                    clEintrag e = new clEintrag();
                    e.Bereich = meta.Trim(new char[] { '[', ']' });
                    e.Inhalt = GetInhalt(i, sendungsstring);
                    StringListe.Add(e);
                    aktEintrag = e;
                    continue;
                }

                if (aktEintrag != null)
                {
                    // These keys are matched case-sensitively, unlike GetString, and empty values
                    // are ignored. Text passes through clFunktionen.RETInNewLine.
                    if (meta.StartsWith("Text=", StringComparison.Ordinal) && meta.Length > 5)
                    {
                        aktEintrag.Text = clFunktionen.RETInNewLine(meta.Substring(5, meta.Length - 5));
                    }
                    if (meta.StartsWith("Ft=", StringComparison.Ordinal) && meta.Length > 3)
                    {
                        aktEintrag.FtIndex = clFunktionen.StringToInt32(meta.Substring(3, meta.Length - 3));
                    }
                    if (meta.StartsWith("Sf=", StringComparison.Ordinal) && meta.Length > 3)
                    {
                        aktEintrag.SfIndex = clFunktionen.StringToInt32(meta.Substring(3, meta.Length - 3));
                    }
                    if (meta.StartsWith("Pen=", StringComparison.Ordinal) && meta.Length > 4)
                    {
                        aktEintrag.PenIndex = clFunktionen.StringToInt32(meta.Substring(4, meta.Length - 4));
                    }
                    if (meta.StartsWith("Brush=", StringComparison.Ordinal) && meta.Length > 6)
                    {
                        aktEintrag.Brush = meta.Substring(6, meta.Length - 6);
                    }
                    if (meta.StartsWith("Rectangle=", StringComparison.Ordinal) && meta.Length > 10)
                    {
                        // Setting geometry here makes the draw methods skip their own lookup in
                        // Inhalt, because that lookup runs only while both rectangle and point are
                        // empty.
                        aktEintrag.PaintRectangle = GetRectangleF(meta.Substring(10, meta.Length - 10));
                    }
                    if (meta.StartsWith("Point=", StringComparison.Ordinal) && meta.Length > 6)
                    {
                        aktEintrag.PaintPoint = GetPointF(meta.Substring(6, meta.Length - 6));
                    }
                    // "Point=" and "Point1=" both set PaintPoint, so whichever comes later in the
                    // section wins.
                    if (meta.StartsWith("Point1=", StringComparison.Ordinal) && meta.Length > 7)
                    {
                        aktEintrag.PaintPoint = GetPointF(meta.Substring(7, meta.Length - 7));
                    }
                    if (meta.StartsWith("Point2=", StringComparison.Ordinal) && meta.Length > 7)
                    {
                        aktEintrag.PaintPoint2 = GetPointF(meta.Substring(7, meta.Length - 7));
                    }
                }
            }
        }


    }

}
