// Stand-in for the Mapsui package (2.x API, not served here): the map, its navigator and viewport.
using System;
using System.Collections.Generic;
using System.Linq;
using Mapsui.Geometries;
using Mapsui.Layers;

namespace Mapsui
{
	public interface INavigator
	{
		void NavigateTo(Point center, double resolution);
	}

	public interface IReadOnlyViewport
	{
		Point Center { get; }

		/// <summary>World units per pixel.</summary>
		double Resolution { get; }
	}

	public class Map
	{
		public LayerCollection Layers { get; } = new LayerCollection();

		/// <summary>Where a control navigates when it first shows the map.</summary>
		public Action<INavigator> Home { get; set; }

		public bool RotationLock { get; set; }

		public Styles.Color BackColor { get; set; } = Styles.Color.White;

		/// <summary>The resolutions of the first layer that has some (the tile layer).</summary>
		public IReadOnlyList<double> Resolutions =>
			Layers.Select(l => l.Resolutions).FirstOrDefault(r => r.Count > 0) ?? new double[0];

		/// <summary>Drops cached tiles; there are none, since no tile is fetched.</summary>
		public void ClearCache()
		{
		}
	}
}
