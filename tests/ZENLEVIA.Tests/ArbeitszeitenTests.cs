using System;
using System.Linq;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>Working times of a day (PageArbeitszeiten) recorded, edited and deleted, and sent to the ERP stand-in.</summary>
	public class ArbeitszeitenTests : ErpTest
	{
		/// <summary>The input next to a field's label: the clock button, or the time picker once set.</summary>
		int Feld(string bezeichnung, int wievielte = 1) =>
			Host.Eintraege.Where(e => e.Text.StartsWith("\"" + bezeichnung + "\"")).ElementAt(wievielte - 1).Nummer + 1;

		/// <summary>Opens the page from the overview and shows yesterday, where every time lies in the past.</summary>
		void GesternOeffnen()
		{
			Host.Tippen("btnArbeitszeit");
			Host.Tippen("pfeil_blau_links.png");
		}

		void Zeit(string bezeichnung, string uhrzeit)
		{
			if (Host.Eintraege.First(e => e.Nummer == Feld(bezeichnung)).Art != "time")
				Host.Execute(Feld(bezeichnung).ToString());
			Host.Execute($"{Feld(bezeichnung)} = {uhrzeit}");
		}

		[Fact]
		public void ErfassenAendernLoeschenErreichtDenServer()
		{
			string gestern = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
			Anmelden();
			var db = app.Db;

			GesternOeffnen();
			Zeit("Arbeitstag Beginn", "07:00");
			Zeit("Pause Beginn", "12:00");
			Zeit("Pause Ende", "12:30");
			Zeit("Arbeitstag Ende", "15:30");
			Host.Tippen("haken_kreis_gruen.png");

			Assert.IsType<PageTerminuebersicht>(Host.TopPage);
			Assert.Equal(1, erp.Zahl($"select count(*) from arbeitszeiten where personal_id=1 and datum='{gestern}' and tagesabschnitt=1 " +
				"and beginn_uhrzeit='07:00' and p1_beginn_uhrzeit='12:00' and p1_ende_uhrzeit='12:30' and ende_uhrzeit='15:30'"));
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Arbeitszeiten where gesendet_kz=1 and geloescht_kz=0"));

			GesternOeffnen();
			Host.Execute($"{Feld("Arbeitstag Ende")} = 16:00");
			Host.Tippen("haken_kreis_gruen.png");
			Assert.Equal(1, erp.Zahl($"select count(*) from arbeitszeiten where datum='{gestern}' and beginn_uhrzeit='07:00' and ende_uhrzeit='16:00'"));

			GesternOeffnen();
			Host.Tippen("muelleimer_kreisblau.png");
			Host.Tippen("kreuz-roterkreis.png");
			Assert.Equal(0, erp.Zahl("select count(*) from arbeitszeiten"));
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Arbeitszeiten where gesendet_kz=1 and geloescht_kz=1"));

			// The clock on yesterday's page stamps yesterday; a day deleted and then saved stays deleted.
			GesternOeffnen();
			Host.Execute(Feld("Arbeitstag Beginn").ToString());
			Host.Tippen("haken_kreis_gruen.png");
			Assert.Equal(DateTime.Today.AddDays(-1), db.Table<Arbeitszeiten>().Single(a => a.geloescht_kz == 0).beginn_uhrzeit.Date);
			GesternOeffnen();
			Host.Tippen("muelleimer_kreisblau.png");
			Host.Tippen("haken_kreis_gruen.png");
			Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from Arbeitszeiten where geloescht_kz=0"));
		}
	}
}
