/*
 * Defines a SQLite table row whose contact text columns start empty, plus a Bild property that is
 * not stored and is built from BildAlsBase64.
 */
using Xamarin.Forms;

namespace ZENLEVIA
{
	public class Personal
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		public long Personal_id { get; set; } = 0;
		public int Nummer { get; set; } = 0;
		public string Bezeichnung { get; set; } = string.Empty;
		public string Adresse { get; set; } = string.Empty;
		public string Telefon { get; set; } = string.Empty;
		public string Mobiltelefon { get; set; } = string.Empty;
		public string Email { get; set; } = string.Empty;
		public string BildAlsBase64 { get; set; } = string.Empty;
		public System.DateTime ZuletztVerwendet { get; set; } = System.DateTime.MinValue;

		[SQLite.Ignore]
		public ImageSource Bild
		{
			// Decodes a non-blank BildAlsBase64 into an image stream; a blank value, or an
			// exception while creating that source, falls back to the embedded Login_person.png,
			// resolved through the executing assembly on UWP.
			get { if (!string.IsNullOrWhiteSpace(this.BildAlsBase64)) { try { return ImageSource.FromStream(() => new System.IO.MemoryStream(System.Convert.FromBase64String(this.BildAlsBase64))); } catch { } } if (Device.RuntimePlatform == Device.UWP) return ImageSource.FromResource("ZENLEVIA.Images.Login_person.png", System.Reflection.Assembly.GetExecutingAssembly()); else return ImageSource.FromResource("ZENLEVIA.Images.Login_person.png"); }
		}
	}//class Personal
}
