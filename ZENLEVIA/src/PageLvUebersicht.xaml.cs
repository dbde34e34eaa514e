/*
 * Shows the service catalogue entries for one appointment, loaded once from the web service and
 * grouped for display. When the page first appears, TaetigkeitenLesen sends a login request plus a
 * "GetLeistungsverzeichnis" request in one XML document. It merges the returned rows into the
 * shared Taetigkeiten list. GetRows then sorts that list, filters it by the search text and groups
 * it by title for the ListView. The tap and button handlers open PageLvAnzeige for the selected
 * entry, each with its own mode string.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageLvUebersicht : ContentPage
    {
        /// <summary>
        /// One catalogue entry, identified by the combination of its four text fields. Listen
        /// collects the lists attached to it.
        /// </summary>
        public class clLv
        {
            public string Leistungsverzeichnis { get; set; }
            public string Leistungsbereich { get; set; }
            public string Objekt { get; set; }
            public string Taetigkeitsbereich { get; set; }
            public List<clLvListe> Listen { get; set; }
            /// <summary>
            /// Joins only three of the four key fields, one per line. Entries that differ only in
            /// Taetigkeitsbereich therefore share a title and end up in the same display group.
            /// </summary>
            public string Titel
            {
                get
                {
                    return (Leistungsverzeichnis + Environment.NewLine +
                        Leistungsbereich + Environment.NewLine +
                        Objekt);
                }
            }
        }
        /// <summary>
        /// One list under an entry: a designation plus the metafile names read for it.
        /// </summary>
        public class clLvListe
        {
            public string Bezeichnung { get; set; }
            public List<string> Metafiles { get; set; }
        }
        /// <summary>
        /// Filled by TaetigkeitenLesen and sorted in place by GetRows, so the display order and the
        /// stored order always match after a refresh.
        /// </summary>
        private List<clLv> Taetigkeiten = new List<clLv>();
        private clDaten.clTermin Termin;
        /// <summary>
        /// Guards against reloading whenever the page reappears, for example after returning from
        /// PageLvAnzeige.
        /// </summary>
        private bool TaetigkeitenGelesen;
        public PageLvUebersicht(clDaten.clTermin Termin)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The appointment supplies Ablist_id for the server request, so it must be set before
            // OnAppearing triggers the load.
            this.Termin = Termin;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!TaetigkeitenGelesen)
            {
                // TaetigkeitenLesen is async void, so this call returns at its first await and the
                // flag below is set while loading may still be running.
                TaetigkeitenLesen();
            }
            // Set whatever the outcome, so a read that ended with an alert is not repeated when
            // the page appears again.
            TaetigkeitenGelesen = true;
        }
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        #region Loading
        private void ShowLoading(string Text)
        {
            // Text is set before the overlay becomes visible so the old message never shows.
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }
        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }
        #endregion Loading

        /// <summary>
        /// Rebuilds the grouped list on every keystroke; an empty or whitespace-only text shows all
        /// entries again.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            lvListe.ItemsSource = GetRows(e.NewTextValue);
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap on a row opens the same view as the RP1 button.
            await Navigation.PushAsync(new PageLvAnzeige(e.Item as clLv, "RP1"));
        }

        private async void RB_Clicked(object sender, EventArgs e)
        {
            ImageButton btn = ((ImageButton)sender);
            if (btn == null)
            {
                return;
            }
            // The XAML binds each button's CommandParameter to its row's entry; if that binding
            // yields no clLv, nothing happens.
            clLv info = (btn.CommandParameter as clLv);
            if (info == null)
            {
                return;
            }
            await Navigation.PushAsync(new PageLvAnzeige(info, "RB"));
        }

        private async void TN_Clicked(object sender, EventArgs e)
        {
            ImageButton btn = ((ImageButton)sender);
            if (btn == null)
            {
                return;
            }
            clLv info = (btn.CommandParameter as clLv);
            if (info == null)
            {
                return;
            }
            await Navigation.PushAsync(new PageLvAnzeige(info, "TN"));
        }

        private async void RP1_Clicked(object sender, EventArgs e)
        {
            ImageButton btn = ((ImageButton)sender);
            if (btn == null)
            {
                return;
            }
            clLv info = (btn.CommandParameter as clLv);
            if (info == null)
            {
                return;
            }
            await Navigation.PushAsync(new PageLvAnzeige(info, "RP1"));
        }

        private async void RP7_Clicked(object sender, EventArgs e)
        {
            ImageButton btn = ((ImageButton)sender);
            if (btn == null)
            {
                return;
            }
            clLv info = (btn.CommandParameter as clLv);
            if (info == null)
            {
                return;
            }
            await Navigation.PushAsync(new PageLvAnzeige(info, "RP7"));
        }

        private async void TaetigkeitenLesen()
        {
            // Checked before the overlay is shown, so this path needs no HideLoading.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return;
            }

            ShowLoading("Die benötigten Dokumente werden vom Server gelesen.");
            // Clears old results and unbinds the list, so the view does not keep stale rows while
            // loading.
            Taetigkeiten.Clear();
            lvListe.ItemsSource = null;

            // An den Webservice anmelden
            System.Xml.XmlTextWriter writer = clXML.GetXmlStringOpen();
            Dictionary<string, string> Parameter = new Dictionary<string, string>();
            // The same dictionary is passed to the login step and is then cleared, so the request
            // parameters below start from an empty set.
            clXML.AddPersonalLogin(writer, Parameter, false);

            Parameter.Clear();
            Parameter.Add("Ablist_id", this.Termin.Ablist_id.ToString());
            // The date is formatted with the device culture's short date pattern.
            Parameter.Add("VonDatum", DateTime.Now.ToShortDateString());

            clXML.GetXmlStringAddToDo(writer, "GetLeistungsverzeichnis", Parameter);
            string xmlString = clXML.GetXmlStringClose(writer);

            string Result = await clSenden.Senden(xmlString, false);
            // A transport failure is signalled by the "ERROR:" prefix on the returned string
            // rather than by an exception.
            if (Result.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", Result, "OK");
                return;
            }

            System.Xml.XmlDocument xmlDoc = clXML.GetXmlDokument(Result);
            if (xmlDoc != null)
            {
                System.Xml.XmlNode loginNode = clXML.TabelleOpen(xmlDoc, null, "Login");
                if (loginNode != null)
                {
                    // Login success is compared case-insensitively, so "True" and "TRUE" both
                    // pass.
                    if (clXML.GetElementAlsString(xmlDoc, loginNode, "Result").ToLower() == "true")
                    {
                        System.Xml.XmlNode LeistungsverzeichnisNode = clXML.TabelleOpen(xmlDoc, null, "GetLeistungsverzeichnis");
                        if (LeistungsverzeichnisNode != null)
                        {
                            System.Xml.XmlNode BsRNode = clXML.TabelleOpen(xmlDoc, LeistungsverzeichnisNode, "Row");
                            // Walks the "Row" elements under the request node one after another
                            // using TabelleNext.
                            while (BsRNode != null)
                            {
                                // Looks for an existing entry with all four key fields equal. Rows
                                // repeating the same key are merged into one entry instead of
                                // creating duplicates.
                                clLv Taetigkeit = Taetigkeiten.Find(x => x.Leistungsverzeichnis == clXML.GetElementAlsString(xmlDoc, BsRNode, "Leistungsverzeichnis") &&
                                    x.Leistungsbereich == clXML.GetElementAlsString(xmlDoc, BsRNode, "Leistungsbereich") &&
                                    x.Objekt == clXML.GetElementAlsString(xmlDoc, BsRNode, "Objekt") &&
                                    x.Taetigkeitsbereich == clXML.GetElementAlsString(xmlDoc, BsRNode, "Taetigkeitsbereich"));
                                if (Taetigkeit == null)
                                {
                                    Taetigkeit = new clLv();
                                    Taetigkeit.Leistungsverzeichnis = clXML.GetElementAlsString(xmlDoc, BsRNode, "Leistungsverzeichnis");
                                    Taetigkeit.Leistungsbereich = clXML.GetElementAlsString(xmlDoc, BsRNode, "Leistungsbereich");
                                    Taetigkeit.Objekt = clXML.GetElementAlsString(xmlDoc, BsRNode, "Objekt");
                                    Taetigkeit.Taetigkeitsbereich = clXML.GetElementAlsString(xmlDoc, BsRNode, "Taetigkeitsbereich");
                                    Taetigkeit.Listen = new List<clLvListe>();
                                    Taetigkeiten.Add(Taetigkeit);
                                }
                                // Reads the nested "Row" children of the current row. Each child
                                // adds a new clLvListe holding exactly one metafile, with its
                                // designation taken from the parent row's "Liste" element.
                                System.Xml.XmlNode ListenNode = clXML.TabelleOpen(xmlDoc, BsRNode, "Row");
                                while (ListenNode != null)
                                {
                                    clLvListe Liste = new clLvListe();
                                    Liste.Bezeichnung = clXML.GetElementAlsString(xmlDoc, BsRNode, "Liste");
                                    if (Liste.Metafiles == null)
                                    {
                                        Liste.Metafiles = new List<string>();
                                    }
                                    Liste.Metafiles.Add(clXML.GetElementAlsString(xmlDoc, ListenNode, "Metafile"));
                                    Taetigkeit.Listen.Add(Liste);
                                    ListenNode = clXML.TabelleNext(xmlDoc, "Row", ListenNode);
                                }
                                BsRNode = clXML.TabelleNext(xmlDoc, "Row", BsRNode);
                            }
                            // Bound only after every row has been merged, with no search filter
                            // applied.
                            lvListe.ItemsSource = GetRows();
                        }
                        // If no "GetLeistungsverzeichnis" node is present, the overlay is still
                        // hidden and the list stays empty.
                        HideLoading();
                    }
                    else
                    {
                        HideLoading();
                        string strError = clXML.GetElementAlsString(xmlDoc, loginNode, "ERROR");
                        // An empty error element falls back to a generic login-failure message.
                        if (strError == String.Empty)
                        {
                            strError = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        }
                        await DisplayAlert("Kein Login möglich!", strError, "OK");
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
        /// One ListView group: the matching entries plus a heading. GetRows sets Title and
        /// ShortTitle to the same value.
        /// </summary>
        public class clLvGroups : List<clLv>
        {
            public string Title { get; set; }
            public string ShortTitle { get; set; }
            public clLvGroups(string title, string shorttitle)
            {
                Title = title;
                ShortTitle = shorttitle;
            }
        }
        private List<clLvGroups> GetRows(string SearchText = null)
        {
            // Sorting by Titel places equal titles next to each other, which the single-pass
            // grouping below depends on.
            Taetigkeiten.Sort(delegate (clLv a, clLv b)
            {
                return a.Titel.CompareTo(b.Titel);
            }
            );
            // Holds the previous title, despite its name, so the loop can detect where a new group
            // starts.
            string currentLetter = string.Empty;
            List<clLvGroups> myLv = new List<clLvGroups>();
            clLvGroups ii = null;

            foreach (clLv s in Taetigkeiten)
            {
                bool ok = true;
                // Matches a case-insensitive substring in any of the four key fields. For example,
                // "büro" matches an Objekt of "Bürogebäude" even though its Taetigkeitsbereich
                // does not contain it.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    ok = false;
                    if (s.Taetigkeitsbereich.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        ok = true;
                    }
                    else
                    {
                        if (s.Objekt.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            ok = true;
                        }
                        else
                        {
                            if (s.Leistungsbereich.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                s.Leistungsverzeichnis.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                ok = true;
                            }
                        }
                    }
                }
                if (ok)
                {
                    // A new group starts whenever the title changes. For example, sorted titles A,
                    // A, B give two groups of two and one entries. A filtered-out entry between
                    // them does not split a group, because currentLetter is only updated for
                    // matches.
                    if (currentLetter != s.Titel)
                    {
                        ii = new clLvGroups(s.Titel, s.Titel);
                        myLv.Add(ii);
                    }
                    currentLetter = s.Titel;
                    ii.Add(s);
                }
            }
            return myLv;
        }
    }
}
