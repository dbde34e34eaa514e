/*
 * Shows one offline appointment (services, employees, articles, comment, signature state), records
 * the customer signature in the local SQLite database, and sends the finished form to the server.
 * OnAppearing fills the page from the clTermin passed to the constructor. Tapping the signature
 * opens PageUnterschrift, and its Disappearing handler stores the signature both in
 * Termin.FormularIniString and in a TerminFotos row with Art=1. Senden_Tapped can first set the
 * appointment and its employees to finished in the database, then packs everything into one
 * sectioned key=value text and posts it. EsWurdeErfolgreichGesendet carries the outcome back to
 * the caller.
 */
using System;
using System.Linq;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using SQLite;
using static ZENLEVIA.clDaten;
using Xamarin.Essentials;
using System.IO.Compression;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageOfflineFormular : ContentPage
    {
        /// <summary>
        /// One synchronous SQLite connection, taken from the DependencyService when the page is
        /// created. Every query and update on this page goes through it.
        /// </summary>
        private SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        private App app;
        /// <summary>
        /// The appointment this page shows and edits. Senden_Tapped and Unterschrift_Disappearing
        /// change its fields in memory as well as the matching database rows.
        /// </summary>
        private clTermin Termin;
        /// <summary>
        /// Set to true only when the server answers with a SetDatenAusZENLEVIA row whose result is
        /// "true". The caller reads it through GetErfolgreichGesendet after this page is closed.
        /// </summary>
        private bool EsWurdeErfolgreichGesendet = false;
        /// <summary>
        /// Chains to the parameterless constructor, then hides the navigation bar so the page's own
        /// back arrow (PfeilLinks_Clicked) is the way out. A null Termin is accepted here and
        /// reported only when the page appears.
        /// </summary>
        public PageOfflineFormular(clTermin Termin) : this()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            app = Xamarin.Forms.Application.Current as App;
            this.Termin = Termin;
        }


        /// <summary>
        /// Runs each time the page becomes visible, including after returning from the signature
        /// page, so the display is rebuilt from the current Termin every time.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (this.Termin != null)
            {
                TerminDatenAnzeigen(this.Termin);
            }
            else
            {
                await DisplayAlert("Achtung", "Es ist ein Fehler beim laden des Termins aufgetreten!", "OK");
            }

            base.OnAppearing();
        }
        /// <summary>
        /// Shows the overlay with the given message and starts the spinner. Senden_Tapped calls
        /// this just before building the request and calls HideLoading on both paths after the
        /// server reply.
        /// </summary>
        private void ShowLoading(string Text)
        {
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }

        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }
        /// <summary>
        /// Back arrow handler. It pops without setting EsWurdeErfolgreichGesendet, so the caller
        /// sees false.
        /// </summary>
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Fills every section of the page from the appointment. A null list and an empty list are
        /// handled differently: both show the "not present" label, but only an empty list also
        /// hides its list view.
        /// </summary>
        public void TerminDatenAnzeigen(clTermin Termin)
        {
            if (Termin == null) { return; }

            if (Termin.DienstleistungsListe != null)
            {
                if (Termin.DienstleistungsListe.Count > 0)
                {
                    SetListViewHeightDienstleistungen(Termin.DienstleistungsListe.Count, Termin.DienstleistungsListe);
                }
                else
                {
                    lblDienstleistungNichtVorhanden.IsVisible = true;
                    lvDienstleistungen.IsVisible = false;
                }
            }
            else
            {
                lblDienstleistungNichtVorhanden.IsVisible = true;
            }

            lblAusfuehrungsort.Text = "Ausführungsort (" + Termin.BezeichnungKundeOderObjekt + " " + Termin.KundeObjekt_Nummer + ")";
            lblAusfuehrungsortDetails.Text = Termin.BezeichnungUndAdresse;
            // A temporary metafile viewer is built around the position text, but only its
            // MetafilesAsString list is copied onto the viewer declared in XAML. None of the
            // temporary viewer's layout settings reach the page.
            ZENLEVIA.Controls.ViewMetafile mfPosTxt = new ZENLEVIA.Controls.ViewMetafile
            {
                ShowHeader = false,
                FrameOutlineColor = Color.White,
                MetafilesAsString = new List<string> { Termin.Pos_Metafile },
                StartZoomValue = 1.50,
                Margin = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                HeightRequest = 150
            };
            this.mfViewerPositionstext.MetafilesAsString = mfPosTxt.MetafilesAsString;

            if (Termin.Mitarbeiter != null)
            {
                if (Termin.Mitarbeiter.Count > 0)
                {
                    SetListViewHeightMitarbeiter(Termin.Mitarbeiter.Count, Termin.Mitarbeiter);
                }
                else
                {
                    lblMitarbeiterNichtVorhanden.IsVisible = true;
                    lvMitarbeiter.IsVisible = false;
                }
            }
            else
            {
                lblMitarbeiterNichtVorhanden.IsVisible = true;
            }

            if (Termin.ArtikelListe != null)
            {
                if (Termin.ArtikelListe.Count > 0)
                {
                    SetListViewHeightArtikel(Termin.ArtikelListe.Count, Termin.ArtikelListe);
                }
                else
                {
                    lblArtikelNichtVorhanden.IsVisible = true;
                    lvArtikel.IsVisible = false;
                }
            }
            else
            {
                lblArtikelNichtVorhanden.IsVisible = true;
            }

            // With no comment, the label keeps whatever text and colour the XAML gives it.
            if (!string.IsNullOrEmpty(Termin.Kommentar))
            {
                lblBemerkung.Text = Termin.Kommentar;
                lblBemerkung.TextColor = Color.White;
            }

            // TerminFotos rows with Art=1 hold the stored signature (see
            // Unterschrift_Disappearing). If at least one exists for this Ablist_id, the
            // "signature present" icon is shown.
            var terminfotos = _connection.Query<TerminFotos>($"select * from TerminFotos where Ablist_id=? and Art=1 order by Id", Termin.Ablist_id);

            if (terminfotos.Count > 0)
            {
                imgUnterschrift.Source = ImageSource.FromResource("ZENLEVIA.Images.orange_unterschrift_vorhanden.png", System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Read by the caller after this page closes, to learn whether the server accepted the
        /// form.
        /// </summary>
        public bool GetErfolgreichGesendet()
        {
            return EsWurdeErfolgreichGesendet;
        }

        /// <summary>
        /// Sizes the list to 52 units per service row, e.g. 3 services give a HeightRequest of 156,
        /// and binds the services sorted by Bezeichnung. Callers pass only a positive count, so the
        /// else branch is not reached from TerminDatenAnzeigen.
        /// </summary>
        private void SetListViewHeightDienstleistungen(int itemCount, List<clDienstleistung> Dienstleistungen)
        {
            int result = itemCount;
            if (result > 0)
            {
                lvDienstleistungen.HeightRequest = (result * 52);
                lvDienstleistungen.ItemsSource = Dienstleistungen.OrderBy(item => item.Bezeichnung);
            }
            else
            {
                lvDienstleistungen.IsVisible = false;
            }
        }
        /// <summary>
        /// Sizes the list to 90 units per employee, e.g. 2 employees give 180, and sorts them by
        /// the Personal's Bezeichnung. Each entry therefore needs a non-null Personal.
        /// </summary>
        private void SetListViewHeightMitarbeiter(int itemCount, List<clMitarbeiter> Mitarbeiter)
        {
            int result = itemCount;
            if (result > 0)
            {
                lvMitarbeiter.HeightRequest = (result * 90);
                lvMitarbeiter.ItemsSource = Mitarbeiter.OrderBy(item => item.Personal.Bezeichnung);
            }
            else
            {
                lvMitarbeiter.IsVisible = false;
            }
        }
        /// <summary>
        /// Sizes the list to 75 units per article, e.g. 4 articles give 300, sorted by Bezeichnung.
        /// </summary>
        private void SetListViewHeightArtikel(int itemCount, List<clArtikel> Artikel)
        {
            int result = itemCount;
            if (result > 0)
            {
                lvArtikel.HeightRequest = (result * 75);
                lvArtikel.ItemsSource = Artikel.OrderBy(item => item.Bezeichnung);
            }
            else
            {
                lvArtikel.IsVisible = false;
            }
        }
        /// <summary>
        /// The Disappearing handler is attached before the push, so it runs when the signature page
        /// is popped and can read that page's result.
        /// </summary>
        private async void Unterschrift_Tapped(object sender, EventArgs e)
        {
            PageUnterschrift saw = new PageUnterschrift();
            saw.Disappearing += Unterschrift_Disappearing;
            await Navigation.PushAsync(saw);
        }

        /// <summary>
        /// Sends the offline form. Order: confirm, check network, finish the appointment if needed,
        /// build the data text, attach coordinates, post, check the reply, then close the page on
        /// success.
        /// </summary>
        private async void Senden_Tapped(object sender, EventArgs e)
        {
            if (!await DisplayAlert("Hinweis", "Um das Offlineformular endgültig fertigzustellen und abzuschicken wird eine Internetverbindung benötigt.\nMöchten Sie fortfahren? ", "JA", "NEIN")) return;

            // Only NetworkAccess.None stops here; limited or local-only access is allowed through
            // to the send attempt.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Achtung", "Es besteht momentan keine Internetverbindung.\nDas Senden kann nicht abgeschlossen werden!", "OK");
                return;
            }

            // The server part runs only for a finished appointment. If the user agrees, the status
            // is set to finished here and written to the database before anything is sent.
            if (Termin.Status != (int)clFunktionen.TerminStatus.beendet)
            {
                if (await DisplayAlert("Achtung", "Um ein Offlineformular abzuschicken, muss es beendet worden sein.\nWollen Sie jetzt den Arbeitsschein auf beendet setzen?", "JA", "NEIN"))
                {
                    // From paused, only the status changes. From any other status, the current
                    // time is also passed to AddAnAbmeldung and its result replaces the stored
                    // sign-in/sign-out string, closing the open period.
                    if (Termin.Status == (int)clFunktionen.TerminStatus.pausiert)
                    {
                        Termin.Status = (int)clFunktionen.TerminStatus.beendet;
                    }
                    else
                    {
                        Termin.Status = (int)clFunktionen.TerminStatus.beendet;
                        Termin.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Termin.AnAbmeldungen, DateTime.Now);
                    }

                    // Loads this appointment's employee rows so each in-memory employee can be
                    // matched to its row Id by Personal_id.
                    var termine = _connection.Query<TerminMitarbeiter>($"select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=?", Termin.Ablist_id, Termin.Tourenplan_id);

                    foreach (var ma in Termin.Mitarbeiter)
                    {
                        TerminMitarbeiter terminMa = termine.Find(x => x.Personal_id == ma.Personal.Personal_id);

                        // Employees with status 0 or already finished are left untouched. All
                        // others get the same paused/running treatment as the appointment and are
                        // written back to their TerminMitarbeiter row.
                        if (ma.Status > 0 && ma.Status != (int)clFunktionen.TerminMitarbeiterStatus.beendet)
                        {
                            if (ma.Status == (int)clFunktionen.TerminMitarbeiterStatus.pausiert)
                            {
                                ma.Status = (int)clFunktionen.TerminMitarbeiterStatus.beendet;
                            }
                            else
                            {
                                ma.Status = (int)clFunktionen.TerminMitarbeiterStatus.beendet;
                                ma.AnAbmeldungen = clFunktionen.AddAnAbmeldung(ma.AnAbmeldungen, DateTime.Now);
                            }

                            _connection.Execute("update TerminMitarbeiter set Personal_id=?,Status=?,AnAbmeldungen=? where id=?",
                                ma.Personal.Personal_id,
                                ma.Status,
                                ma.AnAbmeldungen,
                                terminMa.Id
                                );
                        }
                    }


                    // Persists the appointment's new status and sign-in/sign-out string for this
                    // Ablist_id and Tourenplan_id.
                    _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?",
                        Termin.AnAbmeldungen,
                        Termin.Status,
                        Termin.Ablist_id,
                        Termin.Tourenplan_id
                        );
                }
                else
                {
                    // Declining to finish the appointment cancels the whole send. Nothing has been
                    // changed at this point.
                    return;
                }
            }

            app = Xamarin.Forms.Application.Current as App;

            // The XML request is opened and the login block is written first. Werte is then
            // cleared and reused for the action's own values.
            XmlTextWriter tw = clXML.GetXmlStringOpen();
            Dictionary<string, string> Werte = new Dictionary<string, string>();

            ShowLoading("Das Offlineformular wird erstellt und versendet...");

            clXML.AddPersonalLogin(tw, Werte, false);
            Werte.Clear();
            Werte.Add("aktion", "OfflineArbeitsscheinSenden");
            string DatenString = string.Empty;
            // Only the first row of the firma table is read. Its firma_id goes into the [Termin]
            // section.
            var firma = _connection.Query<Firma>("select firma_id from firma LIMIT 1");

            // The data is an INI-like text: a [Section] header line followed by key=value lines,
            // each ended by Environment.NewLine. The whole text travels as one value.
            DatenString += "[Termin]" + Environment.NewLine;
            DatenString += "Ablist_id=" + Termin.Ablist_id.ToString() + Environment.NewLine;
            DatenString += "Kunden_id=" + Termin.Kunde_id.ToString() + Environment.NewLine;
            DatenString += "Objekt_id=" + Termin.Objekt_id.ToString() + Environment.NewLine;
            DatenString += "Position_id=" + Termin.Position_id.ToString() + Environment.NewLine;
            DatenString += "Tourenplan_id=" + Termin.Tourenplan_id.ToString() + Environment.NewLine;
            DatenString += "Firma_id=" + firma[0].Firma_id.ToString() + Environment.NewLine;
            DatenString += "Status=" + Termin.Status.ToString() + Environment.NewLine;
            DatenString += "AnAbmeldungen=" + Termin.AnAbmeldungen + Environment.NewLine;
            // The retroactive start and stop notes are appended to Termin.Kommentar itself before
            // the comment is written, so the in-memory appointment keeps them.
            if (Termin.RueckwirkendGestartet) { Termin.Kommentar += "\nDieser Termin wurde rückwirkend gestartet."; }
            if (Termin.RueckwirkendGestoppt) { Termin.Kommentar += "\nDieser Termin wurde rückwirkend gestoppt."; }

            DatenString += "Terminkommentar=" + Termin.Kommentar + Environment.NewLine;
            DatenString += "Ausfuehrungsort=Ausführungsort (" + Termin.BezeichnungKundeOderObjekt + " " + Termin.KundeObjekt_Nummer + ")" + Environment.NewLine;
            DatenString += "Ausfuehrungsortdetails=" + Termin.BezeichnungUndAdresse + Environment.NewLine;
            DatenString += "Position_bezeichnung=" + Termin.Pos_Bezeichnung + Environment.NewLine;
            // FormularIniString holds the base64 signature set by Unterschrift_Disappearing, or
            // whatever the appointment already carried.
            DatenString += "Terminunterschrift=" + Termin.FormularIniString + Environment.NewLine;

            // These flags only decide whether the numbered sub-sections are written. Each group's
            // header and Anzahl line is written even when its count is 0.
            bool bDienstleistung = false;
            bool bMitarbeiter = false;
            bool bArtikel = false;
            bool bFotos = false;

            if (this.Termin.DienstleistungsListe.Count > 0)
            {
                bDienstleistung = true;
            }

            if (Termin.Mitarbeiter.Count > 0)
            {
                bMitarbeiter = true;
            }

            if (this.Termin.ArtikelListe.Count > 0)
            {
                bArtikel = true;
            }

            if (this.Termin.FotosBase64ImageListe.Count > 0)
            {
                bFotos = true;
            }

            DatenString += "[Mitarbeiter]" + Environment.NewLine;
            DatenString += "Anzahl=" + Termin.Mitarbeiter.Count.ToString() + Environment.NewLine;

            // Employee sections are numbered from 1, e.g. two employees give [Mitarbeiter1] and
            // [Mitarbeiter2] after Anzahl=2.
            if (bMitarbeiter)
            {
                int i = 0;
                foreach (clMitarbeiter item in Termin.Mitarbeiter)
                {
                    i++;
                    DatenString += "[Mitarbeiter" + i.ToString() + "]" + Environment.NewLine;
                    DatenString += "Name=" + item.Personal.Bezeichnung + Environment.NewLine;
                    DatenString += "Personal_id=" + item.Personal.Personal_id.ToString() + Environment.NewLine;
                    DatenString += "Status=" + item.Status.ToString() + Environment.NewLine;
                    DatenString += "AnAbmeldungen=" + item.AnAbmeldungen + Environment.NewLine;
                }
            }

            DatenString += "[Fotos]" + Environment.NewLine;
            DatenString += "Anzahl=" + Termin.FotosBase64ImageListe.Count.ToString() + Environment.NewLine;

            if (bFotos)
            {
                // The loop index is zero-based, so i+1 gives one-based names: the first photo
                // becomes [Foto1] with its base64 data.
                for (int i = 0; i < Termin.FotosBase64ImageListe.Count; i++)
                {
                    DatenString += "[Foto" + ((int)i + 1).ToString() + "]" + Environment.NewLine;
                    DatenString += "Base64=" + Termin.FotosBase64ImageListe[i] + Environment.NewLine;
                }
            }

            DatenString += "[Artikel]" + Environment.NewLine;
            DatenString += "Anzahl=" + Termin.ArtikelListe.Count.ToString() + Environment.NewLine;

            if (bArtikel)
            {
                int i = 0;
                // Articles follow the same pattern, numbered [Artikel1], [Artikel2] and so on,
                // each carrying its quantity, unit and picture as base64.
                foreach (clArtikel item in Termin.ArtikelListe)
                {
                    i++;
                    DatenString += "[Artikel" + i.ToString() + "]" + Environment.NewLine;
                    DatenString += "Artikel_id=" + item.NummerUndEan + Environment.NewLine;
                    DatenString += "EAN=" + item.NummerUndEan + Environment.NewLine;
                    DatenString += "Name=" + item.Bezeichnung + Environment.NewLine;
                    DatenString += "Menge=" + item.Menge.ToString() + Environment.NewLine;
                    DatenString += "Mengeneinheit=" + item.Mengeneinheit + Environment.NewLine;
                    DatenString += "Artikelbildalsbase64=" + item.Bildalsbase64 + Environment.NewLine;
                }
            }

            DatenString += "[Dienstleistungen]" + Environment.NewLine;
            DatenString += "Anzahl=" + Termin.DienstleistungsListe.Count.ToString() + Environment.NewLine;

            // Services follow the same pattern, numbered [Dienstleistung1] onward, with name,
            // quantity, unit, id and free text.
            if (bDienstleistung)
            {
                int i = 0;
                foreach (clDienstleistung item in this.Termin.DienstleistungsListe)
                {
                    i++;
                    DatenString += "[Dienstleistung" + i.ToString() + "]" + Environment.NewLine;
                    DatenString += "Dienstleistungbezeichnung=" + item.Bezeichnung + Environment.NewLine;
                    DatenString += "Menge=" + item.Menge.ToString() + Environment.NewLine;
                    DatenString += "Mengeneinheit=" + item.Mengeneinheit + Environment.NewLine;
                    DatenString += "Dienstleistung_id=" + item.Dienstleistung_id.ToString() + Environment.NewLine;
                    DatenString += "Text=" + item.Text + Environment.NewLine;
                }
            }

            // The coordinates section header is always written. Its keys are added only if a
            // location lookup succeeds.
            DatenString += "[Koordinaten]" + Environment.NewLine;

            // First attempt at a location. If it throws, a second attempt is made in the catch
            // block. If that also throws, the [Koordinaten] section stays empty and the send
            // continues.
            try
            {
                clGEO.clKoordinaten ko = await clGEO.KoordinatenBelegen();

                DatenString += "Koordinaten_kz=" + ko.Koordinaten_kz.ToString() + Environment.NewLine;
                DatenString += "Latitude=" + ko.Latitude.ToString() + Environment.NewLine;
                DatenString += "Longitude=" + ko.Longitude.ToString() + Environment.NewLine;
                DatenString += "Altitude=" + ko.Altitude.ToString() + Environment.NewLine;
                DatenString += "Koordinaten_fehler=" + ko.Koordinaten_fehler + Environment.NewLine;
            }
            catch
            {
                try
                {
                    clGEO.clKoordinaten ko = new clGEO.clKoordinaten();

                    // On iOS the lookup runs twice and only the second result is kept. Other
                    // platforms make a single call.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            ko = await clGEO.KoordinatenBelegen();
                        }
                    }
                    else
                    {
                        ko = await clGEO.KoordinatenBelegen();
                    }

                    DatenString += "Koordinaten_kz=" + ko.Koordinaten_kz.ToString() + Environment.NewLine;
                    DatenString += "Latitude=" + ko.Latitude.ToString() + Environment.NewLine;
                    DatenString += "Longitude=" + ko.Longitude.ToString() + Environment.NewLine;
                    DatenString += "Altitude=" + ko.Altitude.ToString() + Environment.NewLine;
                    DatenString += "Koordinaten_fehler=" + ko.Koordinaten_fehler + Environment.NewLine;
                }
                catch
                {
                }
            }


            // The complete text is sent as the single "daten" value of the SetDatenAusZENLEVIA
            // action.
            Werte.Add("daten", DatenString);


            clXML.GetXmlStringAddToDo(tw, "SetDatenAusZENLEVIA", Werte);

            // clSenden.Senden returns either the reply XML or a string starting with "ERROR:".
            // That prefix is checked before any parsing.
            string ret = await clSenden.Senden(clXML.GetXmlStringClose(tw), false);

            if (ret.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", ret, "OK");
                return;
            }

            // A null document (unparseable reply) and a reply without a Login table both end in
            // the same connection error message.
            XmlDocument doc = clXML.GetXmlDokument(ret);

            HideLoading();
            if (doc != null)
            {

                // The reply must hold a Login table with Result "true" before the
                // SetDatenAusZENLEVIA rows are checked. One successful row is enough to mark the
                // send as done.
                XmlNode nl = clXML.TabelleOpen(doc, null, "Login");

                if (nl != null)
                {
                    if (clXML.GetElementAlsString(doc, nl, "Result").ToLower() == "true")
                    {
                        // Each SetDatenAusZENLEVIA row is visited in turn. Any single row with
                        // result "true" marks the send successful; later false rows do not reset
                        // it.
                        XmlNode nr = clXML.TabelleOpen(doc, null, "SetDatenAusZENLEVIA");

                        while (nr != null)
                        {
                            if (clXML.GetElementAlsString(doc, nr, "result").ToLower() == "true")
                            {
                                EsWurdeErfolgreichGesendet = true;
                            }

                            nr = clXML.TabelleNext(doc, "SetDatenAusZENLEVIA", nr);
                        }
                    }
                    else
                    {
                        // A failed login shows the server's ERROR text, or a generic hint when the
                        // server sent none.
                        string ErrorMsg = clXML.GetElementAlsString(doc, nl, "ERROR");

                        if (ErrorMsg == string.Empty)
                        {
                            ErrorMsg = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        }

                        await DisplayAlert("Kein Login möglich!", ErrorMsg, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }

            // The page closes only after success. On any failure it stays open so the user can
            // retry, and the appointment status already written stays finished.
            if (EsWurdeErfolgreichGesendet)
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Runs when the signature page closes. It syncs the signature into Termin, the TerminFotos
        /// table (Art=1) and the OfflineUnterschrieben flag, and switches the icon to match.
        /// </summary>
        private void Unterschrift_Disappearing(object sender, EventArgs e)
        {
            PageUnterschrift saw = sender as PageUnterschrift;
            if (saw != null)
            {
                // The existing signature rows are read before the result is checked. Their count
                // decides between insert and update, and sets the icon when nothing new was saved.
                var terminfotos = _connection.Query<TerminFotos>($"select * from TerminFotos where Ablist_id=? and Art=1 order by Id", this.Termin.Ablist_id);

                if (saw.WurdeDieUnterschriftGespeichert())
                {
                    string UnterschriftsString = saw.GetB64String();
                    this.Termin.FormularIniString = UnterschriftsString;
                    imgUnterschrift.Source = ImageSource.FromResource("ZENLEVIA.Images.orange_unterschrift_vorhanden.png", System.Reflection.Assembly.GetExecutingAssembly());

                    // With no stored row, a new one is inserted with Art=1 and Lfdnr=0 holding the
                    // base64 signature. A blank signature string inserts nothing, but the flag
                    // below is still set.
                    if (terminfotos.Count == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(this.Termin.FormularIniString))
                        {
                            TerminFotos fotos = new TerminFotos();
                            fotos.Termin_id = this.Termin.Id;
                            fotos.Art = 1;
                            fotos.Lfdnr = 0;
                            fotos.FotoAlsBase64 = this.Termin.FormularIniString;
                            fotos.Ablist_id = Termin.Ablist_id;
                            _connection.Insert(fotos);
                        }
                    }
                    else
                    {
                        bool UpdateNotwendig = false;
                        // With a stored row, only the first one (lowest Id) is compared and
                        // overwritten, and only when the new signature differs.
                        if (terminfotos[0].FotoAlsBase64 != this.Termin.FormularIniString)
                        {
                            UpdateNotwendig = true;
                        }

                        if (UpdateNotwendig)
                        {
                            _connection.Execute("update TerminFotos set FotoAlsBase64=? where Id=? and Ablist_id=?",
                            this.Termin.FormularIniString,
                            terminfotos[0].Id,
                            Termin.Ablist_id);
                        }
                    }

                    Termin.OfflineUnterschrieben = true;

                }
                else
                {
                    // Without a new save, an earlier stored signature still counts as signed, so
                    // the flag and icon follow whether a row exists.
                    if (terminfotos.Count == 0)
                    {
                        imgUnterschrift.Source = ImageSource.FromResource("ZENLEVIA.Images.orange_unterschrift.png", System.Reflection.Assembly.GetExecutingAssembly());
                        Termin.OfflineUnterschrieben = false;
                    }
                    else
                    {
                        imgUnterschrift.Source = ImageSource.FromResource("ZENLEVIA.Images.orange_unterschrift_vorhanden.png", System.Reflection.Assembly.GetExecutingAssembly());
                        Termin.OfflineUnterschrieben = true;
                    }
                }
                // The flag is written by SQL for this Ablist_id and Tourenplan_id. The first
                // matching Termin row is then loaded, given the same flag and saved again with
                // Update, which writes all of that row's columns as they were just read.
                _connection.Execute("update Termin set OfflineUnterschrieben=? where Ablist_id=? and Tourenplan_id=?",
                    Termin.OfflineUnterschrieben,
                    Termin.Ablist_id,
                    Termin.Tourenplan_id
                    );
                var termine = _connection.Query<Termin>($"select * from Termin where Ablist_id=? and Tourenplan_id=?", this.Termin.Ablist_id, this.Termin.Tourenplan_id);
                termine[0].OfflineUnterschrieben = Termin.OfflineUnterschrieben;
                _connection.Update(termine[0]);
            }
        }
    }
}
