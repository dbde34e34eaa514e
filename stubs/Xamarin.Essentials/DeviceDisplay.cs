// Stand-in for Xamarin.Essentials DeviceDisplay: the display of the device the host stands in for;
// the host may set another one.
namespace Xamarin.Essentials
{
	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		/// <summary>Size in pixels.</summary>
		public double Width { get; }

		public double Height { get; }

		/// <summary>Pixels per device-independent unit.</summary>
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2220, 2.625);
	}
}
