/*
 * Lets the user add one article line to an appointment or replace an existing one, keeping the
 * appointment's in-memory list and the local SQLite tables in step. The constructor treats a null
 * article as a new entry; otherwise it edits the result of Copy and keeps ArtikelOriginal so
 * saving can find and replace the old entry. An article is chosen in one of three ways: the server
 * search (the local Artikel table when offline), the last-used list, or a barcode scan. Choices
 * arrive through Info_OnSelection or the scan callback, which fill the working Artikel and the
 * labels via ArtikelNachlesen or LokalerArtikelNachlesen. Speichern_Clicked validates the choice
 * and writes a TerminArtikel row. It also refreshes the Artikel table used for offline search and
 * sets the flag that WurdeDerArtikelGespeichert reports after the page is popped.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using SQLite;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageArtikelBearbeitung : ContentPage
    {
        /// <summary>
        /// Appointment whose ArtikelListe and TerminArtikel rows are changed when saving.
        /// </summary>
        clDaten.clTermin Termin;
        /// <summary>
        /// Working article that every selection path fills in; it reaches the appointment list and
        /// the database only in Speichern_Clicked.
        /// </summary>
        clDaten.clArtikel Artikel;
        /// <summary>
        /// Article passed in by the caller, null for a new entry; in replace mode it is the list
        /// element and the database row being replaced.
        /// </summary>
        clDaten.clArtikel ArtikelOriginal;
        /// <summary>
        /// True only when the constructor got a null article; it chooses the insert path instead of
        /// the replace path when saving.
        /// </summary>
        bool Neuanlage;
        /// <summary>
        /// Set only at the end of a successful save, so it stays false after back or cancel.
        /// </summary>
        bool ArtikelWurdeGespeichert;
        /// <summary>
        /// Synchronous SQLite connection from the platform service, shared by all reads and writes
        /// to the Artikel and TerminArtikel tables.
        /// </summary>
        SQLiteConnection _connection;
        App app = Xamarin.Forms.Application.Current as App;

        public PageArtikelBearbeitung(clDaten.clTermin Termin, clDaten.clArtikel ArtikelOriginal)
        {
            InitializeComponent();

            // The built-in bar is hidden; PfeilLinks_Clicked and Abbruch_Clicked provide the way
            // back.
            NavigationPage.SetHasNavigationBar(this, false);

            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

            this.Termin = Termin;

            // With no article given, the labels keep their XAML defaults and the empty working
            // article forces a selection before saving.
            if(ArtikelOriginal==null)
            {
                this.Artikel = new clDaten.clArtikel();
                Neuanlage = true;
            }
            else
            {
               this.Artikel = ArtikelOriginal.Copy();
               imgBild.Source = Artikel.Bild;
               lblEan.Text = Artikel.NummerUndEan;
               lblbezeichnung.Text = Artikel.Bezeichnung;
               // The unit name goes into the quantity label; a null or blank unit shows a fixed
               // hint instead.
               if (!String.IsNullOrWhiteSpace(Artikel.Mengeneinheit))
               {
                   lblMenge.Text = "Menge (" + Artikel.Mengeneinheit + ")";
               }
               else
               {
                   lblMenge.Text = "Menge (keine ME angegeben)";
               }
               enMenge.Text = Artikel.Menge.ToString();

               // The quantity entry is locked for articles whose Manuell flag is false.
               if(Artikel.Manuell==false)
               {
                   enMenge.IsEnabled = false;
               }
               else
               {
                    enMenge.IsEnabled = true;
                }
            }

            // Stored even when null; only the replace branch of Speichern_Clicked uses it.
            this.ArtikelOriginal = ArtikelOriginal;
        }

        /// <summary>
        /// Leaves without saving, so WurdeDerArtikelGespeichert keeps returning false.
        /// </summary>
        private async void PfeilLinks_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Shows the overlay with a message and a running spinner; HideLoading must be called on
        /// every path that shows it, including error returns.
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
        /// Read by the calling page after this page has been popped, to decide whether the
        /// appointment's article list changed.
        /// </summary>
        public bool WurdeDerArtikelGespeichert()
        {
            return(ArtikelWurdeGespeichert);
        }

        /// <summary>
        /// Searches articles by a term of at least three characters. The null check comes first
        /// because reading Length on null would throw. Online, it sends a GetDbMultiSelect request
        /// and shows the rows in PageInfo; offline, it hands the term to ArtikellisteFuellenAusDB.
        /// </summary>
        private async void ArtikelVomServerAbrufen_Clicked(object sender, EventArgs e)
        {
            if(sbServerSuche.Text==null)
            {
                await DisplayAlert("Suchbegriff fehlt", "Geben Sie mindestens 3 Zeichen als Suchbegriff ein.", "OK");
                return;
            }
            if(sbServerSuche.Text.Length<3)
            {
                await DisplayAlert("Suchbegriff zu kurz", "Geben Sie mindestens 3 Zeichen als Suchbegriff ein.", "OK");
                return;
            }

            List<InfoClass.clRow> Liste = new List<InfoClass.clRow>();

            // With no network access, the search runs against the local Artikel table and this
            // handler ends there.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.None)
            {
                ArtikellisteFuellenAusDB(sbServerSuche.Text);
                return;
            }
            else
            {
                ShowLoading("Die Artikel werden vom Server abgerufen.");

                // The request is built in a fixed order: open, login block, to-do entry, close.
                // The dictionary is cleared after the login step so the query parameters start
                // empty.
                XmlTextWriter sw = clXML.GetXmlStringOpen();

                Dictionary<string, string> dic = new Dictionary<string, string>();

                clXML.AddPersonalLogin(sw, dic, false);

                dic.Clear();
                dic.Add("Info", "Artikel");
                // Only undeleted, active, mobile articles are requested; the [Firma_id] token is
                // sent as written inside the query text.
                string Sel = "select k.id, k.nummer, k.ean, k.anzeigename, k.bild from artartikelstamm k where k.dsstat=0 and k.aktiv=1 and k.mobil=1 and k.firma_id=[Firma_id]";

                // A term of three or more spaces passes the length check but skips this filter, so
                // the server returns every matching article without a search condition.
                if(!String.IsNullOrWhiteSpace(sbServerSuche.Text))
                {
                    // The term is trimmed and upper-cased, and single quotes are doubled so it
                    // stays inside the SQL literal, e.g. " o'ne" becomes O''NE. It is then matched
                    // anywhere in number, EAN, sort name or display name.
                    string Such = sbServerSuche.Text.Trim().ToUpper().Replace("'", "''");
                    Sel = Sel + " and (upper(k.nummer) like '%" + Such + "%' or upper(k.ean) like '%"+ Such + "%' or upper(k.sortname) like '%" + Such + "%' or upper(k.anzeigename) like '%" + Such + "%')";
                }

                dic.Add("Abfrage", Sel);
                clXML.GetXmlStringAddToDo(sw, "GetDbMultiSelect", dic);

                // A response text beginning with ERROR: is shown unchanged after the overlay is
                // hidden.
                string Res = await clSenden.Senden(clXML.GetXmlStringClose(sw), false);
                if(Res.StartsWith ("ERROR:"))
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", Res, "OK");
                    return;
                }

                // The overlay is hidden once the response is parsed, before any alert or page push
                // below.
                XmlDocument doc = clXML.GetXmlDokument(Res);
                HideLoading();

                if (doc != null)
                {
                    XmlNode nodeElement = clXML.TabelleOpen(doc, null, "Login");
                    if (nodeElement != null)
                    {
                        // Rows are read only when the Login table's Result is "true" in any letter
                        // case; the Row nodes of the Artikel table are walked with TabelleNext
                        // until it returns null.
                        if (clXML.GetElementAlsString(doc, nodeElement, "Result").ToLower() == "true")
                        {
                            XmlNode nodeDaten = clXML.TabelleOpen(doc, null, "Artikel");
                            if (nodeDaten != null)
                            {
                                XmlNode node = clXML.TabelleOpen(doc, nodeDaten, "Row");
                                while (node != null)
                                {
                                    InfoClass.clRow row = new InfoClass.clRow();

                                    row.Tag = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, node, "id"));
                                    // Number and EAN are joined as "nummer/ean", e.g. 4711 and
                                    // 400123 give "4711/400123"; Info_OnSelection splits this text
                                    // again at the slash.
                                    if(!String.IsNullOrWhiteSpace (clXML.GetElementAlsString(doc, node, "ean")))
                                    {
                                        row.Nummer = clXML.GetElementAlsString(doc, node, "nummer") + "/" + clXML.GetElementAlsString(doc, node, "ean");
                                    }
                                    else
                                    {
                                        row.Nummer = clXML.GetElementAlsString(doc, node, "nummer");
                                    }
                                    row.Bezeichnung = clXML.GetElementAlsString(doc, node, "anzeigename");
                                    row.Bildalsbase64 = clXML.GetElementAlsString(doc, node, "bild");
                                    Liste.Add(row);

                                    node = clXML.TabelleNext(doc, "Row", node);
                                }

                            }
                            // The list is pushed even when empty; a chosen row comes back through
                            // Info_OnSelection.
                            Liste.Sort(InfoSort);
                            PageInfo info = new PageInfo("Wählen Sie einen Artikel aus.", Liste, 0);
                            info.OnSelection += Info_OnSelection;
                            await Navigation.PushAsync(info);
                        }
                        else
                        {
                            // The server's ERROR text is shown when present, otherwise a generic
                            // login message.
                            string err = clXML.GetElementAlsString(doc, nodeElement, "ERROR");
                            if (err == string.Empty)
                                err = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            await DisplayAlert("Kein Login möglich!", err, "OK");

                        }
                    }
                    else
                    {
                        //Keine Tabelle
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
                else
                {
                    //Kein Doc
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");

                }

            }

        }

        /// <summary>
        /// Offline search over every row of the local Artikel table, which Speichern_Clicked fills.
        /// Filtering happens in memory, and the rows are presented exactly as in the online search.
        /// The search handler calls it without awaiting it.
        /// </summary>
        private async void ArtikellisteFuellenAusDB(string SearchText)
        {
            ShowLoading("Die Artikel werden abgerufen.");

            List<InfoClass.clRow> Liste = new List<InfoClass.clRow>();

            var query = _connection.Query<Artikel>("select * from Artikel");
            foreach (var row in query)
            {

                InfoClass.clRow einzelrow = new InfoClass.clRow();

                einzelrow.Tag = row.Artikel_id;
                // Here an empty EAN means no slash, while a whitespace-only EAN still produces
                // "nummer/ ".
                if(!String.IsNullOrEmpty(row.EAN))
                {
                    einzelrow.Nummer = row.Nummer + "/" + row.EAN;
                }
                else
                {
                    einzelrow.Nummer = row.Nummer;
                }
                einzelrow.Bezeichnung = row.Bezeichnung;
                einzelrow.Bildalsbase64 = row.Bildalsbase64;


                // A blank term keeps all rows; otherwise a case-insensitive substring of Nummer or
                // Bezeichnung, e.g. "abc" matches "4711/ABC9".
                if (String.IsNullOrWhiteSpace(SearchText))
                {
                    Liste.Add(einzelrow);
                }
                else
                {
                    if (einzelrow.Nummer.ToString().IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) >= 0 || einzelrow.Bezeichnung.IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Liste.Add(einzelrow);
                    }
                }
            }

            HideLoading();

            Liste.Sort(InfoSort);
            PageInfo info = new PageInfo("Wählen Sie einen Artikel aus.", Liste, 0);
            info.OnSelection += Info_OnSelection;
            await Navigation.PushAsync(info);

        }

        /// <summary>
        /// Sort order for all three article lists: by the combined number text, then by name.
        /// Numbers compare as strings, so "100" sorts before "20".
        /// </summary>
        int InfoSort(InfoClass.clRow x, InfoClass.clRow y)
        {
            int Ret = x.Nummer.CompareTo(y.Nummer);
            if(Ret==0)
            {
                Ret = x.Bezeichnung.CompareTo(y.Bezeichnung);
            }
            return (Ret);
        }

        /// <summary>
        /// Takes the row chosen in PageInfo and fills the working article from it. A null row means
        /// nothing was chosen and the article stays as it was.
        /// </summary>
        private void Info_OnSelection(object sender, PageInfo.RowEventArgs e)
        {
            if (e.Row == null)
                return;

            this.Artikel.Artikel_id = clFunktionen.ToInt64(e.Row.Tag);
            this.Artikel.Bezeichnung = e.Row.Bezeichnung;

            // The slash test is > 0 rather than >= 0, so a leading slash is not treated as a
            // separator. For "4711/400123" the number becomes 4711 and the EAN becomes 400123;
            // without a slash the EAN is cleared.
            if (e.Row.Nummer.IndexOf('/') > 0)
            {
                this.Artikel.Nummer = e.Row.Nummer.Split('/')[0];
                this.Artikel.EAN = e.Row.Nummer.Split('/')[1];
            }
            else
            {
                this.Artikel.Nummer = e.Row.Nummer;
                this.Artikel.EAN = string.Empty;
            }

            lblEan.Text = Artikel.NummerUndEan;
            lblbezeichnung.Text = Artikel.Bezeichnung;

            // The list row lacks unit and flags, so the full record is read again: from the local
            // table when offline, otherwise from the server.
            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.None)
            {
                LokalerArtikelNachlesen();
            }
            else
            {
                ArtikelNachlesen();
            }
        }

        /// <summary>
        /// Opens the barcode scanner with a flash button and treats the scanned text as an EAN.
        /// </summary>
        private async void EanCodeScannen_Clicked(object sender, EventArgs e)
        {
            ZXingScannerPage scanPage = new ZXingScannerPage();

            scanPage.Title = "Bitte den Barcode scannen.";

            scanPage.DefaultOverlayShowFlashButton = true;


            scanPage.OnScanResult += (result) =>
            {
                // Scanning stops first so further results cannot fire while the page closes;
                // popping and updating happen on the main thread.
                scanPage.IsScanning = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();

                    if(!String.IsNullOrWhiteSpace (result.Text))
                    {
                        // The id is reset to 0 so ArtikelNachlesen looks the article up by EAN.
                        // Menge 0 means saving is refused unless a quantity is typed.
                        this.Artikel.Artikel_id = 0;
                        this.Artikel.Bezeichnung = string.Empty;
                        this.Artikel.Bildalsbase64 = string.Empty;
                        this.Artikel.EAN = result.Text;
                        this.Artikel.Menge = 0;

                        ArtikelNachlesen();

                    }

                });
            };

            await Navigation.PushAsync(scanPage);
        }

        /// <summary>
        /// Lists every article saved before, in the same row format and InfoSort order as the
        /// search, not ordered by the ZuletztVerwendet timestamp. The selection goes through
        /// Info_OnSelection.
        /// </summary>
        private async void ZuletztVerwendet_Clicked(object sender, EventArgs e)
        {
            List<Artikel> Alle = _connection.Query<Artikel>("select * from Artikel");
            if(Alle.Count==0)
            {
                await DisplayAlert("Keine Artikel", "Es wurden noch keine Artikel gespeichert.", "OK");
                return;
            }
            List<InfoClass.clRow> Liste = new List<InfoClass.clRow>();
            foreach (Artikel artikel in Alle)
            {
                InfoClass.clRow row = new InfoClass.clRow();
                row.Tag = artikel.Artikel_id;
                if (!String.IsNullOrWhiteSpace(artikel.EAN))
                {
                    row.Nummer = artikel.Nummer + "/" + artikel.EAN;
                }
                else
                {
                    row.Nummer = artikel.Nummer;
                }
                row.Bezeichnung = artikel.Bezeichnung;
                row.Bildalsbase64 = artikel.Bildalsbase64;
                Liste.Add(row);
            }

            Liste.Sort(InfoSort);
            PageInfo info = new PageInfo("Wählen Sie einen Artikel aus.", Liste, 0);
            info.OnSelection += Info_OnSelection;
            await Navigation.PushAsync(info);
        }

        /// <summary>
        /// Loads one article plus its unit name from the server and overwrites the working article
        /// and the labels. The left outer join still returns articles without a unit, with an empty
        /// unit name. Any error response, missing table or Result other than true returns without a
        /// message and leaves everything unchanged.
        /// </summary>
        private async void ArtikelNachlesen()
        {
            // Nothing chosen: id 0 and an EAN exactly equal to the empty string.
            if(this.Artikel.Artikel_id==0 && this.Artikel.EAN==String.Empty )
            {
                return;//Auswahl ist leer
            }


            XmlTextWriter sw = clXML.GetXmlStringOpen();

            Dictionary<string, string> dic = new Dictionary<string, string>();

            clXML.AddPersonalLogin(sw, dic, false);

            dic.Clear();
            dic.Add("Info", "Artikel");

            string Sel = "select k.id, k.nummer, k.ean, k.anzeigename, k.bild, b.bezeichnung as mengeneinheit from artartikelstamm k left outer join aufbezeichnungstamm b on b.id=k.mengeneinheit_id";
            // A known id wins; otherwise the EAN is used with its quotes doubled, e.g. 12'3
            // becomes '12''3', and null becomes an empty literal.
            if (this.Artikel.Artikel_id > 0)
            {
                Sel = Sel + " where k.id=" + this.Artikel.Artikel_id.ToString();
            }
            else
            {
                Sel = Sel + " where k.ean='" + (this.Artikel.EAN ?? string.Empty).Replace("'", "''") + "'";
            }
            dic.Add("Abfrage", Sel);
            clXML.GetXmlStringAddToDo(sw, "GetDbSingleSelect", dic);

            string Res = await clSenden.Senden(clXML.GetXmlStringClose(sw), false);
            if (Res.StartsWith("ERROR:"))
            {
                return;
            }

                XmlDocument doc = clXML.GetXmlDokument(Res);

            if (doc != null)
            {
                XmlNode nodeElement = clXML.TabelleOpen(doc, null, "Login");
                if (nodeElement != null)
                {
                    if (clXML.GetElementAlsString(doc, nodeElement, "Result").ToLower() == "true")
                    {
                        XmlNode nodeDaten = clXML.TabelleOpen(doc, null, "Artikel");
                        if (nodeDaten != null)
                        {
                            // The server's id replaces the local one, so after a scan by EAN the
                            // article carries its real id.
                            this.Artikel.Artikel_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(doc, nodeDaten, "id"));
                            this.Artikel.Bezeichnung = clXML.GetElementAlsString(doc, nodeDaten, "anzeigename");
                            this.Artikel.Nummer = clXML.GetElementAlsString(doc, nodeDaten, "nummer");
                            this.Artikel.EAN = clXML.GetElementAlsString(doc, nodeDaten, "ean");
                            this.Artikel.Mengeneinheit = clXML.GetElementAlsString(doc, nodeDaten, "mengeneinheit");
                            // Every article loaded here is marked Manuell.
                            this.Artikel.Manuell = true;
                            this.Artikel.Bildalsbase64 = clXML.GetElementAlsString(doc, nodeDaten, "bild");
                            imgBild.Source = Artikel.Bild;
                            lblEan.Text = Artikel.NummerUndEan;
                            lblbezeichnung.Text = Artikel.Bezeichnung;
                            if (!String.IsNullOrWhiteSpace(Artikel.Mengeneinheit))
                            {
                                lblMenge.Text = "Menge ("+ Artikel.Mengeneinheit+ ")";
                            }
                            else
                            {
                                lblMenge.Text = "Menge (keine ME angegeben)";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offline counterpart of ArtikelNachlesen, reading the saved copy by Artikel_id with a
        /// bound parameter. With no match the article stays as selected. The table can hold one row
        /// per id and EAN pair, so the first row returned is used.
        /// </summary>
        private void LokalerArtikelNachlesen()
        {
            if (this.Artikel.Artikel_id == 0 && this.Artikel.EAN == String.Empty)
            {
                return;//Auswahl ist leer
            }

            List<Artikel> lst = _connection.Query<Artikel>("select * from Artikel where Artikel_id=?", new object[] { this.Artikel .Artikel_id});

            if (lst.Count == 0)
                return;

            this.Artikel.Artikel_id = lst[0].Artikel_id;
            this.Artikel.Bezeichnung = lst[0].Bezeichnung;
            this.Artikel.Nummer = lst[0].Nummer;
            this.Artikel.EAN = lst[0].EAN;
            this.Artikel.Mengeneinheit = lst[0].Mengeneinheit;
            this.Artikel.Manuell = true;
            this.Artikel.Bildalsbase64 = lst[0].Bildalsbase64;
            imgBild.Source = Artikel.Bild;
            lblEan.Text = Artikel.NummerUndEan;
            lblbezeichnung.Text = Artikel.Bezeichnung;
            if (!String.IsNullOrWhiteSpace(Artikel.Mengeneinheit))
            {
                lblMenge.Text = "Menge (" + Artikel.Mengeneinheit + ")";
            }
            else
            {
                lblMenge.Text = "Menge (keine ME angegeben)";
            }
        }

        /// <summary>
        /// Validates the choice and quantity, stores the line and closes the page. An empty
        /// quantity entry keeps the current Menge, e.g. the original quantity in edit mode or 0
        /// after a scan.
        /// </summary>
        private async void Speichern_Clicked(object sender, EventArgs e)
        {
            if (this.Artikel.Artikel_id == 0 && this.Artikel.EAN == String.Empty)
            {
                await DisplayAlert("Keine Auswahl!", "Sie haben keinen Artikel ausgewählt.", "OK");
                return;//Auswahl ist leer
            }

            if(!String.IsNullOrWhiteSpace (enMenge.Text))
            {
                this.Artikel.Menge = clFunktionen.StringToDouble(enMenge.Text);
            }

            // Zero, negative, or quantities parsed to 0 from unreadable text are refused.
            if(this.Artikel.Menge<=0)
            {
                await DisplayAlert("Keine Menge!", "Sie haben keine Menge eingegeben.", "OK");
                return;//Keine Menge ist leer
            }

            // A new line is numbered before it is added, e.g. with two entries already present
            // Lfdnr becomes 3.
            if(Neuanlage ==true)
            {
                TerminArtikel row = new TerminArtikel();
                row.Artikel_id = this.Artikel.Artikel_id;
                row.Termin_id = Termin .Id;
                row.Ablist_id = this.Termin .Ablist_id;
                row.Lfdnr = this.Termin.ArtikelListe.Count + 1;
                row.Nummer = this.Artikel.Nummer;
                row.Bezeichnung = this.Artikel.Bezeichnung;
                row.EAN = this.Artikel.EAN;
                row.Mengeneinheit = this.Artikel.Mengeneinheit;
                row.Menge = this.Artikel.Menge;
                row.Bildalsbase64 = this.Artikel.Bildalsbase64;
                row.Manuell = this.Artikel.Manuell;

                _connection.Insert(row);

                this.Termin.ArtikelListe.Add(this.Artikel);
            }
            else
            {
                //aktualisieren
                if (this.Termin.ArtikelListe.Count <= 1)
                {
                    // With at most one entry, every TerminArtikel row for this Ablist_id and the
                    // original id is deleted. The new article is appended, and Lfdnr is counted
                    // after the Add, so replacing a single entry gives Lfdnr 2.
                    this.Termin.ArtikelListe.Remove(ArtikelOriginal);

                    //löschen, weil PK die die Artikel_id enthält
                    _connection.Execute("delete from TerminArtikel where Ablist_id=? and Artikel_id=?", new object[] { this.Termin.Ablist_id, ArtikelOriginal.Artikel_id });

                    this.Termin.ArtikelListe.Add(this.Artikel);
                    TerminArtikel row = new TerminArtikel();
                    row.Artikel_id = this.Artikel.Artikel_id;
                    row.Termin_id = Termin.Id;
                    row.Ablist_id = this.Termin.Ablist_id;
                    row.Lfdnr = this.Termin.ArtikelListe.Count + 1;
                    row.Nummer = this.Artikel.Nummer;
                    row.Bezeichnung = this.Artikel.Bezeichnung;
                    row.EAN = this.Artikel.EAN;
                    row.Mengeneinheit = this.Artikel.Mengeneinheit;
                    row.Menge = this.Artikel.Menge;
                    row.Bildalsbase64 = this.Artikel.Bildalsbase64;
                    row.Manuell = this.Artikel.Manuell;

                    _connection.Insert(row);
                }
                else
                {
                    // The position is kept: IndexOf relies on ArtikelOriginal being in the list.
                    // Only one row is deleted, the lowest Id with the same article and original
                    // quantity, so other lines for the same article stay. The third entry, idx 2,
                    // gets Lfdnr 3.
                    int idx = this.Termin.ArtikelListe.IndexOf(ArtikelOriginal);

                    this.Termin.ArtikelListe.Remove(ArtikelOriginal);

                    //löschen, weil PK die die Artikel_id enthält
                    _connection.Execute("delete from TerminArtikel where Id=(select Id from TerminArtikel where Ablist_id=? and Artikel_id=? and Menge=? order by Id limit 1)", new object[] { this.Termin.Ablist_id, ArtikelOriginal.Artikel_id, ArtikelOriginal.Menge });

                    this.Termin.ArtikelListe.Insert(idx, this.Artikel);

                    TerminArtikel row = new TerminArtikel();
                    row.Artikel_id = this.Artikel.Artikel_id;
                    row.Termin_id = Termin.Id;
                    row.Ablist_id = this.Termin.Ablist_id;
                    row.Lfdnr = idx + 1;
                    row.Nummer = this.Artikel.Nummer;
                    row.Bezeichnung = this.Artikel.Bezeichnung;
                    row.EAN = this.Artikel.EAN;
                    row.Mengeneinheit = this.Artikel.Mengeneinheit;
                    row.Menge = this.Artikel.Menge;
                    row.Bildalsbase64 = this.Artikel.Bildalsbase64;
                    row.Manuell = this.Artikel.Manuell;

                    _connection.Insert(row);

                }
            }

            // Zuletzt verwendete Artikel (auch für die Suche ohne Internet)
            _connection.Execute("delete from Artikel where Artikel_id=? and EAN=?", this.Artikel.Artikel_id, this.Artikel.EAN);
            // The row for this id and EAN is deleted and inserted again, so each pair is held once
            // with a fresh ZuletztVerwendet time. Quantity is not stored in this table.
            _connection.Insert(new Artikel { Artikel_id = this.Artikel.Artikel_id, Nummer = this.Artikel.Nummer, EAN = this.Artikel.EAN, Bezeichnung = this.Artikel.Bezeichnung, Mengeneinheit = this.Artikel.Mengeneinheit, Bildalsbase64 = this.Artikel.Bildalsbase64, ZuletztVerwendet = DateTime.Now });

            // Set before popping, so the caller reads true once this page is gone.
            ArtikelWurdeGespeichert = true;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Discards the edits; the appointment list and local tables change only in
        /// Speichern_Clicked.
        /// </summary>
        private async void Abbruch_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

    }

}
