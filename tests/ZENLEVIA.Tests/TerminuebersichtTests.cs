/*
 * Each test logs in through the constructor, drives PageTerminuebersicht and reads its appointment
 * rows through Termine. The tests cover period filters and search, fetching appointments after
 * remote rows are edited, sending locally changed appointments with and without network, and
 * distances from a set GPS position. The period checks let running appointments pass whatever
 * their date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>The overview PageTerminuebersicht against the ERP stand-in: periods and search, sending open data, GPS, fetching again.</summary>
	public class TerminuebersichtTests : ErpTest
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts logged in.
		/// </summary>
		public TerminuebersichtTests() => Anmelden();

		/// <summary>
		/// This is called again after each tap, so the assertions see the list as it is at that
		/// point.
		/// </summary>
		List<clDaten.clTermin> Termine() => Zeilen<clDaten.clTermin>();

		/// <summary>
		/// Status 1 or 2 counts as running, and these rows are accepted in every period whatever
		/// their date.
		/// </summary>
		static bool Laeuft(clDaten.clTermin t) => t.Status == 1 || t.Status == 2;

		[Fact]
		public void ZeitraeumeSucheUndTerminAufrufen()
		{
			DateTime heute = DateTime.Today;
			var tag = Termine();
			// More than one row is needed so the search further down can show that it narrows the
			// day list.
			Assert.True(tag.Count > 1);
			Assert.All(tag, t => Assert.True(t.Datum == heute || Laeuft(t)));
			Assert.Contains("| offen", Host.Ausgabe);

			Host.Tippen("imgKalenderWoche");
			var woche = Termine();
			Assert.True(woche.Count > tag.Count);
			// The week spans seven days, today through today plus six.
			Assert.All(woche, t => Assert.True(t.Datum >= heute && t.Datum <= heute.AddDays(6) || Laeuft(t)));

			Host.Tippen("imgKalender31");
			RueckmeldungenBestaetigen();
			Assert.Contains(Termine(), t => t.Datum > heute.AddDays(6) && t.Datum < heute.AddMonths(1));

			Host.Tippen("imgKalenderMonat");
			RueckmeldungenBestaetigen();
			// Only the month number is compared, so the year plays no part in this check.
			Assert.All(Termine(), t => Assert.True(t.Datum.Month == heute.Month || Laeuft(t)));

			Host.Tippen("lblNichtBeendetAnzahl");
			var offen = Termine();
			Assert.NotEmpty(offen);
			// Unfinished means dated before today with a status other than 3, and the label shows
			// their count.
			Assert.All(offen, t => Assert.True(t.Datum < heute && t.Status != 3));
			Assert.Equal(offen.Count.ToString(), ((Label)Host.Suchen("lblNichtBeendetAnzahl").Element).FormattedText.ToString());

			Host.Tippen("imgKalenderTag");
			Host.Eingeben("sbSuche", "leopold");
			var gefunden = Termine();
			// The lowercase term still finds "Leopold", and the range requires at least one hit
			// but fewer hits than the whole day list.
			Assert.InRange(gefunden.Count, 1, tag.Count - 1);
			Assert.All(gefunden, t => Assert.Contains("Leopold", t.Objekt_bezeichnung + t.Kunde_bezeichnung));

			Host.Tippen("row lvTermine");
			Assert.IsType<PageTermin>(Host.TopPage);
		}

		[Fact]
		public void NeueTermineAbrufenZeigtNeueUndGeaenderteTermine()
		{
			Host.Tippen("imgKalenderWoche");
			var offen = Termine().Where(t => t.Status == 0 && t.Datum < DateTime.Today.AddDays(6)).ToList();
			clDaten.clTermin geaendert = offen.First(), verschoben = offen.Last();
			// This is computed before the remote shift, matching the SQL date(datum, '+1 day').
			DateTime neuerTag = verschoben.Datum.AddDays(1);
			erp.Ausfuehren($"update aufablist set uhrzeit='11:45' where id={geaendert.Ablist_id}");
			erp.Ausfuehren($"update aufablist set datum=date(datum, '+1 day') where id={verschoben.Ablist_id}");
			// Row 900 is dated today in local time, so it falls inside the week view that is read
			// after the fetch.
			erp.Ausfuehren("insert into aufablist (id, tourenplan_id, position_id, personal_id, datum, uhrzeit, stunden) values (900, 7, 6, 1, date('now', 'localtime'), '23:00', 4.0)");

			Menue("Neue Termine abrufen");
			RueckmeldungenBestaetigen();

			Assert.Equal("11:45", Termine().Single(t => t.Ablist_id == geaendert.Ablist_id).Uhrzeit);
			// A moved appointment is listed once, on its new day.
			Assert.Equal(neuerTag, Termine().Single(t => t.Ablist_id == verschoben.Ablist_id).Datum);
			Assert.Equal("Grundreinigung Backstube", Termine().Single(t => t.Ablist_id == 900).Pos_Bezeichnung);
		}

		[Fact]
		public void OffeneDatenSendenUebertraegtBeendeteUndOfflineUnterschriebeneTermine()
		{
			// Appointment 2 stopped on the phone, its work sheet signed offline and not sent yet; 1, finished
			// before the phone read it, stays untouched.
			clDaten.clTermin beendet = Termine().Single(t => t.Ablist_id == 2);
			var db = app.Db;
			// Status 3, a ";dd.MM.yyyy HH:mm:ss" stamp appended to AnAbmeldungen and the flags
			// signed but not yet sent mark appointment 2 as changed on the phone.
			db.Execute("update Termin set Status=3, AnAbmeldungen=AnAbmeldungen || ?, OfflineUnterschrieben=1, OfflineVersendet=0 where Ablist_id=2",
				DateTime.Now.ToString(";dd.MM.yyyy HH:mm:ss"));
			// This Art 1 photo reappears as the signature in offlinearbeitsscheine.
			db.Insert(new TerminFotos { Termin_id = beendet.Id, Ablist_id = beendet.Ablist_id, Art = 1, Lfdnr = 1, FotoAlsBase64 = "iVBORw0KGgo=" });
			Host.Tippen("imgKalenderTag");
			Host.Execute("net off");

			// Without network the user is told so, and nothing leaves the phone.
			Host.Tippen("btnOffeneDatenSenden");
			Assert.Equal("Keine Internetverbindung", Host.Dialog?.Titel);
			Host.Antworten("OK");
			// An empty zenleviadaten table shows that nothing reached the remote side.
			Assert.Equal(0, erp.Zahl("select count(*) from zenleviadaten"));

			Host.Execute("net on");
			Host.Tippen("btnOffeneDatenSenden");
			// JA confirms the sending.
			Host.Antworten("JA");
			Assert.Equal("Die Übermittlung war erfolgreich.", Host.Dialog?.Text);
			Host.Antworten("OK");

			Assert.Equal(1, erp.Zahl($"select count(*) from offlinearbeitsscheine where ablist_id={beendet.Ablist_id} and unterschrift='iVBORw0KGgo='"));
			Assert.Equal(1, erp.Zahl($"select offlineversendet from aufablist where id={beendet.Ablist_id}"));
			// The sent data begins with "ablist_id=2", a line break and then tourenplan, and it
			// carries result=1.
			Assert.Equal(1, erp.Zahl($"select count(*) from zenleviadaten where aktion='TerminAenderungen' and result=1 and daten like 'ablist_id={beendet.Ablist_id}\ntourenplan%'"));
			// 1 was not changed on the phone: it is not sent, and the office's article and service stay.
			Assert.Equal(0, erp.Zahl("select count(*) from zenleviadaten where aktion='TerminAenderungen' and daten like 'ablist_id=1\ntourenplan%'"));
			// The remote side keeps one article and one service for appointment 1.
			Assert.Equal("1 1", erp.Text("select (select count(*) from aufablistartikel where ablist_id=1) || ' ' || (select count(*) from aufablistdienstleistungen where ablist_id=1)"));
			Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from Sendeprotokoll"));
			Assert.True(db.ExecuteScalar<bool>("select OfflineVersendet from Termin where Ablist_id=?", beendet.Ablist_id));
		}

		[Fact]
		public void GpsZeigtEntfernungenUndOhneStandortDenHinweis()
		{
			// The expected format is whole digits, a comma and one decimal, then " km", as in "3,4
			// km".
			Host.Execute("gps 48.1374 11.5755");
			Host.Tippen("btnGps");
			var termine = Termine();
			Assert.All(termine, t => Assert.Matches(@"^\d+,\d km$", t.EntfernungAlsString));
			// More than one distinct value shows that each row's distance depends on its own
			// location.
			Assert.True(termine.Select(t => t.EntfernungAlsString).Distinct().Count() > 1);
			Assert.Contains(termine[0].EntfernungAlsString, Host.Suchen("row lvTermine").Text);

			// A second tap clears every distance to an empty string.
			Host.Tippen("btnGps");
			Assert.All(Termine(), t => Assert.Equal("", t.EntfernungAlsString));

			Host.Execute("gps off");
			// Without a position a dialog appears, and every row then shows "ohne Standort".
			Host.Tippen("btnGps");
			Assert.Equal("Die Koordinaten konnten nicht ermittelt werden.", Host.Dialog?.Text);
			Host.Antworten("OK");
			Assert.All(Termine(), t => Assert.Equal("ohne Standort", t.EntfernungAlsString));
		}
	}
}
