// Stand-in for the ERP server: its SQLite database (made from schema.sql and seed.sql when missing)
// and the value formats the app expects (de-DE: dd.MM.yyyy, decimal comma, Base64 for binary data).
using System.Globalization;
using System.IO.Compression;
using System.Text;
using Microsoft.Data.Sqlite;

namespace ErpServer;

/// <summary>One result row; column names compare case-insensitively, NULL is null.</summary>
internal sealed class Zeile : Dictionary<string, object>
{
	public Zeile() : base(StringComparer.OrdinalIgnoreCase) { }
	public string S(string k) => TryGetValue(k, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
	public long L(string k) => TryGetValue(k, out var v) && v != null ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : 0;
	public double D(string k) => TryGetValue(k, out var v) && v != null ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
}

internal sealed class Db : IDisposable
{
	internal static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");
	readonly SqliteConnection con;

	internal Db(string datei)
	{
		bool neu = !File.Exists(datei);
		con = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = datei, Pooling = false }.ToString());
		con.Open();
		// SQLite's own upper() knows only ASCII, so upper('Müller') would not match the app's '%MÜLLER%'.
		con.CreateFunction("upper", (string s) => s?.ToUpperInvariant(), isDeterministic: true);
		if (!neu)
			return;
		try
		{
			Ausfuehren("begin");
			foreach (var datei2 in new[] { "schema.sql", "seed.sql" })
				Ausfuehren(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, datei2)));
			BilderErzeugen();
			Arbeitsscheine.ArchivseitenErzeugen(this);
			Ausfuehren("commit");
		}
		catch
		{
			con.Dispose();
			File.Delete(datei);
			throw;
		}
	}

	public void Dispose() => con.Dispose();

	#region Zugriff
	SqliteCommand Befehl(string sql, object[] werte)
	{
		var c = con.CreateCommand();
		c.CommandText = sql;
		for (int i = 0; i < werte.Length; i++)
			c.Parameters.AddWithValue("@p" + i, werte[i] ?? DBNull.Value);
		return c;
	}

	internal int Ausfuehren(string sql, params object[] werte)
	{
		using var c = Befehl(sql, werte);
		return c.ExecuteNonQuery();
	}

	internal object Wert(string sql, params object[] werte)
	{
		using var c = Befehl(sql, werte);
		var o = c.ExecuteScalar();
		return o is DBNull ? null : o;
	}

	internal long Einfuegen(string sql, params object[] werte)
	{
		Ausfuehren(sql, werte);
		return (long)Wert("select last_insert_rowid()");
	}

	internal List<Zeile> Zeilen(string sql, params object[] werte)
	{
		var liste = new List<Zeile>();
		using var c = Befehl(sql, werte);
		using var r = c.ExecuteReader();
		while (r.Read())
		{
			var z = new Zeile();
			for (int i = 0; i < r.FieldCount; i++)
				z.TryAdd(r.GetName(i), r.IsDBNull(i) ? null : r.GetValue(i));
			liste.Add(z);
		}
		return liste;
	}

	/// <summary>Runs the app's own SQL; each row comes back as (column label, value as the app reads it).</summary>
	internal List<List<(string Name, string Wert)>> AppAbfrage(string sql, int maxZeilen)
	{
		var liste = new List<List<(string, string)>>();
		using var c = Befehl(sql, []);
		using var r = c.ExecuteReader();
		while (liste.Count < maxZeilen && r.Read())
		{
			var z = new List<(string, string)>();
			for (int i = 0; i < r.FieldCount; i++)
				z.Add((r.GetName(i), AlsText(r.IsDBNull(i) ? null : r.GetValue(i), r.GetDataTypeName(i))));
			liste.Add(z);
		}
		return liste;
	}
	#endregion

	#region Formate
	/// <summary>A value as the app reads it; the declared column type tells dates from text.</summary>
	internal static string AlsText(object v, string typ)
	{
		typ = (typ ?? "").ToUpperInvariant();
		return v switch
		{
			null => "",
			byte[] b => Convert.ToBase64String(b),
			double d => Zahl(d),
			string s when typ.StartsWith("DATE") && !typ.StartsWith("DATETIME") => Datum(s),
			string s when typ.StartsWith("TIMESTAMP") || typ.StartsWith("DATETIME") => Zeitpunkt(s),
			_ => Convert.ToString(v, CultureInfo.InvariantCulture),
		};
	}

	internal static string Zahl(double d) => d.ToString(De);

	/// <summary>ISO 'yyyy-MM-dd…' to dd.MM.yyyy; null gives 01.01.0001 (the app's "not set").</summary>
	internal static string Datum(string iso)
	{
		if (string.IsNullOrEmpty(iso))
			return "01.01.0001";
		return iso.Length >= 10 && iso[4] == '-' ? iso.Substring(8, 2) + "." + iso.Substring(5, 2) + "." + iso.Substring(0, 4) : iso;
	}

	internal static string Zeitpunkt(string iso) => iso != null && iso.Length >= 19 ? Datum(iso) + " " + iso.Substring(11, 8) : Datum(iso) + " 00:00:00";

	/// <summary>The app's dd.MM.yyyy[ HH:mm] to ISO; empty, unreadable and 01.01.0001 give null.</summary>
	internal static DateTime? AlsDateTime(string text)
	{
		if (!DateTime.TryParse(text, De, DateTimeStyles.None, out var d) || d.Year <= 1)
			return null;
		return d;
	}

	internal static string IsoDatum(string text) => AlsDateTime(text)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	internal static string IsoZeitpunkt(string text) => AlsDateTime(text)?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	internal static string Jetzt() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	internal static string Heute() => DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

	internal static double AlsZahl(string text) => double.TryParse(text, NumberStyles.Float, De, out var d) ? d : 0;
	internal static long AlsLong(string text) => long.TryParse(text?.Trim(), out var l) ? l : 0;
	internal static bool AlsBool(string text) => text?.Trim().ToLowerInvariant() is "true" or "1" or "ja";

	internal static string Adresse(string strasse, string hausnummer, string plz, string ort)
		=> string.Join("\n", new[] { (strasse + " " + hausnummer).Trim(), (plz + " " + ort).Trim() }.Where(s => s != ""));
	#endregion

	#region Bilder
	/// <summary>Replaces every '#bild:RRGGBB' the seed wrote into a picture column by a generated PNG.</summary>
	void BilderErzeugen()
	{
		foreach (var (tabelle, spalte) in new[] { ("firma", "logo"), ("personalstamm", "fotos"), ("artartikelstamm", "bild") })
			foreach (var z in Zeilen($"select id, {spalte} as b from {tabelle} where typeof({spalte})='text' and {spalte} like '#bild:%'"))
				Ausfuehren($"update {tabelle} set {spalte}=@p0 where id=@p1", Png(Convert.ToInt32(z.S("b").Substring(6), 16)), z.L("id"));
	}

	/// <summary>A 96x96 PNG: a disc of the colour with a lighter band on a light grey ground.</summary>
	internal static byte[] Png(int farbe)
	{
		const int n = 96;
		var roh = new byte[n * (1 + 3 * n)];
		for (int y = 0, i = 0; y < n; y++)
		{
			roh[i++] = 0;
			for (int x = 0; x < n; x++)
			{
				int dx = x - n / 2, dy = y - n / 2;
				bool innen = dx * dx + dy * dy < 40 * 40;
				int hell = innen && Math.Abs(dy + dx / 2) < 6 ? 60 : 0;
				for (int k = 16; k >= 0; k -= 8)
					roh[i++] = (byte)(innen ? Math.Min(255, ((farbe >> k) & 255) + hell) : 235);
			}
		}
		var idat = new MemoryStream();
		using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
			z.Write(roh);
		var png = new MemoryStream();
		png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
		Chunk(png, "IHDR", [0, 0, 0, n, 0, 0, 0, n, 8, 2, 0, 0, 0]);
		Chunk(png, "IDAT", idat.ToArray());
		Chunk(png, "IEND", []);
		return png.ToArray();
	}

	static void Chunk(Stream s, string typ, byte[] daten)
	{
		var td = Encoding.ASCII.GetBytes(typ).Concat(daten).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte b in td)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}
		crc = ~crc;
		s.Write([(byte)(daten.Length >> 24), (byte)(daten.Length >> 16), (byte)(daten.Length >> 8), (byte)daten.Length]);
		s.Write(td);
		s.Write([(byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc]);
	}
	#endregion
}
