// Stand-in for Xamarin.Essentials Geolocation, Location and the exceptions the app catches: the
// position comes from the host (gps LAT LON); null means the device has no position.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum GeolocationAccuracy
	{
		Default = 0,
		Lowest = 1,
		Low = 2,
		Medium = 3,
		High = 4,
		Best = 5
	}

	public enum DistanceUnits
	{
		Kilometers,
		Miles
	}

	public class GeolocationRequest
	{
		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			DesiredAccuracy = accuracy;
			Timeout = timeout;
		}

		public GeolocationAccuracy DesiredAccuracy { get; set; }

		public TimeSpan Timeout { get; set; }
	}

	public class Location
	{
		const double MeanEarthRadiusKm = 6371.0;
		const double MilesPerKilometer = 0.621371192237334;

		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public Location(double latitude, double longitude, double altitude) : this(latitude, longitude)
		{
			Altitude = altitude;
		}

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double? Altitude { get; set; }

		/// <summary>Great-circle distance (haversine) on a sphere of the mean earth radius.</summary>
		public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
		{
			if (locationStart == null)
				throw new ArgumentNullException(nameof(locationStart));
			if (locationEnd == null)
				throw new ArgumentNullException(nameof(locationEnd));

			double lat1 = ToRadians(locationStart.Latitude);
			double lat2 = ToRadians(locationEnd.Latitude);
			double dLat = lat2 - lat1;
			double dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);

			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
				+ Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			double km = MeanEarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

			return units == DistanceUnits.Miles ? km * MilesPerKilometer : km;
		}

		static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
	}

	public static class Geolocation
	{
		/// <summary>Host hook: the device position, or null when there is none.</summary>
		public static Location Position { get; set; }

		public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Copy(Position));

		public static Task<Location> GetLocationAsync(GeolocationRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			return Task.FromResult(Copy(Position));
		}

		static Location Copy(Location l) =>
			l == null ? null : new Location(l.Latitude, l.Longitude) { Altitude = l.Altitude };
	}

	public class FeatureNotSupportedException : NotSupportedException
	{
		public FeatureNotSupportedException() { }

		public FeatureNotSupportedException(string message) : base(message) { }
	}

	public class PermissionException : UnauthorizedAccessException
	{
		public PermissionException(string message) : base(message) { }
	}
}
