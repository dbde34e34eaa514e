// Stand-in for the SkiaSharp.Views.Forms package (not served here) and its platform renderer:
// SKCanvasView paints through PaintSurface onto a real SkiaSharp raster surface of the view's size in
// pixels (Width/Height times the display density; 1000x1400 while the view is not laid out). The
// host saves that picture with SavePng and feeds touches with SendTouch.
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
	public class SKCanvasView : View
	{
		const int FallbackWidth = 1000;
		const int FallbackHeight = 1400;

		public static readonly BindableProperty EnableTouchEventsProperty =
			BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

		public bool EnableTouchEvents
		{
			get => (bool)GetValue(EnableTouchEventsProperty);
			set => SetValue(EnableTouchEventsProperty, value);
		}

		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		public event EventHandler<SKTouchEventArgs> Touch;

		/// <summary>Size in pixels of the surface last painted (or about to be).</summary>
		public SKSize CanvasSize { get; private set; }

		bool painting;

		/// <summary>Repaints at once; a call from inside PaintSurface is served by the paint under way.</summary>
		public void InvalidateSurface()
		{
			if (painting)
				return;
			using (Paint()) { }
		}

		/// <summary>Host hook: paints the view and writes the picture as PNG.</summary>
		public void SavePng(string file)
		{
			using (var image = Paint())
			using (var png = image.Encode(SKEncodedImageFormat.Png, 100))
			using (var stream = File.Create(file))
				png.SaveTo(stream);
		}

		/// <summary>
		/// Host hook: a touch at location (pixels on the canvas). Raises Touch when touch events are
		/// enabled and returns whether a handler marked it handled. The app reads neither the touch
		/// id nor the contact flag, so the event does not carry them.
		/// </summary>
		public bool SendTouch(long id, SKTouchAction action, SKPoint location, bool inContact)
		{
			if (!EnableTouchEvents)
				return false;
			var e = new SKTouchEventArgs(action, location);
			Touch?.Invoke(this, e);
			return e.Handled;
		}

		SKImage Paint()
		{
			var info = new SKImageInfo(PixelSize(Width, FallbackWidth), PixelSize(Height, FallbackHeight));
			CanvasSize = new SKSize(info.Width, info.Height);
			painting = true;
			try
			{
				using (var surface = SKSurface.Create(info))
				{
					PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
					surface.Canvas.Flush();
					return surface.Snapshot();
				}
			}
			finally
			{
				painting = false;
			}
		}

		static int PixelSize(double units, int fallback)
		{
			if (units <= 0 || double.IsNaN(units))
				return fallback;
			return Math.Max(1, (int)Math.Round(units * DeviceDisplay.MainDisplayInfo.Density));
		}
	}

	public class SKPaintSurfaceEventArgs : EventArgs
	{
		public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
		{
			Surface = surface;
			Info = info;
		}

		public SKSurface Surface { get; }

		public SKImageInfo Info { get; }
	}

	public enum SKTouchAction
	{
		Pressed,
		Moved,
		Released,
		Cancelled
	}

	public class SKTouchEventArgs : EventArgs
	{
		public SKTouchEventArgs(SKTouchAction type, SKPoint location)
		{
			ActionType = type;
			Location = location;
		}

		public SKTouchAction ActionType { get; }

		public SKPoint Location { get; }

		public bool Handled { get; set; }
	}
}
