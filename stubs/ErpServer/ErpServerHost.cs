// Stand-in for the ERP server: the HTTP endpoint on 127.0.0.1 and the app's key exchange.
// "B64…" bodies fetch a TripleDES key and IV per AppName and device (sent RSA-OAEP-SHA1 encrypted under the
// app's public key); "DES{AppName},{GeraeteId}|…" bodies are TripleDES-CBC encrypted requests, answered the
// same way, or with "B64" when the server cannot read them, which makes the app fetch a new key.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace ErpServer;

public sealed class ErpServerHost : IDisposable
{
	internal static bool Protokollieren;
	static readonly string NeuerSchluessel = "B64" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
		Anfrage.Text(new XElement("PelveBex", new XElement("DesKey", new XElement("Result", "false"))))));

	readonly Db db;
	readonly HttpListener listener = new();
	readonly object sperre = new();
	readonly Task schleife;

	public int Port { get; }

	/// <summary>Listens on http://127.0.0.1:port/ and http://localhost:port/ (0 = a free port); dbFile is made from schema.sql and seed.sql when missing.</summary>
	public static ErpServerHost Start(int port, string dbFile) => new(port, dbFile);

	ErpServerHost(int port, string dbFile)
	{
		db = new Db(string.IsNullOrWhiteSpace(dbFile) ? Path.Combine(AppContext.BaseDirectory, "erpserver.db") : dbFile);
		if (port == 0)
		{
			var frei = new TcpListener(IPAddress.Loopback, 0);
			frei.Start();
			port = ((IPEndPoint)frei.LocalEndpoint).Port;
			frei.Stop();
		}
		Port = port;
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Prefixes.Add($"http://localhost:{port}/");
		try
		{
			listener.Start();
		}
		catch
		{
			db.Dispose();
			throw;
		}
		schleife = Task.Run(Annehmen);
	}

	public void Dispose()
	{
		listener.Close();
		schleife.Wait(TimeSpan.FromSeconds(5));
		lock (sperre)
			db.Dispose();
	}

	async Task Annehmen()
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try
			{
				ctx = await listener.GetContextAsync();
			}
			catch (Exception) when (!listener.IsListening)
			{
				break;
			}
			catch (HttpListenerException)
			{
				continue;
			}
			_ = Task.Run(() => Beantworten(ctx));
		}
	}

	void Beantworten(HttpListenerContext ctx)
	{
		try
		{
			string text;
			using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				text = r.ReadToEnd();
			string antwort;
			lock (sperre)
				antwort = Verarbeiten(text);
			var bytes = Encoding.UTF8.GetBytes(antwort);
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes);
			ctx.Response.Close();
		}
		catch (Exception ex)
		{
			Console.Error.WriteLine(ex);
			try { ctx.Response.Abort(); } catch { }
		}
	}

	string Verarbeiten(string text)
	{
		if (text.StartsWith("B64", StringComparison.Ordinal))
			return Schluesseltausch(text[3..]) ?? NeuerSchluessel;
		if (text.StartsWith("DES", StringComparison.Ordinal))
			return DesAnfrage(text[3..]) ?? NeuerSchluessel;
		return NeuerSchluessel;
	}

	/// <summary>GetDesKey: a new key and IV for (AppName, GeraeteId), the previous pair kept for requests already under way.</summary>
	string Schluesseltausch(string base64)
	{
		try
		{
			var anf = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64))).Root?.Elements()
				.FirstOrDefault(e => e.Name.LocalName == "Anforderung" && (string)e.Element("ToDo") == "GetDesKey");
			if (anf == null)
				return null;
			var rsaXml = XElement.Parse((string)anf.Element("XmlRsaPublicKey") ?? "");
			string appName = (string)anf.Element("AppName") ?? "", geraet = (string)anf.Element("GeraeteId") ?? "";
			using var rsa = RSA.Create();
			rsa.ImportParameters(new RSAParameters
			{
				Modulus = Convert.FromBase64String((string)rsaXml.Element("Modulus") ?? ""),
				Exponent = Convert.FromBase64String((string)rsaXml.Element("Exponent") ?? ""),
			});
			using var des = TripleDES.Create();
			des.GenerateKey();
			des.GenerateIV();
			var antwort = new XElement("PelveBex", new XElement("DesKey", new XElement("Result", "true"),
				new XElement("B64DesKey", Convert.ToBase64String(rsa.Encrypt(des.Key, RSAEncryptionPadding.OaepSHA1))),
				new XElement("B64DesIv", Convert.ToBase64String(rsa.Encrypt(des.IV, RSAEncryptionPadding.OaepSHA1)))));
			db.Ausfuehren("insert into geraeteschluessel (appname, geraete_id, des_key, des_iv, erstellt) values (@p0, @p1, @p2, @p3, @p4) " +
				"on conflict (appname, geraete_id) do update set vorher_key=des_key, vorher_iv=des_iv, des_key=excluded.des_key, des_iv=excluded.des_iv, " +
				"erstellt=excluded.erstellt", appName, geraet, des.Key, des.IV, Db.Jetzt());
			if (Protokollieren)
				Console.WriteLine($"{DateTime.Now:HH:mm:ss} GetDesKey {appName} {geraet}");
			return "B64" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Anfrage.Text(antwort)));
		}
		catch (Exception ex) when (ex is FormatException or System.Xml.XmlException or CryptographicException)
		{
			return null;
		}
	}

	/// <summary>Decrypts with the device's current or previous pair and answers with the pair that worked.</summary>
	string DesAnfrage(string rest)
	{
		int strich = rest.IndexOf('|'), komma = rest.IndexOf(',');
		if (strich < 0 || komma < 0 || komma > strich)
			return null;
		byte[] daten;
		try
		{
			daten = Convert.FromBase64String(rest[(strich + 1)..]);
		}
		catch (FormatException)
		{
			return null;
		}
		var schluessel = db.Zeilen("select des_key, des_iv, vorher_key, vorher_iv from geraeteschluessel where appname=@p0 and geraete_id=@p1",
			rest[..komma], rest[(komma + 1)..strich]).FirstOrDefault();
		if (schluessel == null)
			return null;
		foreach (var (k, iv) in new[] { ("des_key", "des_iv"), ("vorher_key", "vorher_iv") })
		{
			if (schluessel[k] is not byte[] key || schluessel[iv] is not byte[] vektor)
				continue;
			using var des = TripleDES.Create();
			des.Key = key;
			XDocument dokument;
			try
			{
				dokument = XDocument.Parse(new UTF8Encoding(false, true).GetString(des.DecryptCbc(daten, vektor)));
			}
			catch (Exception ex) when (ex is CryptographicException or ArgumentException or System.Xml.XmlException)
			{
				continue;
			}
			if (dokument.Root == null)
				continue;
			string antwort = new Anfrage(db, dokument).Beantworten();
			return "DES" + Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(antwort), vektor));
		}
		return null;
	}
}
