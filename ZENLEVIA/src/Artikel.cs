/*
 * Defines a SQLite table of Artikel rows; the two Ignore properties are not stored as columns but
 * are derived from stored columns for display.
 */
using System;
using Xamarin.Forms;

namespace ZENLEVIA
{
	public class Artikel
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		public long Artikel_id { get; set; } = 0;
		public string Nummer { get; set; } = string.Empty;
		public string EAN { get; set; } = string.Empty;
		public string Bezeichnung { get; set; } = string.Empty;
		public string Mengeneinheit { get; set; } = string.Empty;
		public string Bildalsbase64 { get; set; } = string.Empty;
		public DateTime ZuletztVerwendet { get; set; } = System.DateTime.MinValue;

		[SQLite.Ignore]
		public string NummerUndEan
		{
			// Adds a slash only when EAN is not blank: Nummer 4711 with EAN 400 gives 4711/400,
			// and a blank EAN gives just 4711.
			get { if (!string.IsNullOrWhiteSpace(this.EAN)) return this.Nummer + "/" + this.EAN; else return this.Nummer; }
		}


		[SQLite.Ignore]
		public ImageSource Bild
		{
			// A non-blank base64 string becomes an image from its decoded bytes; otherwise an
			// embedded placeholder is returned, looked up with the executing assembly on UWP.
			get { if (!string.IsNullOrWhiteSpace(this.Bildalsbase64)) { try { return ImageSource.FromStream(() => new System.IO.MemoryStream(System.Convert.FromBase64String(this.Bildalsbase64))); } catch { } } if (Device.RuntimePlatform == Device.UWP) return ImageSource.FromResource("ZENLEVIA.Images.kamera_no.png", System.Reflection.Assembly.GetExecutingAssembly()); else return ImageSource.FromResource("ZENLEVIA.Images.kamera_no.png"); }
		}
	}//class Artikel
}
