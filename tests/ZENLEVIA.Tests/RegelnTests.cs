/*
 * Checks the static helpers the jobs rely on, under the German culture that the constructor sets
 * before every test, so comma decimals and day-first dates apply throughout. The areas covered are
 * XML reading and request building, number, date and time conversion, the semicolon list of
 * sign-on and sign-off stamps, INI text lookup, metafile painting and hit testing, and the RSA and
 * Triple-DES round trips. Each test builds its own input and asserts on return values. The
 * metafile test reaches private methods and fields through reflection, so renaming those members
 * breaks it only at run time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using SkiaSharp;
using Xunit;

namespace ZENLEVIA.Tests
{
	/// <summary>
	/// The rules the jobs rest on, under the culture the app sets (de-DE): clXML, clFunktionen, clIni,
	/// clMetafile and clSenden's crypto.
	/// </summary>
	public class RegelnTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this runs before every test. Passing
		/// false ignores user overrides on the machine. The expected strings such as "1.234,50" are
		/// written for German separators and hold only under this culture.
		/// </summary>
		public RegelnTests()
		{
			CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE", false);
		}

		/// <summary>
		/// Parses with the invariant culture and a fixed day-first pattern, so the expected values
		/// do not depend on the culture under test. A text that does not fit the pattern throws
		/// FormatException.
		/// </summary>
		static DateTime Zeit(string s) => DateTime.ParseExact(s, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

		#region clXML

		[Fact]
		public void TabellenGangLiefertJedeZeileEinmalInReihenfolge()
		{
			// The input mixes a top-level Row, a Row nested in Info, an upper-case ROW and a last
			// Row. The expected 1, 2, 3 shows that the walk matches the name regardless of case
			// and stays among siblings, skipping the nested row.
			XmlDocument doc = clXML.GetXmlDokument(
				"<Antwort><Login><Result>true</Result></Login><Row><id>1</id></Row><Info><Row><id>9</id></Row></Info>" +
				"<ROW><id>2</id></ROW><Row><id>3</id></Row></Antwort>");

			var ids = new List<string>();
			// The loop is capped at five rows, so a TabelleNext that kept returning nodes would
			// fail the assertion instead of hanging the test.
			for (XmlNode n = clXML.TabelleOpen(doc, null, "Row"); n != null && ids.Count < 5; n = clXML.TabelleNext(doc, "Row", n))
				ids.Add(clXML.GetElementAlsString(doc, n, "id"));

			Assert.Equal(new[] { "1", "2", "3" }, ids);
			// Several names: the first child in document order that carries one of them.
			Assert.Equal("Login", clXML.TabelleOpen(doc, null, "Info;Login").Name);
			// Opened with a parent node, the walk looks only inside it. Info holds a single Row,
			// so the next call after it returns null.
			XmlNode info = clXML.TabelleOpen(doc, null, "Info");
			Assert.Equal("9", clXML.GetElementAlsString(doc, clXML.TabelleOpen(doc, info, "Row"), "id"));
			Assert.Null(clXML.TabelleNext(doc, "Row", clXML.TabelleOpen(doc, info, "Row")));
			// Unparseable text yields null rather than an exception.
			Assert.Null(clXML.GetXmlDokument("<kein xml"));
		}

		[Fact]
		public void FeldLesenNimmtDasErsteFeldMitInhalt()
		{
			// Two comment fields differ only in case, and the first is empty. The reads below get
			// the second one's text whichever spelling is asked for, so the first field with
			// content wins.
			XmlDocument doc = clXML.GetXmlDokument(
				"<A><Termin><Kommentar/><kommentar>zweiter</kommentar><Mitarbeiter><Personal_id>7</Personal_id><Status>1</Status></Mitarbeiter></Termin></A>");
			XmlNode t = clXML.TabelleOpen(doc, null, "Termin");

			Assert.Equal("zweiter", clXML.GetElementAlsString(doc, t, "Kommentar"));
			Assert.Equal("zweiter", clXML.GetFeld(doc, t, "KOMMENTAR"));
			// A field holding child elements yields 7, not the concatenated 71, so only its first
			// inner value is taken. An absent field reads as an empty string, not null.
			Assert.Equal("7", clXML.GetElementAlsString(doc, t, "Mitarbeiter"));
			Assert.Equal(string.Empty, clXML.GetElementAlsString(doc, t, "Fehlt"));
		}

		[Fact]
		public void AnfrageMitMehrerenToDosIstGueltigesXml()
		{
			// The search text carries &, < and >, which must be escaped in the request. Reading
			// the same string back checks that it survives the trip through XML.
			var werte = new Dictionary<string, string> { { "Suche", "Müller & Söhne <GmbH>" }, { "Anzahl", "2" } };
			// The request is built in three stages: open, one add per request, then close. The
			// text is only taken at close.
			XmlTextWriter tw = clXML.GetXmlStringOpen();
			clXML.GetXmlStringAddToDo(tw, "GetArtikel", werte);
			clXML.GetXmlStringAddToDo(tw, "GetDienstleistungen", null);
			string xml = clXML.GetXmlStringClose(tw);

			XmlDocument doc = clXML.GetXmlDokument(xml);
			Assert.NotNull(doc);
			Assert.Equal("PelveBex", doc.DocumentElement.Name);
			XmlNode a1 = clXML.TabelleOpen(doc, null, "Anforderung");
			XmlNode a2 = clXML.TabelleNext(doc, "Anforderung", a1);
			Assert.Null(clXML.TabelleNext(doc, "Anforderung", a2));
			Assert.Equal("GetArtikel", clXML.GetElementAlsString(doc, a1, "ToDo"));
			Assert.Equal("Müller & Söhne <GmbH>", clXML.GetElementAlsString(doc, a1, "Suche"));
			Assert.Equal("2", clXML.GetElementAlsString(doc, a1, "Anzahl"));
			Assert.Equal(new[] { "ToDo" }, a2.ChildNodes.Cast<XmlNode>().Select(x => x.Name));
			Assert.Equal("GetDienstleistungen", clXML.GetElementAlsString(doc, a2, "ToDo"));

			// The one-request form gives the same document as open/add/close with that request.
			XmlTextWriter tw2 = clXML.GetXmlStringOpen();
			clXML.GetXmlStringAddToDo(tw2, "GetArtikel", werte);
			Assert.Equal(clXML.GetXmlStringClose(tw2), clXML.GetXmlString("GetArtikel", werte));
		}

		#endregion

		#region clFunktionen

		[Fact]
		public void FarbeAusHexOderName()
		{
			// An eight-digit hex text is read as alpha, red, green and blue, and a non-hex text as
			// a known color name. ToArgb is compared because a named Color and one built from the
			// same numbers are not equal as Color values.
			Assert.Equal(System.Drawing.Color.FromArgb(0x12, 0x34, 0x56), clFunktionen.StringToColor("FF123456"));
			Assert.Equal(System.Drawing.Color.DarkBlue.ToArgb(), clFunktionen.StringToColor("DarkBlue").ToArgb());
		}

		/// <summary>
		/// With German separators, the dot groups thousands and the comma is the decimal point.
		/// Empty or non-numeric text gives 0 instead of throwing.
		/// </summary>
		[Theory]
		[InlineData("1.234,5", 1234.5)]
		[InlineData("", 0)]
		[InlineData("abc", 0)]
		public void StringToDoubleLiestDeutscheZahlen(string text, double erwartet)
		{
			Assert.Equal(erwartet, clFunktionen.StringToDouble(text));
		}

		/// <summary>
		/// Short input is completed and out-of-range parts are clamped: day 31 in April becomes 30,
		/// month 13 becomes 12 and day 0 becomes 1. Six digits are read as ddMMyy. A missing month
		/// and year come from today, and empty text gives DateTime.MinValue.
		/// </summary>
		[Theory]
		[InlineData("5.3.2024", "05.03.2024")]
		[InlineData("050324", "05.03.2024")]
		[InlineData("31.4.2024", "30.04.2024")]
		[InlineData("13.13.2024", "13.12.2024")]
		[InlineData("0.5.2024", "01.05.2024")]
		[InlineData("5.3", "05.03.JJJJ")]
		[InlineData("7", "07.MM.JJJJ")]
		[InlineData("", "01.01.0001")]
		public void StringToDateStringErgaenztUndPrueft(string eingabe, string erwartet)
		{
			// The placeholders are filled at run time because a partial date takes the current
			// month and year.
			erwartet = erwartet.Replace("JJJJ", DateTime.Now.Year.ToString("0000")).Replace("MM", DateTime.Now.Month.ToString("00"));
			Assert.Equal(erwartet, clFunktionen.StringToDateString(eingabe));
		}

		/// <summary>
		/// 31 February 2024 is clamped to 29 February, the leap day, and a date without a time
		/// reads as midnight.
		/// </summary>
		[Theory]
		[InlineData("05.03.2024 08:15:30", "05.03.2024 08:15:30")]
		[InlineData("31.02.2024", "29.02.2024 00:00:00")]
		[InlineData("", "01.01.0001 00:00:00")]
		public void StringToDateTimeLiestTagVorMonat(string eingabe, string erwartet)
		{
			Assert.Equal(Zeit(erwartet), clFunktionen.StringToDateTime(eingabe));
		}

		/// <summary>
		/// The first row passes the later time first and still gets a positive 8.75 (16:45 − 08:00
		/// = 8 h 45 min), so the result is the absolute span. The second row spans two days: 48 h +
		/// 1 h = 49.
		/// </summary>
		[Theory]
		[InlineData("05.03.2024 16:45:00", "05.03.2024 08:00:00", 8.75)]
		[InlineData("04.03.2024 08:00:00", "06.03.2024 09:00:00", 49)]
		public void ZeitDifferenzInStunden(string von, string bis, double erwartet)
		{
			Assert.Equal(erwartet, clFunktionen.ZeitDifferenzAlsDouble(Zeit(von), Zeit(bis), 2));
		}

		[Fact]
		public void ZeitDifferenzAusUhrzeiten()
		{
			Assert.Equal(8.75, clFunktionen.ZeitDifferenzAlsDouble("08:00", "16:45", 2));
			// The time of day replaces the time of the given moment while its date stays, and the
			// hour needs no leading zero.
			Assert.Equal(Zeit("05.03.2024 07:05:00"), clFunktionen.TimeStringToDateTime(Zeit("05.03.2024 12:00:00"), "7:05"));
		}

		/// <summary>
		/// Fractional hours become h:mm with minutes = fraction × 60, so 12.5 gives 12:30, and
		/// whole hours show no minutes. 1.999 h is 119.94 minutes, which rounds to two whole hours,
		/// so the result is 2 and not 1:60.
		/// </summary>
		[Theory]
		[InlineData(12.5, "12:30")]
		[InlineData(8, "8")]
		[InlineData(-1.5, "-1:30")]
		[InlineData(1.999, "2")]
		public void ZahlToUhrzeitInStundenUndMinuten(double zahl, string erwartet)
		{
			Assert.Equal(erwartet, clFunktionen.ZahlToUhrzeit(zahl));
		}

		/// <summary>
		/// The flags are, in order, thousands grouping, a plus sign on positive values and an empty
		/// text for zero. -1234.567 rounds to -1234,57, and 1234.4 with no decimals gives 1.234.
		/// </summary>
		[Theory]
		[InlineData(1234.5, 2, true, false, true, "1.234,50")]
		[InlineData(-1234.567, 2, false, true, false, "-1234,57")]
		[InlineData(5, 3, true, true, false, "+5,000")]
		[InlineData(1234.4, 0, false, false, false, "1.234")]
		[InlineData(0.004, 3, true, false, true, "")]
		public void AlsBetragMitDeutschenTrennzeichen(double d, int nachkomma, bool tausender, bool vorzeichen, bool nullLeer, string erwartet)
		{
			Assert.Equal(erwartet, clFunktionen.AlsBetrag(d, nachkomma, tausender, vorzeichen, nullLeer));
		}

		[Fact]
		public void AnAbmeldungenPaarweiseAlsArbeitszeit()
		{
			string s = string.Empty;
			// The five stamps form a pair 08:00 to 12:30 (4.5 h), a pair 13:00 to 01:15 the next
			// day across midnight (12.25 h), and a lone start at 02:00.
			foreach (string z in new[] { "05.03.2024 08:00:00", "05.03.2024 12:30:00", "05.03.2024 13:00:00", "06.03.2024 01:15:00", "06.03.2024 02:00:00" })
				s = clFunktionen.AddAnAbmeldung(s, Zeit(z));

			// Each stamp is appended in call order with a semicolon between stamps, seconds
			// included.
			Assert.Equal("05.03.2024 08:00:00;05.03.2024 12:30:00;05.03.2024 13:00:00;06.03.2024 01:15:00;06.03.2024 02:00:00", s);
			// The empty and unparseable parts after the valid stamps are skipped, so the list
			// still has five entries and writes back to the same text.
			List<DateTime> liste = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(s + ";;kurz");
			Assert.Equal(5, liste.Count);
			Assert.Equal(s, clFunktionen.GetAnAbmeldungenAlsString(liste));
			// 4.5 h + 12.25 h; the last stamp (started, not stopped) does not count.
			Assert.Equal(16.75, clFunktionen.GetAnAbmeldungenAlsArbeitszeit(s));
			// The latest stamp is found by value, not position; here it is the first of the two.
			Assert.Equal(Zeit("06.03.2024 02:00:00"), clFunktionen.GetLetztesDatumDerAnAbmeldungen("06.03.2024 02:00:00;05.03.2024 13:00:00"));
			// Empty text gives zero hours.
			Assert.Equal(0, clFunktionen.GetAnAbmeldungenAlsArbeitszeit(""));
		}

		#endregion

		#region clIni

		[Fact]
		public void IniTextNachGruppeBereichUndSchluessel()
		{
			// As PageAsFormular writes the form text (here with CR LF line ends).
			string ini = "[Allgemein]\r\nAnzahl=2\r\n[Metafile1]\r\nInhaltAlsBase64=QQ==\r\n[Metafile10]\r\nInhaltAlsBase64=Qg==\r\n\r\n" +
				"{Kopf}\r\n[Allgemein]\r\nAnzahl=3\r\nText=a<<RET>>b\r\n";
			// Each [section] becomes an entry, and a {group} line sets the group for the sections
			// after it. Sections before any group get an empty group.
			List<clIni.clIniString> l = clIni.GetIniStringListe(ini);

			Assert.Equal(new[] { "/Allgemein", "/Metafile1", "/Metafile10", "Kopf/Allgemein" }, l.Select(x => x.Gruppe + "/" + x.Bereich));
			Assert.Equal(2, clIni.IntAusIniString(l, "Anzahl", string.Empty, "Allgemein"));
			// Group and section names match with or without their braces and brackets.
			Assert.Equal(3, clIni.IntAusIniString(l, "Anzahl", "{Kopf}", "[Allgemein]"));
			Assert.Equal("QQ==", clIni.StringAusIniString(l, "InhaltAlsBase64", string.Empty, "Metafile1"));
			// Section names match regardless of case, and Metafile1 does not find Metafile10's
			// value, so whole names are compared, not prefixes.
			Assert.Equal("Qg==", clIni.StringAusIniString(l, "InhaltAlsBase64", string.Empty, "metafile10"));
			// <<RET>> in a value becomes Environment.NewLine. Asked with an empty section name,
			// the key is still found in the Kopf group.
			Assert.Equal("a" + Environment.NewLine + "b", clIni.StringAusIniString(l, "Text", "Kopf", string.Empty));
			// Keys must match in full, so Anz does not find Anzahl.
			Assert.Equal(string.Empty, clIni.StringAusIniString(l, "Anz", string.Empty, string.Empty));
			// A key missing from the section reads as 0.
			Assert.Equal(0, clIni.IntAusIniString(l, "Anzahl", string.Empty, "Metafile1"));
		}

		#endregion

		#region clMetafile

		/// <summary>
		/// Fonts, string formats and pens are numbered definitions that later drawing sections
		/// reference by number (Ft=1, Sf=1, Pen=2). Markierung sections define tappable areas whose
		/// IdDaten points at a DrawString by its Id. Coordinates are millimetres, which the checks
		/// convert with MMToPixel, and BILD is replaced at run time with an encoded image.
		/// </summary>
		const string Metafile =
			"[Ft1]\nFont.Name=Arial\nFont.Size=4\n[Sf1]\nStringFormat.Alignment=Near\n[Pen2]\nPen.Color=Black\nPen.Width=1\n" +
			"[FillRectangle]\nBrush=FF00FF00\nRectangle=10;10;20;10\n" +
			"[DrawLine]\nPen=2\nPoint1=10;40\nPoint2=50;40\n" +
			"[DrawString]\nId=Bemerkung\nText=Zeile 1<<RET>>Zeile 2\nFt=1\nSf=1\nBrush=Black\nRectangle=10;50;80;10\n" +
			"[DrawString]\nId=Bemerkung_2\nText=\nFt=1\nBrush=Black\nPoint=10;70\n" +
			"[Sf2]\nStringFormat.Alignment=Center\nStringFormat.LineAlignment=Center\n[Sf3]\nStringFormat.FormatFlags=DirectionVertical\nStringFormat.Alignment=Center\n" +
			"[DrawString]\nText=Mitte<<RET>>zweite Zeile\nFt=1\nSf=2\nRectangle=10;80;80;20\n[DrawString]\nText=Senkrecht und viel zu lang\nSf=3\nRectangle=10;110;5;20\n" +
			"[DrawRectangle]\nPen=2\nRectangle=60;30;20;5\n[DrawImage]\nImage=BILD\nRectangle=60;5;20;20\n" +
			"[Markierung1]\nIdKey=Texteingabe\nIdDaten=Id=Bemerkung\nRectangle=10;50;80;10\n" +
			"[Markierung2]\nIdKey=Checkbox\nIdDaten=Id=Bemerkung_2\nRectangle=10;70;6;6\n";

		/// <summary>
		/// Invokes a private instance method by name, so a rename or signature change shows up only
		/// when the test runs.
		/// </summary>
		static object Aufruf(clMetafile mf, string methode, object arg) =>
			typeof(clMetafile).GetMethod(methode, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mf, new[] { arg });

		/// <summary>
		/// Reads a private instance field as a string. A null object gives null, so a missed mark
		/// fails the following assertion instead of throwing here.
		/// </summary>
		static string Feld(object o, string name) =>
			o?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o) as string;

		[Fact]
		public void MetafileWirdGelesenGezeichnetUndMarkierungenGetroffen()
		{
			// Converts millimetres with the app's own scale, so the pixel checks follow it.
			int P(float mm) => clFunktionen.MMToPixel(mm);
			string png;
			// A 2×2 red bitmap, encoded as PNG and then base64, fills the DrawImage section. The
			// check inside its 20 mm box expects red.
			using (var rot = new SKBitmap(2, 2))
			{
				rot.Erase(SKColors.Red);
				png = Convert.ToBase64String(rot.Encode(SKEncodedImageFormat.Png, 100).ToArray());
			}
			string text = Metafile.Replace("BILD", png);
			var mf = new clMetafile();
			// Passing true keeps the Markierung sections; the later call with false drops them.
			mf.FromString(text, true);
			// The offset moves everything drawn, so each pixel check adds 5 to x and 7 to y.
			var versatz = new SKPoint(5, 7);

			using (var bild = new SKBitmap(1000, 1400))
			using (var canvas = new SKCanvas(bild))
			{
				canvas.Clear(SKColors.White);
				mf.Paint(canvas, versatz);
				// In millimetres, the checks look inside the green rectangle (x 10–30, y 10–20)
				// and just below it, on the line at y 40 and past its end at x 60, and on the top
				// edge of the outline at y 30 with its inside at 32.
				Assert.Equal(new SKColor(0, 255, 0), bild.GetPixel(P(20) + 5, P(15) + 7));
				Assert.Equal(SKColors.White, bild.GetPixel(P(20) + 5, P(22) + 7));
				Assert.Equal(SKColors.Black, bild.GetPixel(P(30) + 5, P(40) + 7));
				Assert.Equal(SKColors.White, bild.GetPixel(P(60) + 5, P(40) + 7));
				Assert.Equal(SKColors.Black, bild.GetPixel(P(70) + 5, P(30) + 7));
				Assert.Equal(SKColors.White, bild.GetPixel(P(70) + 5, P(32) + 7));
				Assert.Equal(SKColors.Red, bild.GetPixel(P(70) + 5, P(15) + 7));
				// The frame of the first mark, drawn at the same offset.
				Assert.Equal(SKColors.Blue, bild.GetPixel(P(70) + 5, P(50) + 7));
			}

			// A tap in view coordinates hits the mark under it; the mark leads to its entry.
			object m = Aufruf(mf, "GetMarkierung", new SKPoint(P(80) + 5, P(55) + 7));
			Assert.Equal("Texteingabe", Feld(m, "IdKey"));
			Assert.Equal("Zeile 1" + Environment.NewLine + "Zeile 2", Feld(Aufruf(mf, "GetEintragZurEingabe", Feld(m, "IdDaten")), "Text"));
			// Near the lower right corner: a hit only once the offset is taken off.
			object m2 = Aufruf(mf, "GetMarkierung", new SKPoint(P(16) + 3, P(76) + 5));
			// Taking the offset off gives P(16)−2 and P(76)−2, just inside the mark that spans
			// 10–16 by 70–76 mm.
			Assert.Equal("Checkbox", Feld(m2, "IdKey"));
			Assert.Equal(string.Empty, Feld(Aufruf(mf, "GetEintragZurEingabe", Feld(m2, "IdDaten")), "Text"));
			// No mark covers this point, so the lookup gives null.
			Assert.Null(Aufruf(mf, "GetMarkierung", new SKPoint(P(80), P(65))));

			// Read again without marks: nothing to hit, no frames.
			mf.FromString(text, false);
			Assert.Null(Aufruf(mf, "GetMarkierung", new SKPoint(P(80) + 5, P(55) + 7)));
			using (var bild = new SKBitmap(1000, 1400))
			using (var canvas = new SKCanvas(bild))
			{
				canvas.Clear(SKColors.White);
				mf.Paint(canvas, SKPoint.Empty);
				// Without marks, no blue frame is drawn where the first mark's frame was.
				Assert.Equal(SKColors.White, bild.GetPixel(P(70), P(50)));
			}
		}

		#endregion

		#region clSenden

		[Fact]
		public void RsaMitOaepWieDerServer()
		{
			// ExportCspBlob(false) hands over only the public key, for encryption; true includes
			// the private key, for decryption.
			using (var rsa = new RSACryptoServiceProvider(1024))
			{
				byte[] verschluesselt = clSenden.RSAEncrypt("Schlüssel", 1024, rsa.ExportCspBlob(false));
				// Decrypting with OAEP SHA-1 here shows that RSAEncrypt uses that padding and
				// UTF-8 text.
				Assert.Equal(Encoding.UTF8.GetBytes("Schlüssel"), rsa.Decrypt(verschluesselt, RSAEncryptionPadding.OaepSHA1));

				byte[] desKey = RandomNumberGenerator.GetBytes(24);
				// A 24-byte Triple-DES key, encrypted as the server would send it, must come back
				// unchanged.
				byte[] vomServer = rsa.Encrypt(desKey, RSAEncryptionPadding.OaepSHA1);
				Assert.Equal(desKey, clSenden.RSADecrypt(vomServer, 1024, rsa.ExportCspBlob(true)));
			}
		}

		[Fact]
		public void TripleDesRundlaufUndCbcPkcs7WieDerServer()
		{
			// Umlauts, an en dash and the euro sign make a wrong text encoding show up in the
			// round trip.
			const string text = "<PelveBex><ToDo>Grüße aus Köln – äöüß €</ToDo></PelveBex>";
			// Triple DES takes a 24-byte key and an 8-byte IV.
			byte[] key = RandomNumberGenerator.GetBytes(24), iv = RandomNumberGenerator.GetBytes(8);
			byte[] verschluesselt = clSenden.DESEncrypt(text, key, iv);

			Assert.Equal(text, clSenden.DESDecrypt(verschluesselt, key, iv));
			using (TripleDES des = TripleDES.Create())
			{
				des.Key = key;
				// Decrypting with the framework's CBC and PKCS7 confirms the mode and padding
				// DESEncrypt uses, and the next line confirms that DESDecrypt reads the same.
				Assert.Equal(Encoding.UTF8.GetBytes(text), des.DecryptCbc(verschluesselt, iv, PaddingMode.PKCS7));
				Assert.Equal(text, clSenden.DESDecrypt(des.EncryptCbc(Encoding.UTF8.GetBytes(text), iv, PaddingMode.PKCS7), key, iv));
			}
		}

		#endregion
	}
}
