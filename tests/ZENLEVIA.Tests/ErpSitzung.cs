using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ErpServer;
using FormsHost;
using Microsoft.Data.Sqlite;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// The ERP stand-in in-process on a free loopback port with a fresh database, and the way a user logs in
	/// against it: settings on the login page's menu, then user and password on the login page.
	/// </summary>
	public sealed class ErpSitzung : IDisposable
	{
		readonly string datei = Path.Combine(Path.GetTempPath(), "zenlevia-erp-" + Guid.NewGuid().ToString("N") + ".db");

		public ErpSitzung()
		{
			Server = ErpServerHost.Start(0, datei);
		}

		public ErpServerHost Server { get; }

		/// <summary>Runs one command on the server's own database (to check what reached it, or to change it as its office would).</summary>
		T Befehl<T>(string sql, Func<SqliteCommand, T> ausfuehren)
		{
			using (var db = new SqliteConnection("Data Source=" + datei + ";Pooling=False"))
			using (var cmd = db.CreateCommand())
			{
				db.Open();
				cmd.CommandText = sql;
				return ausfuehren(cmd);
			}
		}

		public long Zahl(string sql) => Befehl(sql, c => Convert.ToInt64(c.ExecuteScalar()));

		public string Text(string sql) => Befehl(sql, c => Convert.ToString(c.ExecuteScalar(), CultureInfo.InvariantCulture));

		/// <summary>The first column of every row.</summary>
		public List<string> Texte(string sql) => Befehl(sql, c =>
		{
			var liste = new List<string>();
			using (var r = c.ExecuteReader())
				while (r.Read())
					liste.Add(r.GetString(0));
			return liste;
		});

		public int Ausfuehren(string sql) => Befehl(sql, c => c.ExecuteNonQuery());

		/// <summary>Settings, then login as the user would; the overview (PageTerminuebersicht) is on top afterwards.</summary>
		public void Anmelden(AppSitzung app, string benutzer = "mueller", string passwort = "geheim")
		{
			Einstellen(app, benutzer, passwort);
			var host = app.Host;
			host.Eingeben("txBenutzer", benutzer);
			host.Eingeben("txPasswort", passwort);
			host.Tippen("Login_weiss.png");
		}

		/// <summary>Server, port, user and password on the settings page of the login page's menu; back on the login page afterwards.</summary>
		public void Einstellen(AppSitzung app, string benutzer = "mueller", string passwort = "geheim")
		{
			var host = app.Host;
			host.Tippen("menue.png");
			host.Tippen("\"Einstellungen\"");
			host.Eingeben("txServer", "127.0.0.1");
			host.Eingeben("txPort", Server.Port.ToString());
			host.Eingeben("txBenutzer", benutzer);
			host.Eingeben("txPasswort", passwort);
			host.Tippen("Speichern und Firmendaten laden");
			Assert.IsType<PageLoginNeu>(host.TopPage);
		}

		public void Dispose()
		{
			Server.Dispose();
			try { File.Delete(datei); } catch (IOException) { }
		}
	}

	/// <summary>
	/// Test classes that run the app against the ERP stand-in derive from this: both fresh for every test,
	/// and what the user does again and again (log in, the overview's menu, list rows, pictures for the camera
	/// and the scanner).
	/// </summary>
	public abstract class ErpTest : IDisposable
	{
		protected readonly ErpSitzung erp = new ErpSitzung();
		protected readonly AppSitzung app = new AppSitzung();

		protected Host Host => app.Host;

		public void Dispose()
		{
			app.Dispose();
			erp.Dispose();
		}

		/// <summary>Login; the overview's note about unread answers and info texts is confirmed.</summary>
		protected void Anmelden()
		{
			erp.Anmelden(app);
			RueckmeldungenBestaetigen();
			Assert.IsType<PageTerminuebersicht>(Host.TopPage);
		}

		/// <summary>Every fetch that shows messages reports the unread answers and info texts.</summary>
		protected void RueckmeldungenBestaetigen()
		{
			if (Host.Dialog?.Titel == "Rückmeldungen")
				Host.Antworten("OK");
		}

		/// <summary>The seed's running appointment began in the morning: late in the day a pause or stop asks first.</summary>
		protected void UeberZehnStunden()
		{
			if (Host.Dialog?.Titel == "Über 10 Stunden")
				Host.Antworten("Ja");
		}

		/// <summary>An entry of the overview's or the appointment's menu.</summary>
		protected void Menue(string eintrag)
		{
			Host.Tippen("Images.menue.png");
			Host.Tippen($"\"{eintrag}\"");
		}

		protected void Zurueck() => Host.Tippen("pfeil_menue.png");

		/// <summary>The list rows as printed.</summary>
		protected List<string> Zeilen() => Host.Eintraege.Where(e => e.Art == "row").Select(e => e.Text).ToList();

		/// <summary>The items of the list rows.</summary>
		protected List<T> Zeilen<T>() => Host.Eintraege.Where(e => e.Art == "row").Select(e => e.Element.BindingContext).OfType<T>().ToList();

		/// <summary>Taps the list row whose item is a T that fits.</summary>
		protected void ZeileTippen<T>(Func<T, bool> passt) =>
			Host.Execute(Host.Eintraege.First(e => e.Art == "row" && e.Element.BindingContext is T x && passt(x)).Nummer.ToString());

		/// <summary>A small picture as a camera would store it (in the phone's folder, removed at the end).</summary>
		protected string Bild(string name, SKColor farbe)
		{
			using (var bild = new SKBitmap(64, 48))
			{
				bild.Erase(farbe);
				return Speichern(bild, name);
			}
		}

		/// <summary>A QR code or barcode as the scanner's camera sees it.</summary>
		protected string Code(BarcodeFormat format, string inhalt, int breite, int hoehe)
		{
			var pixel = new BarcodeWriterPixelData { Format = format, Options = new EncodingOptions { Width = breite, Height = hoehe, Margin = 10 } }.Write(inhalt);
			using (var bild = new SKBitmap(new SKImageInfo(pixel.Width, pixel.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
			{
				Marshal.Copy(pixel.Pixels, 0, bild.GetPixels(), pixel.Pixels.Length);
				return Speichern(bild, inhalt + ".png");
			}
		}

		string Speichern(SKBitmap bild, string name)
		{
			string datei = Path.Combine(app.DatenOrdner, name);
			using (var daten = bild.Encode(name.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 80))
				File.WriteAllBytes(datei, daten.ToArray());
			return datei;
		}
	}
}
