/*
 * Sends locally stored records to a server over HTTP POST and encrypts the traffic with a Triple
 * DES key obtained through an RSA exchange. The first Senden call, or any call after the key was
 * dropped, runs GetDesKey. GetDesKey makes a fresh RSA key pair, sends the public half, and
 * decrypts the DES key and IV the server returns. The key and IV are kept in static fields and
 * reused by every later call. OffeneDatenSenden and ArbeitszeitenSenden each read unsent rows from
 * SQLite and batch them into one XML request behind a login block. They then update the rows the
 * server confirms, and a static flag per method stops a second run from starting while one is in
 * progress.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZENLEVIA
{
    public class clSenden
    {
        static TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
        /// <summary>
        /// Shared by all callers for the lifetime of the process; null means no key has been
        /// fetched yet or the server rejected the last one.
        /// </summary>
        static Byte[] DesKey = null;
        static Byte[] DesIv = null;
        /// <summary>
        /// Re-entry guards: set once a send starts and cleared in finally, so overlapping calls
        /// return "" at once instead of sending the same rows twice.
        /// </summary>
        static Boolean SendetGerade = false;
        static Boolean ArbeitszeitenSendetGerade = false;

        /// <summary>
        /// Returns "OK" once DesKey and DesIv are stored, and otherwise returns a message starting
        /// with "ERROR:". A new 1024-bit RSA key pair is made on every call, and only its private
        /// half can decrypt the reply.
        /// </summary>
        static async Task<String> GetDesKey() // Schlüssel für DES-Verschlüsselung erzeugen und von Server holen
        {
            App app = Application.Current as App;

            if (String.IsNullOrWhiteSpace(app.Server) || String.IsNullOrWhiteSpace(app.Port) || String.IsNullOrWhiteSpace(app.Benutzer))
                return "ERROR: Es wurden noch nicht alle erforderlichen Einstellungen vorgenommen.";

            try
            {
                // The address is built from settings only; no path is appended, so the server must
                // accept requests at its root.
                String HttpAdress = "http://" + app.Server.Trim() + ":" + app.Port.Trim();
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    XmlTextWriter MyWriter = clXML.GetXmlStringOpen();
                    Dictionary<String, String> Parms = new Dictionary<string, string>();
                    Parms.Add("AppName", app.AppName);
                    Parms.Add("GeraeteId", app.DeviceGuid);

                    RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(1024);
                    // Only modulus and exponent go out; the private parameters stay in the local
                    // RSA object for decrypting the answer.
                    Parms.Add("XmlRsaPublicKey", ToXmlString(RSA, false));

                    clXML.GetXmlStringAddToDo(MyWriter, "GetDesKey", Parms);
                    String XmlStr = clXML.GetXmlStringClose(MyWriter);

                    // Key requests are marked by a three-character "B64" prefix followed by Base64
                    // of the XML, which distinguishes them from the "DES"-prefixed encrypted
                    // requests built in Senden.
                    Byte[] B64Content = System.Text.Encoding.UTF8.GetBytes("B64" + clFunktionen.StringToBase64String(XmlStr));
                    using (HttpContent content = new ByteArrayContent(B64Content))
                    {
                        var httpresponse = await client.PostAsync(HttpAdress, content);
                        var antwort = await httpresponse.Content.ReadAsStringAsync();
                        if (String.IsNullOrWhiteSpace(antwort))
                            return "ERROR: Es konnte keine Antwort vom Server gelesen werden.";
                        else
                        {
                            // The reply also carries a three-character prefix, which is stripped
                            // before Base64 decoding; anything of three characters or fewer is
                            // treated as unreadable.
                            if (antwort.Length > 3) // Mindestüberprüfung des Formats
                            {
                                XmlDocument XmlDoc = clXML.GetXmlDokument(clFunktionen.Base64StringToString(antwort.Remove(0, 3)));
                                if (XmlDoc != null)
                                {
                                    XmlNode TabNode = clXML.TabelleOpen(XmlDoc, null, "DesKey");
                                    if (TabNode != null)
                                    {
                                        // Key and IV are only stored when the server reports
                                        // Result true in its DesKey table. Every other shape of
                                        // reply falls through to the generic error below.
                                        if (clXML.GetElementAlsString(XmlDoc, TabNode, "Result").ToLower() == "true")
                                        {
                                            // The private key is exported as a CSP blob because
                                            // RSADecrypt rebuilds a provider from a blob rather
                                            // than reusing this instance.
                                            Byte[] RsaKey = RSA.ExportCspBlob(true);
                                            // RSADecrypt returns null on a CryptographicException,
                                            // so DesKey or DesIv can still be null here even
                                            // though "OK" is returned.
                                            DesKey = clSenden.RSADecrypt(Convert.FromBase64String(clXML.GetElementAlsString(XmlDoc, TabNode, "B64DesKey")), 1024, RsaKey);
                                            DesIv = clSenden.RSADecrypt(Convert.FromBase64String(clXML.GetElementAlsString(XmlDoc, TabNode, "B64DesIv")), 1024, RsaKey);
                                            return "OK";
                                        }
                                    }
                                }
                            }
                            return "ERROR: Es konnte keine Antwort vom Server gelesen werden.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures, malformed Base64 and XML errors all end here, so callers only
                // have to test for the "ERROR:" prefix.
                return "ERROR: " + ex.Message;
            }
        }
        /// <summary>
        /// Encrypts XmlString, posts it and returns the decrypted reply, or an "ERROR:" message.
        /// EigenerAufruf marks the single internal retry after a key rejection and is not meant to
        /// be set by callers.
        /// </summary>
        public static async Task<String> Senden(String XmlString, Boolean EigenerAufruf = false)
        {
            App app = Application.Current as App;

            if (String.IsNullOrWhiteSpace(app.Server) || String.IsNullOrWhiteSpace(app.Port) || String.IsNullOrWhiteSpace(app.Benutzer))
                return "ERROR: Es wurden noch nicht alle erforderlichen Einstellungen vorgenommen.";
            // Lazy key setup: the first call pays for one extra round trip to fetch the key, and
            // later calls skip it until the key is cleared below.
            if (DesKey == null || DesIv == null) // Noch keinen Schlüssel
            {
                String Antwort = await GetDesKey(); // Schlüssel holen
                if (Antwort != "OK") // Und gleich prüfen
                    return Antwort;
            }
            // Lets the server identify the device that owns the key; it is sent in clear text
            // ahead of the encrypted payload.
            String Kennung = app.AppName + "," + app.DeviceGuid; // Prüfkennung erzeugen für Schlüsseltausch (wird DES-verschlüsselt gesendet)

            try
            {
                String HttpAdress = "http://" + app.Server.Trim() + ":" + app.Port.Trim();
                using (HttpClient client = new HttpClient())
                {
                    // Request layout: "DES" + AppName,DeviceGuid + "|" + Base64 of the Triple DES
                    // ciphertext of the UTF-8 XML.
                    Byte[] B64Content = System.Text.Encoding.UTF8.GetBytes("DES" + Kennung + "|" + Convert.ToBase64String(clSenden.DESEncrypt(XmlString, DesKey, DesIv)));
                    using (HttpContent content = new ByteArrayContent(B64Content))
                    {
                        var httpresponse = await client.PostAsync(HttpAdress, content);
                        var antwort = await httpresponse.Content.ReadAsStringAsync();
                        // A reply starting with "B64" means the server did not accept this key. On
                        // the first call the key is discarded and the request is repeated once
                        // with a new key; a second rejection ends with an error so the recursion
                        // cannot loop.
                        if (antwort.StartsWith("B64")) // Andere Prüfkennung ist B64 vom Server gesenet worden
                        {
                            // Schlüssel ist nicht aktuell oder Zugriff wird nicht mit diesem Schlüssel gestattet . Schlüssel löschen und erneut probieren
                            if (EigenerAufruf == true)
                                return "ERROR: Es ist kein Zugriff mehr möglich. Starten Sie die App bitte neu.";

                            DesKey = null;
                            DesIv = null;
                            // Because the key fields were set to null just above, this nested call
                            // runs GetDesKey before resending the same XmlString.
                            return await clSenden.Senden(XmlString, true);
                        }
                        else
                        {
                            // Any other reply is taken to carry a three-character prefix before
                            // Base64 ciphertext. A shorter reply or bad Base64 throws and is
                            // turned into "ERROR:" by the catch below.
                            return clSenden.DESDecrypt(Convert.FromBase64String(antwort.Remove(0,3)), DesKey, DesIv);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }
        /// <summary>
        /// Encrypts UTF-8 text with the public key in an RSA CSP blob, using OAEP padding, and
        /// returns null if the provider raises a CryptographicException.
        /// </summary>
        public static byte[] RSAEncrypt(String Text, int KeySize, byte[] RsaKey)
        {
            byte[] encryptedData = null;

            // Create the byte array to hold the data.
            byte[] dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(Text);

            try
            {
                // Create a new instance of the RSACryptoServiceProvider Class
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeySize))
                {
                    // The imported blob supplies the key material actually used; for encryption a
                    // public-only blob is enough.
                    RSA.ImportCspBlob(RsaKey);

                    // Encrypt the passed byte array and specify OAEP padding.
                    encryptedData = RSA.Encrypt(dataToEncrypt, true);
                }

                return encryptedData;
            }
            // Catch and display a CryptographicException 
            // to the console.
            catch (CryptographicException e)
            {
                Console.WriteLine(e.Message);

                return null;
            }
        }
        /// <summary>
        /// Counterpart of RSAEncrypt: needs a blob that includes the private key and returns null
        /// when decryption fails, for example when the data was made for another key.
        /// </summary>
        public static byte[] RSADecrypt(byte[] DataToDecrypt, int KeySize, Byte[] RsaKey)
        {
            byte[] decryptedData = null;
            try
            {
                // Create a new instance of the RSACryptoServiceProvider.
                using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(KeySize))
                {
                    RSA.ImportCspBlob(RsaKey);

                    // Decrypt the passed byte array and specify OAEP padding.
                    decryptedData = RSA.Decrypt(DataToDecrypt, true);
                }

                return decryptedData;
            }
            // Catch and display a CryptographicException  
            // to the console.
            catch (CryptographicException e)
            {
                Console.WriteLine(e.ToString());

                return null;
            }
        }
        /// <summary>
        /// Triple DES with the provider's default mode and padding; Key and IV must be valid
        /// lengths for Triple DES, and the result is null after a CryptographicException.
        /// </summary>
        public static byte[] DESEncrypt(String Text, byte[] Key, Byte[] IV)
        {
            byte[] dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(Text);
            byte[] encrypted = null;
            try
            {
                // Create a memory stream.
                using (MemoryStream ms = new MemoryStream())
                {
                    // Create a CryptoStream using the memory stream and the 
                    // CSP DES key.  
                    using (CryptoStream encStream = new CryptoStream(ms, new TripleDESCryptoServiceProvider().CreateEncryptor(Key, IV), CryptoStreamMode.Write))
                    {
                        // Encrypt the passed byte array.
                        encStream.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                        // Writes the final padded block; without it ms would lack the last block
                        // and the server could not decrypt the message.
                        encStream.FlushFinalBlock();

                        // Read before the streams are disposed, because the using blocks close the
                        // underlying MemoryStream.
                        encrypted = ms.ToArray();
                        encStream.Close();
                        ms.Close();
                    }
                }
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
            }

            return encrypted;
        }
        /// <summary>
        /// Returns the UTF-8 plaintext, or an "ERROR:" string on a CryptographicException such as a
        /// wrong key or bad padding. Callers cannot tell that string apart from a real reply except
        /// by its prefix.
        /// </summary>
        public static String DESDecrypt(byte[] DataToDecrypt, Byte[] Key, Byte[] IV)
        {
            try
            {
                // Create a new MemoryStream using the passed 
                // array of encrypted data.
                using (MemoryStream ms = new MemoryStream(DataToDecrypt))
                {
                    // Create a CryptoStream using the memory stream and the 
                    // CSP DES key.  
                    using (CryptoStream encStream = new CryptoStream(ms, new TripleDESCryptoServiceProvider().CreateDecryptor(Key, IV), CryptoStreamMode.Read))
                    {
                        // Read the data out of the crypto stream.
                        byte[] fromEncrypt = new byte[DataToDecrypt.Length];

                        // The plaintext is never longer than the ciphertext, so a buffer the size
                        // of DataToDecrypt always fits. For example, 24 cipher bytes give at most
                        // 23 plaintext bytes after the padding is removed.
                        int gelesen = 0;
                        int anzahl;
                        // Read may return fewer bytes than asked for, so the loop keeps reading
                        // until it returns 0, and gelesen tracks the real plaintext length.
                        while ((anzahl = encStream.Read(fromEncrypt, gelesen, fromEncrypt.Length - gelesen)) > 0)
                            gelesen += anzahl;

                        return System.Text.Encoding.UTF8.GetString(fromEncrypt, 0, gelesen);
                    }
                }
            }
            catch (CryptographicException e)
            {
                return "ERROR: " + e.Message;
            }
        }
        /// <summary>
        /// Fills an RSAParameters from XML in the RSAKeyValue layout and imports it. Unknown child
        /// elements are ignored, and absent ones stay null in the parameters.
        /// </summary>
        private static void FromXmlString(RSACryptoServiceProvider rsa, String xmlString)
        {
            RSAParameters parameters = new RSAParameters();

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(xmlString);

            if (xmlDoc.DocumentElement.Name.Equals("RSAKeyValue"))
            {
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Modulus": parameters.Modulus = Convert.FromBase64String(node.InnerText); break;
                        case "Exponent": parameters.Exponent = Convert.FromBase64String(node.InnerText); break;
                        case "P": parameters.P = Convert.FromBase64String(node.InnerText); break;
                        case "Q": parameters.Q = Convert.FromBase64String(node.InnerText); break;
                        case "DP": parameters.DP = Convert.FromBase64String(node.InnerText); break;
                        case "DQ": parameters.DQ = Convert.FromBase64String(node.InnerText); break;
                        case "InverseQ": parameters.InverseQ = Convert.FromBase64String(node.InnerText); break;
                        case "D": parameters.D = Convert.FromBase64String(node.InnerText); break;
                    }
                }
            }
            else
            {
                // Thrown before anything is imported, so rsa keeps its previous key.
                throw new Exception("Invalid XML RSA key.");
            }

            rsa.ImportParameters(parameters);
        }
        /// <summary>
        /// Writes the key in the same RSAKeyValue layout that FromXmlString reads, with every value
        /// in Base64.
        /// </summary>
        private static String ToXmlString(RSACryptoServiceProvider rsa, Boolean includePrivateParameters = false)
        {
            var parameters = rsa.ExportParameters(includePrivateParameters);

            if (includePrivateParameters)
            {
                return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                                        Convert.ToBase64String(parameters.Modulus),
                                        Convert.ToBase64String(parameters.Exponent),
                                        Convert.ToBase64String(parameters.P),
                                        Convert.ToBase64String(parameters.Q),
                                        Convert.ToBase64String(parameters.DP),
                                        Convert.ToBase64String(parameters.DQ),
                                        Convert.ToBase64String(parameters.InverseQ),
                                        Convert.ToBase64String(parameters.D));
            }
            else
            {
                // Public-only form: modulus and exponent, which is what GetDesKey sends to the
                // server.
                return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                                        Convert.ToBase64String(parameters.Modulus),
                                        Convert.ToBase64String(parameters.Exponent));
            }
        }

        /// <summary>
        /// Uploads every unsent Sendeprotokoll row in one request and removes the rows the server
        /// confirms. It then deletes local data older than the retention cutoff. Returns "" on
        /// success, when there is nothing to send, or when a run is already busy; otherwise it
        /// returns a user-facing message.
        /// </summary>
        public static async Task<String> OffeneDatenSenden()
        {
            // Tested before the flag is set, so these two early returns leave the flag unchanged.
            if (SendetGerade)
                return "";
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                return "Es besteht im Moment keine Internetverbindung.";

            SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            SendetGerade = true;
            try
            {
                // Oldest first, so the server receives the actions in the order they were
                // recorded.
                List<Sendeprotokoll> Dat = _connection.Query<Sendeprotokoll>("select * from Sendeprotokoll where gesendet=0 order by ErstelltAm");
                if (Dat == null)
                    return "";
                if (Dat.Count == 0)
                    return "";

                //Prüfen ob Login noch gültig oder überhaupt vorhanden
                Dictionary<String, String> Parms = new Dictionary<string, string>();
                // One XML document carries the login block followed by one SetDatenAusZENLEVIA
                // action per row.
                XmlTextWriter MyWriter = clXML.GetXmlStringOpen();
                clXML.AddPersonalLogin(MyWriter, Parms);
                foreach (Sendeprotokoll Row in Dat)
                {
                    Parms.Clear();
                    // If adding a parameter throws, the exception is swallowed and the row is
                    // still written with whatever parameters were already added.
                    try
                    {
                        Parms.Add("datensatz_id", Row.Id.ToString());
                        Parms.Add("aktion", Row.Aktion);
                        Parms.Add("daten", Row.Daten);
                    }
                    catch { }
                    clXML.GetXmlStringAddToDo(MyWriter, "SetDatenAusZENLEVIA", Parms);
                }
                String Antwort = await clSenden.Senden(clXML.GetXmlStringClose(MyWriter));
                // Every transport or decryption error is reported as a login failure, and the rows
                // stay in Sendeprotokoll for the next run.
                if (Antwort.StartsWith("ERROR:"))
                    return "Kein Login möglich!";

                XmlDocument XmlDoc = clXML.GetXmlDokument(Antwort);
                if (XmlDoc != null)
                {
                    XmlNode TabNode = clXML.TabelleOpen(XmlDoc, null, "Login");
                    if (TabNode != null)
                    {
                        if (clXML.GetElementAlsString(XmlDoc, TabNode, "Result").ToLower() == "true") // Login korrekt
                        {
                            // The server answers each action in its own SetDatenAusZENLEVIA entry.
                            // Only rows it marks result true are deleted; the rest are sent again
                            // next time.
                            XmlNode GeneraliaNode = clXML.TabelleOpen(XmlDoc, null, "SetDatenAusZENLEVIA");
                            while (GeneraliaNode != null)
                            {
                                if (clXML.GetElementAlsString(XmlDoc, GeneraliaNode, "result").ToLower() == "true")
                                {
                                    int dID = clFunktionen.StringToInt32(clXML.GetElementAlsString(XmlDoc, GeneraliaNode, "datensatz_id"));
                                    // An id of 0 or below is skipped, so a missing or unreadable
                                    // datensatz_id never deletes anything.
                                    if (dID > 0)
                                        _connection.Execute("delete from Sendeprotokoll where id=?", dID);
                                }
                                GeneraliaNode = clXML.TabelleNext(XmlDoc, "SetDatenAusZENLEVIA", GeneraliaNode);
                            }

                            // Um Gerätespeicher zu sparen werden Daten gelöscht, die älter als 6 Monate sind
                            DateTime Aufbewahrung = clFunktionen.GetErstenTagDesMonats(DateTime.Now).AddMonths(-6);
                            // Cleanup runs only after a confirmed login, so a failed send never
                            // removes local data.
                            _connection.Execute("delete from Personal where ZuletztVerwendet<?", Aufbewahrung);
                            _connection.Execute("delete from Artikel where ZuletztVerwendet<?", Aufbewahrung);
                            _connection.Execute("delete from Dienstleistung where ZuletztVerwendet<?", Aufbewahrung);
                            // Erst Image/Mitarbeiter/Artikel/Dienstleistung und zum Schluß den Termin löschen
                            foreach (Termin Row in _connection.Query<Termin>("select Id, Ablist_id from Termin where datum<?", Aufbewahrung))
                            {
                                // The Termin rows are still needed here to find their child rows,
                                // which is why the child tables are cleared before the Termin rows
                                // are deleted.
                                _connection.Execute("delete from TerminFotos where Termin_id=? and Ablist_id=?", Row.Id, Row.Ablist_id);
                                _connection.Execute("delete from TerminMitarbeiter where Termin_id=?", Row.Id);
                                _connection.Execute("delete from TerminArtikel where Termin_id=?", Row.Id);
                                _connection.Execute("delete from TerminDienstleistung where Termin_id=?", Row.Id);
                            }
                            _connection.Execute("delete from Termin where datum<?", Aufbewahrung);
                            // This removes old protocol rows whether or not the server has
                            // confirmed them.
                            _connection.Execute("delete from Sendeprotokoll where ErstelltAm<?", Aufbewahrung);

                            // AppInfo wird wie Sendeprotokoll behandelt
                            foreach (AppInfo Row in _connection.Query<AppInfo>("select id from AppInfo where erfasst_zeit<?", Aufbewahrung))
                            {
                                // Attachments are found through their AppInfo ids, so they are
                                // deleted before the AppInfo rows themselves.
                                _connection.Execute("delete from AppInfoAnlagen where appinfo_id=?", Row.id);
                            }
                            _connection.Execute("delete from AppInfo where erfasst_zeit<?", Aufbewahrung);
                            return "";
                        }
                        else // Login nicht gültig! Fehlermeldung zurückgeben
                        {
                            // The server's own error text is preferred; a generic prompt is used
                            // only when no ERROR element is present.
                            String Fehler = clXML.GetElementAlsString(XmlDoc, TabNode, "ERROR");
                            if (Fehler == String.Empty)
                                Fehler = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            return Fehler;
                        }
                    }
                }

                // Reached when the reply is not valid XML or has no Login table.
                return "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.";
            }
            finally
            {
                // Runs on every exit after the flag was set, including the empty-list returns and
                // thrown exceptions, so the guard never stays stuck.
                SendetGerade = false;
            }
        }
        /// <summary>
        /// Same send-and-confirm flow as OffeneDatenSenden, applied to Arbeitszeiten rows.
        /// Confirmed rows are flagged as sent instead of deleted, and no retention cleanup follows.
        /// </summary>
        public static async Task<String> ArbeitszeitenSenden()
        {
            // This guard is separate from SendetGerade, so a working-time upload and a protocol
            // upload can run at the same time.
            if (ArbeitszeitenSendetGerade)
                return "";
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                return "Es besteht im Moment keine Internetverbindung.";

            SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            ArbeitszeitenSendetGerade = true;
            try
            {
                // Ordered by day and then by part of the day, so the server receives each day's
                // entries in sequence.
                List<Arbeitszeiten> Dat = _connection.Query<Arbeitszeiten>("select * from Arbeitszeiten where gesendet_kz=? order by datum,tagesabschnitt", 0);
                if (Dat == null)
                    return "";
                if (Dat.Count == 0)
                    return "";

                //Prüfen ob Login noch gültig oder überhaupt vorhanden
                Dictionary<String, String> Parms = new Dictionary<string, string>();
                XmlTextWriter MyWriter = clXML.GetXmlStringOpen();
                clXML.AddPersonalLogin(MyWriter, Parms);
                foreach (Arbeitszeiten Row in Dat)
                {
                    Parms.Clear();
                    try
                    {
                        Parms.Add("datensatz_id", Row.id.ToString());
                        // Dates and times are formatted with the device's short culture formats,
                        // so the server has to parse those same formats.
                        Parms.Add("datum", Row.datum.ToShortDateString());
                        Parms.Add("tagesabschnitt", Row.tagesabschnitt.ToString());

                        // Each part of the day sends a start and end time, plus the moment each
                        // value was recorded. There are three break pairs, p1 to p3, in addition
                        // to the overall start and end.
                        Parms.Add("beginn_uhrzeit", Row.beginn_uhrzeit.ToShortTimeString());
                        Parms.Add("beginn_erfasst", Row.beginn_erfasst.ToShortDateString() + " " + Row.beginn_erfasst.ToShortTimeString());

                        Parms.Add("ende_uhrzeit", Row.ende_uhrzeit.ToShortTimeString());
                        Parms.Add("ende_erfasst", Row.ende_erfasst.ToShortDateString() + " " + Row.ende_erfasst.ToShortTimeString());

                        Parms.Add("p1_beginn_uhrzeit", Row.p1_beginn_uhrzeit.ToShortTimeString());
                        Parms.Add("p1_beginn_erfasst", Row.p1_beginn_erfasst.ToShortDateString() + " " + Row.p1_beginn_erfasst.ToShortTimeString());

                        Parms.Add("p1_ende_uhrzeit", Row.p1_ende_uhrzeit.ToShortTimeString());
                        Parms.Add("p1_ende_erfasst", Row.p1_ende_erfasst.ToShortDateString() + " " + Row.p1_ende_erfasst.ToShortTimeString());

                        Parms.Add("p2_beginn_uhrzeit", Row.p2_beginn_uhrzeit.ToShortTimeString());
                        Parms.Add("p2_beginn_erfasst", Row.p2_beginn_erfasst.ToShortDateString() + " " + Row.p2_beginn_erfasst.ToShortTimeString());

                        Parms.Add("p2_ende_uhrzeit", Row.p2_ende_uhrzeit.ToShortTimeString());
                        Parms.Add("p2_ende_erfasst", Row.p2_ende_erfasst.ToShortDateString() + " " + Row.p2_ende_erfasst.ToShortTimeString());

                        Parms.Add("p3_beginn_uhrzeit", Row.p3_beginn_uhrzeit.ToShortTimeString());
                        Parms.Add("p3_beginn_erfasst", Row.p3_beginn_erfasst.ToShortDateString() + " " + Row.p3_beginn_erfasst.ToShortTimeString());

                        Parms.Add("p3_ende_uhrzeit", Row.p3_ende_uhrzeit.ToShortTimeString());
                        Parms.Add("p3_ende_erfasst", Row.p3_ende_erfasst.ToShortDateString() + " " + Row.p3_ende_erfasst.ToShortTimeString());
                        // The deletion flag is sent as a normal field, so deleted entries are
                        // uploaded like any other entry and the server handles the deletion.
                        Parms.Add("geloescht_kz", Row.geloescht_kz.ToString());
                    }
                    catch { }
                    clXML.GetXmlStringAddToDo(MyWriter, "SetArbeitszeiten", Parms);
                }
                // The same Senden path is used, so a rejected key is renewed transparently before
                // this reply arrives.
                String Antwort = await clSenden.Senden(clXML.GetXmlStringClose(MyWriter));
                if (Antwort.StartsWith("ERROR:"))
                    return "Kein Login möglich!";

                XmlDocument XmlDoc = clXML.GetXmlDokument(Antwort);
                if (XmlDoc != null)
                {
                    XmlNode TabNode = clXML.TabelleOpen(XmlDoc, null, "Login");
                    if (TabNode != null)
                    {
                        if (clXML.GetElementAlsString(XmlDoc, TabNode, "Result").ToLower() == "true") // Login korrekt
                        {
                            XmlNode NodeRuecktausch = clXML.TabelleOpen(XmlDoc, null, "SetArbeitszeiten");
                            while (NodeRuecktausch != null)
                            {
                                if (clXML.GetElementAlsString(XmlDoc, NodeRuecktausch, "result").ToLower() == "true")
                                {
                                    int dID = clFunktionen.StringToInt32(clXML.GetElementAlsString(XmlDoc, NodeRuecktausch, "datensatz_id"));
                                    // Marking rows as sent keeps them on the device, and the
                                    // gesendet_kz=0 filter above excludes them from later uploads.
                                    if (dID > 0)
                                        _connection.Execute("update Arbeitszeiten set gesendet_kz=1 where id=?", dID);
                                }
                                NodeRuecktausch = clXML.TabelleNext(XmlDoc, "SetArbeitszeiten", NodeRuecktausch);
                            }
                            // Success: returns "" whether or not the server confirmed every row,
                            // and unconfirmed rows are sent again next time.
                            return "";
                        }
                        else // Login nicht gültig! Fehlermeldung zurückgeben
                        {
                            String Fehler = clXML.GetElementAlsString(XmlDoc, TabNode, "ERROR");
                            if (Fehler == String.Empty)
                                Fehler = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            return Fehler;
                        }
                    }
                }

                return "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.";
            }
            finally
            {
                // Released on every exit after the flag was set, which lets the next call start a
                // new upload.
                ArbeitszeitenSendetGerade = false;
            }
        }
    }
}
