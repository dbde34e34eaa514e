/*
 * Xamarin.Forms view that owns a Mapsui map with rotation locked, a white background and a single
 * raster tile layer fetched over HTTP. Control and Viewport are plain settable properties for
 * other code to fill.
 */
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.UI;
using Mapsui.UI.Forms;
using Mapsui.Styles;

using Mapsui;
using Mapsui.Providers;
using Mapsui.Utilities;
using Mapsui.Rendering;
using Mapsui.Widgets;
using Mapsui.Geometries;
using Xamarin.Forms;
using Mapsui.Fetcher;
using Mapsui.Logging;
using BruTile;
using BruTile.Web;
using Mapsui.UI.Objects;


namespace ZENLEVIA
{
	public class MapsUIView : View
	{
        public Map NativeMap { get; }

		public IMapControl Control { get; set; }

		public IReadOnlyViewport Viewport { get; set; }

        protected internal MapsUIView()
		{
			NativeMap = new Map();
			NativeMap.RotationLock = true;

			NativeMap.ClearCache();

            // Tiles follow the global spherical Mercator schema, limited to zoom levels 0 through
            // 18. The {z}, {x} and {y} parts of the template are filled in for each requested
            // tile.
            var openStreetMapTileSource = new HttpTileSource(new BruTile.Predefined.GlobalSphericalMercator(0, 18),
                "https://tile.geofabrik.de/YOUR_GEOFABRIK_KEY/{z}/{x}/{y}.png",
                new[] { "a", "b", "c" },"OSM" );


            // These are the spherical Mercator world bounds in metres, so 400 tiles across gives a
            // resolution of about 100187 units per pixel.
            var extent = new Extent(-20037508, -20037508, 20037508, 20037508);

            int numberOfTiles = 400;
            double resolution = extent.Width / numberOfTiles;
            openStreetMapTileSource.Schema.GetTileInfos(extent, resolution);

            // minTiles and maxTiles bound how many fetched tiles the layer keeps in memory.
            NativeMap.Layers.Add(new TileLayer(openStreetMapTileSource, minTiles: 100, maxTiles: 250));
			NativeMap.BackColor = Mapsui.Styles.Color.White;
        }
    }
}
