// Stand-in for the ERP server: one decrypted request (<PelveBex> with one <Anforderung> per ToDo). Checks
// Personal_Login, then answers every other ToDo with one table element in the same order.
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace ErpServer;

internal sealed class Anfrage(Db db, XDocument dokument)
{
	Dictionary<string, string> parameter;
	internal long PersonalId, FirmaId;
	string appName, firmaName, geraeteId;

	/// <summary>A parameter of the current Anforderung ("" when missing).</summary>
	internal string P(string name) => parameter.TryGetValue(name, out var v) ? v : "";

	/// <summary>The answer table's name: the Info parameter, else the ToDo.</summary>
	internal string Info(string todo) => XmlConvert.EncodeLocalName(P("Info") != "" ? P("Info") : todo);

	static XElement E(string name, object wert) => new(name, wert ?? "");

	internal string Beantworten()
	{
		var anforderungen = dokument.Root.Elements().Where(e => e.Name.LocalName.Equals("Anforderung", StringComparison.OrdinalIgnoreCase))
			.Select(e =>
			{
				var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (var k in e.Elements())
					d.TryAdd(k.Name.LocalName, k.Value);
				return d;
			}).ToList();
		var login = anforderungen.FirstOrDefault(a => a.GetValueOrDefault("ToDo") == "Personal_Login");
		var antwort = new XElement("PelveBex", Anmelden(login));
		if (PersonalId == 0)
			return Text(antwort);
		foreach (var a in anforderungen.Where(a => a != login))
		{
			parameter = a;
			string todo = P("ToDo");
			if (ErpServerHost.Protokollieren)
				Console.WriteLine($"{DateTime.Now:HH:mm:ss} {P("Info")} {todo} (Personal {PersonalId})".Replace("  ", " "));
			try
			{
				antwort.Add(Ausfuehren(todo));
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine($"{todo}: {ex}");
				antwort.Add(new XElement(XmlConvert.EncodeLocalName(todo == "" ? "Fehler" : todo), E("Result", "false"), E("result", "false"), E("resulttext", ex.Message)));
			}
		}
		return Text(antwort);
	}

	internal static string Text(XElement wurzel) => "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + wurzel.ToString(SaveOptions.DisableFormatting);

	object Ausfuehren(string todo) => todo switch
	{
		"GetDbMultiSelect" => DbSelect(false),
		"GetDbSingleSelect" => DbSelect(true),
		"GetDbCount" => DbCount(),
		"SetDbNonQuery" => DbNonQuery(),
		"GetUrlaubsanspruch" => Urlaubsanspruch(),
		"GetIstAbsenderkontoInOnlineEinstellungenVorhanden" => new XElement(todo,
			E("result", !string.IsNullOrWhiteSpace(db.Wert("select absender_email from onlineeinstellungen where schluessel=@p0", P("EinstellungSchluessel")) as string) ? "true" : "false")),
		"GetImageAnsicht" => ImageAnsicht(),
		"GetArbeitsscheintermine" => Termine.Arbeitsscheintermine(db, this).ToList(),
		"GetAuftragstermine" => Termine.Auftragstermine(db, this),
		"GetDokumentMetafiles" => DokumentMetafiles(),
		"GetMetafileAusArchiv" => MetafileAusArchiv(),
		"GetLeistungsverzeichnis" => Leistungsverzeichnis(),
		"SetAppInfo" => AppInfo(),
		"SetArbeitszeiten" => Arbeitszeiten(),
		"SetDatenAusZENLEVIA" => DatenAusZenlevia(),
		_ => new XElement(XmlConvert.EncodeLocalName(todo == "" ? "Fehler" : todo), E("Result", "false"), E("ERROR", "Unbekannte Anforderung " + todo)),
	};

	#region Personal_Login
	XElement Anmelden(Dictionary<string, string> login)
	{
		parameter = login ?? new Dictionary<string, string>();
		var b = db.Zeilen("select b.id, b.passwort, b.personal_id, b.app_arbeitszeit, k.firma_id, p.anzeigename, f.bezeichnung, f.latitude, f.longitude, f.logo " +
			"from appbenutzer b join personalstamm k on k.id=b.personal_id join gempersonen p on p.id=k.person_id join firma f on f.id=k.firma_id " +
			"where upper(b.benutzername)=upper(@p0) and k.dsstat=0", P("Benutzername").Trim()).FirstOrDefault();
		if (login == null || b == null || P("Passwort") == "" || b.S("passwort") != P("Passwort"))
			return new XElement("Login", E("Result", "false"), E("ERROR", login == null
				? "Es wurden keine Anmeldedaten übermittelt."
				: "Der Benutzername oder das Passwort ist falsch. Prüfen Sie Ihre Eingaben und versuchen es erneut."));
		PersonalId = b.L("personal_id");
		FirmaId = b.L("firma_id");
		firmaName = b.S("bezeichnung");
		appName = P("AppName");
		geraeteId = P("GeraeteId");
		db.Ausfuehren("update appbenutzer set geraete_id=@p0, geraete_info=@p1, geraete_os=@p2, push_user_id=@p3, letzter_login=@p4 where id=@p5",
			geraeteId, P("GeraeteInfo"), P("GeraeteOS"), P("PushUserId"), Db.Jetzt(), b.L("id"));
		bool firmeninfo = Db.AlsBool(P("SendFirmeninfo"));
		return new XElement("Login", E("Result", "true"), E("Benutzer_id", b.L("id")), E("Benutzer_name", b.S("anzeigename")), E("Personal_id", PersonalId),
			E("app_arbeitszeit", b.L("app_arbeitszeit") != 0 ? "true" : "false"), E("Firmeninfo", firmeninfo ? "true" : "false"),
			firmeninfo ? new[] { E("Firma_id", FirmaId), E("Firma_bezeichnung", firmaName), E("Firma_latitude", Db.Zahl(b.D("latitude"))),
				E("Firma_longitude", Db.Zahl(b.D("longitude"))), E("Firma_logo", Db.AlsText(b["logo"], "BLOB")) } : null);
	}
	#endregion

	#region GetDb*, SetDbNonQuery: die SQL der App
	string Sql() => P("Abfrage").Replace("[Firma_id]", FirmaId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
		.Replace("[Personal_id]", PersonalId.ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
		.Replace("[Zugriff personalstamm k]", "", StringComparison.OrdinalIgnoreCase);

	static IEnumerable<XElement> Spalten(List<(string Name, string Wert)> zeile) => zeile.Select(s => new XElement(XmlConvert.EncodeLocalName(s.Name), s.Wert));

	/// <summary>MultiSelect: &lt;Info&gt;&lt;Row&gt;…; SingleSelect: the first row's columns under &lt;Info&gt;, no node without a row.</summary>
	XElement DbSelect(bool einzeln)
	{
		var info = Info(P("ToDo"));
		try
		{
			var zeilen = db.AppAbfrage(Sql(), einzeln ? 1 : int.MaxValue);
			if (einzeln)
				return zeilen.Count == 0 ? null : new XElement(info, Spalten(zeilen[0]));
			return new XElement(info, zeilen.Select(z => new XElement("Row", Spalten(z))));
		}
		catch (SqliteException ex)
		{
			Console.Error.WriteLine($"{info}: {ex.Message}\n  {Sql()}");
			return einzeln ? null : new XElement(info);
		}
	}

	XElement DbCount()
	{
		var info = Info(P("ToDo"));
		try
		{
			var zeilen = db.AppAbfrage(Sql(), 1);
			return new XElement(info, E("Anzahl", zeilen.Count > 0 && zeilen[0].Count > 0 ? zeilen[0][0].Wert : "0"));
		}
		catch (SqliteException ex)
		{
			Console.Error.WriteLine($"{info}: {ex.Message}\n  {Sql()}");
			return new XElement(info, E("Anzahl", "0"));
		}
	}

	XElement DbNonQuery()
	{
		try
		{
			return new XElement("SetDbNonQuery", E("Result", "true"), E("Anzahl", db.Ausfuehren(Sql())));
		}
		catch (SqliteException ex)
		{
			Console.Error.WriteLine($"SetDbNonQuery: {ex.Message}\n  {Sql()}");
			return new XElement("SetDbNonQuery", E("Result", "false"), E("ERROR", ex.Message));
		}
	}
	#endregion

	#region Eigene Tabellen
	XElement Urlaubsanspruch()
	{
		int jahr = DateTime.Today.Year;
		var u = db.Zeilen("select rest_vorjahr, anspruch from perurlaubsanspruch where personal_id=@p0 and jahr=@p1", PersonalId, jahr).FirstOrDefault() ?? new Zeile();
		double genommen = Convert.ToDouble(db.Wert("select coalesce(sum(tage), 0) from perurlaub where personal_id=@p0 and substr(von, 1, 4)=@p1",
			PersonalId, jahr.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		string F(double d) => d.ToString("0.00", Db.De);
		return new XElement("GetUrlaubsanspruch", E("UrlaubRestVorjahr", F(u.D("rest_vorjahr"))), E("UrlaubAnspruch", F(u.D("anspruch"))),
			E("UrlaubGenommen", F(genommen)), E("UrlaubRest", F(u.D("rest_vorjahr") + u.D("anspruch") - genommen)));
	}

	/// <summary>A picture column by id; only the tables and columns listed here may be asked for.</summary>
	XElement ImageAnsicht()
	{
		var erlaubt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["personalstamm"] = "fotos", ["artartikelstamm"] = "bild" };
		var antwort = new XElement("GetImageAnsicht");
		if (erlaubt.TryGetValue(P("Tabelle"), out var feld) && feld.Equals(P("Feldname"), StringComparison.OrdinalIgnoreCase))
			foreach (var z in db.Zeilen($"select {feld} as bild from {P("Tabelle").ToLowerInvariant()} where id=@p0 and firma_id=@p1", Db.AlsLong(P("Id")), FirmaId))
				antwort.Add(new XElement("Row", new XElement(XmlConvert.EncodeLocalName(P("Feldname")), Db.AlsText(z["bild"], "BLOB"))));
		return antwort;
	}

	/// <summary>kz 1 Urlaub, 2 Krank/Fehlzeit (von/bis), 3 Info; rmstatus 1 = answer wanted.</summary>
	XElement AppInfo()
	{
		long id = db.Einfuegen("insert into perappinfo (personal_id, appname, kz, von, bis, text, rmstatus, erhaltenam) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
			PersonalId, appName, Db.AlsLong(P("kz")), Db.IsoDatum(P("von")), Db.IsoDatum(P("bis")), P("text"), Db.AlsBool(P("antwort")) ? 1 : 0, Db.Jetzt());
		for (int i = 1; i <= Db.AlsLong(P("anzahl_anlagen")); i++)
			if (P("anlage_" + i) != "")
				db.Ausfuehren("insert into perappinfoanlagen (appinfo_id, lfdnr, anlage) values (@p0, @p1, @p2)", id, i, Convert.FromBase64String(P("anlage_" + i)));
		return new XElement("SetAppInfo", E("Result", "true"));
	}

	/// <summary>Upsert on (personal, datum, tagesabschnitt); geloescht_kz=1 deletes.</summary>
	XElement Arbeitszeiten()
	{
		string datum = Db.IsoDatum(P("datum"));
		long abschnitt = Db.AlsLong(P("tagesabschnitt"));
		if (datum == null)
			return new XElement("SetArbeitszeiten", E("result", "false"), E("resulttext", "Ungültiges Datum"), E("datensatz_id", P("datensatz_id")));
		if (P("geloescht_kz") == "1")
			db.Ausfuehren("delete from arbeitszeiten where personal_id=@p0 and datum=@p1 and tagesabschnitt=@p2", PersonalId, datum, abschnitt);
		else
		{
			var felder = new[] { "beginn", "ende", "p1_beginn", "p1_ende", "p2_beginn", "p2_ende", "p3_beginn", "p3_ende" }
				.SelectMany(f => new[] { f + "_uhrzeit", f + "_erfasst" }).ToArray();
			var werte = new List<object> { PersonalId, datum, abschnitt, Db.Jetzt() };
			werte.AddRange(felder.Select(f => (object)(f.EndsWith("_erfasst") ? Db.IsoZeitpunkt(P(f)) : P(f))));
			db.Ausfuehren($"insert into arbeitszeiten (personal_id, datum, tagesabschnitt, geaendert, {string.Join(", ", felder)}) values (@p0, @p1, @p2, @p3, " +
				string.Join(", ", felder.Select((f, i) => "@p" + (i + 4))) + ") on conflict (personal_id, datum, tagesabschnitt) do update set geaendert=excluded.geaendert, " +
				string.Join(", ", felder.Select(f => $"{f}=excluded.{f}")), werte.ToArray());
		}
		return new XElement("SetArbeitszeiten", E("result", "true"), E("datensatz_id", P("datensatz_id")));
	}

	XElement DatenAusZenlevia()
	{
		bool ok;
		string text;
		db.Ausfuehren("savepoint aktion");
		try
		{
			(ok, text) = Termine.Anwenden(db, this, P("aktion"), P("daten"));
			db.Ausfuehren("release aktion");
		}
		catch (Exception ex)
		{
			db.Ausfuehren("rollback to aktion");
			db.Ausfuehren("release aktion");
			Console.Error.WriteLine($"SetDatenAusZENLEVIA {P("aktion")}: {ex}");
			(ok, text) = (false, ex.Message);
		}
		db.Ausfuehren("insert into zenleviadaten (erhalten, personal_id, geraete_id, datensatz_id, aktion, daten, result, resulttext) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
			Db.Jetzt(), PersonalId, geraeteId, P("datensatz_id"), P("aktion"), P("daten"), ok ? 1 : 0, text);
		return new XElement("SetDatenAusZENLEVIA", E("result", ok ? "true" : "false"), E("resulttext", text), E("datensatz_id", P("datensatz_id")));
	}
	#endregion

	#region Arbeitsscheine, Archiv, Leistungsverzeichnis
	/// <summary>
	/// Renders a template for an appointment from the request's values, with its [Markierung…] input fields;
	/// the fill call (MarkierungenHinzufuegen=false) puts the Eingabe_* values in and archives the sheet.
	/// </summary>
	XElement DokumentMetafiles()
	{
		long ablist = Db.AlsLong(P("aufablist_id")), dokument = Db.AlsLong(P("Dokument_id"));
		bool fuellen = P("MarkierungenHinzufuegen").Equals("false", StringComparison.OrdinalIgnoreCase);
		string vorlage = db.Wert("select metafile from perappdokumente where id=@p0 and dsstat=0 and dokkz=2 " +
			"and (firma_zug is null or trim(firma_zug)='' or firma_zug like @p1)", dokument, "%/F" + FirmaId + "/%") as string;
		var werte = new Dictionary<string, string>(parameter, StringComparer.OrdinalIgnoreCase) { ["Firma"] = firmaName, ["Belegnummer"] = "" };
		var eingaben = new Dictionary<string, string>();
		bool unterschrieben = false;
		if (fuellen)
		{
			werte["Belegnummer"] = Arbeitsscheine.NeueBelegnummer(db);
			for (int i = 0; i < Db.AlsLong(P("AnzahlEingaben")); i++)
			{
				eingaben[P("Eingabe_IdDaten_" + i)] = P("Eingabe_Inhalt_" + i);
				unterschrieben |= P("Eingabe_IdKey_" + i) == "Unterschrift" && P("Eingabe_Inhalt_" + i) != "";
			}
		}
		var seiten = vorlage == null ? [] : Arbeitsscheine.Ausfuellen(vorlage, werte, eingaben, !fuellen);
		if (fuellen && seiten.Count > 0)
			Arbeitsscheine.Archivieren(db, ablist, dokument, PersonalId, werte["Belegnummer"], seiten, unterschrieben);
		return new XElement("GetDokumentMetafiles", E("Stamm_id", ablist), fuellen ? E("Belegnummer", werte["Belegnummer"]) : null,
			seiten.Select(s => new XElement("Row", E("Metafile", s))));
	}

	XElement MetafileAusArchiv()
	{
		var a = db.Zeilen("select a.id, a.belegdatum, a.stamm_art, a.stamm_id from dlgarchiv a join aufkundenstamm k on k.id=a.stamm_id " +
			"where a.belegnummer=@p0 and (@p1=0 or a.stamm_art=@p1) and k.firma_id=@p2", P("Belegnummer").Trim(), Db.AlsLong(P("Stamm_art")), FirmaId).FirstOrDefault();
		if (a == null)
			return null;
		return new XElement("GetMetafileAusArchiv", E("belegdatum", Db.Datum(a.S("belegdatum"))), E("stamm_art", a.L("stamm_art")), E("stamm_id", a.L("stamm_id")),
			db.Zeilen("select metafile from dlgarchivseiten where archiv_id=@p0 order by seite", a.L("id")).Select(s => new XElement("Row", E("Metafile", s.S("metafile")))));
	}

	/// <summary>The site's Leistungsverzeichnis valid on VonDatum: one Row per activity and list (RB, TN, RP1, RP7), its pages as inner Rows.</summary>
	XElement Leistungsverzeichnis()
	{
		var antwort = new XElement("GetLeistungsverzeichnis");
		var lv = db.Zeilen("select l.id, l.bezeichnung from aufablist a join aufauftragpositionen pos on pos.id=a.position_id join lvkopf l on l.bereich_id=pos.bereich_id " +
			"where a.id=@p0 and l.gueltig_ab<=@p1 order by l.gueltig_ab desc limit 1", Db.AlsLong(P("Ablist_id")), Db.IsoDatum(P("VonDatum")) ?? Db.Heute()).FirstOrDefault();
		if (lv == null)
			return antwort;
		foreach (var t in db.Zeilen("select t.leistungsbereich, t.objekt, t.taetigkeitsbereich, l.liste, l.titel, l.text from lvtaetigkeiten t " +
			"join lvlisten l on l.taetigkeit_id=t.id where t.lv_id=@p0 order by t.id, l.id", lv.L("id")))
			antwort.Add(new XElement("Row", E("Leistungsverzeichnis", lv.S("bezeichnung")), E("Leistungsbereich", t.S("leistungsbereich")), E("Objekt", t.S("objekt")),
				E("Taetigkeitsbereich", t.S("taetigkeitsbereich")), E("Liste", t.S("liste")),
				new XElement("Row", E("Metafile", Arbeitsscheine.TextSeite(t.S("titel") + " (" + t.S("liste") + ")",
					[lv.S("bezeichnung"), "Leistungsbereich: " + t.S("leistungsbereich"), "Objekt: " + t.S("objekt"), "Tätigkeitsbereich: " + t.S("taetigkeitsbereich")],
					t.S("text"))))));
		return antwort;
	}
	#endregion
}
