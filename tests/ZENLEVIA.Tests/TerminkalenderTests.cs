/*
 * Logs in, opens the calendar from the overview and checks the month header, the marked day and
 * the day's appointment list. The first listed appointment is opened in its details and left
 * again. It is then moved to three days ahead at 09:15 and checked in the remote aufablist table
 * and in the local Termin row. Finally the arrows step the month forward once and back twice.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>The calendar of the overview (PageTerminkalender) against the ERP stand-in.</summary>
	public class TerminkalenderTests : ErpTest
	{
		[Fact]
		public void MonatTageslisteUndTerminVerschieben()
		{
			// The page's German month and long date texts are rebuilt with this culture so they
			// can be compared.
			var de = new CultureInfo("de-DE");
			DateTime heute = DateTime.Today, ziel = heute.AddDays(3);
			Anmelden();
			Host.Tippen("imgKalender");

			Assert.IsType<PageTerminkalender>(Host.TopPage);
			Assert.Equal(heute.ToString("MMMM yyyy", de), ((Label)Host.Suchen("lblMonat").Element).Text);
			// Holidays, leave and absences of the month from the answer's lists.
			Assert.Contains(" (FT)", Host.Ausgabe);
			Assert.Contains(" (UR)", Host.Ausgabe);
			Assert.Contains(" (FZ)", Host.Ausgabe);
			Assert.Contains("Termine für " + heute.ToString("D", de), Host.Ausgabe);
			// The shown day is marked in the grid, and only that one.
			Assert.Equal(heute.Day.ToString(), Assert.Single(Host.Eintraege.Select(e => e.Element).OfType<Label>(),
				l => l.Parent is StackLayout z && z.Children[0] == l && z.BackgroundColor == Color.LightBlue).FormattedText.Spans[0].Text);
			// Its Ablist_id links the remote row and the local row that are checked after the
			// move.
			var termin = (clDaten.clTermin)Host.Suchen("row lvTermine").Element.BindingContext;

			Host.Tippen("info_button.png");
			Assert.IsType<PageObjektdetails>(Host.TopPage);
			// Going back returns to the calendar, so the next taps reach its rows.
			Host.Execute("back");

			Host.Tippen("Kalender_01_blau.png");
			Host.Eingeben("dpDatum", ziel.ToString("dd.MM.yyyy"));
			Host.Eingeben("tpUhrzeit", "09:15");
			Host.Tippen("btnUebernehmen");

			Assert.Equal(1, erp.Zahl($"select count(*) from aufablist where id={termin.Ablist_id} and datum='{ziel:yyyy-MM-dd}' and uhrzeit='09:15'"));
			var db = app.Db;
			Assert.Equal(ziel, db.ExecuteScalar<DateTime>("select Datum from Termin where Ablist_id=?", termin.Ablist_id));
			Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from Sendeprotokoll"));

			Host.Tippen("pfeil_blau_rechts.png");
			Assert.Equal(heute.AddMonths(1).ToString("MMMM yyyy", de), ((Label)Host.Suchen("lblMonat").Element).Text);
			// One step right and two steps left give today's month minus one, and AddMonths
			// crosses the year, so January goes back to December.
			Host.Tippen("pfeil_blau_links.png");
			Host.Tippen("pfeil_blau_links.png");
			Assert.Equal(heute.AddMonths(-1).ToString("MMMM yyyy", de), ((Label)Host.Suchen("lblMonat").Element).Text);
		}
	}
}
