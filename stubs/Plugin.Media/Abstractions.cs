// Stand-in for the Plugin.Media package (Xam.Plugin.Media, not served here): the option and result
// types of Plugin.Media.Abstractions the app uses.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
	public enum CameraDevice
	{
		Rear
	}

	public enum PhotoSize
	{
		/// <summary>The picture as taken.</summary>
		Full,
		/// <summary>Scaled down so that its longer side is at most MaxWidthHeight.</summary>
		MaxWidthHeight
	}

	public class PickMediaOptions
	{
		public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

		public int? MaxWidthHeight { get; set; }

		/// <summary>JPEG quality 0..100 when the picture is re-encoded.</summary>
		public int CompressionQuality { get; set; } = 100;
	}

	public class StoreCameraMediaOptions : PickMediaOptions
	{
		public bool SaveToAlbum { get; set; }

		/// <summary>Percentage for a custom size; only the real plugin's PhotoSize.Custom reads it.</summary>
		public int CustomPhotoSize { get; set; } = 100;

		public CameraDevice DefaultCamera { get; set; } = CameraDevice.Rear;
	}

	public class MediaFile
	{
		readonly Func<Stream> streamGetter;

		public MediaFile(string path, Func<Stream> streamGetter)
		{
			Path = path;
			this.streamGetter = streamGetter ?? throw new ArgumentNullException(nameof(streamGetter));
		}

		public string Path { get; }

		/// <summary>A new stream positioned at the start on every call.</summary>
		public Stream GetStream() => streamGetter();
	}
}
