// Stand-in for the BruTile package (3.x API, not served here; used by Mapsui): tile schemas with the
// real spherical-mercator resolutions and tile arithmetic. HttpTileSource fetches nothing: there is
// no network, and no tile is ever requested.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BruTile
{
	public readonly struct Extent
	{
		public Extent(double minX, double minY, double maxX, double maxY)
		{
			if (minX > maxX || minY > maxY)
				throw new ArgumentException("min must not be greater than max");
			MinX = minX;
			MinY = minY;
			MaxX = maxX;
			MaxY = maxY;
		}

		public double MinX { get; }
		public double MinY { get; }
		public double MaxX { get; }
		public double MaxY { get; }

		public double Width => MaxX - MinX;
	}

	public readonly struct Resolution
	{
		public Resolution(int level, double unitsPerPixel)
		{
			Level = level;
			UnitsPerPixel = unitsPerPixel;
		}

		public int Level { get; }

		public double UnitsPerPixel { get; }
	}

	public readonly struct TileIndex
	{
		public TileIndex(int col, int row, int level)
		{
			Col = col;
			Row = row;
			Level = level;
		}

		public int Col { get; }
		public int Row { get; }
		public int Level { get; }
	}

	public class TileInfo
	{
		public TileIndex Index { get; set; }

		public Extent Extent { get; set; }
	}

	public interface ITileSchema
	{
		/// <summary>Units per pixel by zoom level.</summary>
		IDictionary<int, Resolution> Resolutions { get; }

		/// <summary>The tiles covering extent at the level whose resolution is nearest unitsPerPixel.</summary>
		IEnumerable<TileInfo> GetTileInfos(Extent extent, double unitsPerPixel);
	}

	public interface ITileSource
	{
		ITileSchema Schema { get; }
	}
}

namespace BruTile.Predefined
{
	/// <summary>Web mercator (EPSG:3857), 256-pixel tiles, origin top left (OSM numbering).</summary>
	public class GlobalSphericalMercator : ITileSchema
	{
		const double Radius = 6378137;
		const int TileSize = 256;
		static readonly double HalfWorld = Math.PI * Radius;

		public GlobalSphericalMercator(int minZoomLevel = 0, int maxZoomLevel = 19)
		{
			if (minZoomLevel < 0 || maxZoomLevel < minZoomLevel)
				throw new ArgumentException("Invalid zoom levels");
			Resolutions = new Dictionary<int, Resolution>();
			for (int z = minZoomLevel; z <= maxZoomLevel; z++)
				Resolutions[z] = new Resolution(z, 2 * HalfWorld / TileSize / Math.Pow(2, z));
		}

		public IDictionary<int, Resolution> Resolutions { get; }

		public IEnumerable<TileInfo> GetTileInfos(Extent extent, double unitsPerPixel)
		{
			if (unitsPerPixel <= 0)
				throw new ArgumentOutOfRangeException(nameof(unitsPerPixel));
			var level = Resolutions.Values
				.OrderBy(r => Math.Abs(Math.Log(r.UnitsPerPixel / unitsPerPixel)))
				.First();
			return TilesOfLevel(extent, level);
		}

		static IEnumerable<TileInfo> TilesOfLevel(Extent extent, Resolution level)
		{
			double tileWorld = TileSize * level.UnitsPerPixel;
			int last = (1 << level.Level) - 1;
			int firstCol = Clamp((int)Math.Floor((extent.MinX + HalfWorld) / tileWorld), last);
			int lastCol = Clamp((int)Math.Ceiling((extent.MaxX + HalfWorld) / tileWorld) - 1, last);
			int firstRow = Clamp((int)Math.Floor((HalfWorld - extent.MaxY) / tileWorld), last);
			int lastRow = Clamp((int)Math.Ceiling((HalfWorld - extent.MinY) / tileWorld) - 1, last);

			for (int row = firstRow; row <= lastRow; row++)
				for (int col = firstCol; col <= lastCol; col++)
					yield return new TileInfo
					{
						Index = new TileIndex(col, row, level.Level),
						Extent = new Extent(
							-HalfWorld + col * tileWorld, HalfWorld - (row + 1) * tileWorld,
							-HalfWorld + (col + 1) * tileWorld, HalfWorld - row * tileWorld)
					};
		}

		static int Clamp(int value, int last) => Math.Max(0, Math.Min(last, value));
	}
}

namespace BruTile.Web
{
	/// <summary>A tile source on a web server. Only its schema is used: no tile is ever fetched.</summary>
	public class HttpTileSource : ITileSource
	{
		public HttpTileSource(ITileSchema tileSchema, string urlFormatter, IEnumerable<string> serverNodes = null,
			string apiKey = null)
		{
			Schema = tileSchema ?? throw new ArgumentNullException(nameof(tileSchema));
			if (string.IsNullOrEmpty(urlFormatter))
				throw new ArgumentException("A URL is needed.", nameof(urlFormatter));
		}

		public ITileSchema Schema { get; }
	}
}
