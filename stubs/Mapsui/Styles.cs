// Stand-in for the Mapsui package (2.x API, not served here): the styles of Mapsui.Styles the app
// sets. Nothing is rendered; MapControl reads offsets and scales for hit-testing.
using System.Collections.Generic;
using System.IO;

namespace Mapsui.Styles
{
	public class Color
	{
		public Color(int r, int g, int b)
		{
			R = r;
			G = g;
			B = b;
		}

		public int R { get; }
		public int G { get; }
		public int B { get; }

		public static Color White => new Color(255, 255, 255);
		public static Color Black => new Color(0, 0, 0);
		public static Color Red => new Color(255, 0, 0);
		public static Color Blue => new Color(0, 0, 255);
	}

	public class Brush
	{
		public Brush(Color color)
		{
			Color = color;
		}

		public Color Color { get; }
	}

	public class Pen
	{
		public Color Color { get; set; }

		public double Width { get; set; }
	}

	/// <summary>A screen offset in pixels; positive Y is up.</summary>
	public class Offset
	{
		public Offset(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}

	public interface IStyle
	{
	}

	public abstract class VectorStyle : IStyle
	{
		public Brush Fill { get; set; }

		public Pen Outline { get; set; } = new Pen();
	}

	public class SymbolStyle : VectorStyle
	{
		/// <summary>Size in pixels of a symbol drawn without a bitmap, before SymbolScale.</summary>
		public const double DefaultSize = 32;

		/// <summary>BitmapRegistry id; -1 draws the default symbol.</summary>
		public int BitmapId { get; set; } = -1;

		public double SymbolScale { get; set; } = 1;

		/// <summary>Offset in pixels of the unscaled symbol.</summary>
		public Offset SymbolOffset { get; set; } = new Offset(0, 0);
	}

	/// <summary>A text centred on its point (the app uses no other alignment), shifted by Offset.</summary>
	public class LabelStyle : IStyle
	{
		public enum HorizontalAlignmentEnum
		{
			Center
		}

		public string Text { get; set; }

		public HorizontalAlignmentEnum HorizontalAlignment { get; set; }

		public Offset Offset { get; set; } = new Offset(0, 0);

		public Brush BackColor { get; set; }

		public Color ForeColor { get; set; }
	}

	/// <summary>Keeps bitmap data (a stream) under an id that SymbolStyle.BitmapId refers to.</summary>
	public class BitmapRegistry
	{
		readonly List<object> bitmaps = new List<object>();

		public static BitmapRegistry Instance { get; } = new BitmapRegistry();

		/// <summary>Registers the data (null is kept as "no bitmap") and returns its id.</summary>
		public int Register(object bitmapData)
		{
			lock (bitmaps)
			{
				bitmaps.Add(bitmapData);
				return bitmaps.Count - 1;
			}
		}

		/// <summary>Pixel size of a registered PNG (read from its header); false when unknown.</summary>
		internal bool TryGetSize(int id, out int width, out int height)
		{
			width = height = 0;
			object data;
			lock (bitmaps)
				data = id >= 0 && id < bitmaps.Count ? bitmaps[id] : null;
			if (!(data is Stream stream) || !stream.CanSeek)
				return false;
			var header = new byte[24];
			lock (stream)
			{
				long position = stream.Position;
				stream.Position = 0;
				int read = 0, n;
				while (read < 24 && (n = stream.Read(header, read, 24 - read)) > 0)
					read += n;
				stream.Position = position;
				if (read < 24)
					return false;
			}
			// PNG signature, then the IHDR chunk with big-endian width and height.
			if (header[0] != 0x89 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
				return false;
			width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
			height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
			return width > 0 && height > 0;
		}
	}
}
