// Stand-in for the Mapsui package (2.x API, not served here): the map control interface, its Info
// event and Mapsui.UI.Forms.MapControl, the control the platform renderer would create. The host
// creates it for MapsUIView.Control and taps with Tap(worldPosition).
using System;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Providers;
using Mapsui.Styles;

namespace Mapsui.UI
{
	public class MapInfo
	{
		/// <summary>The layer hit, or null.</summary>
		public ILayer Layer { get; set; }
	}

	public class MapInfoEventArgs : EventArgs
	{
		public MapInfo MapInfo { get; set; }
	}

	public interface IMapControl
	{
		IReadOnlyViewport Viewport { get; }

		event EventHandler<MapInfoEventArgs> Info;
	}
}

namespace Mapsui.UI.Forms
{
	public class MapControl : IMapControl
	{
		/// <summary>Slack in pixels around what is drawn, for a fingertip.</summary>
		const double TouchMarginPixels = 10;

		readonly MapViewport viewport = new MapViewport();
		bool wentHome;

		public MapControl(Map map)
		{
			Map = map ?? throw new ArgumentNullException(nameof(map));
		}

		Map Map { get; }

		/// <summary>Where the map is shown; on first use the control navigates to Map.Home.</summary>
		public IReadOnlyViewport Viewport
		{
			get
			{
				GoHome();
				return viewport;
			}
		}

		public event EventHandler<MapInfoEventArgs> Info;

		/// <summary>
		/// Host hook: a tap at worldPosition (map units). Hit-tests the features of the info layers,
		/// topmost layer first, against what their styles draw at the current resolution, and raises
		/// Info with the layer hit (Layer null when nothing is hit).
		/// </summary>
		public void Tap(Point worldPosition)
		{
			if (worldPosition == null)
				throw new ArgumentNullException(nameof(worldPosition));
			double resolution = Viewport.Resolution;
			var hit = Map.Layers.Reverse().Where(l => l.IsMapInfoLayer)
				.FirstOrDefault(l => l.GetFeatures().Any(f => IsHit(f, l.Style, worldPosition, resolution)));
			Info?.Invoke(this, new MapInfoEventArgs { MapInfo = new MapInfo { Layer = hit } });
		}

		void GoHome()
		{
			if (wentHome)
				return;
			wentHome = true;
			if (Map.Home != null)
				Map.Home(viewport);
			else
			{
				// Without a home the whole world is shown: the coarsest resolution.
				var resolutions = Map.Resolutions;
				viewport.NavigateTo(new Point(0, 0), resolutions.Count > 0 ? resolutions[0] : 1);
			}
		}

		/// <summary>
		/// Symbols: the box of the bitmap (or the default symbol) scaled and shifted by the offset,
		/// plus the anchor point itself. Labels: the box of the text (approximate glyph size) centred
		/// at its offset. Each widened by TouchMarginPixels. Offsets are pixels with Y up.
		/// </summary>
		static bool IsHit(IFeature feature, IStyle style, Point tap, double resolution)
		{
			if (!(feature.Geometry is Point anchor))
				return false;
			// Tap relative to the anchor, in pixels, Y up.
			double dx = (tap.X - anchor.X) / resolution;
			double dy = (tap.Y - anchor.Y) / resolution;
			double m = TouchMarginPixels;

			if (style is LabelStyle label)
			{
				double width = (label.Text ?? string.Empty).Length * 7 + 8;
				const double height = 20;
				return Math.Abs(dx - label.Offset.X) <= width / 2 + m && Math.Abs(dy - label.Offset.Y) <= height / 2 + m;
			}

			if (Math.Sqrt(dx * dx + dy * dy) <= m)
				return true;

			var symbol = style as SymbolStyle ?? new SymbolStyle();
			double w = SymbolStyle.DefaultSize, h = SymbolStyle.DefaultSize;
			if (symbol.BitmapId >= 0 && BitmapRegistry.Instance.TryGetSize(symbol.BitmapId, out int bw, out int bh))
			{
				w = bw;
				h = bh;
			}
			double scale = symbol.SymbolScale;
			double cx = dx - symbol.SymbolOffset.X * scale;
			double cy = dy - symbol.SymbolOffset.Y * scale;
			return Math.Abs(cx) <= w * scale / 2 + m && Math.Abs(cy) <= h * scale / 2 + m;
		}

		class MapViewport : IReadOnlyViewport, INavigator
		{
			public Point Center { get; private set; } = new Point(0, 0);

			public double Resolution { get; private set; } = 1;

			public void NavigateTo(Point center, double resolution)
			{
				if (resolution <= 0)
					throw new ArgumentOutOfRangeException(nameof(resolution));
				Center = new Point(center.X, center.Y);
				Resolution = resolution;
			}
		}
	}
}
