/*
 * Builds an INI-style text snapshot of one appointment (its fields, employees, photos, articles,
 * services and current coordinates) and sends it to the server in one XML request along with the
 * login data. The XML writer is opened first and the login block is written. The same dictionary
 * is then reused for the action name and the assembled text, and the writer is closed and handed
 * to clSenden.Senden. The reply is checked in a fixed order: an "ERROR:" prefix, then the Login
 * table and its Result, then each SetDatenAusZENLEVIA entry. A loading indicator covers the
 * exchange and is hidden before any alert.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;

namespace ZENLEVIA;

/// <summary>
/// Termine
/// </summary>
public partial class PageTerminuebersicht : ContentPage
{
    /// <summary>
    /// Declared async void, so callers cannot await it. Every outcome, success aside, is reported
    /// only through alerts on this page.
    /// </summary>
    private async void OfflineASErstellen(clDaten.clTermin Termin)
    {
        XmlTextWriter tw = clXML.GetXmlStringOpen();
        Dictionary<string, string> Werte = [];
        ShowLoading("Das Offlineformular wird erstellt und versendet...");
        clXML.AddPersonalLogin(tw, Werte, false);
        Werte.Clear();
        Werte.Add("aktion", "OfflineArbeitsscheinSenden");
        string DatenString = string.Empty;
        // Only the first company row is read. Firma[0] below requires at least one row, and an
        // empty table makes that indexing throw.
        List<Firma> Firma = _connection!.Query<Firma>("select firma_id from firma LIMIT 1");
        // The text is INI-like: a bracketed section header, then key=value lines, each ended by
        // Environment.NewLine.
        DatenString += "[Termin]" + Environment.NewLine;
        DatenString += "Ablist_id=" + Termin.Ablist_id.ToString() + Environment.NewLine;
        DatenString += "Kunden_id=" + Termin.Kunde_id.ToString() + Environment.NewLine;
        DatenString += "Objekt_id=" + Termin.Objekt_id.ToString() + Environment.NewLine;
        DatenString += "Position_id=" + Termin.Position_id.ToString() + Environment.NewLine;
        DatenString += "Tourenplan_id=" + Termin.Tourenplan_id.ToString() + Environment.NewLine;
        DatenString += "Firma_id=" + Firma[0].Firma_id.ToString() + Environment.NewLine;
        DatenString += "Status=" + Termin.Status.ToString() + Environment.NewLine;
        DatenString += "AnAbmeldungen=" + Termin.AnAbmeldungen + Environment.NewLine;
        // These notes are appended to Termin.Kommentar itself, not to a copy, so a second call on
        // the same appointment appends them again.
        if (Termin.RueckwirkendGestartet)
        {
            Termin.Kommentar += "\nDieser Termin wurde rückwirkend gestartet.";
        }
        if (Termin.RueckwirkendGestoppt)
        {
            Termin.Kommentar += "\nDieser Termin wurde rückwirkend gestoppt.";
        }
        DatenString += "Terminkommentar=" + Termin.Kommentar + Environment.NewLine;
        DatenString += "Ausfuehrungsort=Ausführungsort (" + Termin.BezeichnungKundeOderObjekt + " " + Termin.KundeObjekt_Nummer + ")" + Environment.NewLine;
        DatenString += "Ausfuehrungsortdetails=" + Termin.BezeichnungUndAdresse + Environment.NewLine;
        DatenString += "Position_bezeichnung=" + Termin.Pos_Bezeichnung + Environment.NewLine;
        DatenString += "Terminunterschrift=" + Termin.FormularIniString + Environment.NewLine;
        bool DLVorhanden = false;
        bool MitarbeiterVorhanden = false;
        bool ArtikelVorhanden = false;
        bool FotosVorhanden = false;
        // The flags only guard the loops below. The section headers and Anzahl lines are written
        // even when a list is empty, giving for example "[Fotos]" and "Anzahl=0".
        if (Termin.DienstleistungsListe.Count > 0)
        {
            DLVorhanden = true;
        }
        if (Termin.Mitarbeiter.Count > 0)
        {
            MitarbeiterVorhanden = true;
        }
        if (Termin.ArtikelListe.Count > 0)
        {
            ArtikelVorhanden = true;
        }
        if (Termin.FotosBase64ImageListe.Count > 0)
        {
            FotosVorhanden = true;
        }
        DatenString += "[Mitarbeiter]" + Environment.NewLine;
        // Anzahl is written before the numbered sections, so a reader can expect that many blocks.
        // With two employees the output is [Mitarbeiter1] and [Mitarbeiter2].
        DatenString += "Anzahl=" + Termin.Mitarbeiter.Count.ToString() + Environment.NewLine;
        if (MitarbeiterVorhanden == true)
        {
            int Zaehler = 0;
            foreach (clDaten.clMitarbeiter Item in Termin.Mitarbeiter)
            {
                Zaehler++;
                // Numbering starts at 1 because Zaehler is incremented before it is used.
                DatenString += "[Mitarbeiter" + Zaehler.ToString() + "]" + Environment.NewLine;
                DatenString += "Name=" + Item.Personal.Bezeichnung + Environment.NewLine;
                DatenString += "Personal_id=" + Item.Personal.Personal_id.ToString() + Environment.NewLine;
                DatenString += "Status=" + Item.Status.ToString() + Environment.NewLine;
                DatenString += "AnAbmeldungen=" + Item.AnAbmeldungen + Environment.NewLine;
            }
        }
        DatenString += "[Fotos]" + Environment.NewLine;
        DatenString += "Anzahl=" + Termin.FotosBase64ImageListe.Count.ToString() + Environment.NewLine;
        if (FotosVorhanden == true)
        {
            for (int i = 0; i < Termin.FotosBase64ImageListe.Count; i++)
            {
                // Photo sections use i + 1 so their numbering also starts at 1, matching the other
                // lists.
                DatenString += "[Foto" + (i + 1).ToString() + "]" + Environment.NewLine;
                DatenString += "Base64=" + Termin.FotosBase64ImageListe[i] + Environment.NewLine;
            }
        }
        DatenString += "[Artikel]" + Environment.NewLine;
        DatenString += "Anzahl=" + Termin.ArtikelListe.Count.ToString() + Environment.NewLine;
        if (ArtikelVorhanden == true)
        {
            int Zaehler = 0;
            foreach (clDaten.clArtikel Item in Termin.ArtikelListe)
            {
                Zaehler++;
                DatenString += "[Artikel" + Zaehler.ToString() + "]" + Environment.NewLine;
                DatenString += "Artikel_id=" + Item.NummerUndEan + Environment.NewLine;
                DatenString += "EAN=" + Item.NummerUndEan + Environment.NewLine;
                DatenString += "Name=" + Item.Bezeichnung + Environment.NewLine;
                DatenString += "Menge=" + Item.Menge.ToString() + Environment.NewLine;
                DatenString += "Mengeneinheit=" + Item.Mengeneinheit + Environment.NewLine;
                // The article image goes in as its Base64 text on a single value line, like the
                // photos above.
                DatenString += "Artikelbildalsbase64=" + Item.Bildalsbase64 + Environment.NewLine;
            }
        }
        DatenString += "[Dienstleistungen]" + Environment.NewLine;
        DatenString += "Anzahl=" + Termin.DienstleistungsListe.Count.ToString() + Environment.NewLine;
        if (DLVorhanden == true)
        {
            int Zaehler = 0;
            foreach (clDaten.clDienstleistung Item in Termin.DienstleistungsListe)
            {
                Zaehler++;
                DatenString += "[Dienstleistung" + Zaehler.ToString() + "]" + Environment.NewLine;
                DatenString += "Dienstleistungbezeichnung=" + Item.Bezeichnung + Environment.NewLine;
                DatenString += "Menge=" + Item.Menge.ToString() + Environment.NewLine;
                DatenString += "Mengeneinheit=" + Item.Mengeneinheit + Environment.NewLine;
                DatenString += "Dienstleistung_id=" + Item.Dienstleistung_id.ToString() + Environment.NewLine;
                DatenString += "Text=" + Item.Text + Environment.NewLine;
            }
        }
        // The section header is written before the lookup, so if both attempts fail the request
        // still carries an empty [Koordinaten] section.
        DatenString += "[Koordinaten]" + Environment.NewLine;
        try
        {
            // First attempt. Any exception falls through to the retry below instead of ending the
            // send.
            clGEO.clKoordinaten k = await clGEO.KoordinatenBelegen();
            DatenString += "Koordinaten_kz=" + k.Koordinaten_kz.ToString() + Environment.NewLine;
            DatenString += "Latitude=" + k.Latitude.ToString() + Environment.NewLine;
            DatenString += "Longitude=" + k.Longitude.ToString() + Environment.NewLine;
            DatenString += "Altitude=" + k.Altitude.ToString() + Environment.NewLine;
            DatenString += "Koordinaten_fehler=" + k.Koordinaten_fehler + Environment.NewLine;
        }
        catch
        {
            try
            {
                clGEO.clKoordinaten k = new clGEO.clKoordinaten();
                if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS the lookup runs twice and only the second result is kept. If either
                    // call throws, the outer catch leaves the section empty.
                    for (int i = 0; i < 2; i++)
                    {
                        k = await clGEO.KoordinatenBelegen();
                    }
                }
                else
                {
                    k = await clGEO.KoordinatenBelegen();
                }
                DatenString += "Koordinaten_kz=" + k.Koordinaten_kz.ToString() + Environment.NewLine;
                DatenString += "Latitude=" + k.Latitude.ToString() + Environment.NewLine;
                DatenString += "Longitude=" + k.Longitude.ToString() + Environment.NewLine;
                DatenString += "Altitude=" + k.Altitude.ToString() + Environment.NewLine;
                DatenString += "Koordinaten_fehler=" + k.Koordinaten_fehler + Environment.NewLine;
            }
            catch { }
        }
        Werte.Add("daten", DatenString);
        clXML.GetXmlStringAddToDo(tw, "SetDatenAusZENLEVIA", Werte);
        // Closing the writer produces the finished XML string, and Senden returns the server reply
        // as text.
        string XmlString = await clSenden.Senden(clXML.GetXmlStringClose(tw), false);
        // A reply starting with "ERROR:" is shown verbatim, and the method returns without parsing
        // any XML.
        if (XmlString.StartsWith("ERROR:") == true)
        {
            HideLoading();
            await DisplayAlert("Kein Login möglich!", XmlString, "OK");
            return;
        }
        // The result is still null-checked below, and a null document leads to the same connection
        // message as a missing Login table.
        XmlDocument? x = clXML.GetXmlDokument(XmlString)!;
        // The indicator is hidden once parsing is done, before any of the alerts that follow.
        HideLoading();
        if (x != null)
        {
            XmlNode? nodeTab = clXML.TabelleOpen(x, null, "Login");
            if (nodeTab != null)
            {
                string? result = clXML.GetElementAlsString(x, nodeTab, "Result");
                // The comparison ignores case, so "True" and "TRUE" both count as a successful
                // login.
                if (result!.ToLower() == "true")
                {
                    XmlNode? xmlnode01 = clXML.TabelleOpen(x, null, "SetDatenAusZENLEVIA");
                    // Walks every SetDatenAusZENLEVIA entry; an entry whose result is not "true"
                    // shows a message, while a successful entry shows none.
                    while (xmlnode01 != null)
                    {
                        if (clXML.GetElementAlsString(x, xmlnode01, "result").ToLower() != "true")
                        {
                            await DisplayAlert("Fehler", "Das Offlineformular konnte nicht übertragen werden.", "OK");
                        }
                        xmlnode01 = clXML.TabelleNext(x, "SetDatenAusZENLEVIA", xmlnode01!);
                    }
                }
                else
                {
                    string? Error = clXML.GetElementAlsString(x, nodeTab, "ERROR");
                    // When the server gives no ERROR text, a generic login hint is shown in its
                    // place.
                    if (Error == string.Empty)
                    {
                        Error = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                    }
                    await DisplayAlert("Kein Login möglich!", Error!, "OK");
                }
            }
            else
            {
                // A reply without a Login table is treated like no connection and gets the same
                // text as an unreadable document.
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }
        else
        {
            await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
        }
    }
}
