// Stand-in for the Mapsui package (2.x API, not served here): layers. A TileLayer takes its
// resolutions from the tile schema and fetches no tiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BruTile;
using Mapsui.Providers;
using Mapsui.Styles;

namespace Mapsui.Layers
{
	public interface ILayer
	{
		string Name { get; set; }

		object Tag { get; set; }

		/// <summary>Only such layers are hit-tested for MapControl.Info.</summary>
		bool IsMapInfoLayer { get; set; }

		IStyle Style { get; set; }

		/// <summary>Units per pixel by zoom level, empty when the layer has none.</summary>
		IReadOnlyList<double> Resolutions { get; }

		IEnumerable<IFeature> GetFeatures();
	}

	public abstract class BaseLayer : ILayer
	{
		protected BaseLayer(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public object Tag { get; set; }

		public bool IsMapInfoLayer { get; set; }

		public IStyle Style { get; set; }

		public virtual IReadOnlyList<double> Resolutions { get; } = new double[0];

		public abstract IEnumerable<IFeature> GetFeatures();
	}

	public class Layer : BaseLayer
	{
		public Layer(string layerName) : base(layerName)
		{
		}

		public MemoryProvider DataSource { get; set; }

		public override IEnumerable<IFeature> GetFeatures() => DataSource?.GetFeatures() ?? Enumerable.Empty<IFeature>();
	}

	public class TileLayer : BaseLayer
	{
		public TileLayer(ITileSource tileSource, int minTiles = 200, int maxTiles = 300) : base("TileLayer")
		{
			if (tileSource == null)
				throw new ArgumentNullException(nameof(tileSource));
			if (minTiles < 0 || maxTiles < minTiles)
				throw new ArgumentException("Invalid tile cache limits");
			Resolutions = tileSource.Schema.Resolutions.Values
				.OrderBy(r => r.Level)
				.Select(r => r.UnitsPerPixel)
				.ToList();
		}

		public override IReadOnlyList<double> Resolutions { get; }

		/// <summary>Tiles are raster images, not features.</summary>
		public override IEnumerable<IFeature> GetFeatures() => Enumerable.Empty<IFeature>();
	}

	public class LayerCollection : IEnumerable<ILayer>
	{
		readonly List<ILayer> layers = new List<ILayer>();

		public void Add(ILayer layer) => layers.Add(layer ?? throw new ArgumentNullException(nameof(layer)));

		public IEnumerator<ILayer> GetEnumerator() => layers.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
