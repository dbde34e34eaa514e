using System;
using System.Collections.Generic;

namespace ZENLEVIA
{
    public class clIni
    {
        #region "Klasse"

        #region "clIniString"
        /// <summary>
        /// Kasse zur bildung einer IniString-Liste
        /// </summary>
        public class clIniString
        {
            public string Gruppe = string.Empty;
            public string Bereich = string.Empty;
            public List<string> Elemente = new List<string>();
        }
        #endregion

        #endregion

        #region "IniStringListe"

        #region "GetIniStringListe"
        /// <summary>
        /// Erstellt eine IniString-Liste aus einem Text
        /// </summary>
        /// <param name="IniStringDaten">Key/Value-Text mit Gruppen- und Bereichsinformation</param>
        /// <returns>Eine IniString-Liste</returns>
        public static List<clIniString> GetIniStringListe(string IniStringDaten)
        {
            List<clIniString> IniStringListe = new List<clIniString>();
            clIniString IniString = new clIniString();
            bool NeueGruppe = false;
            string Gruppe = string.Empty;
            string Bereich = string.Empty;

            List<string> StringListe = clFunktionen.StringToStringListe(IniStringDaten, false);
            for (int iZeile = 0; iZeile < StringListe.Count; iZeile++)
            {
                string Text = StringListe[iZeile];
                // Empty lines are skipped. Lines are matched as given; whether they were trimmed
                // depends on StringToStringListe.
                if (Text != string.Empty)
                {
                    // Gruppen- oder Bereichsinformation wird im Schritt Elemente erkannt
                    bool pruefeGruppeBereich = true;
                    // Gruppe
                    if (Text.StartsWith("{", StringComparison.Ordinal))
                    {
                        // A "{...}" line always opens a new entry, even for a repeated group name.
                        // The current section name is carried over until the next "[...]" line.
                        pruefeGruppeBereich = false;
                        Gruppe = Text;
                        // Gruppen-Zeichen wegschneiden
                        Gruppe = Gruppe.TrimStart(' ', '{');
                        Gruppe = Gruppe.TrimEnd(' ', '}');
                        // Objekt für die Key/Value-Liste belegen
                        IniString = new clIniString();
                        NeueGruppe = true;
                        IniString.Gruppe = Gruppe;
                        IniStringListe.Add(IniString);
                    }
                    // Bereich
                    if (Text.StartsWith("[", StringComparison.Ordinal) == true)
                    {
                        pruefeGruppeBereich = false;
                        Bereich = Text;
                        // Bereichs-Zeichen wegschneiden
                        Bereich = Bereich.TrimStart(' ', '[');
                        Bereich = Bereich.TrimEnd(' ', ']');
                        bool NeuerBereich = true;
                        // Der erste Bereich wird Teil einer Gruppe
                        if (Gruppe != string.Empty & NeueGruppe == true)
                        {
                            // Wenn die Liste leer ist, dann diesen Index verwenden
                            if (IniString.Bereich == string.Empty & IniString.Elemente.Count == 0)
                            {
                                IniString.Bereich = Bereich;
                                NeuerBereich = false;
                            }
                        }
                        // Neuer Bereich
                        if (NeuerBereich == true)
                        {
                            // Objekt für die Key/Value-Liste belegen
                            IniString = new clIniString();
                            // NeueGruppe only records that some entry exists to add lines to. It
                            // is never reset to false once set.
                            NeueGruppe = true;
                            IniString.Gruppe = Gruppe;
                            IniString.Bereich = Bereich;
                            IniStringListe.Add(IniString);
                        }
                    }
                    // Prüfe ob Gruppen u. Bereichinformation geprüft wurde
                    if (pruefeGruppeBereich == true)
                    {
                        // Wenn noch keine Gruppe erstellt wurde, dann diese erstellen
                        if (NeueGruppe == false)
                        {
                            // Objekt für die Key/Value-Liste belegen
                            IniString = new clIniString();
                            NeueGruppe = true;
                            IniString.Gruppe = Gruppe;
                            IniString.Bereich = Bereich;
                            IniStringListe.Add(IniString);
                        }
                        // Prüfe ob das Return-Zeichen vorhanden ist und setzte es in einem neuen Zeile  
                        if (Text.IndexOf("<<RET>>", StringComparison.Ordinal) >= 0 || Text.IndexOf("<<MFRET>>", StringComparison.Ordinal) >= 0)
                            IniString.Elemente.Add(RETInNewLine(Text));
                        else
                            // Text ist ein normaler Wert in einer Gruppe
                            IniString.Elemente.Add(Text);
                    }
                }
            }
            return IniStringListe;
        }
        #endregion

        #region "StringAusIniString"
        /// <summary>
        /// Liefert einen Wert aus einer IniString-Liste
        /// </summary>
        /// <param name="IniStringListe">IniString-Liste</param>
        /// <param name="Key">Schlüssel nach dem Gesucht wird</param>
        /// <param name="Gruppe">Gruppe in der der Schlüssel sein soll</param>
        /// <param name="Bereich">Bereich in der der Schlüssel sein soll</param>
        /// <returns>Wenn Schlüssel gefunden, dann den Wert</returns>
        public static string StringAusIniString(List<clIniString> IniStringListe, string Key, string Gruppe, string Bereich)
        {
            if (IniStringListe == null)
                return string.Empty;

            // Durchsuche die IniString-Liste
            if (Key.EndsWith("=", StringComparison.Ordinal) == false)
                Key = Key.Trim() + "=";
            for (int i = 0; i < IniStringListe.Count; i++)
            {
                clIniString IniString = IniStringListe[i];
                // Gesuchte Gruppe
                bool SuchenInGruppe = false;
                // An empty group or section acts as a wildcard. The first entry in list order that
                // holds the key wins.
                if (Gruppe == string.Empty)
                    SuchenInGruppe = true;
                else
                {
                    // Gruppen-Zeichen wegschneiden
                    Gruppe = Gruppe.TrimStart(' ', '{');
                    Gruppe = Gruppe.TrimEnd(' ', '}');
                    if (IniString.Gruppe.Equals(Gruppe, StringComparison.OrdinalIgnoreCase))
                        SuchenInGruppe = true;
                }
                // Gesuchter Bereich
                bool SuchenInBereich = false;
                if (Bereich == string.Empty)
                    SuchenInBereich = true;
                else
                {
                    // Bereichs-Zeichen wegschneiden
                    Bereich = Bereich.TrimStart(' ', '[');
                    Bereich = Bereich.TrimEnd(' ', ']');
                    if (IniString.Bereich.Equals(Bereich, StringComparison.OrdinalIgnoreCase))
                        SuchenInBereich = true;
                }
                // Prüfe, ob in diesem Bereich gesucht werden soll
                if (SuchenInGruppe == true & SuchenInBereich == true)
                {
                    // Durchsuche die IniString-Liste
                    for (int iElement = 0; iElement < IniString.Elemente.Count; iElement++)
                    {
                        string Element = IniString.Elemente[iElement];
                        // The value is everything after the first "=". For "ab=x=y" that gives
                        // "x=y". A missing key gives an empty string, the same as an empty value.
                        if (Element.StartsWith(Key, StringComparison.OrdinalIgnoreCase) == true)
                            return clFunktionen.StringRightAbIndex(Element, Element.IndexOf("=", StringComparison.Ordinal) + 1);
                    }
                }
            }
            return string.Empty;
        }
        #endregion

        #region "IntAusIniString"
        /// <summary>
        /// Liefert einen Wert aus einer IniString-Liste
        /// </summary>
        /// <param name="IniStringListe">IniString-Liste</param>
        /// <param name="Key">Schlüssel nach dem Gesucht wird</param>
        /// <param name="Gruppe">Gruppe in der der Schlüssel sein soll</param>
        /// <param name="Bereich">Bereich in der der Schlüssel sein soll</param>
        /// <returns>Wenn Schlüssel gefunden, dann den Wert</returns>
        public static int IntAusIniString(List<clIniString> IniStringListe, string Key, string Gruppe, string Bereich)
        {
            // A missing key passes an empty string into StringToInt32, so the result for a missing
            // key depends on that helper.
            return clFunktionen.StringToInt32(StringAusIniString(IniStringListe, Key, Gruppe, Bereich));
        }
        #endregion

        #region "RETInNewLine"
        /// <summary>
        /// Ersetztzt das Return-Zeichen <<RET>> bzw <<MFRET>> in einem neuen Zeile
        /// </summary>
        /// <param name="Text">Text wo das Return-Zeichen enthalten ist</param>
        /// <returns>Text wo Return-Anweisung in einem neuen Zeile gesetzt wird</returns>
        public static string RETInNewLine(string Text)
        {
            // Only one marker type is replaced. If a line has <<RET>>, any <<MFRET>> in it stays
            // as it is.
            if (Text.IndexOf("<<RET>>", StringComparison.Ordinal) >= 0)
                return Text.Replace("<<RET>>", Environment.NewLine);
            else
            {
                if (Text.IndexOf("<<MFRET>>", StringComparison.Ordinal) >= 0)
                    return Text.Replace("<<MFRET>>", Environment.NewLine);
            }
            return Text;
        }
        #endregion

        #endregion
    }
}
