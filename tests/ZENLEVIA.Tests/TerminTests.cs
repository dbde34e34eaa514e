using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// mueller logged in against the ERP stand-in; an appointment is opened by tapping its row in the
	/// overview, as the user does.
	/// </summary>
	public abstract class TerminSitzung : ErpTest
	{
		/// <summary>Taps the minus (delete) button of the list row whose item is a T that fits.</summary>
		protected void MinusTippen<T>(Func<T, bool> passt) =>
			Host.Execute(Host.Eintraege.First(e => e.Art != "row" && e.Text.Contains("Minus.png") && e.Element.BindingContext is T x && passt(x)).Nummer.ToString());

		protected void Oeffnen(long ablist)
		{
			ZeileTippen<clDaten.clTermin>(t => t.Ablist_id == ablist);
			Assert.IsType<PageTermin>(Host.TopPage);
		}

		protected static string Stempel(DateTime t) => t.ToString("dd.MM.yyyy HH:mm");
	}

	/// <summary>The appointment page PageTermin: start/pause/stop, photos, comment, position text, site details, next appointment and stamps.</summary>
	public class TerminTests : TerminSitzung
	{
		[Fact]
		public void StartPauseStopAuchRueckwirkendUndFuerMehrereTermineDesObjekts()
		{
			// A third appointment at the Leopoldstraße site (with 4 today and 6 in two days), tomorrow.
			erp.Ausfuehren("insert into aufablist (id, tourenplan_id, position_id, personal_id, datum, uhrzeit, stunden) values " +
				"(16, 7, 2, 1, date('now', 'localtime', '+1 day'), '15:00', 1.0); insert into aufablistmitarbeiter (ablist_id, personal_id) values (16, 1)");
			Anmelden();

			// Appointment 2 is running: 4 cannot start yet, and it cannot be stopped before it started.
			Oeffnen(4);
			Host.Tippen("Aufnahme_start_weiss.png");
			Assert.Equal("Offener Termin", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Menue("Rückwirkender Stop");
			Assert.IsType<PageDatumZeit>(Host.TopPage);
			Host.Tippen("btnUebernehmen");
			Assert.Equal("Nicht gestartet", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Zurueck();

			Oeffnen(2);
			Host.Tippen("Aufnahme_stop_weiss.png");
			UeberZehnStunden();
			Assert.Equal("2", erp.Text("select status from aufablist where id=2"));
			Assert.Equal("2", erp.Text("select status from aufablistmitarbeiter where ablist_id=2 and personal_id=1"));
			// Stopped while paused: the pause's entry closes the last pair, no further entry.
			Host.Tippen("Aufnahme_weiss.png");
			if (Host.Dialog?.Titel == "Arbeitsschein fehlt")
				Host.Antworten("OK");
			Assert.Equal("3", erp.Text("select status from aufablist where id=2"));
			Assert.Equal(0, erp.Text("select ananmeldungen from aufablist where id=2").Split(';').Length % 2);
			Zurueck();

			// Started back-dated, together with 6 but not 16 (ticked off in the choice).
			DateTime beginn = DateTime.Now.AddMinutes(-30);
			Oeffnen(4);
			Menue("Rückwirkender Start");
			Host.Eingeben("dpDatum", beginn.ToString("dd.MM.yyyy"));
			Host.Eingeben("tpUhrzeit", beginn.ToString("HH:mm"));
			Host.Tippen("btnUebernehmen");
			Assert.Equal("Weitere Termine", Host.Dialog?.Titel);
			Host.Antworten("Ja");
			Assert.IsType<PageTerminauswahlZumKndObj>(Host.TopPage);
			Assert.Equal(new long[] { 16, 6 }, Zeilen<clDaten.clTermin>().Select(t => t.Ablist_id));
			ZeileTippen<clDaten.clTermin>(t => t.Ablist_id == 16);
			Host.Tippen("Auswahl übernehmen");
			Assert.IsType<PageTermin>(Host.TopPage);
			Assert.Equal("1 1 0", erp.Text("select group_concat(status, ' ') from (select status from aufablist where id in (4, 6, 16) order by id)"));
			Assert.Equal(Stempel(beginn) + ":00", erp.Text("select ananmeldungen from aufablist where id=6"));
			Assert.Equal("1", erp.Text("select rueckwirkendgestartet from aufablist where id=4"));

			// 6 paused on its own, then stopped with 4: its paused staff get no further entry.
			Zurueck();
			Oeffnen(6);
			Host.Tippen("Aufnahme_stop_weiss.png");
			Host.Antworten("Nein");
			Zurueck();
			Oeffnen(4);
			Host.Tippen("Aufnahme_weiss.png");
			Host.Antworten("Ja");
			if (Host.Dialog?.Titel == "Arbeitsschein fehlt")
				Host.Antworten("OK");
			Host.Tippen("Auswahl übernehmen");
			Assert.Equal("3 3", erp.Text("select group_concat(status, ' ') from (select status from aufablist where id in (4, 6) order by id)"));
			Assert.Equal("3", erp.Text("select status from aufablistmitarbeiter where ablist_id=4"));
			Assert.Equal(0, erp.Text("select ananmeldungen from aufablistmitarbeiter where ablist_id=6").Split(';').Length % 2);
			Assert.StartsWith(Stempel(beginn) + ":00;" + DateTime.Now.ToString("dd.MM.yyyy"), erp.Text("select ananmeldungen from aufablist where id=4"));
			Assert.Equal(3, app.Db.ExecuteScalar<int>("select Status from Termin where Ablist_id=4"));
			// The back-dated start stays marked after the later, current changes.
			Assert.Equal("1", erp.Text("select rueckwirkendgestartet from aufablist where id=4"));
		}

		[Fact]
		public void FotosAufnehmenAuswaehlenAnsehenLoeschen()
		{
			Anmelden();
			Oeffnen(3);
			// Camera closed without a picture: nothing is stored.
			Host.Tippen("Kamera_weiss.png");
			Host.Execute("camera " + Bild("rot.jpg", SKColors.Red));
			Host.Tippen("Kamera_weiss.png");
			Host.Execute("camera " + Bild("blau.png", SKColors.Blue));
			Host.Execute("camera " + Bild("gruen.jpg", SKColors.Green));
			Host.Tippen("gallerie_weiss.png");

			var vorschau = Host.Eintraege.Where(e => e.Text.Contains("image from stream")).ToList();
			Assert.Equal(3, vorschau.Count);
			Assert.Equal(3, app.Db.ExecuteScalar<int>("select count(*) from TerminFotos where Ablist_id=3 and Art=2"));
			Assert.Equal("3", erp.Text("select count(*) from mabfotos where aufablist_id=3 and anm_art=2 and unterschrift=0"));

			Host.Execute(vorschau[1].Nummer.ToString());
			var anzeige = Assert.IsType<PageImageanzeige>(Host.TopPage);
			var liste = anzeige.FindByName<Controls.ViewHImagelist>("ilListe");
			Assert.Equal(1, liste.GetSelectedImageIndex());
			Assert.NotNull(anzeige.FindByName<Image>("imgBild").Source);
			Host.Execute($"swipe {Host.Nummer("ViewPinchAndPan")} left");
			Assert.Equal(2, liste.GetSelectedImageIndex());
			Host.Execute($"swipe {Host.Nummer("ViewPinchAndPan")} right");
			Assert.Equal(1, liste.GetSelectedImageIndex());
			Zurueck();

			Host.Tippen("muelleimer_weiss.png");
			Host.Antworten("Ja");
			Assert.Contains("Es gibt noch keine Fotos/Bilder.", Host.Ausgabe);
			Assert.Equal(0, app.Db.ExecuteScalar<int>("select count(*) from TerminFotos where Ablist_id=3"));
			Assert.Equal("0", erp.Text("select count(*) from mabfotos where aufablist_id=3"));
		}

		[Fact]
		public void KommentarSpeichernVerwerfenLoeschen()
		{
			Anmelden();
			Oeffnen(3);
			Host.Tippen("bemerkungen_weiss.png");
			Assert.IsType<PageKommentar>(Host.TopPage);
			Host.Eingeben("edKommentar", "Verkaufsraum erledigt\nTheke morgen");
			Host.Tippen("haken_kreis_gruen.png");
			Assert.Equal("Verkaufsraum erledigt\nTheke morgen", erp.Text("select kommentar from aufablist where id=3"));

			Host.Tippen("bemerkungen_weiss.png");
			Host.Eingeben("edKommentar", "verworfen");
			Host.Tippen("kreuz-roterkreis.png");
			Assert.Contains("Theke morgen", Host.Ausgabe);
			// The back arrow does not save the edited comment either.
			Host.Tippen("bemerkungen_weiss.png");
			Host.Eingeben("edKommentar", "verworfen");
			Zurueck();
			Assert.Equal("Verkaufsraum erledigt\nTheke morgen", app.Db.ExecuteScalar<string>("select Kommentar from Termin where Ablist_id=3"));

			Host.Tippen("muelleimer_weiss.png");
			Host.Antworten("Ja");
			Assert.Equal("", erp.Text("select kommentar from aufablist where id=3"));
			Assert.Equal("", app.Db.ExecuteScalar<string>("select Kommentar from Termin where Ablist_id=3"));
		}

		[Fact]
		public void PositionstextAlsMetafile()
		{
			Anmelden();
			Oeffnen(2);
			Host.Tippen("notes_button.png");
			Assert.IsType<PagePositionstext>(Host.TopPage);
			Host.Tippen("Images.Plus.png");
			Assert.Equal(1.2, ((Slider)Host.Suchen("slZoom").Element).Value, 3);
			string datei = Path.Combine(app.DatenOrdner, "positionstext.png");
			Host.Execute($"png {Host.Nummer("canvasView")} {datei}");
			using (var bild = SKBitmap.Decode(datei))
				Assert.True(bild.Pixels.Count(p => p.Red < 100) > 500);
			Zurueck();

			Menue("Positions-/Ausführungstext");
			Assert.IsType<PagePositionstext>(Host.TopPage);
		}

		[Fact]
		public void ObjektdetailsAusDemMenueUndPerTipp()
		{
			Anmelden();
			Oeffnen(2);
			Host.Tippen("info_blau.png");
			Assert.IsType<PageObjektdetails>(Host.TopPage);
			Assert.Contains("\"Müller Immobilien GmbH\"", Host.Ausgabe);
			Assert.Contains("\"Nummer: 20002\"", Host.Ausgabe);
			Assert.Contains("\"Hohenzollernstraße 40\\n80801 München\"", Host.Ausgabe);
			Zurueck();

			Menue("Ausführungsort");
			Assert.IsType<PageObjektdetails>(Host.TopPage);
			Assert.Contains("\"Wohnanlage Schwabing\"", Host.Ausgabe);
		}

		[Fact]
		public void NaechsterTerminUndDatumZeitAendern()
		{
			// Appointment 2 started yesterday at 07:30, so the stop below lies after its start at any hour.
			erp.Ausfuehren("update aufablist set ananmeldungen = strftime('%d.%m.%Y', 'now', 'localtime', '-1 day') || ' 07:30:00' where id=2; " +
				"update aufablistmitarbeiter set ananmeldungen = (select ananmeldungen from aufablist where id=2) where ablist_id=2");
			Anmelden();
			Oeffnen(4);
			Menue("Nächster Termin");
			Assert.Equal("Kein nächster Termin", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Zurueck();

			Oeffnen(2);
			Menue("Nächster Termin");
			Assert.IsType<PageTerminkalender>(Host.TopPage);
			Assert.Equal(DateTime.Today.AddDays(4).ToString("dd.MM.yyyy") + " 07:30", ((Label)Host.Suchen("lblTermin").Element).Text);
			// In the next month, which holds neither this appointment nor its next one, its first day is shown.
			Host.Tippen("pfeil_blau_rechts.png");
			DateTime erster = DateTime.Today.AddDays(4).AddDays(1 - DateTime.Today.AddDays(4).Day).AddMonths(1);
			Assert.Contains(erster.ToString("D", new CultureInfo("de-DE")), ((Label)Host.Suchen("lblTerminedestages").Element).Text);
			Zurueck();

			// Paused: two stamps. The start cannot move behind the pause; a day earlier it can.
			Host.Tippen("Aufnahme_stop_weiss.png");
			UeberZehnStunden();
			Host.Tippen("Änderung Datum/Uhrzeit");
			Assert.IsType<PageDatumZeitAendern>(Host.TopPage);
			var daten = Host.Eintraege.Where(e => e.Art == "date").ToList();
			Assert.Equal(2, daten.Count);
			Host.Execute($"{daten[0].Nummer} = {DateTime.Today.AddDays(1):dd.MM.yyyy}");
			Assert.Equal("Falsches Datum.", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Execute($"{daten[0].Nummer} = {DateTime.Today.AddDays(-2):dd.MM.yyyy}");
			Host.Tippen("Speichern");

			Assert.IsType<PageTermin>(Host.TopPage);
			Assert.StartsWith(DateTime.Today.AddDays(-2).ToString("dd.MM.yyyy") + " 07:30:00;" + DateTime.Today.ToString("dd.MM.yyyy"),
				erp.Text("select ananmeldungen from aufablist where id=2"));
		}
	}
}
