using System;
using FormsHost;
using Xamarin.Forms;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>The start page (PageLoginNeu) and its menu: settings, Impressum, delete the local database.</summary>
	public class LoginseiteTests : IDisposable
	{
		readonly AppSitzung app = new AppSitzung();

		Host Host => app.Host;

		public void Dispose() => app.Dispose();

		/// <summary>
		/// Fails at once if the login page is not on top, so a test never taps into the wrong page.
		/// </summary>
		void MenuWaehlen(string eintrag)
		{
			Assert.IsType<PageLoginNeu>(Host.TopPage);
			Host.Tippen("menue.png");
			Assert.IsType<PageMenu>(Host.TopPage);
			Host.Tippen($"\"{eintrag}\"");
		}

		[Fact]
		public void EinstellungenLadenDieFirmaUndBleibenNachNeustartErhalten()
		{
			using (var erp = new ErpSitzung())
			{
				MenuWaehlen("Einstellungen");
				Assert.IsType<PageEinstellungen>(Host.TopPage);
				Host.Eingeben("txServer", "127.0.0.1");
				Host.Eingeben("txPort", erp.Server.Port.ToString());
				Host.Tippen("Speichern und Firmendaten laden");
				// Without user name and password no company data can be fetched; server and port are stored all the same.
				Assert.Equal("Angaben fehlen!", Host.Dialog?.Titel);
				Host.Antworten("OK");

				// The restart keeps the same data folder. Einstellen then fills in server, port,
				// user and password so that the company data can be fetched.
				app.Neustart();
				erp.Einstellen(app);
				// The company came from the server, and the login page shows its logo.
				Assert.Equal(erp.Text("select bezeichnung from firma where id=1"), app.Db.ExecuteScalar<string>("select Bezeichnung from Firma"));
				Assert.IsType<StreamImageSource>(((Image)Host.Suchen("PelveBexLogo").Element).Source);

				// A second restart shows that the settings page loads the stored server and port
				// again.
				app.Neustart();
				MenuWaehlen("Einstellungen");
				Assert.Equal("127.0.0.1", ((Entry)Host.Suchen("txServer").Element).Text);
				Assert.Equal(erp.Server.Port.ToString(), ((Entry)Host.Suchen("txPort").Element).Text);
			}
		}

		[Fact]
		public void ImpressumZeigtDenText()
		{
			MenuWaehlen("Impressum");

			Assert.IsType<PageImpressum>(Host.TopPage);
			Assert.Contains("Beispiel Software GmbH", Host.Ausgabe);
			Assert.Contains("Registernummer: HRB 00000", Host.Ausgabe);
		}

		[Fact]
		public void DatenbankLoeschenLeertDieTabellenNachDerRueckfrage()
		{
			// Inserts one row into every table directly, so the deletion through the menu has
			// something to clear.
			var db = app.Db;
			db.Insert(new Firma { Firma_id = 1, Bezeichnung = "Firma" });
			db.Insert(new Personal());
			db.Insert(new Artikel());
			db.Insert(new Dienstleistung());
			db.Insert(new Termin());
			db.Insert(new TerminFotos());
			db.Insert(new TerminMitarbeiter());
			db.Insert(new TerminArtikel());
			db.Insert(new TerminDienstleistung());
			db.Insert(new Sendeprotokoll());
			db.Insert(new Arbeitszeiten());

			// The deletion runs only after "Ja" in the confirmation dialog.
			MenuWaehlen("Datenbank löschen");
			Assert.Equal("Datenbank löschen!", Host.Dialog?.Titel);
			Host.Antworten("Ja");

			Assert.IsType<PageLoginNeu>(Host.TopPage);
			foreach (string tabelle in new[] { "Firma", "Personal", "Artikel", "Dienstleistung", "Termin", "TerminFotos", "TerminMitarbeiter", "TerminArtikel", "TerminDienstleistung", "Sendeprotokoll" })
				Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from " + tabelle));
			// Working times are kept.
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Arbeitszeiten"));
		}

		[Fact]
		public void AnmeldenOhneServerangabenFragtNachDenEinstellungen()
		{
			// Tapping login on a fresh phone, with no server or port stored.
			Host.Tippen("Login_weiss.png");

			Assert.Equal("Angaben fehlen!", Host.Dialog?.Titel);
			Assert.Contains("keine Serveradresse oder kein Port", Host.Dialog.Text);
			// Answering "Nein" closes the dialog and leaves the login page on top.
			Host.Antworten("Nein");
			Assert.IsType<PageLoginNeu>(Host.TopPage);
			Assert.Null(Host.Dialog);
		}
	}
}
