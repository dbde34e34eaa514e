/*
 * Drives the app through Host the way a user would, by tapping controls found by name or image
 * file, typing into fields and answering dialogs, then checks the screen text in Host.Ausgabe and
 * the server tables through SQL on erp. Markierung, Unterschreiben, ArtikelErfassen and
 * DienstleistungErfassen bundle gesture sequences that several tests repeat, and each assumes a
 * particular page is on top when it is called. Every test logs in with Anmelden first, and the
 * order of steps inside a test matters because each dialog must be answered before the next tap
 * reaches the page.
 */
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using ZENLEVIA.Controls;
using ZXing;

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// Work sheets against the ERP stand-in: online sheet, offline sheet, e-mail, take over
	/// an archived sheet, Leistungsverzeichnis.
	/// </summary>
	public class ArbeitsscheinTests : ErpTest
	{
		/// <summary>A tap on the sheet at a point in millimetres; the view is zoomed out (0.6) and not moved.</summary>
		void Markierung(float x, float y)
			=> Host.Execute($"{Host.Nummer("canvasView")} {(int)(clFunktionen.MMToPixel(x) * 0.6)} {(int)(clFunktionen.MMToPixel(y) * 0.6)}");

		/// <summary>
		/// Checks that the signature page is on top, sends one stroke to canvasView as four points
		/// in the same number form Markierung uses for a single tap, then saves.
		/// </summary>
		void Unterschreiben()
		{
			Assert.IsType<PageUnterschrift>(Host.TopPage);
			Host.Execute($"{Host.Nummer("canvasView")} 100 400 300 250 500 450 700 300");
			Host.Tippen("Speichern");
		}

		/// <summary>
		/// Searches articles on the server with the typed term, picks the hit by its visible text
		/// and enters the quantity in German notation, so "2,5" later prints as "2,50" on the
		/// sheet.
		/// </summary>
		void ArtikelErfassen(string suche, string artikel, string menge)
		{
			Host.Tippen("Plus.png");
			Host.Eingeben("sbServerSuche", suche);
			Host.Tippen("btnLupe");
			Host.Tippen(artikel);
			Host.Eingeben("enMenge", menge);
			Host.Tippen("btnUebernehmen");
		}

		void DienstleistungErfassen(string dienstleistung, string text, string menge)
		{
			// Executes the last entry that shows Plus.png rather than the first one, so it reaches
			// a different add button than the one ArtikelErfassen taps.
			Host.Execute(Host.Eintraege.Last(e => e.Text.Contains("Plus.png")).Nummer.ToString());
			Host.Tippen("suche.png");
			Host.Tippen(dienstleistung);
			Host.Eingeben("enText", text);
			Host.Eingeben("enMenge", menge);
			Host.Tippen("btnUebernehmen");
		}

		[Fact]
		public void ArbeitsscheinAusfuellenUnterschreibenUndSenden()
		{
			Anmelden();
			Host.Tippen("Wohnanlage Schwabing");
			Host.Tippen("Images.Aufnahme_weiss.png");
			UeberZehnStunden();
			// Stopping before any work sheet exists raises this dialog; the articles added after
			// it are the ones expected on page one of the archive.
			Assert.Equal("Arbeitsschein fehlt", Host.Dialog?.Titel);
			Host.Antworten("OK");
			ArtikelErfassen("reiniger", "Allzweckreiniger", "2,5");
			ArtikelErfassen("tuch", "Mikrofasertuch", "4");

			Host.Tippen("bearbeiten_stiftpapier_weiss.png");
			Host.Tippen("btnLupe");
			Host.Tippen("\"Arbeitsschein\"");
			// The chosen template has two pages; the arrow moves to page two, where the marks, the
			// comment and the signature are placed.
			Assert.Contains("\"1 / 2\"", Host.Ausgabe);
			Host.Tippen("pfeil_blau_rechts.png");
			Host.Tippen("aktualisieren.png");
			Markierung(100, 120);
			// Saving without a signature is refused, and after OK the signature page must be on
			// top, because Unterschreiben asserts exactly that.
			Host.Tippen("Speichern");
			Assert.Equal("Es wurde noch keine Unterschrift erfasst.", Host.Dialog?.Text);
			Host.Antworten("OK");
			Unterschreiben();
			Markierung(100, 70);
			// This text is expected on page two under Id=Anmerkung_Kunde.
			Host.Eingeben("edText", "Treppenhaus sauber");
			Host.Tippen("btnSpeichern");
			Markierung(18, 91);
			// Bild writes a test image and "camera" hands it to the next camera use, so tapping
			// imgKamera takes exactly that file.
			Host.Execute("camera " + Bild("foto.png", SKColors.Orange));
			Host.Tippen("imgKamera");
			// All photos deleted, then a new one taken on the same page.
			Host.Tippen("imgLoeschen");
			Host.Antworten("Ja");
			// Only this second photo survives, which is why a single anm_art=2 photo is expected
			// below.
			Host.Execute("camera " + Bild("foto.png", SKColors.Orange));
			Host.Tippen("imgKamera");
			Host.Tippen("btnSpeichern");
			Assert.Equal("E-Mail", Host.Dialog?.Titel);
			Host.Antworten("Nein");

			Assert.IsType<PageTermin>(Host.TopPage);
			Assert.Contains("Es gibt einen Arbeitsschein/Unterschrift.", Host.Ausgabe);
			var seiten = erp.Texte("select s.metafile from dlgarchivseiten s join dlgarchiv a on a.id=s.archiv_id where a.ablist_id=2 order by s.seite");
			Assert.Equal(2, seiten.Count);
			// Each article line holds quantity, unit, two numbers joined by a slash and the name,
			// with <<RET>> between lines.
			Assert.Contains("Text=2,50 Liter 1001/4006381333931 Allzweckreiniger 1 l<<RET>>4,00 Stück 1005/4260123456788 Mikrofasertuch blau", seiten[0]);
			Assert.Contains("Id=Anmerkung_Kunde\nText=Treppenhaus sauber\n", seiten[1]);
			Assert.Contains("Id=Arbeiten_erledigt\nText=X\n", seiten[1]);
			// "iVBOR" is how a base64-encoded PNG begins, so the signature is stored as an
			// embedded PNG.
			Assert.Contains("Id=Unterschrift_Kunde\nImage=iVBOR", seiten[1]);
			Assert.Equal(1, erp.Zahl("select count(*) from mabfotos where aufablist_id=2 and anm_art=3 and unterschrift=1"));
			Assert.Equal(1, erp.Zahl("select count(*) from mabfotos where aufablist_id=2 and anm_art=2"));
			// Status 3 is the stopped state that the stop through UeberZehnStunden leaves on
			// appointment 2.
			Assert.Equal(3, erp.Zahl("select status from aufablist where id=2"));
		}

		[Fact]
		public void OfflineArbeitsscheinWartetOhneNetzUndGehtMitDenOffenenDaten()
		{
			Anmelden();
			Host.Tippen("Wohnanlage Schwabing");
			ArtikelErfassen("glas", "Glasreiniger", "2");
			DienstleistungErfassen("Entsorgung Sperrmüll", "Hinterhof", "2");
			// With the network off, the work-sheet icon shows a dialog, and after OK the offline
			// form opens instead of the online template.
			Host.Execute("net off");
			Host.Tippen("bearbeiten_stiftpapier_weiss.png");
			Host.Antworten("OK");

			Assert.IsType<PageOfflineFormular>(Host.TopPage);
			Assert.Contains("row lvDienstleistungen \"2 | Stück | Entsorgung Sperrmüll | Hinterhof\"", Host.Ausgabe);
			Assert.Contains("row lvMitarbeiter \"101 | Hans Müller\"", Host.Ausgabe);
			Assert.Contains("row lvArtikel \"2 | Liter | Glasreiniger Konzentrat 1 l | 1002/4012345678901\"", Host.Ausgabe);
			Host.Tippen("imgUnterschrift");
			Unterschreiben();
			Host.Tippen("imgSenden");
			Host.Antworten("JA");
			// Sending without a network is refused, so nothing reaches the server yet, as the
			// count of zero below confirms.
			Assert.Contains("keine Internetverbindung", Host.Dialog?.Text);
			Host.Antworten("OK");
			Host.Execute("back");
			Host.Tippen("Images.Aufnahme_weiss.png");
			UeberZehnStunden();
			Host.Execute("back");
			Assert.Equal(0, erp.Zahl("select count(*) from offlinearbeitsscheine"));

			Host.Execute("net on");
			// Once the network is back, this button sends the queued sheet together with its
			// articles, service, staff status and signature.
			Host.Tippen("btnOffeneDatenSenden");
			Host.Antworten("JA");
			Assert.Equal("Die Übermittlung war erfolgreich.", Host.Dialog?.Text);
			Host.Antworten("OK");

			Assert.Equal(1, erp.Zahl("select count(*) from offlinearbeitsscheine where ablist_id=2 and status=3 and unterschrift like 'iVBOR%'"));
			Assert.Equal(1, erp.Zahl("select count(*) from aufablist where id=2 and offlineversendet=1 and offlineunterschrieben=1"));
			Assert.Equal(1, erp.Zahl("select count(*) from aufablistmitarbeiter where ablist_id=2 and status=3"));
			Assert.Equal(1, erp.Zahl("select count(*) from aufablistartikel where ablist_id=2 and artikel_id=2 and menge=2"));
			Assert.Equal(1, erp.Zahl("select count(*) from aufablistdienstleistungen where ablist_id=2 and dienstleistung_id=3 and text='Hinterhof'"));
			Assert.Equal(1, erp.Zahl("select count(*) from dlgarchiv where ablist_id=2"));
		}

		[Fact]
		public void ArbeitsscheinPerEMailAnZweiAdressenOhneAbsenderkontoAus()
		{
			Anmelden();
			Host.Tippen("Unterhaltsreinigung Büroflächen");
			Host.Tippen("bearbeiten_stiftpapier_weiss.png");
			Host.Tippen("btnLupe");
			Host.Tippen("Kurzbericht");
			Host.Tippen("btnSpeichern");
			Host.Antworten("Nein");
			// The first "+" belongs to the e-mail addresses (the articles' comes further down).
			Host.Tippen("Plus.png");
			// An empty address list is saved first so that forwarding fails with "Keine e-Mail
			// Adresse".
			Host.Eingeben("edText", "");
			Host.Tippen("btnSpeichern");
			Host.Tippen("weiterleitenMail_weiss.png");
			Assert.Equal("Keine e-Mail Adresse", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Tippen("Plus.png");
			// Two addresses separated by blank lines and padded with spaces; the mail row below
			// expects them trimmed, the empty lines dropped and the rest joined with ';'.
			Host.Eingeben("edText", "buero@mueller-immobilien.example\n\n hausmeister@mueller-immobilien.example ");
			Host.Tippen("btnSpeichern");
			Host.Tippen("weiterleitenMail_weiss.png");
			Assert.Equal("Die E-Mail wurde versendet.", Host.Dialog?.Text);
			Host.Antworten("OK");
			Assert.Equal(new[] { "buero@mueller-immobilien.example;hausmeister@mueller-immobilien.example|Arbeitsschein 100002" },
				erp.Texte("select empfaenger || '|' || betreff from mailausgang where ablist_id=1 and absender='arbeitsschein@sauber-co.example'"));

			// With the sender address cleared on the server, the app only notices after a new
			// login, hence the two back steps and the login before reopening.
			erp.Ausfuehren("update onlineeinstellungen set absender_email=null");
			Host.Execute("back");
			Host.Execute("back");
			Host.Tippen("Login_weiss.png");
			RueckmeldungenBestaetigen();
			Host.Tippen("Unterhaltsreinigung Büroflächen");
			Assert.Contains("Es wurde in der Zentrale kein Absenderkonto eingetragen!", Host.Ausgabe);
			Assert.Null(Host.Suchen("weiterleitenMail_weiss.png"));
		}

		[Fact]
		public void ArbeitsscheinPerQrCodeUebernehmenBringtDenTerminMit()
		{
			Anmelden();
			Menue("Arbeitsschein übernehmen");
			Host.Eingeben("enAsNummer", "999999");
			Host.Tippen("btnLupe");
			// An unknown number finds no pages ("0 / 0"), and taking it over is refused.
			Assert.Contains("\"0 / 0\"", Host.Ausgabe);
			Host.Tippen("btnUebernehmen");
			Assert.Equal("nicht übernommen", Host.Dialog?.Titel);
			Host.Antworten("OK");

			Host.Tippen("btnNeu");
			Host.Tippen("QR_weiss.png");
			// Code renders a QR code for number 100001, and "scan" feeds it to the scanner opened
			// by the QR button.
			Host.Execute("scan " + Code(BarcodeFormat.QR_CODE, "100001", 200, 200));
			Assert.IsType<PageArbeitsscheinUebernehmen>(Host.TopPage);
			Assert.Contains("\"1 / 2\"", Host.Ausgabe);
			Assert.Contains("Text=Arbeitsschein 100001", Host.TopPage.FindByName<ViewMetafile>("mfViewer").MetafilesAsString[0]);
			Host.Tippen("btnUebernehmen");
			Assert.Equal("Arbeitsschein übernommen", Host.Dialog?.Titel);
			Host.Antworten("OK");
			Host.Execute("back");
			RueckmeldungenBestaetigen();
			Host.Tippen("imgKalenderWoche");

			// After the takeover, appointment 12 belongs to staff 1 both in aufablist and in its
			// staff list, and it shows in the week calendar.
			Assert.Equal(1, erp.Zahl("select count(*) from aufablist a join aufablistmitarbeiter m on m.ablist_id=a.id where a.id=12 and a.personal_id=1 and m.personal_id=1"));
			Assert.Contains("Grundreinigung Backstube", Host.Ausgabe);
		}

		[Fact]
		public void LeistungsverzeichnisZeigtDieListenDesObjekts()
		{
			Anmelden();
			Host.Tippen("Unterhaltsreinigung Büroflächen");
			Menue("Leistungsverzeichnis");

			Assert.Contains("row lvListe \"Unterhaltsreinigung\"", Host.Ausgabe);
			// The search matches the object's name, so the list stays.
			Host.Eingeben("Suche...", "Büroflächen");
			Assert.Contains("row lvListe \"Unterhaltsreinigung\"", Host.Ausgabe);
			Assert.DoesNotContain("\"Sanitärreinigung\"", Host.Ausgabe);
			// The Leistungsverzeichnis's name is searched too.
			Host.Eingeben("Suche...", "Leopold");
			Assert.Contains("\"Sanitärreinigung\"", Host.Ausgabe);
			// "wc" matches only the other list, so Unterhaltsreinigung disappears.
			Host.Eingeben("Suche...", "wc");
			Assert.DoesNotContain("\"Unterhaltsreinigung\"", Host.Ausgabe);
			Host.Tippen("TN.png");
			Assert.IsType<PageLvAnzeige>(Host.TopPage);
			// The shown list renders as exactly one metafile page, and Single fails otherwise.
			string seite = Host.TopPage.FindByName<ViewMetafile>("mfViewer").MetafilesAsString.Single();
			Assert.Contains("Text=Tätigkeitsnachweis (TN)", seite);
			Assert.Contains("Text=Verbrauchsmaterial auffüllen: täglich", seite);
		}
	}
}
