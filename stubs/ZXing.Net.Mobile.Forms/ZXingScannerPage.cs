// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): the scanner page whose camera
// is a picture the host hands to Scan; the picture is decoded with the served ZXing.Net (pixels
// loaded with SkiaSharp) and the result is raised off the UI thread, as the real scanner does.
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
	public delegate void ScanResultDelegate(Result result);

	public class ZXingScannerPage : ContentPage
	{
		public event ScanResultDelegate OnScanResult;

		public bool DefaultOverlayShowFlashButton { get; set; }

		/// <summary>True while the page is shown, until a handler stops it.</summary>
		public bool IsScanning { get; set; }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			IsScanning = true;
		}

		protected override void OnDisappearing()
		{
			IsScanning = false;
			base.OnDisappearing();
		}

		/// <summary>
		/// Host hook: the camera sees the picture in imageFile. Returns the decoded barcode or null;
		/// while IsScanning, a decoded barcode is raised through OnScanResult on a worker thread.
		/// </summary>
		public Result Scan(string imageFile)
		{
			Result result = Decode(imageFile);
			var handler = OnScanResult;
			if (result != null && IsScanning && handler != null)
				Task.Run(() => handler(result)).Wait();
			return result;
		}

		static Result Decode(string imageFile)
		{
			using (var decoded = SKBitmap.Decode(imageFile))
			{
				if (decoded == null)
					return null;
				using (var bgra = decoded.ColorType == SKColorType.Bgra8888 ? null : decoded.Copy(SKColorType.Bgra8888))
				{
					var bitmap = bgra ?? decoded;
					var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
					var reader = new BarcodeReaderGeneric
					{
						AutoRotate = true,
						Options = new DecodingOptions { TryHarder = true, TryInverted = true }
					};
					return reader.Decode(source);
				}
			}
		}
	}
}
