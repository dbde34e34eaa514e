// Stand-in for the app's MapsUIView renderer on Android: it gives the view its native Mapsui
// MapControl for the view's map, lists the markers of the info layers and taps them where they
// are drawn.
using System.Collections.Generic;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.UI.Forms;

namespace FormsHost
{
	static class Karte
	{
		/// <summary>The renderer makes the native control once, when the view is first shown.</summary>
		public static void Verbinden(ZENLEVIA.MapsUIView ansicht)
		{
			if (ansicht.Control == null)
				ansicht.Control = new MapControl(ansicht.NativeMap);
		}

		/// <summary>One entry per marker of an info layer: its label text, else the layer name.</summary>
		public static IEnumerable<(string Text, object Ziel)> Pins(ZENLEVIA.MapsUIView ansicht)
		{
			foreach (var ebene in ansicht.NativeMap.Layers.Where(l => l.IsMapInfoLayer))
				foreach (var merkmal in ebene.GetFeatures())
					if (merkmal.Geometry is Point)
					{
						string text = ebene.Style is LabelStyle beschriftung ? "label " + beschriftung.Text : ebene.Name;
						yield return (text, (ebene, merkmal));
					}
		}

		/// <summary>Taps the middle of what the marker's style draws (symbol or label).</summary>
		public static void Tippen(ZENLEVIA.MapsUIView ansicht, object ziel)
		{
			Verbinden(ansicht);
			var (ebene, merkmal) = ((ILayer, Mapsui.Providers.IFeature))ziel;
			var steuerung = (MapControl)ansicht.Control;
			var punkt = (Point)merkmal.Geometry;
			double aufloesung = steuerung.Viewport.Resolution;
			double dx = 0, dy = 0;
			if (ebene.Style is SymbolStyle symbol)
			{
				dx = symbol.SymbolOffset.X * symbol.SymbolScale;
				dy = symbol.SymbolOffset.Y * symbol.SymbolScale;
			}
			else if (ebene.Style is LabelStyle beschriftung)
			{
				dx = beschriftung.Offset.X;
				dy = beschriftung.Offset.Y;
			}
			steuerung.Tap(new Point(punkt.X + dx * aufloesung, punkt.Y + dy * aufloesung));
		}

		/// <summary>Taps the map x/y pixels right of/below the middle of what it shows (beside the pins, say).</summary>
		public static void TippenBei(ZENLEVIA.MapsUIView ansicht, double x, double y)
		{
			Verbinden(ansicht);
			var sicht = ansicht.Control.Viewport;
			((MapControl)ansicht.Control).Tap(new Point(sicht.Center.X + x * sicht.Resolution, sicht.Center.Y - y * sicht.Resolution));
		}
	}
}
