using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;
using System.Threading.Tasks;
using System.Text;
using ZENLEVIA.Controls;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAsFormular : ContentPage
    {
        /// <summary>
        /// Documents read by DokumenteLesen; Dokumentauswahl_Clicked offers them for selection.
        /// </summary>
        List<clDokument> ListeDokumente = new List<clDokument>();
        /// <summary>
        /// The single Termin from the first constructor; photo actions and the image page use it.
        /// </summary>
        clDaten.clTermin Termin;
        /// <summary>
        /// Set by the photo actions; returned by GetWurdenDatenGeaendert.
        /// </summary>
        bool DatenGeaendert;
        /// <summary>
        /// Every Termin the form is for; the first one supplies the data when metafiles are
        /// requested, and saving sends one item per entry.
        /// </summary>
        List<clDaten.clTermin> Termine;
        /// <summary>
        /// True when a new form is filled; false when a stored form is only shown.
        /// </summary>
        bool Neuanlage;
        /// <summary>
        /// Guards OnAppearing so the data is loaded only once, not again each time the page
        /// reappears after a pushed page closes.
        /// </summary>
        bool DokumenteGelesen;
        /// <summary>
        /// The chosen document; saving is refused while it is null.
        /// </summary>
        clDokument Dokument;
        /// <summary>
        /// Metafiles per Ablauf_id, replaced by each metafile request and by each save.
        /// </summary>
        List<clMF> Metafiles = new List<clMF>();
        /// <summary>
        /// Set only after the server accepted a save; GetMetafileAlsIniString returns an empty
        /// string while it is false.
        /// </summary>
        bool WurdeDasFormularGespeichert;

        /// <summary>
        /// Id and name of a document offered by the server.
        /// </summary>
        public class clDokument
        {
            public long Id { get; set; }
            public string Bezeichnung { get; set; }

            /// <summary>
            /// Returns the name so a document shows as readable text wherever it is turned into a
            /// string.
            /// </summary>
            public override string ToString()
            {
                return Bezeichnung;
            }
        }

        /// <summary>
        /// Metafile strings the server returned for one Ablauf_id, filled from the reply's Stamm_id
        /// element.
        /// </summary>
        public class clMF
        {
            public long Ablauf_id;
            public List<string> Metafiles = new List<string>();
        }

        /// <summary>
        /// Opens the form for a single Termin and binds the image list to that Termin's photo list,
        /// so later changes to either list show in both.
        /// </summary>
        public PageAsFormular(clDaten.clTermin Termin, Boolean Neuanlage)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            Termine = new List<clDaten.clTermin>();
            Termine.Add(Termin);
            this.Neuanlage = Neuanlage;
            ilListe.Base64ImageListe = Termin.FotosBase64ImageListe;
            this.Termin = Termin;

            // A stored form only shows its content, so the photo area and its settings are hidden.
            if (Neuanlage == false)
            {
                slImages.IsVisible = false;
                slFotoEinstellung.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the form for several Termine at once; photo taking is hidden and the image list is
        /// disabled.
        /// </summary>
        public PageAsFormular(List<clDaten.clTermin> Termine, Boolean Neuanlage)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.Termine = Termine;
            this.Neuanlage = Neuanlage;
            slFotoEinstellung.IsVisible = false;
            slImages.IsEnabled = false;
        }

        /// <summary>
        /// On the first appearance, either shows the stored form without document selection and
        /// save button, or loads the documents for a new form.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (DokumenteGelesen == false)
            {
                if (Neuanlage == false)
                {
                    lblDokumentAuswahl.IsVisible = false;
                    slDokument.IsVisible = false;
                    btnSpeichern.IsVisible = false;

                    VorhandenesMetafileBelegen();
                }
                else
                    DokumenteLesen();
            }

            // Set after the first run, so coming back from the selection page or the image page
            // does not reload and overwrite the current form.
            DokumenteGelesen = true;
        }

        /// <summary>
        /// Back arrow: a new form asks for confirmation before leaving, because unsaved input is
        /// lost; a stored form closes at once.
        /// </summary>
        async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            if (Neuanlage == true)
            {
                if (await DisplayAlert("Achtung", "Die Eingaben wurden nicht gespeichert!\nMöchten Sie die Seite verlassen und die Bearbeitung beenden?", "JA", "NEIN") == true)
                    await Navigation.PopAsync();
            }
            else
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Ladeanzeige einblenden
        /// </summary>
        void ShowLoading(string Text)
        {
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }

        /// <summary>
        /// Laden der Daten abgeschlossen, Ladeanzeige ausblenden
        /// </summary>
        void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }

        /// <summary>
        /// Opens the selection page with one row per document, sorted by name; the chosen row comes
        /// back through Info_OnSelection.
        /// </summary>
        async void Dokumentauswahl_Clicked(object sender, EventArgs e)
        {
            List<InfoClass.clRow> Liste = new List<InfoClass.clRow>();

            foreach (clDokument Element in ListeDokumente)
            {
                // Tag carries the clDokument itself so the selection handler can get it back
                // without a lookup.
                Liste.Add(new InfoClass.clRow()
                {
                    Index = 0,
                    Bezeichnung = Element.Bezeichnung,
                    Nummer = string.Empty,
                    Tag = Element,
                });
            }

            Liste.Sort(InfoSort);
            var info = new PageInfo("Wählen Sie ein Dokument aus.", Liste, 0);
            // Subscribes before pushing, so the selection made on the pushed page reaches this
            // page.
            info.OnSelection += Info_OnSelection;

            await Navigation.PushAsync(info);
        }

        /// <summary>
        /// Takes the document from the selected row's Tag, requests its metafiles and shows the
        /// first metafile set; a missing row or Tag only resets the label to the prompt.
        /// </summary>
        async void Info_OnSelection(object sender, PageInfo.RowEventArgs e)
        {
            if (e.Row != null)
            {
                if (e.Row.Tag != null)
                {
                    clDokument Dok = e.Row.Tag as clDokument;

                    Dokument = Dok;
                    lblDokument.Text = Dok.Bezeichnung;
                    lblDokument.TextColor = Color.White;
                    // GetDokumentMetafiles returns null on any failure; the check below leaves
                    // mfViewer unchanged in that case.
                    Metafiles = await GetDokumentMetafiles();

                    if (Metafiles != null && Metafiles.Count > 0)
                        mfViewer.MetafilesAsString = Metafiles[0].Metafiles;
                }
                else
                {
                    lblDokument.Text = "Wählen Sie ein Dokument aus.";
                    lblDokument.TextColor = Color.Gray;
                }
            }
            else
            {
                lblDokument.Text = "Wählen Sie ein Dokument aus.";
                lblDokument.TextColor = Color.Gray;
            }
        }

        /// <summary>
        /// Orders rows by name with string.CompareTo, which is culture-sensitive.
        /// </summary>
        int InfoSort(InfoClass.clRow x, InfoClass.clRow y)
        {
            return x.Bezeichnung.CompareTo(y.Bezeichnung);
        }

        /// <summary>
        /// Reads the documents the server offers for this form and fills ListeDokumente; any
        /// failure shows an alert and leaves the list empty.
        /// </summary>
        async void DokumenteLesen()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return;
            }

            ShowLoading("Die benötigten Dokumente werden vom Server gelesen.");
            // Cleared first so a repeated call does not add the documents twice.
            ListeDokumente.Clear();
            XmlTextWriter Xml = clXML.GetXmlStringOpen();
            Dictionary<string, string> Parameter = new Dictionary<string, string>();
            // The login part is written first; the same dictionary is then cleared and reused for
            // the query parameters.
            clXML.AddPersonalLogin(Xml, Parameter, false);

            Parameter.Clear();
            Parameter.Add("Info", "Dokumente");
            // The query text, including its [Firma_id] token, is sent unchanged; this code does
            // not replace the token.
            Parameter.Add("Abfrage", "select a.id, a.bezeichnung " +
                                     "from perappdokumente a " +
                                     "where a.dsstat=0 " +
                                     "and a.dokkz=2 " +
                                     "and (a.firma_zug is null or a.firma_zug=' ' or a.firma_zug like '%/F[Firma_id]/%') " +
                                     "order by a.bezeichnung");

            clXML.GetXmlStringAddToDo(Xml, "GetDbMultiSelect", Parameter);

            // Senden returns the raw reply; a text starting with "ERROR:" is a transport or server
            // failure and is shown to the user as is.
            string Result = await clSenden.Senden(clXML.GetXmlStringClose(Xml), false);
            if (Result.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", Result, "OK");
                return;
            }

            // A reply that cannot be parsed, or has no Login table, gets the generic connection
            // message.
            XmlDocument xDoc = clXML.GetXmlDokument(Result);
            if (xDoc != null)
            {
                XmlNode xLogin = clXML.TabelleOpen(xDoc, null, "Login");
                if (xLogin != null)
                {
                    // ToLower accepts "true" in any letter case.
                    if (clXML.GetElementAlsString(xDoc, xLogin, "Result").ToLower() == "true")
                    {
                        XmlNode xDokumente = clXML.TabelleOpen(xDoc, null, "Dokumente");
                        if (xDokumente != null)
                        {
                            // Walks the Row elements one after another with TabelleNext until none
                            // is left.
                            XmlNode xRow = clXML.TabelleOpen(xDoc, xDokumente, "Row");
                            while (xRow != null)
                            {
                                ListeDokumente.Add(new clDokument()
                                {
                                    Id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xDoc, xRow, "id")),
                                    Bezeichnung = clXML.GetElementAlsString(xDoc, xRow, "bezeichnung"),
                                });

                                xRow = clXML.TabelleNext(xDoc, "Row", xRow);
                            }
                        }

                        // With exactly one document there is nothing to choose: it is selected
                        // directly and the selection controls are hidden; with zero or several,
                        // the user must choose.
                        if (ListeDokumente.Count == 1)
                        {
                            Dokument = ListeDokumente[0];
                            lblDokument.Text = Dokument.Bezeichnung;
                            lblDokument.TextColor = Color.Black;
                            lblDokumentAuswahl.IsVisible = false;
                            slDokument.IsVisible = false;

                            Metafiles = await GetDokumentMetafiles();
                            if (Metafiles != null && Metafiles.Count > 0)
                                mfViewer.MetafilesAsString = Metafiles[0].Metafiles;
                        }

                        // HideLoading also runs after the nested GetDokumentMetafiles, which hides
                        // the loading view itself as well.
                        HideLoading();
                        return;
                    }
                    else
                    {
                        HideLoading();

                        // Shows the server's ERROR text when it sends one, otherwise a generic
                        // login message.
                        string s = clXML.GetElementAlsString(xDoc, xLogin, "ERROR");
                        if (s == string.Empty)
                            s = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";

                        await DisplayAlert("Kein Login möglich!", s, "OK");
                        return;
                    }
                }
                else
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    return;
                }
            }
            else
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }

        /// <summary>
        /// Laden der Metafiles
        /// </summary>
        async Task<List<clMF>> GetDokumentMetafiles()
        {
            // Without a selected document, nothing is requested and null is returned; callers
            // treat null as no metafiles.
            if (Dokument == null)
            {
                lblDokument.Text = "Wählen Sie ein Dokument aus.";
                lblDokument.TextColor = Color.Gray;
                return null;
            }

            // This local list, not the field of the same name, is returned; callers assign it to
            // the field.
            var Metafiles = new List<clMF>();

            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return null;
            }

            // Marks the data as loaded, so OnAppearing does not start loading again.
            DokumenteGelesen = true;
            ShowLoading("Das Dokument wird vom Server gelesen.");
            XmlTextWriter Xml = clXML.GetXmlStringOpen();
            Dictionary<string, string> Parameter = new Dictionary<string, string>();
            clXML.AddPersonalLogin(Xml, Parameter, false);

            clDaten.clTermin Termin = Termine.FirstOrDefault();
            if (Termin != null)
            {
                Parameter.Clear();

                Parameter.Add("aufablist_id", Termin.Ablist_id.ToString());
                Parameter.Add("Dokument_id", Dokument.Id.ToString());

                Parameter.Add("Ausfuehrungsort", clFunktionen.NewLineInRET(Termin.BezeichnungUndAdresse));

                // Names of the assigned Mitarbeiter, one per line; without Mitarbeiter, the
                // Termin's own Ausfuehrung text is sent.
                if (Termin.Mitarbeiter.Count > 0)
                {
                    String MA = string.Empty;
                    // Distinct drops repeated Mitarbeiter entries, and the Contains check below
                    // skips a name whose text is already in the list.
                    foreach (var Mit in Termin.Mitarbeiter.Distinct().ToList())
                    {
                        if (MA != string.Empty)
                            MA += Environment.NewLine;

                        if (MA.Contains(Mit.Personal.Bezeichnung) == false)
                            MA += Mit.Personal.Bezeichnung;
                    }
                    Parameter.Add("Ausfuehrungdurch", clFunktionen.NewLineInRET(MA));
                }
                else
                    Parameter.Add("Ausfuehrungdurch", clFunktionen.NewLineInRET(Termin.Ausfuehrung));

                // Date texts use ToShortDateString, so their form follows the device's current
                // culture.
                Parameter.Add("Ausfuehrungsdatum", Termin.Datum.ToShortDateString());

                // All Ablist_id values joined with ", ": for 101 and 102 the builder holds "101,
                // 102, " and cutting the last two characters gives "101, 102".
                if (Termine.Count > 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (clDaten.clTermin Auftrag in Termine)
                    {
                        sb.Append(Auftrag.Ablist_id.ToString() + ", ");
                    }
                    if (sb.Length > 2)
                        sb.Length -= 2;

                    string Text = sb.ToString();

                    Parameter.Add("Arbeitsscheintext", Text);
                }
                else
                    Parameter.Add("Arbeitsscheintext", Termin.Ablist_id.ToString());

                // Begin is the first time in the list; an end is sent only for an even count: with
                // four times the end is DatZei[3], with three only the begin is sent.
                List<DateTime> DatZei = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(Termin.AnAbmeldungen);
                if (DatZei.Count >= 1)
                {
                    Parameter.Add("Beginndatum", DatZei[0].ToShortDateString());
                    Parameter.Add("Beginnzeit", DatZei[0].ToShortTimeString());
                }
                if (DatZei.Count >= 2 && DatZei.Count % 2 == 0)     // Wenn Zeitzähler noch lÃ¤uft hier das Enddatum nicht Ã¼bergeben
                {
                    Parameter.Add("Endedatum", DatZei[DatZei.Count - 1].ToShortDateString());
                    Parameter.Add("Endezeit", DatZei[DatZei.Count - 1].ToShortTimeString());
                }

                Parameter.Add("AnzahlMitarbeiter", Termin.Mitarbeiter.Count.ToString());
                Parameter.Add("Bemerkung", Termin.Kommentar);

                // Adds up each Mitarbeiter's times, for example 2.0 and 1.5 give 3.5; if the total
                // is 0, the Termin's own times are used instead, and the result goes through
                // ZahlToUhrzeit.
                double Std = 0;
                foreach (var Element in Termin.Mitarbeiter)
                {
                    Std += clFunktionen.GetAnAbmeldungenAlsArbeitszeit(Element.AnAbmeldungen);
                }
                if (Std == 0)
                    Std = clFunktionen.GetAnAbmeldungenAlsArbeitszeit(Termin.AnAbmeldungen);

                Parameter.Add("Arbeitszeit", clFunktionen.ZahlToUhrzeit(Std));

                // Artikel
                if (Termin.ArtikelListe != null && Termin.ArtikelListe.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Termin.ArtikelListe.Count; i++)
                    {
                        // Each article is one line "Menge Mengeneinheit Nummer Bezeichnung", with
                        // "/EAN" added after Nummer when an EAN exists; empty or null lists send
                        // no parameter.
                        if (!string.IsNullOrWhiteSpace(Termin.ArtikelListe[i].EAN))
                            sb.AppendLine(clFunktionen.AlsBetrag(Termin.ArtikelListe[i].Menge) + " " + Termin.ArtikelListe[i].Mengeneinheit + " " + Termin.ArtikelListe[i].Nummer + "/" + Termin.ArtikelListe[i].EAN + " " + Termin.ArtikelListe[i].Bezeichnung);
                        else
                            sb.AppendLine(clFunktionen.AlsBetrag(Termin.ArtikelListe[i].Menge) + " " + Termin.ArtikelListe[i].Mengeneinheit + " " + Termin.ArtikelListe[i].Nummer + " " + Termin.ArtikelListe[i].Bezeichnung);
                    }

                    Parameter.Add("HinzugefuegteArtikel", clFunktionen.NewLineInRET(sb.ToString()));
                }

                // Dienstleistungen
                if (Termin.DienstleistungsListe != null && Termin.DienstleistungsListe.Count > 0)
                {
                    // Each service is one line "Menge Mengeneinheit (Bezeichnung) Text".
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Termin.DienstleistungsListe.Count; i++)
                    {
                        sb.AppendLine(clFunktionen.AlsBetrag(Termin.DienstleistungsListe[i].Menge) + " " + Termin.DienstleistungsListe[i].Mengeneinheit + " (" + Termin.DienstleistungsListe[i].Bezeichnung + ") " + Termin.DienstleistungsListe[i].Text);
                    }

                    Parameter.Add("HinzugefuegteDienstleistungen", clFunktionen.NewLineInRET(sb.ToString()));
                }

                clXML.GetXmlStringAddToDo(Xml, "GetDokumentMetafiles", Parameter);
            }

            string Result = await clSenden.Senden(clXML.GetXmlStringClose(Xml), false);
            if (Result.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", Result, "OK");
                return null;
            }

            XmlDocument xDoc = clXML.GetXmlDokument(Result);
            if (xDoc != null)
            {
                XmlNode xLogin = clXML.TabelleOpen(xDoc, null, "Login");
                if (xLogin != null)
                {
                    if (clXML.GetElementAlsString(xDoc, xLogin, "Result").ToLower() == "true")
                    {
                        // Each GetDokumentMetafiles element of the reply becomes one clMF, keyed
                        // by its Stamm_id, holding the Metafile text of each of its Row elements
                        // in order.
                        XmlNode xDoku = clXML.TabelleOpen(xDoc, null, "GetDokumentMetafiles");
                        while (xDoku != null)
                        {
                            long Stamm_id = clFunktionen.ToInt64(clXML.GetElementAlsString(xDoc, xDoku, "Stamm_id"));
                            var clMF = new clMF();

                            clMF.Ablauf_id = Stamm_id;
                            Metafiles.Add(clMF);

                            XmlNode xRow = clXML.TabelleOpen(xDoc, xDoku, "Row");
                            while (xRow != null)
                            {
                                clMF.Metafiles.Add(clXML.GetElementAlsString(xDoc, xRow, "Metafile"));
                                xRow = clXML.TabelleNext(xDoc, "Row", xRow);
                            }

                            xDoku = clXML.TabelleNext(xDoc, "GetDokumentMetafiles", xDoku);
                        }

                        // Returns the list even when the reply held no GetDokumentMetafiles
                        // element, so an empty list means success without content.
                        HideLoading();
                        return Metafiles;
                    }
                    else
                    {
                        HideLoading();

                        string s = clXML.GetElementAlsString(xDoc, xLogin, "ERROR");
                        if (s == string.Empty)
                            s = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";

                        await DisplayAlert("Kein Login möglich!", s, "OK");
                        return null;
                    }
                }
                else
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    return null;
                }
            }
            else
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                return null;
            }
        }

        /// <summary>
        /// Bereits vorhandenes Metafile aus IniString belegen
        /// </summary>
        void VorhandenesMetafileBelegen()
        {
            // Loads the form stored in the first Termin's FormularIniString; an empty or blank
            // string clears the viewer.
            if (string.IsNullOrWhiteSpace(Termine[0].FormularIniString))
            {
                mfViewer.MetafilesAsString = new List<string>(); ;
                return;
            }

            List<string> mf = new List<string>();
            // Reads the INI format GetMetafileAlsIniString writes: Anzahl in section Allgemein,
            // then one section per metafile.
            List<clIni.clIniString> tl = clIni.GetIniStringListe(Termine[0].FormularIniString);
            int Anz = clIni.IntAusIniString(tl, "Anzahl", string.Empty, "Allgemein");

            // Sections are numbered from 1: with Anzahl=2, Metafile1 and Metafile2 are read and
            // their Base64 content decoded; a missing or zero Anzahl gives an empty list.
            for (int i = 1; i <= Anz; i++)
            {
                mf.Add(clFunktionen.Base64StringToString(clIni.StringAusIniString(tl, "InhaltAlsBase64", string.Empty, "Metafile" + i.ToString())));
            }

            mfViewer.MetafilesAsString = mf;
        }

        async void Speichern_Clicked(object sender, EventArgs e)
        {
            // Reset first, so a failed save leaves no metafiles and GetMetafileAlsIniString
            // returns an empty string.
            Metafiles = new List<clMF>();
            WurdeDasFormularGespeichert = false;

            if (Dokument == null)
            {
                await DisplayAlert("Kein Dokument", "Es ist kein Dokument vorhanden.", "OK");
                return;
            }

            // A null or empty viewer means there is no form to send, so saving stops with the same
            // message as a missing document.
            if (mfViewer.MetafilesAsString == null)
            {
                await DisplayAlert("Kein Dokument", "Es ist kein Dokument vorhanden.", "OK");
                return;
            }

            if (mfViewer.MetafilesAsString.Count == 0)
            {
                await DisplayAlert("Kein Dokument", "Es ist kein Dokument vorhanden.", "OK");
                return;
            }

            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return;
            }

            ShowLoading("Das Dokument wird vom Server gelesen.");
            XmlTextWriter Xml = clXML.GetXmlStringOpen();
            Dictionary<string, string> Parameter = new Dictionary<string, string>();
            clXML.AddPersonalLogin(Xml, Parameter, false);

            foreach (var Termin in Termine)
            {
                // Cleared for each Termin because Add throws on a key that is already there.
                Parameter.Clear();

                Parameter.Add("aufablist_id", Termin.Ablist_id.ToString());
                Parameter.Add("Dokument_id", Dokument.Id.ToString());

                Parameter.Add("Ausfuehrungsort", clFunktionen.NewLineInRET(Termin.BezeichnungUndAdresse));

                // Unlike GetDokumentMetafiles, names are joined without removing repeats.
                String MA = string.Empty;
                if (Termin.Mitarbeiter.Count > 0)
                {
                    foreach (var Mit in Termin.Mitarbeiter)
                    {
                        if (MA != string.Empty)
                            MA += Environment.NewLine;

                        MA += Mit.Personal.Bezeichnung;
                    }
                }
                else
                    MA = Termin.Ausfuehrung;

                Parameter.Add("Ausfuehrungdurch", clFunktionen.NewLineInRET(MA));
                Parameter.Add("Ausfuehrungsdatum", Termin.Datum.ToShortDateString());

                // Every item carries the Ablist_id values of all Termine, not just its own.
                if (Termine.Count > 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (clDaten.clTermin Auftrag in Termine)
                    {
                        sb.Append(Auftrag.Ablist_id.ToString() + ", ");
                    }
                    if (sb.Length > 2)
                        sb.Length -= 2;

                    string Text = sb.ToString();

                    Parameter.Add("Arbeitsscheintext", Text);
                }
                else
                    Parameter.Add("Arbeitsscheintext", Termin.Ablist_id.ToString());

                // Same begin and end rule as in GetDokumentMetafiles: an odd number of times sends
                // no end.
                List<DateTime> DatZei = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(Termin.AnAbmeldungen);
                if (DatZei.Count >= 1)
                {
                    Parameter.Add("Beginndatum", DatZei[0].ToShortDateString());
                    Parameter.Add("Beginnzeit", DatZei[0].ToShortTimeString());
                }
                if (DatZei.Count >= 2 && DatZei.Count % 2 == 0)     // Wenn Zeitzähler noch lÃ¤uft hier das Enddatum nicht Ã¼bergeben
                {
                    Parameter.Add("Endedatum", DatZei[DatZei.Count - 1].ToShortDateString());
                    Parameter.Add("Endezeit", DatZei[DatZei.Count - 1].ToShortTimeString());
                }

                Parameter.Add("Bemerkung", Termin.Kommentar);
                Parameter.Add("AnzahlMitarbeiter", Termin.Mitarbeiter.Count.ToString());

                // Same sum of working time as in GetDokumentMetafiles, with the same fallback to
                // the Termin's own times when the sum is 0.
                double Std = 0;
                foreach (var Mit in Termin.Mitarbeiter)
                {
                    Std += clFunktionen.GetAnAbmeldungenAlsArbeitszeit(Mit.AnAbmeldungen);
                }
                if (Std == 0)
                    Std = clFunktionen.GetAnAbmeldungenAlsArbeitszeit(Termin.AnAbmeldungen);

                Parameter.Add("Arbeitszeit", clFunktionen.ZahlToUhrzeit(Std));

                // Artikel
                if (Termin.ArtikelListe != null && Termin.ArtikelListe.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Termin.ArtikelListe.Count; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(Termin.ArtikelListe[i].EAN))
                            sb.AppendLine(clFunktionen.AlsBetrag(Termin.ArtikelListe[i].Menge) + " " + Termin.ArtikelListe[i].Mengeneinheit + " " + Termin.ArtikelListe[i].Nummer + "/" + Termin.ArtikelListe[i].EAN + " " + Termin.ArtikelListe[i].Bezeichnung);
                        else
                            sb.AppendLine(clFunktionen.AlsBetrag(Termin.ArtikelListe[i].Menge) + " " + Termin.ArtikelListe[i].Mengeneinheit + " " + Termin.ArtikelListe[i].Nummer + " " + Termin.ArtikelListe[i].Bezeichnung);
                    }

                    Parameter.Add("HinzugefuegteArtikel", clFunktionen.NewLineInRET(sb.ToString()));
                }

                // Dienstleistungen
                if (Termin.DienstleistungsListe != null && Termin.DienstleistungsListe.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < Termin.DienstleistungsListe.Count; i++)
                    {
                        sb.AppendLine(clFunktionen.AlsBetrag(Termin.DienstleistungsListe[i].Menge) + " " + Termin.DienstleistungsListe[i].Mengeneinheit + " (" + Termin.DienstleistungsListe[i].Bezeichnung + ") " + Termin.DienstleistungsListe[i].Text);
                    }

                    Parameter.Add("HinzugefuegteDienstleistungen", clFunktionen.NewLineInRET(sb.ToString()));
                }

                // Sent as the text "false" in every save request.
                Parameter.Add("MarkierungenHinzufuegen", "false");

                // Inputs are numbered from 0, and the count tells the receiver how many Eingabe_
                // keys to read.
                Parameter.Add("AnzahlEingaben", mfViewer.Eingaben.Count.ToString());
                for (int i = 0; i < mfViewer.Eingaben.Count; i++)
                {
                    Parameter.Add("Eingabe_IdKey_" + i.ToString(), mfViewer.Eingaben[i].IdKey);
                    Parameter.Add("Eingabe_IdDaten_" + i.ToString(), mfViewer.Eingaben[i].IdDaten);

                    // An input whose Inhalt has an "Image=" entry sends that value; otherwise its
                    // typed Text is sent.
                    String s = GetString(mfViewer.Eingaben[i].Eintrag.Inhalt, "Image");
                    if (s == string.Empty)
                        Parameter.Add("Eingabe_Inhalt_" + i.ToString(), mfViewer.Eingaben[i].Eintrag.Text);
                    else
                        Parameter.Add("Eingabe_Inhalt_" + i.ToString(), s);
                }

                // The items are only collected here; the whole request is sent once after the
                // loop.
                clXML.GetXmlStringAddToDo(Xml, "GetDokumentMetafiles", Parameter);
            }

            string Result = await clSenden.Senden(clXML.GetXmlStringClose(Xml), false);
            if (Result.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", Result, "OK");
                return;
            }

            XmlDocument xDoc = clXML.GetXmlDokument(Result);
            if (xDoc != null)
            {
                XmlNode xLogin = clXML.TabelleOpen(xDoc, null, "Login");
                if (xLogin != null)
                {
                    if (clXML.GetElementAlsString(xDoc, xLogin, "Result").ToLower() == "true")
                    {
                        // Keeps the returned metafiles per Ablauf_id, so GetMetafileAlsIniString
                        // can later return the form of each Termin.
                        XmlNode xDoku = clXML.TabelleOpen(xDoc, null, "GetDokumentMetafiles");
                        while (xDoku != null)
                        {
                            long Stamm_id = clFunktionen.ToInt64(clXML.GetElementAlsString(xDoc, xDoku, "Stamm_id"));
                            var clMF = new clMF();

                            clMF.Ablauf_id = Stamm_id;
                            Metafiles.Add(clMF);

                            XmlNode xRow = clXML.TabelleOpen(xDoc, xDoku, "Row");
                            while (xRow != null)
                            {
                                clMF.Metafiles.Add(clXML.GetElementAlsString(xDoc, xRow, "Metafile"));
                                xRow = clXML.TabelleNext(xDoc, "Row", xRow);
                            }

                            xDoku = clXML.TabelleNext(xDoc, "GetDokumentMetafiles", xDoku);
                        }

                        // The flag is set only on this path; any error path leaves it false.
                        WurdeDasFormularGespeichert = true;
                        HideLoading();
                        // Closes the page after a successful save; the results stay readable
                        // through the public getters.
                        await Navigation.PopAsync();
                        return;
                    }
                    else
                    {
                        HideLoading();

                        string s = clXML.GetElementAlsString(xDoc, xLogin, "ERROR");
                        if (s == string.Empty)
                            s = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";

                        await DisplayAlert("Kein Login möglich!", s, "OK");
                        return;
                    }
                }
                else
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    return;
                }
            }
            else
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }

        /// <summary>
        /// Finds the value of an entry "t=value" in the list, ignoring case of the key; for
        /// ["Image=abc", "Text=x"] and t "Image" it returns "abc".
        /// </summary>
        string GetString(List<string> l, string t)
        {
            string s = string.Empty;
            t = t + "=";
            for (int i = 0; i < l.Count; i++)
            {
                string k = l[i];
                // The length check skips an entry that is exactly "Image=" with nothing after it;
                // when several entries match, the last one wins.
                if (k.Length > t.Length && k.Substring(0, t.Length).Equals(t, StringComparison.OrdinalIgnoreCase) == true)
                {
                    s = k.Substring(t.Length, k.Length - t.Length);
                }
            }

            return s;
        }

        /// <summary>
        /// Wurde das Formular gespeichert
        /// </summary>
        /// <returns></returns>
        public Boolean GetWurdeDasFormularGespeichert()
        {
            // Lets code outside the page see whether the server accepted the save.
            return WurdeDasFormularGespeichert;
        }

        /// <summary>
        /// Übergibt die eingegebenen Termine
        /// </summary>
        /// <returns></returns>
        public List<clDaten.clTermin> GetTermine()
        {
            // Returns the list the page was opened with, not a copy.
            return Termine;
        }

        /// <summary>
        /// Gibt Metafiles als IniString zurück
        /// </summary>
        /// <param name="Ablauf_id"></param>
        /// <returns></returns>
        public string GetMetafileAlsIniString(long Ablauf_id)
        {
            // Returns an empty string unless a save succeeded and returned metafiles for this
            // Ablauf_id.
            if (WurdeDasFormularGespeichert == false)
                return string.Empty;

            if (Metafiles.Count == 0)
                return string.Empty;

            // The first clMF with a matching Ablauf_id is used; later duplicates are ignored.
            foreach (var Element in Metafiles)
            {
                if (Element.Ablauf_id == Ablauf_id)
                {
                    if (Element.Metafiles.Count == 0)
                        return string.Empty;

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    // Builds the text VorhandenesMetafileBelegen reads: for two metafiles
                    // "[Allgemein]", "Anzahl=2", then "[Metafile1]" and "[Metafile2]", each with
                    // its InhaltAlsBase64 line.
                    sb.AppendLine("[Allgemein]");
                    sb.AppendLine("Anzahl=" + Element.Metafiles.Count.ToString());

                    // Counts from 1 to match the section names read by VorhandenesMetafileBelegen.
                    int i = 1;

                    foreach (var Mf in Element.Metafiles)
                    {
                        sb.AppendLine("[Metafile" + i.ToString() + "]");
                        sb.AppendLine("InhaltAlsBase64=" + clFunktionen.StringToBase64String(Mf));

                        i++;
                    }

                    return sb.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Image in der Liste angeklickt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Imagelist_Clicked(object sender, EventArgs e)
        {
            // Opens the image page at the selected image; nothing happens when the list is null or
            // empty.
            ViewHImagelist il = sender as ViewHImagelist;
            if (il == null)
                return;

            if (il.Base64ImageListe != null)
            {
                if (il.Base64ImageListe.Count > 0)
                {
                    // The image page gets the page's single Termin, so it works on the same photo
                    // list.
                    PageImageanzeige page = new PageImageanzeige(Termin, il.GetSelectedImageIndex());
                    page.Disappearing += Imageanzeige_Disappearing;
                    await Navigation.PushAsync(page);
                }
            }
        }

        async void Imageanzeige_Disappearing(object sender, EventArgs e)
        {
            // Prüfen, ob die Seite als letzte von der Liste verschwunden ist
            // Und damit die letzte ist
            if ((Navigation.NavigationStack.Last() is PageImageanzeige) == false)
                return;

            // Passes the Termin, possibly changed on the image page, to
            // clDaten.TerminAenderungenPruefenAsync.
            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }

        void BildAnzeigen()
        {
        }

        void SwipeGestureRecognizer_Left_Swiped(object sender, SwipedEventArgs e)
        {
            // Left swipe moves to the next image index, right swipe to the previous one.
            ilListe.SelectedImageIndex++;
            BildAnzeigen();
        }

        void SwipeGestureRecognizer_Right_Swiped(object sender, SwipedEventArgs e)
        {
            ilListe.SelectedImageIndex--;
            BildAnzeigen();
        }

        void Zuklappen_Clicked(object sender, EventArgs e)
        {
            // Toggles the photo area; the arrow points down while it is closed and up while it is
            // open, loaded from the embedded images of this assembly.
            if (slImages.IsVisible == true)
            {
                slImages.IsVisible = false;
                imgAufZu.Source = ImageSource.FromResource("ZENLEVIA.Images.pfeil_grau_unten_weiss.png", System.Reflection.Assembly.GetExecutingAssembly());
            }
            else
            {
                slImages.IsVisible = true;
                imgAufZu.Source = ImageSource.FromResource("ZENLEVIA.Images.pfeil_grau_oben_weiss.png", System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Foto aufnehmen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Foto_Clicked(object sender, EventArgs e)
        {
            // The media plugin must be initialized before asking whether a camera is present.
            await Plugin.Media.CrossMedia.Current.Initialize();

            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Keine Kamera", "Es wurde keine Kamera gefunden.", "OK");
                return;
            }

            // With PhotoSize.MaxWidthHeight, the longest side of the photo is limited to 1028
            // pixels; the photo is also saved to the album.
            var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                SaveToAlbum = true,
                CompressionQuality = 30,
                CustomPhotoSize = 50,
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                MaxWidthHeight = 1028,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
            });

            if (file != null)
            {
                ShowLoading("Das Bild wird gespeichert...");

                // The photo is stored as a Base64 string in the Termin's photo list, the change is
                // passed to clDaten.TerminAenderungenPruefenAsync, and DatenGeaendert is set.
                Byte[] b = clFunktionen.GetBytesFromImageStream(file.GetStream());
                if (b != null)
                {
                    Termin.FotosBase64ImageListe.Add(Convert.ToBase64String(b));
                    await clDaten.TerminAenderungenPruefenAsync(Termin);
                    DatenGeaendert = true;

                    // Null is assigned first so that assigning the same list object again is a new
                    // value for the property.
                    ilListe.Base64ImageListe = null;
                    ilListe.Base64ImageListe = this.Termin.FotosBase64ImageListe;
                    imgLoeschen.IsVisible = true;
                }

                HideLoading();
            }
        }

        async void Galerie_Clicked(object sender, EventArgs e)
        {
            await Plugin.Media.CrossMedia.Current.Initialize();

            if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Kein Zugriff", "Es kann nicht auf die Galerie zugegriffen werden.", "OK");
                return;
            }

            // Several pictures can be picked at once, each limited to 1028 pixels on its longest
            // side.
            var List = await Plugin.Media.CrossMedia.Current.PickPhotosAsync(new Plugin.Media.Abstractions.PickMediaOptions()
            {
                MaxWidthHeight = 1028,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
            });

            if (List != null)
            {
                if (List.Count > 0)
                {
                    ShowLoading("Die Daten werden gespeichert...");
                    // Pictures whose bytes come back null are skipped; the others are added as
                    // Base64 strings.
                    foreach (var Element in List)
                    {
                        Byte[] b = clFunktionen.GetBytesFromImageStream(Element.GetStream());
                        if (b != null)
                        {
                            Termin.FotosBase64ImageListe.Add(Convert.ToBase64String(b));
                        }
                    }

                    // The change check runs once after all pictures are added, not once per
                    // picture.
                    HideLoading();
                    await clDaten.TerminAenderungenPruefenAsync(Termin);
                    DatenGeaendert = true;

                    // Same null-then-list assignment as after taking a photo.
                    ilListe.Base64ImageListe = null;
                    ilListe.Base64ImageListe = this.Termin.FotosBase64ImageListe;
                    imgLoeschen.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Lets code outside the page see whether photos were added or deleted.
        /// </summary>
        public Boolean GetWurdenDatenGeaendert()
        {
            return DatenGeaendert;
        }

        async void Loeschen_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Alle Fotos/Bilder löschen!", "Sollen wirklich alle Fotos/Bilder gelöscht werden?", "Ja", "Nein") == true)
            {
                // After confirmation, the image list and the Termin's photo list are both cleared,
                // the Termin gets a new empty list, and the delete icon is hidden.
                ilListe.Base64ImageListe.Clear();
                ilListe.Base64ImageListe = null;
                Termin.FotosBase64ImageListe.Clear();
                Termin.FotosBase64ImageListe = new List<string>();
                DatenGeaendert = true;
                imgLoeschen.IsVisible = false;

                // The emptied photo list is passed to clDaten.TerminAenderungenPruefenAsync like
                // the other photo changes.
                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }
    }
}
