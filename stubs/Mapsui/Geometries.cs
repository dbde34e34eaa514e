// Stand-in for the Mapsui package (2.x API, not served here): geometries and the spherical mercator
// projection (real maths).
using System;
using Mapsui.Geometries;

namespace Mapsui.Geometries
{
	public interface IGeometry
	{
	}

	public class Point : IGeometry
	{
		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}
}

namespace Mapsui.Projection
{
	/// <summary>EPSG:4326 degrees to EPSG:3857 metres.</summary>
	public static class SphericalMercator
	{
		const double Radius = 6378137;
		const double D2R = Math.PI / 180;

		public static Point FromLonLat(double lon, double lat)
		{
			double x = Radius * lon * D2R;
			double y = Radius * Math.Log(Math.Tan(Math.PI / 4 + lat * D2R / 2));
			return new Point(x, y);
		}
	}
}
