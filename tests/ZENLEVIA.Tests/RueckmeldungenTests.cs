using System;
using System.Linq;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>Answers and info texts from the office (PageRueckmeldungen), marked read on the server.</summary>
	public class RueckmeldungenTests : ErpTest
	{
		/// <summary>The rows' texts.</summary>
		string[] Texte() => Zeilen().Select(z => z.Split('"')[1]).ToArray();

		[Fact]
		public void AntwortenUndInfotexteWerdenGefiltertUndAlsGelesenGemeldet()
		{
			erp.Anmelden(app);
			Assert.Equal("Sie haben 3 Infotexte oder Rückmeldungen auf Ihre Anfragen erhalten.", Host.Dialog?.Text);
			Host.Antworten("OK");
			Menue("Infotexte/Antworten");

			Assert.Equal(6, Texte().Length);
			Assert.Contains("Urlaubsanfrage  (Ungelesene Antwort!) | Ihr Urlaub wurde genehmigt. | Angefordert: " +
				DateTime.Today.AddDays(-5).ToString("dd.MM.yyyy") + " Antwort: " + DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy"), Texte());
			Host.Eingeben("piArt", "Infotexte");
			Host.Eingeben("piStatus", "Gelesen");
			Assert.Equal(new[] { "Infotext | Betriebsversammlung am Freitag um 15 Uhr. | Gesendet von: Sabine Brandt (Büro) am: " +
				DateTime.Today.AddDays(-6).ToString("dd.MM.yyyy") }, Texte());
			Host.Eingeben("piArt", "Allgemeine Infos");
			Host.Eingeben("piStatus", "Offen");
			Assert.Single(Texte(), z => z.Contains("Der Staubsauger im Bürohaus ist defekt.") && z.Contains("Es gibt noch keine Rückmeldung."));

			// Read on the server: the login's infotexts (1, 2) and answer (1); another person's stay unread.
			Assert.Equal(2, erp.Zahl($"select count(*) from mabinfotext where id in (1, 2) and status=1 and abgeholtam='{DateTime.Today:yyyy-MM-dd}'"));
			Assert.Equal(0, erp.Zahl("select status from mabinfotext where id=4"));
			Assert.Equal(3, erp.Zahl("select rmstatus from perappinfo where id=1"));
			Assert.Equal(2, erp.Zahl("select rmstatus from perappinfo where id=4"));

			// The overview's count drops to nothing, and a new answer is counted again.
			Zurueck();
			Menue("Neue Termine abrufen");
			Assert.Null(Host.Dialog);
			erp.Ausfuehren("update perappinfo set rmstatus=2, rmtext='Wird repariert.' where id=2");
			Menue("Neue Termine abrufen");
			Assert.Equal("Sie haben einen Infotext oder eine Rückmeldung auf Ihre Anfragen erhalten.", Host.Dialog?.Text);
			Host.Antworten("OK");
		}
	}
}
