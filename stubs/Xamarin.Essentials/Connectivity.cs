// Stand-in for Xamarin.Essentials Connectivity (the served netstandard build throws on every member):
// the host switches the network state through the settable NetworkAccess.
namespace Xamarin.Essentials
{
	public enum NetworkAccess
	{
		None = 1,
		Internet = 4
	}

	public static class Connectivity
	{
		/// <summary>Current network state; the host sets it (net on|off).</summary>
		public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
	}
}
