// Stand-in for Xamarin.Essentials DeviceDisplay: the display density of the phone the host stands
// in for (the host reads it too).
namespace Xamarin.Essentials
{
	public readonly struct DisplayInfo
	{
		public DisplayInfo(double density)
		{
			Density = density;
		}

		/// <summary>Pixels per device-independent unit.</summary>
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(2.625);
	}
}
