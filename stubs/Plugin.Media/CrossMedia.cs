// Stand-in for the Plugin.Media package (Xam.Plugin.Media, not served here): the camera and the
// gallery are the picture files the host queued in CrossMedia.Pictures; an empty queue is a user
// who cancelled. Pictures are scaled down as the options ask (SkiaSharp, JPEG). MediaFile.Path is
// the queued file; its stream holds the processed picture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
	public class MediaImplementation
	{
		/// <summary>The host's phone has a camera and a gallery (both fed through CrossMedia.Pictures).</summary>
		public bool IsCameraAvailable => true;

		public bool IsTakePhotoSupported => true;

		public bool IsPickPhotoSupported => true;

		public Task<bool> Initialize() => Task.FromResult(true);

		/// <summary>Takes the first queued picture; null when none is queued (cancelled).</summary>
		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			string file;
			lock (CrossMedia.Pictures)
			{
				if (CrossMedia.Pictures.Count == 0)
					return Task.FromResult<MediaFile>(null);
				file = CrossMedia.Pictures[0];
				CrossMedia.Pictures.RemoveAt(0);
			}
			return Task.Run(() => Load(file, options));
		}

		/// <summary>Takes all queued pictures; null when none is queued (cancelled).</summary>
		public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null)
		{
			List<string> files;
			lock (CrossMedia.Pictures)
			{
				if (CrossMedia.Pictures.Count == 0)
					return Task.FromResult<List<MediaFile>>(null);
				files = new List<string>(CrossMedia.Pictures);
				CrossMedia.Pictures.Clear();
			}
			return Task.Run(() => files.ConvertAll(f => Load(f, options)));
		}

		static MediaFile Load(string file, PickMediaOptions options)
		{
			byte[] data = Resize(File.ReadAllBytes(file), options ?? new PickMediaOptions());
			return new MediaFile(file, () => new MemoryStream(data, false));
		}

		/// <summary>
		/// PhotoSize.MaxWidthHeight: a picture whose longer side exceeds MaxWidthHeight is scaled to
		/// that side (aspect kept) and re-encoded as JPEG with CompressionQuality. Anything else, or
		/// data SkiaSharp cannot decode, stays as it is.
		/// </summary>
		static byte[] Resize(byte[] data, PickMediaOptions options)
		{
			if (options.PhotoSize != PhotoSize.MaxWidthHeight || options.MaxWidthHeight is not int max || max <= 0)
				return data;

			using (var bitmap = SKBitmap.Decode(data))
			{
				if (bitmap == null)
					return data;
				int longer = Math.Max(bitmap.Width, bitmap.Height);
				if (longer <= max)
					return data;

				double scale = (double)max / longer;
				var info = new SKImageInfo(
					Math.Max(1, (int)Math.Round(bitmap.Width * scale)),
					Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
				using (var scaled = bitmap.Resize(info, SKFilterQuality.High))
				using (var image = SKImage.FromBitmap(scaled))
				using (var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, Math.Max(0, Math.Min(100, options.CompressionQuality))))
					return jpeg.ToArray();
			}
		}
	}

	public static class CrossMedia
	{
		/// <summary>Host hook: picture files the camera/gallery hands out next (lock it when changing).</summary>
		public static List<string> Pictures { get; } = new List<string>();

		public static MediaImplementation Current { get; } = new MediaImplementation();
	}
}
