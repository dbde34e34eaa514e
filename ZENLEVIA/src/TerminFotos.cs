/*
 * Defines a SQLite table row holding one base64 photo for a Termin_id, with Art and Lfdnr as int
 * columns and a Foto property that is not stored.
 */
using System;
using Xamarin.Forms;

namespace ZENLEVIA
{
	public class TerminFotos
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		[SQLite.Indexed]
		public long Termin_id { get; set; } = 0;
		public long Ablist_id { get; set; } = 0;
		public int Art { get; set; } = 0;
		public int Lfdnr { get; set; } = 0;
		public string FotoAlsBase64 { get; set; }

		[SQLite.Ignore]
		public ImageSource Foto
		{
			// A blank FotoAlsBase64 yields the embedded Login_person.png placeholder, looked up
			// through the executing assembly on UWP.
			get { if (!string.IsNullOrWhiteSpace(this.FotoAlsBase64)) { try { return ImageSource.FromStream(() => new System.IO.MemoryStream(System.Convert.FromBase64String(this.FotoAlsBase64))); } catch { } } if (Device.RuntimePlatform == Device.UWP) return ImageSource.FromResource("ZENLEVIA.Images.Login_person.png", System.Reflection.Assembly.GetExecutingAssembly()); else return ImageSource.FromResource("ZENLEVIA.Images.Login_person.png"); }
		}
	}//class TerminFotos
}
