/*
 * Opens entries of the overview's menu through Menue, works the page that opens and then checks
 * two sides: rows on the server via erp and rows in the app's local SQLite database via app.Db.
 * Dates are computed relative to today with Tag for what is typed into date pickers and Iso for
 * what the server stores, so the same offset can be entered in one form and queried in the other.
 * Several tests switch the network off or change the server's password or dispose the server to
 * reach error dialogs, and must answer every dialog before continuing. All tests start with
 * Anmelden.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// The overview's menu against the ERP stand-in: remark, staff, on-call appointments, forward,
	/// release, leave, absence, sent log, push.
	/// </summary>
	public class MenueTests : ErpTest
	{
		/// <summary>
		/// Formats a day relative to today for date pickers, e.g. Tag(-1) gives yesterday as
		/// dd.MM.yyyy.
		/// </summary>
		static string Tag(int tage) => DateTime.Today.AddDays(tage).ToString("dd.MM.yyyy");

		/// <summary>
		/// Same day offset as Tag but in yyyy-MM-dd, the form that the server's von and bis columns
		/// are compared against.
		/// </summary>
		static string Iso(int tage) => DateTime.Today.AddDays(tage).ToString("yyyy-MM-dd");

		[Fact]
		public void BemerkungMitFotosKommtMitAnlagenBeimServerAn()
		{
			Anmelden();
			Menue("Bemerkung (Info/Foto) senden");
			// Sending with no text is refused before anything else is checked.
			Host.Tippen("senden_button_gruen.png");
			Assert.Equal("Bitte geben Sie einen Text ein.", Host.Dialog?.Text);
			Host.Antworten("OK");

			string bild = Bild("foto.png", SKColors.Orange);
			// One picture goes in through the camera and two through the gallery; after the bin
			// removes one, the checks below expect two attachments, both marked "Galerie".
			Host.Execute("camera " + bild);
			Host.Tippen("Kamera_weiss.png");
			Host.Execute("camera " + bild);
			Host.Execute("camera " + bild);
			Host.Tippen("gallerie_weiss.png");
			Host.Tippen("muelleimer.png");
			Host.Eingeben("edText", "Leiter im Keller defekt");
			// The switch is expected to arrive as rmstatus=1 on the server and rm=1 in the local
			// AppInfo row.
			Host.Tippen("swAntwort");
			Host.Tippen("senden_button_gruen.png");
			Assert.Equal("Die Daten wurden gesendet", Host.Dialog?.Titel);
			Host.Antworten("OK");

			Assert.IsType<PageTerminuebersicht>(Host.TopPage);
			Assert.Equal(1, erp.Zahl("select count(*) from perappinfo where personal_id=1 and kz=3 and text='Leiter im Keller defekt' and rmstatus=1"));
			// Each attachment's length must equal the image file's size, so the bytes arrive
			// unchanged.
			Assert.Equal(2, erp.Zahl("select count(*) from perappinfoanlagen a join perappinfo i on i.id=a.appinfo_id " +
				"where i.text='Leiter im Keller defekt' and length(a.anlage)=" + new FileInfo(bild).Length));
			Assert.Equal(1, app.Db.ExecuteScalar<int>("select count(*) from AppInfo where kz=3 and rm=1 and gesendet_kz=1"));
			Assert.Equal(new[] { "Galerie", "Galerie" }, app.Db.Query<AppInfoAnlagen>("select * from AppInfoAnlagen order by lfdnr").Select(a => a.ursprung));
		}

		[Fact]
		public void MitarbeiterUebersichtSuchtSortiertUndZeigtDetails()
		{
			Anmelden();
			Menue("Mitarbeiter");

			// The default order follows the name after the number, not the number itself.
			Assert.Equal(new[] { "103 | Anna Weber", "102 | Dr. Petra Schmidt", "101 | Hans Müller", "104 | Jürgen Özdemir" }, Zeilen().Select(z => z.Split('"')[1]));
			// This button sorts by staff number instead.
			Host.Tippen("suche_0-9_weiss.png");
			Assert.Equal(new[] { "101", "102", "103", "104" }, Zeilen().Select(z => z.Split('"')[1].Substring(0, 3)));
			// "öZD" matches one row regardless of case, including the umlaut.
			Host.Eingeben("sbSuche", "öZD");
			Assert.Single(Zeilen());
			Host.Tippen("Jürgen Özdemir");

			Assert.IsType<PagePersonaldetails>(Host.TopPage);
			Assert.Contains("\"0170 4444444\"", Host.Ausgabe);
		}

		[Fact]
		public void PersonalHinzufuegenZaehltUndSuchtAufDemServerOhneNetzLokalMitNummer()
		{
			Anmelden();
			Host.Tippen("Verkaufsraum");
			Host.Tippen("team_weiss.png");
			Host.Tippen("arbeitnehmer_neuanlage.png");

			// Four staff are active this month (the count is asked first), so the list comes without a search.
			Assert.Equal(4, Zeilen().Count);
			// The typed term only takes effect with the magnifier, which searches the server and
			// shows the salutation with the name.
			Host.Eingeben("sbSuche", "web");
			Host.Tippen("btnLupe");
			Assert.Equal(new[] { "row InfoListView \"103 | Frau Anna Weber\"" }, Zeilen());
			Host.Tippen("Anna Weber");
			Assert.IsType<PageWeitereMitarbeiter>(Host.TopPage);
			Assert.Contains("\"103 | Anna Weber\"", Host.Ausgabe);

			Host.Execute("net off");
			// Offline, the list is filled locally and still shows the staff number.
			Host.Tippen("arbeitnehmer_neuanlage.png");
			Assert.Contains("\"101 | Hans Müller\"", Zeilen().First(z => z.Contains("Hans Müller")));
		}

		[Fact]
		public void AbrufpositionenWerdenTermineUndKommenBeimNaechstenAbruf()
		{
			Anmelden();
			long vorher = erp.Zahl("select count(*) from aufablist where personal_id=1");
			Menue("Termine auf Abruf");
			// Two letters are too short for the server search and produce a dialog instead of
			// results.
			Host.Eingeben("sbServerSuche", "le");
			Host.Tippen("btnLupe");
			Assert.Equal("Suchbegriff zu kurz", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Eingeben("sbServerSuche", "leopold");
			Host.Tippen("btnLupe");
			// Two hits for the search; tapping the customer then lists its two positions, both of
			// which are chosen.
			Assert.Equal(2, Zeilen().Count);
			Host.Tippen("Müller Immobilien GmbH");

			Assert.Equal(2, Zeilen().Count);
			Host.Tippen("Winterdienst Gehwege");
			Host.Tippen("Glasreinigung Fensterfront");
			// The password was changed in the office: each refusal comes before the closing message.
			erp.Ausfuehren("update appbenutzer set passwort='neu' where benutzername='mueller'");
			Host.Tippen("imgSenden");
			Host.Antworten("Ja");
			Assert.Equal("Kein Login möglich!", Host.Dialog?.Titel);
			// Each refused login may raise its own dialog, so all are answered until none is left.
			while (Host.Dialog != null)
				Host.Antworten("OK");
			erp.Ausfuehren("update appbenutzer set passwort='geheim' where benutzername='mueller'");
			Host.Tippen("imgSenden");
			Host.Antworten("Ja");
			Assert.Equal("Termine angelegt", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Zurueck();
			RueckmeldungenBestaetigen();

			// Exactly two new appointments exist for staff 1, one of them for today with position
			// 4.
			Assert.Equal(vorher + 2, erp.Zahl("select count(*) from aufablist where personal_id=1"));
			Assert.Equal(1, erp.Zahl($"select count(*) from aufablist where personal_id=1 and position_id=4 and datum='{Iso(0)}'"));
			Assert.IsType<PageTerminuebersicht>(Host.TopPage);
			Assert.Contains("Winterdienst Gehwege", Host.Ausgabe);
		}

		[Fact]
		public void TermineAnEinTeamWeiterleitenEntferntSieLokal()
		{
			Anmelden();
			// Local count before forwarding, so the two removed appointments can be checked below.
			int termine = app.Db.ExecuteScalar<int>("select count(*) from Termin");
			Menue("Termine weiterleiten");
			Host.Tippen("Unterhaltsreinigung (3)");
			Host.Tippen("btnWeiterleiten");
			// Forwarding without a target is refused.
			Assert.Equal("Keine Auswahl!", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Tippen("suche.png");
			Assert.Contains(Zeilen(), z => z.Contains("Anna Weber"));
			Host.Tippen("Team Süd");
			Host.Tippen("Glasreinigung (4)");
			Host.Tippen("btnWeiterleiten");
			// The question counts the chosen appointments and names the chosen team.
			Assert.Equal("Möchten Sie die 2 Termine an Team Süd weiterleiten?", Host.Dialog?.Text);
			Host.Antworten("Ja");
			Host.Antworten("OK");
			RueckmeldungenBestaetigen();

			// On the server both appointments move to team 2 with no single staff member, and
			// staff 1 leaves their staff lists.
			Assert.Equal(2, erp.Zahl("select count(*) from aufablist where id in (3, 4) and personal_id=0 and team_id=2"));
			Assert.Equal(0, erp.Zahl("select count(*) from aufablistmitarbeiter where ablist_id in (3, 4) and personal_id=1"));
			Assert.Equal(termine - 2, app.Db.ExecuteScalar<int>("select count(*) from Termin"));
			Assert.Equal(0, app.Db.ExecuteScalar<int>("select count(*) from Termin where Ablist_id in (3, 4)"));
			Assert.Equal(0, app.Db.ExecuteScalar<int>("select count(*) from TerminMitarbeiter where Ablist_id in (3, 4)"));
			Assert.DoesNotContain("Verkaufsraum", Host.Ausgabe);
		}

		[Fact]
		public void TerminFreigebenEntferntNurIhnLokal()
		{
			Anmelden();
			Menue("Termine freigeben/zurückschicken");
			// Pressing the button with no appointment chosen is refused with this dialog.
			Host.Tippen("btnWeiterleiten");
			Assert.Equal("Kein Termin!", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Tippen("Unterhaltsreinigung (3)");
			Host.Tippen("btnWeiterleiten");
			Host.Antworten("Ja");
			Assert.Equal("freigegeben", Host.Dialog?.Titel);
			Host.Antworten("OK");
			RueckmeldungenBestaetigen();

			// Only appointment 3 is released and removed locally; appointment 4 stays in the app
			// and in the overview.
			Assert.Equal(1, erp.Zahl("select count(*) from aufablist where id=3 and personal_id=0 and freigegeben=1"));
			Assert.Equal(0, app.Db.ExecuteScalar<int>("select count(*) from Termin where Ablist_id=3"));
			Assert.Equal(1, app.Db.ExecuteScalar<int>("select count(*) from Termin where Ablist_id=4"));
			Assert.DoesNotContain("Verkaufsraum", Host.Ausgabe);
			Assert.Contains("Glasreinigung Fensterfront", Host.Ausgabe);
		}

		[Fact]
		public void UrlaubsantragZeigtAnspruchUndSendetVonBis()
		{
			Anmelden();
			Menue("Urlaubsantrag stellen");
			Assert.Contains("Resturlaub Vorjahr: 3,50", Host.Ausgabe);
			Assert.Contains("Urlaubsanspruch: 30,00", Host.Ausgabe);

			Host.Eingeben("dpVon", Tag(24));
			// An end date before the start date is refused.
			Host.Eingeben("dpBis", Tag(20));
			Host.Tippen("senden_button_gruen.png");
			Assert.Equal("von/bis Datum", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Eingeben("dpVon", Tag(20));
			Host.Eingeben("dpBis", Tag(24));
			Host.Eingeben("edText", "Familienfeier");
			Host.Tippen("senden_button_gruen.png");
			Host.Antworten("OK");

			Assert.Equal(1, erp.Zahl($"select count(*) from perappinfo where personal_id=1 and kz=1 and von='{Iso(20)}' and bis='{Iso(24)}' and text='Familienfeier' and rmstatus=1"));
			Assert.Equal(1, app.Db.ExecuteScalar<int>("select count(*) from AppInfo where kz=1 and gesendet_kz=1"));
		}

		[Fact]
		public void KrankmeldungMitFotosErstMitNetz()
		{
			Anmelden();
			Menue("Krankheit/Fehlzeit melden");
			Host.Eingeben("dpVon", Tag(-1));
			Host.Eingeben("dpBis", Tag(2));
			string bild = Bild("foto.png", SKColors.Orange);
			Host.Execute("camera " + bild);
			Host.Tippen("Kamera_weiss.png");
			Host.Execute("camera " + bild);
			Host.Tippen("gallerie_weiss.png");
			Host.Execute("net off");
			// Without a network the absence report is refused and stays unsent until the network
			// returns.
			Host.Tippen("senden_button_gruen.png");
			Assert.Equal("Keine Internetverbindung", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Execute("net on");
			Host.Tippen("senden_button_gruen.png");
			Host.Antworten("OK");

			// The server holds both pictures for the given period, and locally one report with two
			// attachments remains.
			Assert.Equal(2, erp.Zahl($"select count(*) from perappinfoanlagen a join perappinfo i on i.id=a.appinfo_id where i.kz=2 and i.von='{Iso(-1)}' and i.bis='{Iso(2)}'"));
			Assert.Equal(1, app.Db.ExecuteScalar<int>("select count(*) from AppInfo"));
			Assert.Equal(2, app.Db.ExecuteScalar<int>("select count(*) from AppInfoAnlagen"));
		}

		[Fact]
		public void ProtokollZeigtGesendetesUndNichtGesendetesNeuestesZuerst()
		{
			Anmelden();
			Menue("Bemerkung (Info/Foto) senden");
			Host.Eingeben("edText", "Schlüssel abgegeben");
			Host.Tippen("senden_button_gruen.png");
			Host.Antworten("OK");
			// With the server disposed, the next send fails at login, so that report stays marked
			// as unsent.
			erp.Server.Dispose();
			Menue("Krankheit/Fehlzeit melden");
			Host.Tippen("senden_button_gruen.png");
			Assert.Equal("Kein Login möglich!", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Zurueck();
			Menue("Protokoll Urlaub/Krank/Bemerkung");

			var zeilen = Zeilen();
			// The unsent report comes first because the newest entry is listed on top; with no
			// dates entered, its period is today to today.
			Assert.Equal(2, zeilen.Count);
			Assert.StartsWith($"row lvprotokoll \"Krank/Fehlzeitmeldung | {Tag(0)} - {Tag(0)} | Erfasst:", zeilen[0]);
			Assert.EndsWith("Status: nicht gesendet\"", zeilen[0]);
			Assert.StartsWith("row lvprotokoll \"Allgemeine Info | Schlüssel abgegeben | Erfasst:", zeilen[1]);
			Assert.EndsWith("Status: gesendet\"", zeilen[1]);
		}

		[Fact]
		public void PushLoestDenAbrufAusUndDieIdGehtMitDerAnmeldung()
		{
			Anmelden();
			// The device id is stored on the server with the login as push_user_id.
			Assert.Equal(Xamarin.Forms.DependencyService.Get<PlatformSpecificInterface>().GetDeviceId(), erp.Text("select push_user_id from appbenutzer where personal_id=1"));
			// Appointment 40 is put on the server directly, so only a fetch started by the push
			// can bring it to the app.
			erp.Ausfuehren("insert into aufablist (id, tourenplan_id, position_id, personal_id, datum, uhrzeit, stunden) values (40, 7, 6, 1, date('now', 'localtime'), '16:00', 4); " +
				"insert into aufablistmitarbeiter (ablist_id, personal_id) values (40, 1)");

			Host.Execute("push Neuer Termin");
			Assert.True(App.NeuePushNachrichten);
			// After this wait the push flag is reset, no notification is shown and the new
			// appointment appears in the overview.
			Host.Warten(TimeSpan.FromSeconds(11));

			Assert.False(App.NeuePushNachrichten);
			Assert.Equal(0, OneSignalSDK.Xamarin.OneSignal.Default.ShownNotifications);
			Assert.Contains("Grundreinigung Backstube", Host.Ausgabe);
		}
	}
}
