using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>Logging in on PageLoginNeu against the ERP stand-in.</summary>
	public class AnmeldungTests : ErpTest
	{
		[Fact]
		public void AnmeldenOeffnetDieTerminuebersicht()
		{
			erp.Anmelden(app);
			Host.Antworten("OK"); // unread answers and info texts

			Assert.IsType<PageTerminuebersicht>(Host.TopPage);
			var db = app.Db;
			Assert.Equal("Gebäudereinigung Sauber & Co. KG", db.ExecuteScalar<string>("select Bezeichnung from Firma where Firma_id=1"));
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Firma"));
			Assert.True(db.ExecuteScalar<int>("select count(*) from Termin") > 1);
			Assert.Equal(1, clDaten.Personal_id);
			Assert.Equal("30,00", clDaten.UrlaubAnspruch);
			Assert.Equal("3,50", clDaten.UrlaubRestVorjahr);
			Assert.True(clDaten.IstAbsenderkontoInOnlineEinstellungenVorhanden);
			Assert.NotEmpty(((App)Host.App).Profilbild);
		}

		[Fact]
		public void FalschesPasswortZeigtDieMeldungDesServers()
		{
			// Einstellen stores the server, the port and the correct credentials. Only the
			// password field is overwritten afterwards, so the server rejects the password alone.
			erp.Einstellen(app);
			Host.Eingeben("txPasswort", "falsch");
			Host.Tippen("Login_weiss.png");

			Assert.Equal("Kein Login möglich!", Host.Dialog?.Titel);
			Assert.Contains("Benutzername oder das Passwort ist falsch", Host.Dialog.Text);
			Host.Antworten("OK");
			Assert.IsType<PageLoginNeu>(Host.TopPage);
		}
	}
}
