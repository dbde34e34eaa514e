// Stand-in for Xamarin.Essentials Geolocation, Location and the exceptions the app catches: the
// position comes from the host (gps LAT LON); null means the device has no position.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum GeolocationAccuracy
	{
		Medium = 3
	}

	public enum DistanceUnits
	{
		Kilometers
	}

	/// <summary>Accuracy and timeout do not matter: the position is the one the host set.</summary>
	public class GeolocationRequest
	{
		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
		}
	}

	public class Location
	{
		const double MeanEarthRadiusKm = 6371.0;

		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }

		public double Longitude { get; }

		/// <summary>The host gives no altitude.</summary>
		public double? Altitude { get; }

		/// <summary>Great-circle distance (haversine) in kilometres on a sphere of the mean earth radius.</summary>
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
			return MeanEarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}

		static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
	}

	public static class Geolocation
	{
		/// <summary>Host hook: the device position, or null when there is none.</summary>
		public static Location Position { get; set; }

		public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position);

		public static Task<Location> GetLocationAsync(GeolocationRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));
			return Task.FromResult(Position);
		}
	}

	public class FeatureNotSupportedException : NotSupportedException
	{
	}

	public class PermissionException : UnauthorizedAccessException
	{
	}
}
