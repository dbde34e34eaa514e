using System;
using System.IO;
using ErpServer;
using Microsoft.Data.Sqlite;
using Xunit;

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
			// A fresh phone: the app's in-memory appointments and what it reported last start empty,
			// as after a start (the tests share one process).
			clDaten.ListeTermine.Clear();
			clDaten.ListePersonal.Clear();
			((System.Collections.IDictionary)typeof(clDaten).GetField("ZuletztGemeldet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		}

		public ErpServerHost Server { get; }

		/// <summary>The server's own database, to check what reached it.</summary>
		public SqliteConnection Db()
		{
			var db = new SqliteConnection("Data Source=" + datei + ";Pooling=False");
			db.Open();
			return db;
		}

		public long Zahl(string sql)
		{
			using (var db = Db())
			using (var cmd = db.CreateCommand())
			{
				cmd.CommandText = sql;
				return Convert.ToInt64(cmd.ExecuteScalar());
			}
		}

		/// <summary>Changes the server's data as its office would.</summary>
		public int Ausfuehren(string sql)
		{
			using (var db = Db())
			using (var cmd = db.CreateCommand())
			{
				cmd.CommandText = sql;
				return cmd.ExecuteNonQuery();
			}
		}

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
}
