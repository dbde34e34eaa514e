// Stand-in for the ERP server: appointments. Answers GetArbeitsscheintermine and GetAuftragstermine and
// applies the SetDatenAusZENLEVIA actions the app queues (aktion + key=value lines) to its tables.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ErpServer;

internal static class Termine
{
	/// <summary>An appointment (aufablist row) with its order position, customer, site, cost centre, staff and team.</summary>
	internal const string TerminSql = "select a.id as ablist_id, a.tourenplan_id, a.position_id, a.status, a.ananmeldungen, " +
		"kd.id as kunde_id, kd.nummer as kunde_nummer, ka.anzeigename as kunde_bezeichnung, ka.strasse as ks, ka.hausnummer as kh, ka.plz as kp, " +
		"ka.ort as ko, ka.latitude as kunde_latitude, ka.longitude as kunde_longitude, coalesce(ob.id, 0) as objekt_id, ob.nummer as objekt_nummer, " +
		"oa.anzeigename as objekt_bezeichnung, oa.strasse as os, oa.hausnummer as oh, oa.plz as op, oa.ort as oo, oa.latitude as objekt_latitude, " +
		"oa.longitude as objekt_longitude, coalesce(ks.id, 0) as kostenstelle_id, ks.bezeichnung as kostenstelle_bez, a.personal_id, " +
		"pp.anzeigename as personal_bezeichnung, a.team_id, t.anzeigename as team_bezeichnung, kd.mobas_email, a.datum, a.uhrzeit, a.stunden, " +
		"pos.bezeichnung as pos_bezeichnung, pos.text as pos_text, la.bezeichnung as dlg_bezeichnung, a.kommentar, a.bemerkungfuerasapp, " +
		"a.rueckwirkendgestartet, a.rueckwirkendgestoppt, a.gestueckelt, a.akkord_id, a.akkord_von, a.akkord_art, a.akkord_wert, " +
		"a.offlineversendet, a.offlineunterschrieben, f.bezeichnung as firma " +
		"from aufablist a join aufauftragpositionen pos on pos.id=a.position_id join aufauftragkopf kop on kop.id=pos.kopf_id " +
		"join firma f on f.id=kop.firma_id join aufkundenstamm kd on kd.id=kop.stamm_id join gemadressen ka on ka.id=kd.adresse_id " +
		"left join aufbereichestamm ob on ob.id=pos.bereich_id left join gemadressen oa on oa.id=ob.adresse_id " +
		"left join kostenstellen ks on ks.id=pos.kostenstelle_id left join personalstamm ps on ps.id=a.personal_id " +
		"left join gempersonen pp on pp.id=ps.person_id left join dlgteamstamm t on t.id=a.team_id " +
		"left join aufbezeichnungstamm la on la.id=pos.leistungsart_id";

	static XElement E(string name, object wert) => new(name, wert ?? "");
	static string B(long v) => v != 0 ? "true" : "false";

	#region GetArbeitsscheintermine
	/// <summary>
	/// The login's appointments (assigned to them, their team, or with them among the staff) from von to bis,
	/// plus unfinished earlier ones when mitNichtBeendeteTermine, without finished ones when
	/// mitBeendetenTerminen=false; the lists only when asked for.
	/// </summary>
	internal static IEnumerable<XElement> Arbeitsscheintermine(Db db, Anfrage a)
	{
		string von = Db.IsoDatum(a.P("von")) ?? Db.Heute(), bis = Db.IsoDatum(a.P("bis")) ?? von;
		bool nichtBeendete = Db.AlsBool(a.P("mitNichtBeendeteTermine")), beendete = a.P("mitBeendetenTerminen") == "" || Db.AlsBool(a.P("mitBeendetenTerminen"));
		var tabelle = new XElement(a.Info("GetArbeitsscheintermine"));
		foreach (var t in db.Zeilen(TerminSql + " where a.dsstat=0 and kop.firma_id=@p0 and (a.personal_id=@p1 " +
			"or exists (select 1 from aufablistmitarbeiter m where m.ablist_id=a.id and m.personal_id=@p1) " +
			"or (a.team_id>0 and a.team_id in (select team_id from dlgteammitglieder where personal_id=@p1))) " +
			"and ((a.datum>=@p2 and a.datum<=@p3) or (@p4=1 and a.datum<@p2 and a.status<3)) and (@p5=1 or a.status<>3) " +
			"order by a.datum, a.uhrzeit, a.id", a.FirmaId, a.PersonalId, von, bis, nichtBeendete ? 1 : 0, beendete ? 1 : 0))
			tabelle.Add(TerminElement(db, t));
		yield return tabelle;

		if (Db.AlsBool(a.P("PersonallisteFuellen")))
			yield return new XElement("Personalliste", db.Zeilen("select k.id, k.nummer, p.anzeigename, p.strasse, p.hausnummer, p.plz, p.ort, " +
				"e.telefon, e.mobiltelefon, e.email, k.fotos from personalstamm k join gempersonen p on p.id=k.person_id " +
				"left join gemkommunikation e on e.id=k.kommunikation_id where k.dsstat=0 and k.nummer>0 and k.firma_id=@p0 and exists " +
				"(select 1 from pereinaustritte ea where ea.personal_id=k.id and ea.eintrittsdatum<=@p1 and (ea.austrittsdatum>=@p1 or ea.austrittsdatum='0001-01-01')) " +
				"order by k.nummer", a.FirmaId, Db.Heute())
				.Select(p => new XElement("Row", E("Personal_id", p.L("id")), E("Nummer", p.L("nummer")), E("Bezeichnung", p.S("anzeigename")),
					E("Adresse", Db.Adresse(p.S("strasse"), p.S("hausnummer"), p.S("plz"), p.S("ort"))), E("Telefon", p.S("telefon")),
					E("Mobiltelefon", p.S("mobiltelefon")), E("Email", p.S("email")), E("BildAlsBase64", Db.AlsText(p["fotos"], "BLOB")))));

		if (Db.AlsBool(a.P("DienstleistungslisteFuellen")))
			yield return new XElement("Dienstleistungsliste", db.Zeilen("select d.id, d.nummer, d.bezeichnung, d.text, b.bezeichnung as me " +
				"from dlgdienstleistungstamm d left join aufbezeichnungstamm b on b.id=d.mengeneinheit_id where d.dsstat=0 and d.firma_id=@p0 order by d.nummer", a.FirmaId)
				.Select(d => new XElement("Row", E("Dienstleistung_id", d.L("id")), E("Nummer", d.L("nummer")), E("Bezeichnung", d.S("bezeichnung")),
					E("Text", d.S("text")), E("Mengeneinheit", d.S("me")))));

		if (Db.AlsBool(a.P("mitFeiertagsliste")))
			yield return new XElement("Feiertagsliste", db.Zeilen("select datum, bezeichnung from gemfeiertage where datum>=@p0 and datum<=@p1 order by datum", von, bis)
				.Select(f => new XElement("Row", E("Datum", Db.Datum(f.S("datum"))), E("Feiertag", f.S("bezeichnung")))));
		if (Db.AlsBool(a.P("mitUrlaubsliste")))
			yield return new XElement("Urlaubsliste", db.Zeilen("select * from perurlaub where personal_id=@p0 and von<=@p2 and bis>=@p1 order by von", a.PersonalId, von, bis)
				.Select(u => new XElement("Row", E("personal_id", u.L("personal_id")), E("von", Db.Datum(u.S("von"))), E("bis", Db.Datum(u.S("bis"))), E("tage", Db.Zahl(u.D("tage"))))));
		if (Db.AlsBool(a.P("mitFehlzeitenliste")))
			yield return new XElement("Fehlzeitenliste", db.Zeilen("select * from perfehlzeiten where personal_id=@p0 and von<=@p2 and bis>=@p1 order by von", a.PersonalId, von, bis)
				.Select(f => new XElement("Row", E("personal_id", f.L("personal_id")), E("von", Db.Datum(f.S("von"))), E("bis", Db.Datum(f.S("bis"))), E("fehlzeit", f.S("fehlzeit")))));
	}

	/// <summary>One &lt;Termin&gt;, children named like the properties of the app's Termin class, then &lt;Mitarbeiter&gt;s.</summary>
	static XElement TerminElement(Db db, Zeile t)
	{
		long id = t.L("ablist_id");
		// Nächster Termin derselben Position, nächster andere Termin beim selben Kunden/Objekt, Kollegen
		var nt = db.Zeilen("select id, datum, uhrzeit from aufablist where dsstat=0 and position_id=@p0 and datum>@p1 order by datum, uhrzeit limit 1",
			t.L("position_id"), t.S("datum")).FirstOrDefault() ?? new Zeile();
		var wt = db.Zeilen("select a.datum, a.uhrzeit from aufablist a join aufauftragpositionen pos on pos.id=a.position_id join aufauftragkopf kop on kop.id=pos.kopf_id " +
			"where a.dsstat=0 and a.id<>@p0 and kop.stamm_id=@p1 and coalesce(pos.bereich_id, 0)=@p2 and a.datum>@p3 order by a.datum, a.uhrzeit limit 1",
			id, t.L("kunde_id"), t.L("objekt_id"), t.S("datum")).FirstOrDefault() ?? new Zeile();
		var ma = db.Zeilen("select m.personal_id, m.status, m.ananmeldungen, pp.anzeigename from aufablistmitarbeiter m " +
			"left join personalstamm k on k.id=m.personal_id left join gempersonen pp on pp.id=k.person_id where m.ablist_id=@p0 order by m.id", id);
		bool rueckmeldung = db.Wert("select count(*) from dlgasrm r join dlgasrmdetails d on d.kopf_id=r.id where d.ablauf_id=@p0 and r.dsstat=0 and r.rueckmeldung=1", id) is long n && n > 0;

		return new XElement("Termin",
			E("Ablist_id", id), E("Tourenplan_id", t.L("tourenplan_id")), E("Position_id", t.L("position_id")), E("Status", t.L("status")),
			E("AnAbmeldungen", t.S("ananmeldungen")),
			E("Kunde_id", t.L("kunde_id")), E("Kunde_nummer", t.S("kunde_nummer")), E("Kunde_bezeichnung", t.S("kunde_bezeichnung")),
			E("Kunde_adresse", Db.Adresse(t.S("ks"), t.S("kh"), t.S("kp"), t.S("ko"))),
			E("Kunde_latitude", Db.Zahl(t.D("kunde_latitude"))), E("Kunde_longitude", Db.Zahl(t.D("kunde_longitude"))),
			E("Objekt_id", t.L("objekt_id")), E("Objekt_nummer", t.S("objekt_nummer")), E("Objekt_bezeichnung", t.S("objekt_bezeichnung")),
			E("Objekt_adresse", Db.Adresse(t.S("os"), t.S("oh"), t.S("op"), t.S("oo"))),
			E("Objekt_latitude", Db.Zahl(t.D("objekt_latitude"))), E("Objekt_longitude", Db.Zahl(t.D("objekt_longitude"))),
			E("Kostenstelle_id", t.L("kostenstelle_id")), E("Kostenstelle_bez", t.S("kostenstelle_bez")),
			E("Personal_id", t.L("personal_id")), E("Personal_bezeichnung", t.S("personal_bezeichnung")),
			E("Team_id", t.L("team_id")), E("Team_bezeichnung", t.S("team_bezeichnung")), E("mobas_email", t.S("mobas_email")),
			E("Datum", Db.Datum(t.S("datum"))), E("Uhrzeit", t.S("uhrzeit")), E("Stunden", Db.Zahl(t.D("stunden"))),
			E("Pos_Bezeichnung", t.S("pos_bezeichnung")), E("Pos_Metafile", Arbeitsscheine.TextSeite(t.S("pos_bezeichnung"),
				[t.S("dlg_bezeichnung"), t.L("objekt_id") > 0 ? t.S("objekt_bezeichnung") : t.S("kunde_bezeichnung")], t.S("pos_text"))),
			E("Dlg_Bezeichnung", t.S("dlg_bezeichnung")),
			E("nt_id", nt.L("id")), E("nt_termin", Db.Datum(nt.S("datum"))), E("nt_uhrzeit", nt.S("uhrzeit")),
			E("Kommentar", t.S("kommentar")), E("BemerkungFuerASApp", t.S("bemerkungfuerasapp")),
			E("RueckwirkendGestartet", B(t.L("rueckwirkendgestartet"))), E("RueckwirkendGestoppt", B(t.L("rueckwirkendgestoppt"))),
			E("Gestueckelt", t.L("gestueckelt")),
			E("WeitereMitarbeiter", string.Join(", ", ma.Where(m => m.L("personal_id") != t.L("personal_id")).Select(m => m.S("anzeigename")))),
			E("WeitereTermine", Db.Datum(wt.S("datum"))), E("WeitereUhrzeit", wt.S("uhrzeit")), E("Rueckmeldung", rueckmeldung ? "true" : "false"),
			E("Akkord_id", t.L("akkord_id")), E("Akkord_von", Db.Datum(t.S("akkord_von"))), E("Akkord_art", t.S("akkord_art")),
			E("Akkord_wert", t.S("akkord_wert") == "" ? "0" : t.S("akkord_wert")),
			E("OfflineVersendet", B(t.L("offlineversendet"))), E("OfflineUnterschrieben", B(t.L("offlineunterschrieben"))),
			ma.Select(m => new XElement("Mitarbeiter", E("Personal_id", m.L("personal_id")), E("Status", m.L("status")), E("AnAbmeldungen", m.S("ananmeldungen")))));
	}
	#endregion

	#region GetAuftragstermine
	/// <summary>The order positions (on call only when nurAufAbruf) of a customer or a site, as appointments still to be made.</summary>
	internal static XElement Auftragstermine(Db db, Anfrage a)
	{
		long kunde = Db.AlsLong(a.P("Kunden_id")), objekt = Db.AlsLong(a.P("Objekt_id"));
		return new XElement(a.Info("GetAuftragstermine"), db.Zeilen("select pos.id, kop.stamm_id, ka.anzeigename as kb, ka.strasse as ks, ka.hausnummer as kh, " +
			"ka.plz as kp, ka.ort as ko, coalesce(ob.id, 0) as objekt_id, oa.anzeigename as ob, oa.strasse as os, oa.hausnummer as oh, oa.plz as op, " +
			"oa.ort as oo, pos.stunden, pos.bezeichnung, pos.text, la.bezeichnung as dlg from aufauftragpositionen pos " +
			"join aufauftragkopf kop on kop.id=pos.kopf_id join aufkundenstamm kd on kd.id=kop.stamm_id join gemadressen ka on ka.id=kd.adresse_id " +
			"left join aufbereichestamm ob on ob.id=pos.bereich_id left join gemadressen oa on oa.id=ob.adresse_id " +
			"left join aufbezeichnungstamm la on la.id=pos.leistungsart_id where pos.dsstat=0 and kop.dsstat=0 and kop.auftragsart=2 and kop.firma_id=@p0 " +
			"and (@p1=0 or pos.aufabruf=1) and ((@p2>0 and kop.stamm_id=@p2) or (@p3>0 and pos.bereich_id=@p3)) order by pos.id",
			a.FirmaId, Db.AlsBool(a.P("nurAufAbruf")) ? 1 : 0, kunde, objekt)
			.Select(p => new XElement("Termin", E("ablist_id", 0), E("position_id", p.L("id")), E("kunden_id", p.L("stamm_id")),
				E("kunde_bezeichnung", p.S("kb")), E("Kunde_adresse", Db.Adresse(p.S("ks"), p.S("kh"), p.S("kp"), p.S("ko"))),
				E("objekt_id", p.L("objekt_id")), E("objekt_bezeichnung", p.S("ob")), E("Objekt_adresse", Db.Adresse(p.S("os"), p.S("oh"), p.S("op"), p.S("oo"))),
				E("stunden", Db.Zahl(p.D("stunden"))), E("pos_bezeichnung", p.S("bezeichnung")),
				E("pos_metafile", Arbeitsscheine.TextSeite(p.S("bezeichnung"), [p.S("dlg"), p.L("objekt_id") > 0 ? p.S("ob") : p.S("kb")], p.S("text"))),
				E("dlg_bezeichnung", p.S("dlg")))));
	}
	#endregion

	#region SetDatenAusZENLEVIA
	static readonly Regex Abschnitt = new(@"^\[(\w+)\]$"), Schluessel = new(@"^([A-Za-z_]\w*)=(.*)$");

	/// <summary>
	/// Reads key=value lines (split at the first '='), grouped by [Abschnitt] ("" before the first one).
	/// Values are written raw by the app, so a line that is neither a section nor "key=" continues the value above.
	/// </summary>
	internal static Dictionary<string, Dictionary<string, string>> Ini(string text)
	{
		var ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
		var abschnitt = ini[""] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		string letzter = null;
		foreach (var zeile in (text ?? "").Replace("\r", "").Split('\n'))
		{
			Match m;
			if ((m = Abschnitt.Match(zeile)).Success)
			{
				abschnitt = ini[m.Groups[1].Value] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				letzter = null;
			}
			else if ((m = Schluessel.Match(zeile)).Success)
				abschnitt[letzter = m.Groups[1].Value] = m.Groups[2].Value;
			else if (letzter != null)
				abschnitt[letzter] += "\n" + zeile;
		}
		foreach (var s in ini.Values)
			foreach (var k in s.Keys.ToList())
				s[k] = s[k].TrimEnd('\n');
		return ini;
	}

	/// <summary>Applies one action; the answer's result/resulttext. Unknown actions are only stored.</summary>
	internal static (bool, string) Anwenden(Db db, Anfrage a, string aktion, string daten)
	{
		var ini = Ini(daten);
		var w = ini[""];
		string W(string k) => w.TryGetValue(k, out var v) ? v : "";
		switch (aktion)
		{
			case "TerminVerschieben":
			{
				string datum = Db.IsoDatum(W("datum"));
				if (datum == null)
					return (false, "Es wurde kein gültiges Datum übergeben.");
				int n = db.Ausfuehren("update aufablist set datum=@p0, uhrzeit=coalesce(nullif(@p1, ''), uhrzeit) where id=@p2", datum, W("uhrzeit"), Db.AlsLong(W("ablist_id")));
				return (true, n > 0 ? "Der Termin wurde verschoben." : "Der Termin ist nicht mehr vorhanden.");
			}
			case "TerminZurPositionHinzufuegen":
			{
				var pos = db.Zeilen("select pos.id, pos.stunden from aufauftragpositionen pos join aufauftragkopf kop on kop.id=pos.kopf_id " +
					"where pos.id=@p0 and pos.dsstat=0 and kop.firma_id=@p1", Db.AlsLong(W("position_id")), a.FirmaId).FirstOrDefault();
				string datum = Db.IsoDatum(W("datum"));
				if (pos == null || datum == null)
					return (false, "Die Position oder das Datum ist ungültig.");
				long id = db.Einfuegen("insert into aufablist (tourenplan_id, position_id, personal_id, datum, uhrzeit, stunden) values (0, @p0, @p1, @p2, @p3, @p4)",
					pos.L("id"), a.PersonalId, datum, W("uhrzeit"), pos.D("stunden"));
				db.Ausfuehren("insert into aufablistmitarbeiter (ablist_id, personal_id) values (@p0, @p1)", id, a.PersonalId);
				return (true, "Der Termin wurde angelegt.");
			}
			case "ArbeitsscheinUebernehmen":
			{
				var ar = db.Zeilen("select ablist_id, stamm_id from dlgarchiv where belegnummer=@p0", W("belegnummer").Trim()).FirstOrDefault();
				if (ar == null || (Db.AlsLong(W("kunden_id")) > 0 && ar.L("stamm_id") != Db.AlsLong(W("kunden_id"))))
					return (false, "Der Arbeitsschein " + W("belegnummer") + " wurde nicht gefunden.");
				db.Ausfuehren("update aufablist set personal_id=@p0, team_id=0, freigegeben=0 where id=@p1", a.PersonalId, ar.L("ablist_id"));
				db.Ausfuehren("delete from aufablistmitarbeiter where ablist_id=@p0", ar.L("ablist_id"));
				db.Ausfuehren("insert into aufablistmitarbeiter (ablist_id, personal_id) values (@p0, @p1)", ar.L("ablist_id"), a.PersonalId);
				return (true, "Der Arbeitsschein wurde übernommen.");
			}
			case "TermineFreigeben":
			case "TermineWeiterleiten":
			{
				long anTeam = Db.AlsLong(W("an_team_id")), anPersonal = Db.AlsLong(W("an_personal_id"));
				if (aktion == "TermineWeiterleiten" && anTeam == 0 && anPersonal == 0)
					return (false, "Es wurde kein Mitarbeiter und kein Team angegeben.");
				foreach (var paar in W("ablist_ids").Split(';', StringSplitOptions.RemoveEmptyEntries))
				{
					long id = Db.AlsLong(paar.Split(',')[0]);
					db.Ausfuehren("update aufablist set personal_id=@p0, team_id=@p1, freigegeben=@p2 where id=@p3", anPersonal, anTeam, aktion == "TermineFreigeben" ? 1 : 0, id);
					db.Ausfuehren("delete from aufablistmitarbeiter where ablist_id=@p0 and personal_id=@p1", id, a.PersonalId);
					db.Ausfuehren("insert into aufablistmitarbeiter (ablist_id, personal_id) select @p0, k.id from personalstamm k where (k.id=@p1 " +
						"or k.id in (select personal_id from dlgteammitglieder where team_id=@p2)) and not exists " +
						"(select 1 from aufablistmitarbeiter m where m.ablist_id=@p0 and m.personal_id=k.id)", id, anPersonal, anTeam);
				}
				return (true, aktion == "TermineFreigeben" ? "Die Termine wurden freigegeben." : "Die Termine wurden weitergeleitet.");
			}
			case "ArbeitsscheinPerEMailSenden":
			{
				string absender = db.Wert("select absender_email from onlineeinstellungen where schluessel=@p0", W("EinstellungSchluessel")) as string;
				if (string.IsNullOrWhiteSpace(absender))
					return (false, "In den Online-Einstellungen ist kein Absenderkonto hinterlegt.");
				if (string.IsNullOrWhiteSpace(W("mobas_email")))
					return (false, "Es wurde keine E-Mail-Adresse angegeben.");
				long ablist = Db.AlsLong(W("ablist_id"));
				var ar = db.Zeilen("select a.id, a.belegnummer, a.belegdatum, f.bezeichnung from dlgarchiv a join aufkundenstamm k on k.id=a.stamm_id " +
					"join firma f on f.id=k.firma_id where a.ablist_id=@p0 order by a.id desc limit 1", ablist).FirstOrDefault();
				if (ar == null)
					return (false, "Zu diesem Termin gibt es noch keinen Arbeitsschein.");
				var seiten = db.Zeilen("select metafile from dlgarchivseiten where archiv_id=@p0 order by seite", ar.L("id")).Select(s => s.S("metafile")).ToList();
				db.Ausfuehren("insert into mailausgang (erstellt, personal_id, ablist_id, absender, empfaenger, betreff, text, belegnummer, anhang) " +
					"values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", Db.Jetzt(), a.PersonalId, ablist, absender, W("mobas_email"),
					"Arbeitsschein " + ar.S("belegnummer"), "Sehr geehrte Damen und Herren,\n\nanbei erhalten Sie den Arbeitsschein " + ar.S("belegnummer") +
					" vom " + Db.Datum(ar.S("belegdatum")) + ".\n\nMit freundlichen Grüßen\n" + ar.S("bezeichnung"), ar.S("belegnummer"), Arbeitsscheine.AlsIniString(seiten));
				return (true, "Die E-Mail an " + W("mobas_email") + " wurde versendet.");
			}
			case "TerminAenderungen":
				return TerminAendern(db, a, Db.AlsLong(W("ablist_id")), w);
			case "OfflineArbeitsscheinSenden":
				return OfflineArbeitsschein(db, a, ini);
			default:
				return (true, "Die Daten wurden gespeichert.");
		}
	}

	/// <summary>
	/// Status, stamps and comment of an appointment; its staff, articles, services and photos are replaced
	/// by the lists sent (a list only when its _anzahl is there). Values carry line breaks as &lt;&lt;RET&gt;&gt;.
	/// </summary>
	static (bool, string) TerminAendern(Db db, Anfrage a, long ablist, Dictionary<string, string> w)
	{
		string W(string k) => w.TryGetValue(k, out var v) ? v.Replace("<<RET>>", "\n") : "";
		var t = db.Zeilen("select a.id, a.position_id, kop.stamm_id, coalesce(pos.bereich_id, 0) as bereich_id from aufablist a " +
			"join aufauftragpositionen pos on pos.id=a.position_id join aufauftragkopf kop on kop.id=pos.kopf_id where a.id=@p0", ablist).FirstOrDefault();
		if (t == null)
			return (true, "Der Termin ist nicht mehr vorhanden.");
		foreach (var (schluessel, spalte) in new[] { ("status", "status"), ("ananmeldungen", "ananmeldungen"), ("kommentar", "kommentar") })
			if (w.ContainsKey(schluessel))
				db.Ausfuehren($"update aufablist set {spalte}=@p0 where id=@p1", W(schluessel), ablist);
		// The app sends True with the change made back-dated and False afterwards: the mark stays once set.
		foreach (var schluessel in new[] { "rueckwirkendgestartet", "rueckwirkendgestoppt" })
			if (Db.AlsBool(W(schluessel)))
				db.Ausfuehren($"update aufablist set {schluessel}=1 where id=@p0", ablist);

		string[] Liste(string name, int i, int teile) => (W(name + "_" + i) + new string('|', teile)).Split('|', teile);
		if (w.ContainsKey("mitarbeiter_anzahl"))
		{
			db.Ausfuehren("delete from aufablistmitarbeiter where ablist_id=@p0", ablist);
			for (int i = 1; i <= Db.AlsLong(W("mitarbeiter_anzahl")); i++)
			{
				var m = Liste("mitarbeiter", i, 3);
				db.Ausfuehren("insert into aufablistmitarbeiter (ablist_id, personal_id, status, ananmeldungen) values (@p0, @p1, @p2, @p3)",
					ablist, Db.AlsLong(m[0]), Db.AlsLong(m[1]), m[2].TrimEnd('|'));
			}
		}
		if (w.ContainsKey("artikel_anzahl"))
		{
			db.Ausfuehren("delete from aufablistartikel where ablist_id=@p0", ablist);
			for (int i = 1; i <= Db.AlsLong(W("artikel_anzahl")); i++)
			{
				var x = Liste("artikel", i, 6);
				db.Ausfuehren("insert into aufablistartikel (ablist_id, lfdnr, artikel_id, menge, mengeneinheit, nummer, ean, bezeichnung) " +
					"values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", ablist, i, Db.AlsLong(x[0]), Db.AlsZahl(x[1]), x[2], x[3], x[4], x[5].TrimEnd('|'));
			}
		}
		if (w.ContainsKey("dienstleistungen_anzahl"))
		{
			db.Ausfuehren("delete from aufablistdienstleistungen where ablist_id=@p0", ablist);
			for (int i = 1; i <= Db.AlsLong(W("dienstleistungen_anzahl")); i++)
			{
				var x = Liste("dienstleistung", i, 5);
				db.Ausfuehren("insert into aufablistdienstleistungen (ablist_id, lfdnr, dienstleistung_id, menge, mengeneinheit, bezeichnung, text) " +
					"values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", ablist, i, Db.AlsLong(x[0]), Db.AlsZahl(x[1]), x[2], x[3], x[4].TrimEnd('|'));
			}
		}
		if (w.ContainsKey("fotos_anzahl"))
		{
			db.Ausfuehren("delete from mabfotos where aufablist_id=@p0 and unterschrift=0 and anm_art=2", ablist);
			for (int i = 1; i <= Db.AlsLong(W("fotos_anzahl")); i++)
				if (W("foto_" + i) != "")
					db.Ausfuehren("insert into mabfotos (aufablist_id, unterschrift, anm_art, anm_id, objekt_id, kunden_id, position_id, datumzeit, fotoalsbase64) " +
						"values (@p0, 0, 2, @p1, @p2, @p3, @p4, @p5, @p6)", ablist, a.PersonalId, t.L("bereich_id"), t.L("stamm_id"), t.L("position_id"), Db.Jetzt(), W("foto_" + i));
		}
		return (true, "Die Änderungen wurden übernommen.");
	}

	/// <summary>
	/// A work sheet filled and signed offline: stored as sent, applied to the appointment like TerminAenderungen,
	/// and turned into a signed work sheet (first template of the company, signature in its signature mark).
	/// </summary>
	static (bool, string) OfflineArbeitsschein(Db db, Anfrage a, Dictionary<string, Dictionary<string, string>> ini)
	{
		string W(string abschnitt, string k) => ini.TryGetValue(abschnitt, out var s) && s.TryGetValue(k, out var v) ? v : "";
		long ablist = Db.AlsLong(W("Termin", "Ablist_id"));
		string unterschrift = W("Termin", "Terminunterschrift");
		db.Ausfuehren("insert into offlinearbeitsscheine (erhalten, personal_id, ablist_id, tourenplan_id, kunden_id, objekt_id, position_id, firma_id, " +
			"status, ananmeldungen, kommentar, ausfuehrungsort, ausfuehrungsortdetails, position_bezeichnung, unterschrift, koordinaten_kz, latitude, " +
			"longitude, altitude, koordinaten_fehler) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19)",
			Db.Jetzt(), a.PersonalId, ablist, Db.AlsLong(W("Termin", "Tourenplan_id")), Db.AlsLong(W("Termin", "Kunden_id")), Db.AlsLong(W("Termin", "Objekt_id")),
			Db.AlsLong(W("Termin", "Position_id")), Db.AlsLong(W("Termin", "Firma_id")), Db.AlsLong(W("Termin", "Status")), W("Termin", "AnAbmeldungen"),
			W("Termin", "Terminkommentar"), W("Termin", "Ausfuehrungsort"), W("Termin", "Ausfuehrungsortdetails"), W("Termin", "Position_bezeichnung"), unterschrift,
			W("Koordinaten", "Koordinaten_kz"), W("Koordinaten", "Latitude"), W("Koordinaten", "Longitude"), W("Koordinaten", "Altitude"), W("Koordinaten", "Koordinaten_fehler"));
		if (db.Wert("select id from aufablist where id=@p0", ablist) == null)
			return (true, "Der Termin ist nicht mehr vorhanden; der Arbeitsschein wurde gespeichert.");

		string R(string s) => Arbeitsscheine.Ret(s);
		var w = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			["status"] = W("Termin", "Status"), ["ananmeldungen"] = W("Termin", "AnAbmeldungen"), ["kommentar"] = R(W("Termin", "Terminkommentar")),
			["mitarbeiter_anzahl"] = W("Mitarbeiter", "Anzahl"), ["fotos_anzahl"] = W("Fotos", "Anzahl"),
			["artikel_anzahl"] = W("Artikel", "Anzahl"), ["dienstleistungen_anzahl"] = W("Dienstleistungen", "Anzahl"),
		};
		for (int i = 1; i <= Db.AlsLong(W("Mitarbeiter", "Anzahl")); i++)
			w["mitarbeiter_" + i] = W("Mitarbeiter" + i, "Personal_id") + "|" + W("Mitarbeiter" + i, "Status") + "|" + W("Mitarbeiter" + i, "AnAbmeldungen");
		for (int i = 1; i <= Db.AlsLong(W("Fotos", "Anzahl")); i++)
			w["foto_" + i] = W("Foto" + i, "Base64");
		for (int i = 1; i <= Db.AlsLong(W("Artikel", "Anzahl")); i++)
		{
			// Artikel_id und EAN tragen beide "Nummer/EAN" (NummerUndEan der App)
			var teile = W("Artikel" + i, "Artikel_id").Split('/', 2);
			var art = db.Zeilen("select id, nummer, ean from artartikelstamm where nummer=@p0 and firma_id=@p1", teile[0], a.FirmaId).FirstOrDefault() ?? new Zeile();
			w["artikel_" + i] = string.Join("|", art.L("id"), W("Artikel" + i, "Menge"), W("Artikel" + i, "Mengeneinheit"), teile[0],
				teile.Length > 1 ? teile[1] : art.S("ean"), R(W("Artikel" + i, "Name")));
		}
		for (int i = 1; i <= Db.AlsLong(W("Dienstleistungen", "Anzahl")); i++)
			w["dienstleistung_" + i] = string.Join("|", W("Dienstleistung" + i, "Dienstleistung_id"), W("Dienstleistung" + i, "Menge"),
				W("Dienstleistung" + i, "Mengeneinheit"), R(W("Dienstleistung" + i, "Dienstleistungbezeichnung")), R(W("Dienstleistung" + i, "Text")));
		TerminAendern(db, a, ablist, w);
		db.Ausfuehren("update aufablist set offlineversendet=1, offlineunterschrieben=@p0 where id=@p1", unterschrift != "" ? 1 : 0, ablist);

		var dok = db.Zeilen("select id, metafile from perappdokumente where dsstat=0 and dokkz=2 and metafile like '%IdKey=Unterschrift%' " +
			"and (firma_zug is null or trim(firma_zug)='' or firma_zug like @p0) order by id limit 1", "%/F" + a.FirmaId + "/%").FirstOrDefault();
		if (dok != null)
		{
			var werte = Arbeitsscheine.WerteAusTermin(db, ablist);
			string nr = werte["Belegnummer"] = Arbeitsscheine.NeueBelegnummer(db);
			var seiten = Arbeitsscheine.Ausfuellen(dok.S("metafile"), werte, new Dictionary<string, string> { ["#Unterschrift"] = unterschrift }, false);
			Arbeitsscheine.Archivieren(db, ablist, dok.L("id"), a.PersonalId, nr, seiten, unterschrift != "");
		}
		return (true, "Der Arbeitsschein wurde übernommen.");
	}
	#endregion
}
