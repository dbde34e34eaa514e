/*
 * Reads values out of parsed XML and builds request XML. The reading helpers search only the
 * direct children of a node, match names ignoring case, and return null or string.Empty, depending
 * on the method, for a null document or node or for a missing match. Requests are written with an
 * XmlTextWriter over a MemoryStream: GetXmlStringOpen starts a PelveBex root, and each call to
 * GetXmlStringAddToDo, AddPersonalLogin or AddPersonalAbfrage appends one Anforderung element.
 * GetXmlStringClose then ends the document and returns it as a string, and GetXmlDokument parses a
 * reply back into an XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace ZENLEVIA
{
    public class clXML
    {
        /// <summary>
        /// Returns the first child of Node, or of the root element when Node is null, whose name
        /// equals any of the semicolon-separated names. Children are scanned in document order, so
        /// with "Kunde;Person" and children &lt;Person/&gt;&lt;Kunde/&gt; the &lt;Person&gt; node
        /// wins. Tabellenname must not be null, because it is split before any check.
        /// </summary>
        public static XmlNode TabelleOpen(XmlDocument xmlDoc, XmlNode Node, string Tabellenname)
        {
            if (xmlDoc == null)
                return null;

            string[] TN = Tabellenname.Split(';');

            if (Node == null)
            {
                Node = xmlDoc.DocumentElement;
            }

            if (Node == null)
                return null;

            for (int i = 0; i < Node.ChildNodes.Count; i++)
                foreach (string s in TN)
                {
                    if (Node.ChildNodes[i].Name.Equals(s, StringComparison.OrdinalIgnoreCase))
                    {
                        return Node.ChildNodes[i];
                    }
                }
            return null;
        }

        /// <summary>
        /// Continues a scan begun with TabelleOpen by walking the siblings after LastNode. It
        /// returns the next node that matches any of the names, or null at the end, so callers loop
        /// until null.
        /// </summary>
        public static XmlNode TabelleNext(XmlDocument xmlDoc, string Tabellenname, XmlNode LastNode)
        {
            if (xmlDoc == null)
                return null;

            if (LastNode == null)
                return null;

            string[] TN = Tabellenname.Split(';');

            for (XmlNode Node = LastNode.NextSibling; Node != null; Node = Node.NextSibling)
            {
                foreach (string s in TN)
                    if (Node.Name.Equals(s, StringComparison.OrdinalIgnoreCase))
                    {
                        return Node;
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns the Value of the first child node of the first child named Feldname that has
        /// children, so &lt;Name&gt;abc&lt;/Name&gt; gives "abc". A null Feldname matches nothing
        /// and gives string.Empty.
        /// </summary>
        public static string GetFeld(XmlDocument xmlDoc, XmlNode Node, string Feldname)
        {
            if (xmlDoc == null)
                return string.Empty;

            if (Node == null)
                return string.Empty;

            if (Feldname == string.Empty)
                return string.Empty;

            XmlNode Feld = null;

            for (int i = 0; i < Node.ChildNodes.Count; i++)
            {
                if (Node.ChildNodes[i].Name.Equals(Feldname, StringComparison.OrdinalIgnoreCase))
                {
                    Feld = Node.ChildNodes[i];
                    // Matching children without children are skipped. If the first inner node is
                    // an element, its null Value is returned as is.
                    if (Feld.HasChildNodes)
                        return Feld.ChildNodes[0].Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first child node of the first match that has children, and stops there. A
        /// match without children is kept only when its own Value is non-null, and a later match
        /// that has children still replaces it.
        /// </summary>
        public static XmlNode GetElement(XmlDocument xmlDoc, XmlNode Node, string Feldname)
        {
            if (xmlDoc == null)
                return null;

            if (Node == null)
                return null;

            if (Feldname == string.Empty)
                return null;

            XmlNode Element = null;
            XmlNode Feld = null;

            for (int i = 0; i < Node.ChildNodes.Count; i++)
            {
                if (Node.ChildNodes[i].Name.Equals(Feldname, StringComparison.OrdinalIgnoreCase))
                {
                    Feld = Node.ChildNodes[i];
                    if (Feld.HasChildNodes)
                    {
                        Element = Feld.ChildNodes[0];
                        break;
                    }
                    else
                    {
                        if (Feld.Value != null)
                        {
                            Element = Feld;
                        }
                    }
                }
            }
            return Element;
        }

        /// <summary>
        /// For &lt;Adresse&gt;&lt;Ort&gt;Bonn&lt;/Ort&gt;&lt;/Adresse&gt; and Feldname "Adresse",
        /// GetElement returns &lt;Ort&gt;. Its Value is null, so the InnerText "Bonn" comes back.
        /// </summary>
        public static string GetElementAlsString(XmlDocument xmlDoc, XmlNode Node, string Feldname)
        {
            if (xmlDoc == null)
                return string.Empty;

            if (Node == null)
                return string.Empty;

            if (Feldname == string.Empty)
                return string.Empty;

            XmlNode Element = GetElement(xmlDoc, Node, Feldname);
            if (Element == null)
                return string.Empty;

            if (Element.Value == null)
                return Element.InnerText;
            else
                return Element.Value;
        }

        /// <summary>
        /// Bad arguments give string.Empty. A missing match gives null, and so does a found
        /// element, because an element's Value is null.
        /// </summary>
        public static object GetElementValue(XmlDocument xmlDoc, XmlNode Node, string Feldname)
        {
            if (xmlDoc == null)
                return string.Empty;

            if (Node == null)
                return string.Empty;

            if (Feldname == string.Empty)
                return string.Empty;

            XmlNode Element = GetElement(xmlDoc, Node, Feldname);
            if (Element != null)
                return Element.Value;

            return null;
        }

        /// <summary>
        /// Only the first child named Feldname is examined, so later children with the same name
        /// are never checked. Bad arguments give string.Empty, while no match or a missing
        /// attribute gives null.
        /// </summary>
        public static string GetAttribut(XmlDocument xmlDoc, XmlNode Node, string Feldname, string Attribut)
        {
            if (xmlDoc == null)
                return string.Empty;

            if (Node == null)
                return string.Empty;

            if (Feldname == string.Empty)
                return string.Empty;

            if (Attribut == string.Empty)
                return string.Empty;

            for (int i = 0; i < Node.ChildNodes.Count; i++)
            {
                if (Node.ChildNodes[i].Name.Equals(Feldname, StringComparison.OrdinalIgnoreCase))
                {
                    XmlAttributeCollection ax = Node.ChildNodes[i].Attributes;
                    if (ax == null)
                        break;

                    XmlAttribute a = (XmlAttribute)ax.GetNamedItem(Attribut);
                    if (a != null)
                        if (a.Value != null)
                            return a.Value;
                        else
                            break;
                    else
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for the attribute on Node and then on its direct parent only. It returns
        /// string.Empty when neither has it.
        /// </summary>
        public static string GetAttribut(XmlNode Node, string Attribut)
        {
            if (Node == null)
                return string.Empty;

            if (Attribut == string.Empty)
                return string.Empty;

            if (Node.Attributes != null)
            {
                XmlAttributeCollection ax = Node.Attributes;
                if (ax != null)
                {
                    XmlAttribute a = (XmlAttribute)ax.GetNamedItem(Attribut);
                    if (a != null)
                        if (a.Value != null)
                            return a.Value;
                }
            }

            if (Node.ParentNode == null)
                return string.Empty;

            if (Node.ParentNode.Attributes != null)
            {
                XmlAttributeCollection ax = Node.ParentNode.Attributes;
                if (ax != null)
                {
                    XmlAttribute a = (XmlAttribute)ax.GetNamedItem(Attribut);
                    if (a != null)
                        if (a.Value != null)
                            return a.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the attribute from the root element and gives null when it is absent. The document
        /// must have a root element, because root is dereferenced directly.
        /// </summary>
        public static string GetAttribut(XmlDocument XmlDoc, string Attribut)
        {
            if (XmlDoc == null)
                return string.Empty;

            if (Attribut == string.Empty)
                return string.Empty;

            XmlElement root = XmlDoc.DocumentElement;
            if (root.Attributes != null)
            {
                XmlAttributeCollection ax = root.Attributes;
                if (ax != null)
                {
                    XmlAttribute a = (XmlAttribute)ax.GetNamedItem(Attribut);
                    if (a != null)
                        if (a.Value != null)
                            return a.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a request batch under the root "PelveBex". Add requests with GetXmlStringAddToDo,
        /// then finish with GetXmlStringClose.
        /// </summary>
        public static XmlTextWriter GetXmlStringOpen()
        {
            // The fresh MemoryStream is reached again later through BaseStream in
            // GetXmlStringClose.
            XmlTextWriter tw = new XmlTextWriter(new MemoryStream(), System.Text.Encoding.UTF8);
            tw.Formatting = Formatting.Indented;
            tw.WriteStartDocument();
            tw.WriteStartElement("PelveBex");
            return tw;
        }

        /// <summary>
        /// Accepts only writers from GetXmlStringOpen, because BaseStream is cast to MemoryStream.
        /// The root and the document must be ended and flushed before reading, or buffered output
        /// would be left out. Reading closes the stream, so the writer cannot be used afterwards.
        /// </summary>
        public static string GetXmlStringClose(XmlTextWriter tw)
        {
            tw.WriteEndElement();
            tw.WriteEndDocument();
            tw.Flush();
            return MemoryStreamToString((MemoryStream)tw.BaseStream);
        }

        public static void GetXmlStringAddToDo(XmlTextWriter tw, string ToDo, Dictionary<string, string> WeitereWerte)
        {
            tw.WriteStartElement("Anforderung");
            tw.WriteElementString("ToDo", ToDo);
            if (WeitereWerte != null)
            {
                foreach (var wert in WeitereWerte)
                {
                    tw.WriteElementString(wert.Key, wert.Value);
                }
            }
            tw.WriteEndElement();
        }

        /// <summary>
        /// Produces in one call the same output as GetXmlStringOpen, a single GetXmlStringAddToDo
        /// and GetXmlStringClose.
        /// </summary>
        public static string GetXmlString(string ToDo, Dictionary<string, string> WeitereWerte)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter tw = new XmlTextWriter(ms, System.Text.Encoding.UTF8);

            tw.Formatting = Formatting.Indented;

            tw.WriteStartDocument();
            tw.WriteStartElement("PelveBex");

            tw.WriteStartElement("Anforderung");

            tw.WriteElementString("ToDo", ToDo);

            if (WeitereWerte != null)
            {
                foreach (var wert in WeitereWerte)
                {
                    tw.WriteElementString(wert.Key, wert.Value);
                }
            }
            tw.WriteEndElement();

            tw.WriteEndElement();
            tw.WriteEndDocument();

            tw.Flush();

            return MemoryStreamToString(ms);
        }

        public static string MemoryStreamToString(MemoryStream ms)
        {
            string strText = string.Empty;

            // The writer leaves the position at the end of its output, so the stream is rewound
            // before reading. Disposing the reader also closes ms.
            ms.Position = 0;

            using (StreamReader inStreamReader = new StreamReader(ms, System.Text.Encoding.UTF8))
            {
                strText = inStreamReader.ReadToEnd();
                inStreamReader.Close();
            }

            return strText;
        }

        private static MemoryStream StringToMemoryStream(string s)
        {
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(s));
        }

        public static XmlDocument GetXmlDokument(string XmlString)
        {
            XmlDocument d = new XmlDocument();
            // A null resolver keeps the parser from fetching external DTDs or entities.
            d.XmlResolver = null;
            // Any failure while loading, including null or malformed text, yields null instead of
            // an exception.
            try
            {
                d.LoadXml(XmlString);
                return d;
            }
            catch
            {

            }
            return null;
        }

        public static void AddPersonalLogin(XmlTextWriter tw, Dictionary<string, string> Werte, bool FirmendatenPruefen = false)
        {
            // Application.Current must be the App type, because its login data is read without a
            // null check.
            App app = Xamarin.Forms.Application.Current as App;

            // Dictionary.Add throws on a duplicate key, so Werte must not already hold these
            // names. Entries the caller added earlier are sent along with them.
            Werte.Add("AppName", app.AppName);
            Werte.Add("Benutzername", app.Benutzer);
            Werte.Add("Passwort", app.Passwort);
            Werte.Add("GeraeteId", app.DeviceGuid);
            Werte.Add("GeraeteInfo", Xamarin.Forms.Device.Idiom.ToString());
            Werte.Add("GeraeteOS", Xamarin.Forms.Device.RuntimePlatform.ToString());
            Werte.Add("PushUserId", App.PushUserId);
            if (FirmendatenPruefen)
            {
                Werte.Add("SendFirmeninfo", "true");
            }

            GetXmlStringAddToDo(tw, "Personal_Login", Werte);
            // Clearing the dictionary after writing lets the caller reuse it for the next request.
            Werte.Clear();
        }

        public static void AddPersonalAbfrage(XmlTextWriter tw, Dictionary<string, string> Werte, string Personal_id)
        {
            // Clearing first drops any leftover entries. Unlike AddPersonalLogin, this method
            // leaves Info and Abfrage in Werte afterwards.
            Werte.Clear();
            Werte.Add("Info", "Personalstamm");
            // Personal_id is wrapped in single quotes with each embedded quote doubled, and null
            // is treated as empty, so ab'c becomes 'ab''c'.
            Werte.Add("Abfrage",
                        "select " +
                        "k.id, " +
                        "k.nummer, " +
                        "ka.vorname, " +
                        "ka.namensvorsatz, " +
                        "ka.nachname, " +
                        "d.bezeichnung as titel, " +
                        "k.fotos ," +
                        "ka.strasse, " +
                        "ka.hausnummer, " +
                        "ka.land, " +
                        "ka.plz, " +
                        "ka.ort, " +
                        "ka.latitude, " +
                        "ka.longitude ," +
                        "e.telefon," +
                        "e.mobiltelefon," +
                        "e.email " +

                        "from personalstamm k " +
                        "join gempersonen ka on ka.id=k.person_id " +
                        "left outer join aufbezeichnungstamm d on d.id=ka.titel_id left outer join gemkommunikation e on e.id=k.kommunikation_id " +

                        "where k.id='" + (Personal_id ?? string.Empty).Replace("'", "''") + "'"
                        );

            // Sends the query text and the Personalstamm label as one GetDbSingleSelect request.
            GetXmlStringAddToDo(tw, "GetDbSingleSelect", Werte);
        }
    }
}
