/*
 * Drives the appointment pages through the test host as a user would: tapping images and buttons
 * by name, filling fields and answering dialogs. After each step it checks both the phone's
 * database through app.Db and the office database through erp. The tests cover staff added,
 * removed and timed on an appointment, articles found by search or barcode and then changed, and
 * services that require a text. Each test logs in and opens an appointment first, and every later
 * step relies on the state the earlier ones left behind.
 */
using System;
using System.Linq;
using Xunit;
using ZXing;

namespace ZENLEVIA.Tests
{
	/// <summary>What an appointment lists: staff, articles, services.</summary>
	public class TerminPositionenTests : TerminSitzung
	{
		[Fact]
		public void MitarbeiterHinzufuegenEntfernenStartenPausierenStoppen()
		{
			Anmelden();
			// Taken on in the office after the phone fetched its staff list.
			erp.Ausfuehren("insert into gempersonen (id, vorname, nachname, anzeigename) values (8, 'Lena', 'Neu', 'Lena Neu'); " +
				"insert into personalstamm values (7, 106, 8, 0, 1, 1, 0, null, null); insert into pereinaustritte values (7, 7, '2020-01-01', '0001-01-01')");
			Oeffnen(2);
			Host.Tippen("team_weiss.png");
			Assert.IsType<PageWeitereMitarbeiter>(Host.TopPage);
			// The third tap adds a person already on the appointment, which raises the duplicate
			// dialog instead of adding a second row.
			foreach (string name in new[] { "Anna Weber", "Petra Schmidt", "Anna Weber" })
			{
				Host.Tippen("arbeitnehmer_neuanlage.png");
				Host.Tippen(name);
			}
			Assert.Equal("Mitarbeiter bereits vorhanden", Host.Dialog?.Titel);
			Host.Antworten("OK");
			// Without network the person comes from the list the server sent before.
			Host.Tippen("arbeitnehmer_neuanlage.png");
			Host.Execute("net off");
			Host.Tippen("Lena Neu");
			Host.Execute("net on");
			// The four rows are personal ids 1, 2, 3 and 7, as the office query below confirms
			// once 2 is removed.
			Assert.Equal(4, Zeilen().Count);

			// Tapping a row opens that person's details, and the output then shows their e-mail
			// address.
			ZeileTippen<clDaten.clMitarbeiter>(m => m.Personal.Personal_id == 2);
			Assert.IsType<PagePersonaldetails>(Host.TopPage);
			Assert.Contains("p.schmidt@sauber-co.example", Host.Ausgabe);
			Zurueck();
			// The minus asks for confirmation; only Ja removes the person locally and in the
			// office table.
			MinusTippen<clDaten.clMitarbeiter>(m => m.Personal.Personal_id == 2);
			Host.Antworten("Ja");
			Zurueck();
			// group_concat over an ordered subquery gives a stable comma list to compare.
			Assert.Equal("1,3,7", erp.Text("select group_concat(personal_id) from (select personal_id from aufablistmitarbeiter where ablist_id=2 order by personal_id)"));

			// Weber starts (her start moved back), pauses and stops.
			DateTime beginn = DateTime.Now.AddMinutes(-20);
			ZeileTippen<clDaten.clMitarbeiter>(m => m.Personal.Personal_id == 3);
			Assert.IsType<PageMitarbeiter>(Host.TopPage);
			Host.Tippen("Aufnahme_start.png");
			Host.Tippen("Änderung Datum/Uhrzeit");
			// The date and time entries are found by their kind and set to twenty minutes ago
			// before saving.
			Host.Execute($"{Host.Eintraege.First(e => e.Art == "date").Nummer} = {beginn:dd.MM.yyyy}");
			Host.Execute($"{Host.Eintraege.First(e => e.Art == "time").Nummer} = {beginn:HH:mm}");
			Host.Tippen("Speichern");
			// This image pauses the person, so the local status becomes 2.
			Host.Tippen("Aufnahme_stop_weiss.png");
			Assert.Equal(2, app.Db.ExecuteScalar<int>("select Status from TerminMitarbeiter where Ablist_id=2 and Personal_id=3"));
			Host.Tippen("Aufnahme_weiss.png");
			Assert.Contains("Status (beendet)", Host.Ausgabe);
			Zurueck();
			// Finishing sets the office status to 3.
			Assert.Equal("3", erp.Text("select status from aufablistmitarbeiter where ablist_id=2 and personal_id=3"));
			// The stored stamps carry seconds, so :00 is appended to the minute stamp, and the
			// list must begin with the back-dated start.
			Assert.StartsWith(Stempel(beginn) + ":00;", erp.Text("select ananmeldungen from aufablistmitarbeiter where ablist_id=2 and personal_id=3"));

			// Müller is the only one signed on while the appointment runs.
			ZeileTippen<clDaten.clMitarbeiter>(m => m.Personal.Personal_id == 1);
			Host.Tippen("Aufnahme_weiss.png");
			// Finishing the only person signed on while the appointment runs brings a warning
			// dialog.
			Assert.Equal("Achtung", Host.Dialog?.Titel);
			Host.Antworten("Okay");
			Zurueck();

			Host.Tippen("team_weiss.png");
			// The bin on the staff page clears all staff from the appointment locally.
			Host.Tippen("Images.muelleimer.png");
			Host.Antworten("Ja");
			Assert.Equal(0, app.Db.ExecuteScalar<int>("select count(*) from TerminMitarbeiter where Ablist_id=2"));
		}

		[Fact]
		public void ArtikelSuchenScannenMengeAendernLoeschen()
		{
			Anmelden();
			Oeffnen(3);
			Host.Tippen("Images.Plus.png");
			Assert.IsType<PageArtikelBearbeitung>(Host.TopPage);
			// Taking over with nothing chosen is refused with a dialog.
			Host.Tippen("btnUebernehmen");
			Assert.Equal("Keine Auswahl!", Host.Dialog?.Titel);
			Host.Antworten("OK");
			// The server search for reiniger lists two articles.
			Host.Eingeben("sbServerSuche", "reiniger");
			Host.Tippen("btnLupe");
			Assert.IsType<PageInfo>(Host.TopPage);
			Assert.Equal(2, Zeilen().Count);
			Host.Tippen("Glasreiniger");
			// The quantity takes a German decimal comma.
			Host.Eingeben("enMenge", "1,5");
			Host.Tippen("btnUebernehmen");

			Host.Tippen("Images.Plus.png");
			Host.Tippen("btnQrCode");
			// A generated EAN-13 image goes to the scanner, and the found article is listed as
			// 1001 and the scanned code joined by a slash.
			Host.Execute("scan " + Code(BarcodeFormat.EAN_13, "4006381333931", 300, 120));
			Assert.Contains("\"1001/4006381333931\"", Host.Ausgabe);
			Host.Eingeben("enMenge", "3");
			Host.Tippen("btnUebernehmen");
			// Quantities are compared as menge × 10 cast to int, avoiding float comparison: in
			// lfdnr order, article 2 with 1.5 gives 15 and article 1 with 3 gives 30.
			Assert.Equal("2:15 1:30", erp.Text("select group_concat(artikel_id || ':' || cast(menge*10 as int), ' ') from (select * from aufablistartikel where ablist_id=3 order by lfdnr)"));

			Host.Tippen("Bestellung_weiss.png");
			Assert.IsType<PageWeitereArtikel>(Host.TopPage);
			ZeileTippen<clDaten.clArtikel>(a => a.Artikel_id == 2);
			Host.Eingeben("enMenge", "2,5");
			Host.Tippen("btnUebernehmen");
			MinusTippen<clDaten.clArtikel>(a => a.Artikel_id == 1);
			Host.Antworten("Ja");
			Zurueck();
			// After article 2 is changed to 2,5 and article 1 is deleted, one row remains: 25 with
			// unit Liter.
			Assert.Equal("2:25:Liter", erp.Text("select group_concat(artikel_id || ':' || cast(menge*10 as int) || ':' || mengeneinheit) from aufablistartikel where ablist_id=3"));
			Assert.Equal(2.5, app.Db.ExecuteScalar<double>("select Menge from TerminArtikel where Ablist_id=3 and Artikel_id=2"));
			Assert.Equal(1, app.Db.ExecuteScalar<int>("select count(*) from TerminArtikel where Ablist_id=3"));

			// Both stay among the last used articles.
			Host.Tippen("Images.Plus.png");
			Host.Tippen("btnZuletzt");
			// The last-used list still holds both articles, including the one deleted from the
			// appointment.
			Assert.Equal(2, Zeilen().Count);

			// The same article twice: editing one keeps the other, deleting one removes only its row.
			Host.Tippen("Glasreiniger");
			Host.Eingeben("enMenge", "1");
			Host.Tippen("btnUebernehmen");
			Host.Tippen("Bestellung_weiss.png");
			// Rows are told apart by quantity because both carry article 2.
			ZeileTippen<clDaten.clArtikel>(a => a.Menge == 2.5);
			Host.Eingeben("enMenge", "3");
			Host.Tippen("btnUebernehmen");
			Assert.Equal(2, app.Db.ExecuteScalar<int>("select count(*) from TerminArtikel where Ablist_id=3 and Artikel_id=2"));
			MinusTippen<clDaten.clArtikel>(a => a.Menge == 3);
			Host.Antworten("Ja");
			// Only the row with quantity 1 remains (1 × 10 = 10).
			Assert.Equal("10", app.Db.ExecuteScalar<string>("select group_concat(cast(Menge*10 as int)) from TerminArtikel where Ablist_id=3"));
		}

		[Fact]
		public void DienstleistungenErfassenAendernLoeschen()
		{
			Anmelden();
			Oeffnen(3);
			foreach (var (name, text, menge) in new[] { ("Sonderreinigung", "Keller nach Wasserschaden", "2"), ("Entsorgung Sperrmüll", "Sperrmüll Hof", "3") })
			{
				// The second plus is the one for services.
				Host.Execute(Host.Eintraege.Where(e => e.Text.Contains("Images.Plus.png")).ElementAt(1).Nummer.ToString());
				Assert.IsType<PageDienstleistungBearbeitung>(Host.TopPage);
				Host.Tippen("suche.png");
				Host.Tippen(name);
				Host.Eingeben("enMenge", menge);
				// Taking over without a text is refused; this is checked once, on the second
				// service.
				if (text == "Sperrmüll Hof")
				{
					Host.Tippen("btnUebernehmen");
					Assert.Equal("Kein Text!", Host.Dialog?.Titel);
					Host.Antworten("OK");
				}
				Host.Eingeben("enText", text);
				Host.Tippen("btnUebernehmen");
			}
			// Both services reach the office table.
			Assert.Equal("2", erp.Text("select count(*) from aufablistdienstleistungen where ablist_id=3"));

			Host.Tippen("dienstleistung_weiss.png");
			Assert.IsType<PageWeitereDienstleistungen>(Host.TopPage);
			ZeileTippen<clDaten.clDienstleistung>(d => d.Dienstleistung_id == 1);
			Host.Eingeben("enMenge", "1,5");
			Host.Tippen("btnUebernehmen");
			MinusTippen<clDaten.clDienstleistung>(d => d.Dienstleistung_id == 3);
			Host.Antworten("Ja");
			Zurueck();
			// Service 1 changed to 1,5 and service 3 deleted leave one row: 15 with unit Std. and
			// its text.
			Assert.Equal("1:15:Std.:Keller nach Wasserschaden", erp.Text("select group_concat(dienstleistung_id || ':' || cast(menge*10 as int) || ':' || mengeneinheit || ':' || text) from aufablistdienstleistungen where ablist_id=3"));
			Assert.Equal(1, app.Db.ExecuteScalar<int>("select count(*) from TerminDienstleistung where Ablist_id=3"));

			// The same service twice: editing one keeps the other, deleting one removes only its row.
			Host.Execute(Host.Eintraege.Where(e => e.Text.Contains("Images.Plus.png")).ElementAt(1).Nummer.ToString());
			Host.Tippen("suche.png");
			Host.Tippen("Sonderreinigung");
			Host.Eingeben("enMenge", "1");
			Host.Eingeben("enText", "Treppenhaus");
			Host.Tippen("btnUebernehmen");
			Host.Tippen("dienstleistung_weiss.png");
			// Rows are told apart by text because both carry the same service.
			ZeileTippen<clDaten.clDienstleistung>(d => d.Text == "Keller nach Wasserschaden");
			Host.Eingeben("enMenge", "2");
			Host.Tippen("btnUebernehmen");
			Assert.Equal(2, app.Db.ExecuteScalar<int>("select count(*) from TerminDienstleistung where Ablist_id=3"));
			MinusTippen<clDaten.clDienstleistung>(d => d.Text == "Treppenhaus");
			Host.Antworten("Ja");
			// Deleting the row with the other text left the edited one.
			Assert.Equal("Keller nach Wasserschaden", app.Db.ExecuteScalar<string>("select group_concat(Text) from TerminDienstleistung where Ablist_id=3"));
		}
	}
}
