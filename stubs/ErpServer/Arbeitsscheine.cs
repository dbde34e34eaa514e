// Stand-in for the ERP server: work-sheet metafiles. Writes the INI-like text the app's clMetafile parses
// (sections [FtN], [SfN], [PenN], [DrawString], [DrawLine], [DrawRectangle], [DrawImage], [Markierung…];
// sizes in whole millimetres; <<RET>> for a line break), fills document templates and keeps the archive.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ErpServer;

internal static class Arbeitsscheine
{
	const string Kopf = "[Ft1]\nFont.Name=Arial\nFont.Size=4\nFont.Style=Regular\n[Ft2]\nFont.Name=Arial\nFont.Size=6\nFont.Style=Bold\n" +
		"[Sf1]\nStringFormat.Alignment=Near\nStringFormat.LineAlignment=Near\n[Pen1]\nPen.Color=Black\nPen.Width=1\n";

	internal static string Ret(string s) => (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "<<RET>>");

	static string Text(string text, int x, int y, int b, int h, int ft = 1)
		=> $"[DrawString]\nText={Ret(text)}\nFt={ft}\nSf=1\nBrush=Black\nRectangle={x};{y};{b};{h}\n";

	/// <summary>A page with a title, header lines, a rule and the text's lines below it.</summary>
	internal static string TextSeite(string titel, IEnumerable<string> kopfzeilen, string text)
	{
		var sb = new StringBuilder(Kopf).Append(Text(titel, 15, 10, 180, 10, 2));
		int y = 22;
		foreach (var z in kopfzeilen.Where(z => !string.IsNullOrWhiteSpace(z)))
		{
			sb.Append(Text(z, 15, y, 180, 6));
			y += 6;
		}
		sb.Append($"[DrawLine]\nPen=1\nPoint1=15;{y + 1}\nPoint2=195;{y + 1}\n");
		y += 4;
		foreach (var z in (text ?? "").Replace("\r", "").Split('\n'))
		{
			sb.Append(Text(z, 15, y, 180, 6));
			y += 6;
		}
		return sb.ToString();
	}

	#region Vorlagen ausfüllen
	static readonly Regex Platzhalter = new(@"\[(\w+)\]");

	/// <summary>
	/// Fills a template: [Name] in Text= lines from werte; every [Markierung…] gets an entry holding the
	/// mark's IdDaten line at the mark's rectangle (text, "X" or the signature as Image=), filled from
	/// eingaben (by IdDaten; "#Unterschrift" serves any signature mark). The marks stay only when asked.
	/// A line "[Seitenumbruch]" starts a new page.
	/// </summary>
	internal static List<string> Ausfuellen(string vorlage, IDictionary<string, string> werte, IDictionary<string, string> eingaben, bool mitMarkierungen)
	{
		var seiten = new List<string>();
		foreach (var seite in (vorlage ?? "").Replace("\r", "").Split("[Seitenumbruch]\n"))
		{
			var sb = new StringBuilder();
			var felder = new StringBuilder();
			var zeilen = seite.Split('\n');
			for (int i = 0; i < zeilen.Length; i++)
			{
				var zeile = zeilen[i];
				if (zeile.StartsWith("[Markierung", StringComparison.OrdinalIgnoreCase))
				{
					var abschnitt = zeilen.Skip(i + 1).TakeWhile(z => !z.StartsWith('[')).ToList();
					string Wert(string k) => abschnitt.FirstOrDefault(z => z.StartsWith(k + "=", StringComparison.OrdinalIgnoreCase))?[(k.Length + 1)..] ?? "";
					string idKey = Wert("IdKey"), idDaten = Wert("IdDaten"), rechteck = Wert("Rectangle");
					if (!eingaben.TryGetValue(idDaten, out var inhalt) && !(idKey == "Unterschrift" && eingaben.TryGetValue("#Unterschrift", out inhalt)))
						inhalt = "";
					felder.Append(idKey == "Unterschrift"
						? $"[DrawImage]\n{idDaten}\nImage={inhalt}\nRectangle={rechteck}\n"
						: $"[DrawString]\n{idDaten}\nText={Ret(inhalt)}\nFt=1\nSf=1\nBrush=Blue\nRectangle={rechteck}\n");
					if (mitMarkierungen)
						sb.Append(zeile).Append('\n').Append(string.Concat(abschnitt.Select(z => z + "\n")));
					i += abschnitt.Count;
				}
				else if (zeile.StartsWith("Text=", StringComparison.Ordinal))
					sb.Append("Text=").Append(Platzhalter.Replace(zeile[5..], m => Ret(werte.TryGetValue(m.Groups[1].Value, out var w) ? w : ""))).Append('\n');
				else if (zeile != "")
					sb.Append(zeile).Append('\n');
			}
			seiten.Add(sb.Append(felder).ToString());
		}
		return seiten;
	}

	/// <summary>The form text the app keeps for an appointment ([Allgemein] Anzahl, [MetafileN] InhaltAlsBase64).</summary>
	internal static string AlsIniString(List<string> seiten)
	{
		var sb = new StringBuilder("[Allgemein]\nAnzahl=" + seiten.Count + "\n");
		for (int i = 0; i < seiten.Count; i++)
			sb.Append($"[Metafile{i + 1}]\nInhaltAlsBase64={Convert.ToBase64String(Encoding.UTF8.GetBytes(seiten[i]))}\n");
		return sb.ToString();
	}
	#endregion

	#region Archiv
	internal static string NeueBelegnummer(Db db)
		=> Convert.ToString(db.Wert("select coalesce(max(cast(belegnummer as integer)), 100000) + 1 from dlgarchiv"), CultureInfo.InvariantCulture);

	/// <summary>
	/// Stores a filled work sheet: in the archive under its Belegnummer (customer as Stamm) and, as the
	/// app's form text, in mabfotos (anm_art 3 = form of the staff member; unterschrift when signed).
	/// </summary>
	internal static void Archivieren(Db db, long ablistId, long dokumentId, long personalId, string belegnummer, List<string> seiten, bool unterschrieben)
	{
		var t = db.Zeilen("select kop.stamm_id, coalesce(pos.bereich_id, 0) as bereich_id, a.position_id from aufablist a " +
			"join aufauftragpositionen pos on pos.id=a.position_id join aufauftragkopf kop on kop.id=pos.kopf_id where a.id=@p0", ablistId).FirstOrDefault() ?? new Zeile();
		long archivId = db.Einfuegen("insert into dlgarchiv (belegnummer, belegdatum, stamm_art, stamm_id, ablist_id, dokument_id, personal_id, erstellt) " +
			"values (@p0, @p1, 1, @p2, @p3, @p4, @p5, @p6)", belegnummer, Db.Heute(), t.L("stamm_id"), ablistId, dokumentId, personalId, Db.Jetzt());
		for (int i = 0; i < seiten.Count; i++)
			db.Ausfuehren("insert into dlgarchivseiten (archiv_id, seite, metafile) values (@p0, @p1, @p2)", archivId, i + 1, seiten[i]);
		db.Ausfuehren("insert into mabfotos (aufablist_id, unterschrift, anm_art, anm_id, objekt_id, kunden_id, position_id, datumzeit, fotoalsbase64) " +
			"values (@p0, @p1, 3, @p2, @p3, @p4, @p5, @p6, @p7)", ablistId, unterschrieben ? 1 : 0, personalId, t.L("bereich_id"), t.L("stamm_id"),
			t.L("position_id"), Db.Jetzt(), AlsIniString(seiten));
	}

	/// <summary>Renders the pages of archived sheets that have none yet (the seed's printed sheets).</summary>
	internal static void ArchivseitenErzeugen(Db db)
	{
		foreach (var a in db.Zeilen("select a.id, a.belegnummer, a.ablist_id, d.metafile from dlgarchiv a join perappdokumente d on d.id=a.dokument_id " +
			"where not exists (select 1 from dlgarchivseiten s where s.archiv_id=a.id)"))
		{
			var werte = WerteAusTermin(db, a.L("ablist_id"));
			werte["Belegnummer"] = a.S("belegnummer");
			var seiten = Ausfuellen(a.S("metafile"), werte, new Dictionary<string, string>(), false);
			for (int i = 0; i < seiten.Count; i++)
				db.Ausfuehren("insert into dlgarchivseiten (archiv_id, seite, metafile) values (@p0, @p1, @p2)", a.L("id"), i + 1, seiten[i]);
		}
	}
	#endregion

	/// <summary>The template values the app would send for an appointment, read from the server's own tables.</summary>
	internal static Dictionary<string, string> WerteAusTermin(Db db, long ablistId)
	{
		var w = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		var t = db.Zeilen(Termine.TerminSql + " where a.id=@p0", ablistId).FirstOrDefault();
		if (t == null)
			return w;
		w["Firma"] = t.S("firma");
		w["Ausfuehrungsort"] = t.L("objekt_id") > 0
			? t.S("objekt_bezeichnung") + "\n" + Db.Adresse(t.S("os"), t.S("oh"), t.S("op"), t.S("oo"))
			: t.S("kunde_bezeichnung") + "\n" + Db.Adresse(t.S("ks"), t.S("kh"), t.S("kp"), t.S("ko"));
		var ma = db.Zeilen("select pp.anzeigename, m.ananmeldungen from aufablistmitarbeiter m join personalstamm k on k.id=m.personal_id " +
			"join gempersonen pp on pp.id=k.person_id where m.ablist_id=@p0 order by m.id", ablistId);
		w["Ausfuehrungdurch"] = string.Join("\n", ma.Select(m => m.S("anzeigename")).Distinct());
		w["Ausfuehrungsdatum"] = Db.Datum(t.S("datum"));
		w["Arbeitsscheintext"] = ablistId.ToString(CultureInfo.InvariantCulture);
		var stempel = Stempel(t.S("ananmeldungen"));
		if (stempel.Count >= 1)
		{
			w["Beginndatum"] = stempel[0].ToString("dd.MM.yyyy", Db.De);
			w["Beginnzeit"] = stempel[0].ToString("HH:mm", Db.De);
		}
		if (stempel.Count >= 2 && stempel.Count % 2 == 0)
		{
			w["Endedatum"] = stempel[^1].ToString("dd.MM.yyyy", Db.De);
			w["Endezeit"] = stempel[^1].ToString("HH:mm", Db.De);
		}
		w["AnzahlMitarbeiter"] = ma.Count.ToString(CultureInfo.InvariantCulture);
		w["Bemerkung"] = t.S("kommentar");
		double stunden = ma.Sum(m => Stunden(m.S("ananmeldungen")));
		if (stunden == 0)
			stunden = Stunden(t.S("ananmeldungen"));
		w["Arbeitszeit"] = $"{(int)stunden}:{(int)Math.Round((stunden - (int)stunden) * 60):00}";
		w["HinzugefuegteArtikel"] = string.Join("\n", db.Zeilen("select * from aufablistartikel where ablist_id=@p0 order by lfdnr", ablistId)
			.Select(x => $"{Db.Zahl(x.D("menge"))} {x.S("mengeneinheit")} {x.S("nummer")}{(x.S("ean") != "" ? "/" + x.S("ean") : "")} {x.S("bezeichnung")}"));
		w["HinzugefuegteDienstleistungen"] = string.Join("\n", db.Zeilen("select * from aufablistdienstleistungen where ablist_id=@p0 order by lfdnr", ablistId)
			.Select(x => $"{Db.Zahl(x.D("menge"))} {x.S("mengeneinheit")} ({x.S("bezeichnung")}) {x.S("text")}"));
		return w;
	}

	/// <summary>The ';'-separated "dd.MM.yyyy HH:mm:ss" stamps of an AnAbmeldungen text.</summary>
	internal static List<DateTime> Stempel(string text)
		=> (text ?? "").Split(';').Select(Db.AlsDateTime).Where(d => d != null).Select(d => d.Value).ToList();

	/// <summary>Hours between start/stop pairs; an open start is not counted.</summary>
	internal static double Stunden(string text)
	{
		var s = Stempel(text);
		double h = 0;
		for (int i = 0; i + 1 < s.Count; i += 2)
			h += (s[i + 1] - s[i]).TotalHours;
		return h;
	}
}
