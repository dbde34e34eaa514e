/*
 * The tests call clDaten's static methods directly against the database of a freshly started app,
 * with no server involved. Server answers are built as XML strings and passed to
 * FillTermineFromXmlDoc. Local changes go through TerminAenderungenPruefenAsync with network
 * access switched off, so they are queued in Sendeprotokoll. Results are read back from the local
 * tables. Each test gets its own AppSitzung, whose disposal fails the test if the app raised an
 * unhandled exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SQLite;
using Xamarin.Forms;
using Xunit;
using static ZENLEVIA.clDaten;

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// The rules of clDaten (appointments from the server answer into the local tables, the queued
	/// TerminAenderungen message, sorting and the same-site check) and the login part of every request,
	/// on the phone the host starts.
	/// </summary>
	public class DatenTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test starts with an empty data
		/// folder and with clDaten's static lists cleared by the AppSitzung constructor.
		/// </summary>
		readonly AppSitzung app = new AppSitzung();

		SQLiteConnection db => app.Db;

		/// <summary>
		/// AppSitzung.Dispose throws if the app recorded unhandled exceptions, so a crash inside
		/// the app fails the test even when every assert passed.
		/// </summary>
		public void Dispose() => app.Dispose();

		/// <summary>
		/// Parses with a fixed pattern and the invariant culture, so the machine's culture does not
		/// matter; for example "05.03.2024 10:00:00" gives 5 March 2024 at 10:00.
		/// </summary>
		static DateTime Zeit(string s) => DateTime.ParseExact(s, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

		/// <summary>
		/// A pair of stamps separated by a semicolon, used as AnAbmeldungen for appointments and
		/// their staff; the tests compare stored values against it verbatim.
		/// </summary>
		const string Stempel = "05.03.2024 08:00:00;05.03.2024 09:30:00";

		/// <summary>A GetArbeitsscheintermine answer (values de-DE as the server writes them).</summary>
		static XmlDocument Antwort(string personal1, params string[] termine) => clXML.GetXmlDokument(
			"<PelveBex><Login><Result>true</Result></Login>" +
			$"<Personalliste><Row><Personal_id>1</Personal_id><Nummer>101</Nummer><Bezeichnung>{personal1}</Bezeichnung></Row>" +
			"<Row><Personal_id>2</Personal_id><Nummer>102</Nummer><Bezeichnung>Schmidt</Bezeichnung></Row></Personalliste>" +
			"<Dienstleistungsliste><Row><Dienstleistung_id>21</Dienstleistung_id><Bezeichnung>Reinigung</Bezeichnung><Text>Fenster</Text></Row></Dienstleistungsliste>" +
			"<Arbeitsscheintermine>" + string.Concat(termine) + "</Arbeitsscheintermine></PelveBex>");

		/// <summary>
		/// Builds one Termin element with the given keys, status and comment, and with fixed values
		/// for the date, the hours ("1,5" in de-DE) and the stamps. It adds one Mitarbeiter element
		/// per staff id, each with the same status and stamps. For example, TerminXml(101, 1, 0,
		/// "erster", 1, 2) yields staff 1 and 2.
		/// </summary>
		static string TerminXml(long ablist, long tourenplan, int status, string kommentar, params long[] personal) =>
			$"<Termin><Ablist_id>{ablist}</Ablist_id><Tourenplan_id>{tourenplan}</Tourenplan_id><Status>{status}</Status><AnAbmeldungen>{Stempel}</AnAbmeldungen>" +
			$"<Kommentar>{kommentar}</Kommentar><Datum>05.03.2024</Datum><Stunden>1,5</Stunden><RueckwirkendGestartet>true</RueckwirkendGestartet>" +
			string.Concat(personal.Select(p => $"<Mitarbeiter><Personal_id>{p}</Personal_id><Status>{status}</Status><AnAbmeldungen>{Stempel}</AnAbmeldungen></Mitarbeiter>")) +
			"</Termin>";

		/// <summary>
		/// Single throws unless exactly one row has this key pair, so every lookup also checks that
		/// the appointment was not stored twice.
		/// </summary>
		Termin Zeile(long ablist, long tourenplan) =>
			db.Query<Termin>("select * from Termin where Ablist_id=? and Tourenplan_id=?", ablist, tourenplan).Single();

		/// <summary>
		/// Ordered by Personal_id so that tests can compare the staff ids as a sequence.
		/// </summary>
		List<TerminMitarbeiter> Mitarbeiter(long ablist, long tourenplan) =>
			db.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=? order by Personal_id", ablist, tourenplan);

		[Fact]
		public void AnmeldedatenStehenNurInDerErstenAnforderung()
		{
			var a = (App)Application.Current;
			a.Benutzer = "mueller";
			a.Passwort = "geheim";
			var werte = new Dictionary<string, string>();
			XmlTextWriter tw = clXML.GetXmlStringOpen();
			// AddPersonalLogin must leave the passed dictionary empty, so the following GetArtikel
			// request carries only its own value.
			clXML.AddPersonalLogin(tw, werte, true);
			Assert.Empty(werte);
			werte.Add("Suche", "x");
			clXML.GetXmlStringAddToDo(tw, "GetArtikel", werte);

			XmlDocument doc = clXML.GetXmlDokument(clXML.GetXmlStringClose(tw));
			// TabelleOpen returns the first Anforderung, which is the login; TabelleNext then
			// moves to the second Anforderung, whose child names show that no login fields were
			// added to it.
			XmlNode login = clXML.TabelleOpen(doc, null, "Anforderung");
			string W(string feld) => clXML.GetElementAlsString(doc, login, feld);
			Assert.Equal("Personal_Login", W("ToDo"));
			Assert.Equal("EVVENIA-AS", W("AppName"));
			Assert.Equal("mueller", W("Benutzername"));
			Assert.Equal("geheim", W("Passwort"));
			Assert.False(string.IsNullOrEmpty(W("GeraeteId")));
			// The device id must be the app's own DeviceGuid, not just any non-empty value.
			Assert.Equal(a.DeviceGuid, W("GeraeteId"));
			Assert.Equal("Android", W("GeraeteOS"));
			// AddPersonalLogin was called with true here, and the request is expected to carry
			// "true" for SendFirmeninfo.
			Assert.Equal("true", W("SendFirmeninfo"));
			XmlNode zweite = clXML.TabelleNext(doc, "Anforderung", login);
			Assert.Equal(new[] { "ToDo", "Suche" }, zweite.ChildNodes.Cast<XmlNode>().Select(x => x.Name));
		}

		[Fact]
		public void AntwortWirdGespeichertUndBeimNaechstenMalAktualisiert()
		{
			// Two appointments of one order position (same Ablist_id, other Tourenplan_id).
			FillTermineFromXmlDoc(Antwort("Müller", TerminXml(101, 1, 0, "erster", 1, 2), TerminXml(101, 2, 1, "zweiter", 2)));

			// The de-DE values come back parsed: "05.03.2024" becomes 5 March 2024 and "1,5"
			// becomes 1.5.
			Termin t = Zeile(101, 1);
			Assert.Equal(new DateTime(2024, 3, 5), t.Datum);
			Assert.Equal(1.5, t.Stunden);
			Assert.True(t.RueckwirkendGestartet);
			Assert.Equal("erster", t.Kommentar);
			Assert.Equal(1, Zeile(101, 2).Status);
			List<TerminMitarbeiter> ma = Mitarbeiter(101, 1);
			Assert.Equal(new long[] { 1, 2 }, ma.Select(x => x.Personal_id));
			// Each staff row points to the local Id of its appointment.
			Assert.All(ma, x => Assert.Equal(t.Id, x.Termin_id));
			Assert.Equal(Stempel, ma[0].AnAbmeldungen);
			Assert.Equal(new long[] { 2 }, Mitarbeiter(101, 2).Select(x => x.Personal_id));
			Assert.Equal(102, db.ExecuteScalar<int>("select Nummer from Personal where Personal_id=2"));
			Assert.Equal("Fenster", db.ExecuteScalar<string>("select Text from Dienstleistung where Dienstleistung_id=21"));

			// The second answer gives 101/1 status 3, a new comment and only staff 2, and it
			// renames staff 1.
			FillTermineFromXmlDoc(Antwort("Müller-Lüdenscheidt", TerminXml(101, 1, 3, "geändert", 2), TerminXml(101, 2, 1, "zweiter", 2)));

			Assert.Equal(2, db.ExecuteScalar<int>("select count(*) from Termin"));
			// The same local Id shows that the row was updated in place rather than deleted and
			// inserted again.
			Assert.Equal(t.Id, Zeile(101, 1).Id);
			Assert.Equal(3, Zeile(101, 1).Status);
			Assert.Equal("geändert", Zeile(101, 1).Kommentar);
			// Staff 1 is gone from 101/1, so the staff list is replaced by the answer, not merged
			// with it.
			Assert.Equal(new long[] { 2 }, Mitarbeiter(101, 1).Select(x => x.Personal_id));
			// Personal and Dienstleistung still hold one row per id after the repeated answer.
			Assert.Equal(2, db.ExecuteScalar<int>("select count(*) from Personal"));
			Assert.Equal("Müller-Lüdenscheidt", db.ExecuteScalar<string>("select Bezeichnung from Personal where Personal_id=1"));
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Dienstleistung"));
		}

		[Fact]
		public void UngesendeteLokaleAenderungenBleibenBeimNaechstenAbruf()
		{
			FillTermineFromXmlDoc(Antwort("Müller", TerminXml(201, 1, 0, "vom Server", 1), TerminXml(202, 1, 0, "vom Server", 1), TerminXml(203, 1, 0, "vom Server", 1)));
			// 201 started on the phone while offline: the change waits in the queue.
			Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
			var t = new clTermin(Zeile(201, 1));
			// The staff are taken from the stored rows but given status 1 and a single local
			// stamp, which replace the server's values.
			t.Mitarbeiter.AddRange(Mitarbeiter(201, 1).Select(x => new clMitarbeiter(x) { Status = 1, AnAbmeldungen = "05.03.2024 10:00:00" }));
			t.Status = 1;
			t.AnAbmeldungen = "05.03.2024 10:00:00";
			t.Kommentar = "lokal";
			t.RueckwirkendGestartet = false;
			TerminAenderungenPruefenAsync(t).GetAwaiter().GetResult();
			// 203 signed offline, not yet sent.
			db.Execute("update Termin set OfflineUnterschrieben=1, Status=3 where Ablist_id=203");

			// The new answer sets all three appointments to status 2, the comment "neu" and staff
			// 2 only.
			FillTermineFromXmlDoc(Antwort("Müller", TerminXml(201, 1, 2, "neu", 2), TerminXml(202, 1, 2, "neu", 2), TerminXml(203, 1, 2, "neu", 2)));

			Termin a = Zeile(201, 1), b = Zeile(202, 1), c = Zeile(203, 1);
			// 201 keeps every local value, including its staff, because its change is still
			// waiting unsent.
			Assert.Equal((1, "05.03.2024 10:00:00", "lokal", false), (a.Status, a.AnAbmeldungen, a.Kommentar, a.RueckwirkendGestartet));
			Assert.Equal(new[] { "1|1|05.03.2024 10:00:00" }, Mitarbeiter(201, 1).Select(x => x.Personal_id + "|" + x.Status + "|" + x.AnAbmeldungen));
			// 202 had no local change, so it takes the server's values completely.
			Assert.Equal((2, Stempel, "neu", true), (b.Status, b.AnAbmeldungen, b.Kommentar, b.RueckwirkendGestartet));
			Assert.Equal(new long[] { 2 }, Mitarbeiter(202, 1).Select(x => x.Personal_id));
			// 203 was signed offline and keeps its status and its staff despite the answer.
			Assert.Equal((3, true), (c.Status, c.OfflineUnterschrieben));
			Assert.Equal(new long[] { 1 }, Mitarbeiter(203, 1).Select(x => x.Personal_id));
			// Still exactly one unsent message: the refresh neither sent it nor dropped it.
			Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Sendeprotokoll where gesendet=0"));
		}

		[Fact]
		public void TerminAenderungenWerdenImVereinbartenFormatVorgemerkt()
		{
			Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
			db.Insert(new Personal { Personal_id = 1, Bezeichnung = "Müller" });
			var t = new clTermin { Ablist_id = 301, Tourenplan_id = 3010, Status = 3, AnAbmeldungen = Stempel, Kommentar = "Zeile 1\r\nZeile 2", RueckwirkendGestartet = true };
			// The entry with no Personal is left out of the message, which therefore counts two
			// staff.
			t.Mitarbeiter.Add(new clMitarbeiter { Personal = new clPersonal { Personal_id = 1 }, Status = 3, AnAbmeldungen = Stempel });
			t.Mitarbeiter.Add(new clMitarbeiter { Personal = null, Status = 1 });
			// Staff 2 is not stored locally; saving adds a Personal row with its name, which is
			// checked below.
			t.Mitarbeiter.Add(new clMitarbeiter { Personal = new clPersonal { Personal_id = 2, Bezeichnung = "Schmidt" }, Status = 2, AnAbmeldungen = "05.03.2024 08:00:00" });
			// Quantities are written in de-DE notation in the message, so 1.5 becomes "1,5" and
			// 2.25 becomes "2,25".
			t.ArtikelListe.Add(new clArtikel { Artikel_id = 11, Menge = 1.5, Mengeneinheit = "Stk", Nummer = "A-11", EAN = "4001234567890", Bezeichnung = "Schraube M6" });
			t.ArtikelAusDBgelesen = true;
			t.DienstleistungsListe.Add(new clDienstleistung { Dienstleistung_id = 21, Menge = 2.25, Mengeneinheit = "Std", Bezeichnung = "Reinigung", Text = "Fenster\ninnen" });
			t.DienstleistungsListe.Add(new clDienstleistung { Dienstleistung_id = 22, Menge = 1, Mengeneinheit = "psch", Bezeichnung = "Anfahrt" });
			t.DienstleistungAusDBgelesen = true;
			t.FotosBase64ImageListe.Add("QUJD");
			t.FotosAusDBgelesen = true;

			TerminAenderungenPruefenAsync(t).GetAwaiter().GetResult();

			Sendeprotokoll s = db.Table<Sendeprotokoll>().Single();
			Assert.Equal(("TerminAenderungen", 0), (s.Aktion, s.gesendet));
			// Daten holds one key=value pair per line, joined with \n. Line breaks inside texts
			// become <<RET>>, whether written as \r\n or \n. List fields are separated by |, and
			// the last field stays empty when Text is not set.
			Assert.Equal(string.Join("\n",
				"ablist_id=301", "tourenplan_id=3010", "status=3", "ananmeldungen=" + Stempel,
				"rueckwirkendgestartet=True", "rueckwirkendgestoppt=False", "kommentar=Zeile 1<<RET>>Zeile 2",
				"mitarbeiter_anzahl=2", "mitarbeiter_1=1|3|" + Stempel, "mitarbeiter_2=2|2|05.03.2024 08:00:00",
				"artikel_anzahl=1", "artikel_1=11|1,5|Stk|A-11|4001234567890|Schraube M6",
				"dienstleistungen_anzahl=2", "dienstleistung_1=21|2,25|Std|Reinigung|Fenster<<RET>>innen", "dienstleistung_2=22|1|psch|Anfahrt|",
				"fotos_anzahl=1", "foto_1=QUJD"), s.Daten);
			// Queuing also stored the appointment locally under t.Id.
			Assert.Equal(t.Id, Zeile(301, 3010).Id);
			Assert.Equal(new long[] { 1, 2 }, Mitarbeiter(301, 3010).Select(x => x.Personal_id));
			Assert.Equal("Schmidt", db.ExecuteScalar<string>("select Bezeichnung from Personal where Personal_id=2"));
			// The photo is stored in TerminFotos for the appointment, with Art=2.
			Assert.Equal("QUJD", db.ExecuteScalar<string>("select FotoAlsBase64 from TerminFotos where Ablist_id=301 and Art=2"));

			// Unchanged: nothing new queued. Changed again before sending: the waiting message is replaced.
			TerminAenderungenPruefenAsync(t).GetAwaiter().GetResult();
			Assert.Equal(s.Id, db.Table<Sendeprotokoll>().Single().Id);
			t.Kommentar = "anders";
			TerminAenderungenPruefenAsync(t).GetAwaiter().GetResult();
			// There is still a single row, since Single would throw otherwise, and it now carries
			// the new comment.
			Assert.Contains("\nkommentar=anders\n", db.Table<Sendeprotokoll>().Single().Daten);
		}

		/// <summary>
		/// Tourenplan_id defaults to 0, so "4/0" in the expected keys below means that no tour plan
		/// was given.
		/// </summary>
		static clTermin T(string datum, string uhrzeit, long ablist, long tourenplan = 0) =>
			new clTermin { Datum = Zeit(datum), Uhrzeit = uhrzeit, Ablist_id = ablist, Tourenplan_id = tourenplan };

		[Fact]
		public void TerminSortNachTagUhrzeitUndSchluessel()
		{
			var l = new List<clTermin>
			{
				T("06.03.2024 00:00:00", "07:00", 1),
				// The date may carry a time: only the day counts, then Uhrzeit.
				T("05.03.2024 10:00:00", "09:00", 2),
				T("05.03.2024 00:00:00", "10:30", 3),
				T("05.03.2024 00:00:00", null, 4),
				T("05.03.2024 00:00:00", "08:00", 6, 2),
				T("05.03.2024 00:00:00", "08:00", 6, 1),
				T("05.03.2024 00:00:00", "08:00", 5, 9),
			};
			// Every appointment on 5 March comes before the one on 6 March. Within the day, the
			// one with no Uhrzeit comes first, then the 08:00 appointments ordered by Ablist_id
			// and then Tourenplan_id (5/9, 6/1, 6/2), then 09:00 and 10:30. Appointment 2's date
			// time of 10:00 does not move it past 10:30.
			l.Sort(TerminSort);
			Assert.Equal(new[] { "4/0", "5/9", "6/1", "6/2", "2/0", "3/0", "1/0" }, l.Select(x => x.Ablist_id + "/" + x.Tourenplan_id));
		}

		/// <summary>
		/// The parameters describe the other appointment. Only the first row, with the same
		/// customer, site and staff six days ahead, is expected to count. Each of the other rows
		/// differs in one point: seven days ahead, another site, another customer, other staff, or
		/// a team set.
		/// </summary>
		[Theory]
		[InlineData(1, 2, "Müller", 0, 6, true)]
		[InlineData(1, 2, "Müller", 0, 7, false)]
		[InlineData(1, 3, "Müller", 0, 1, false)]
		[InlineData(9, 2, "Müller", 0, 1, false)]
		[InlineData(1, 2, "Schmidt", 0, 1, false)]
		[InlineData(1, 2, "Müller", 5, 1, false)]
		public void WeitereTermineAmSelbenOrtDurchDieSelben(long kunde, long objekt, string personal, long team, int tage, bool erwartet)
		{
			var t = new clTermin { Kunde_id = 1, Objekt_id = 2, Personal_bezeichnung = "Müller", Datum = DateTime.Now.Date };
			var anderer = new clTermin { Kunde_id = kunde, Objekt_id = objekt, Personal_bezeichnung = personal, Team_id = team, Team_bezeichnung = "Team Nord", Datum = DateTime.Now.Date.AddDays(tage) };
			// ListeTermine is static, and AppSitzung clears it for each test, so only these two
			// appointments are in it.
			ListeTermine.AddRange(new[] { t, anderer });

			// t is in the list as well, so the result depends only on the other appointment.
			Assert.Equal(erwartet, GibtEsMehrereTermineZumKundenObjekt(t));
		}
	}
}
