using System.Linq;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>The map of the listed appointments' customers/sites (PageMap from the overview's menu).</summary>
	public class KarteTests : ErpTest
	{
		/// <summary>Logs in, sets the position and opens the map from the menu; the sites of the listed appointments.</summary>
		string[] KarteOeffnen()
		{
			Anmelden();
			var orte = Zeilen<clDaten.clTermin>().Select(t => t.Bezeichnung).Distinct().ToArray();
			Host.Execute("gps 48.1374 11.5755");
			Menue("Karten-/Terminübersicht");
			return orte;
		}

		[Fact]
		public void PinsDetailsUndUebernehmenInDieSuche()
		{
			var orte = KarteOeffnen();
			var pins = Host.Eintraege.Where(e => e.Art == "pin" && e.Text.StartsWith("pin \"pin")).Select(e => e.Text).ToList();
			Assert.True(orte.Length > 1);
			Assert.Equal(new[] { "Standort" }.Concat(orte).Select(o => $"pin \"pin{o}\""), pins);

			Host.Tippen("pin" + orte[1]);
			Assert.NotNull(Host.Suchen("\"" + orte[1] + "\\n"));
			Host.Execute($"{Host.Nummer("map mapControl")} 150 150");
			Assert.Null(Host.Suchen("\"" + orte[1] + "\\n"));

			Host.Tippen("pin" + orte[0]);
			Host.Tippen("Checked.png");
			Assert.IsType<PageTerminuebersicht>(Host.TopPage);
			Assert.Contains($"search sbSuche = \"{orte[0]}\"", Host.Ausgabe);
			Assert.All(Zeilen(), z => Assert.StartsWith($"row lvTermine \"{orte[0]}", z));
		}

		[Fact]
		public void AdressenOhneKoordinatenWerdenGezaehltUndNichtEingezeichnet()
		{
			// The site "Filiale Sendling" and its customer have no coordinates.
			erp.Ausfuehren("update gemadressen set latitude=null, longitude=null where anzeigename in ('Filiale Sendling', 'Bäckerei Schön')");
			KarteOeffnen();

			Assert.Equal("Ohne Koordinaten", Host.Dialog?.Titel);
			Assert.Equal("Es gibt 1 Adressen ohne Koordinaten.", Host.Dialog.Text);
			Host.Antworten("OK");
			Assert.IsType<PageMap>(Host.TopPage);
			Assert.DoesNotContain("Filiale Sendling", Host.Ausgabe);
		}
	}
}
