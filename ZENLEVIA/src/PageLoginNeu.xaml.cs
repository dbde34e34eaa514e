/*
 * Runs the login screen. It makes sure the local SQLite tables exist, shows the stored company
 * logo and the user's profile picture, and keeps user name and password in step between the entry
 * fields and the App instance. On login it checks the server settings, the credentials and the
 * network, then builds one XML request with clXML, sends it through clSenden.Senden and reads the
 * answer nodes. A successful answer fills static fields on App and clDaten, saves the Firma row,
 * starts a separate profile-picture request and opens PageTerminuebersicht. The settings page's
 * FirmendatenWurdenGeladen event refreshes the logo, and the menu page's choice is read when that
 * page disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;
using System.Xml;
using SQLite;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageLoginNeu : ContentPage
    {
        /// <summary>
        /// Synchronous connection fetched in the constructor. Every table operation on this page
        /// goes through it, so it has to be set before TabellenAnlegen and LogoAnzeigen run.
        /// </summary>
        SQLiteConnection _connection;
        /// <summary>
        /// The running App, taken from Application.Current. It holds Server, Port, Benutzer,
        /// Passwort and Profilbild, which this page reads and writes.
        /// </summary>
        App app;
        private bool NeuAngemeldet = true;

        /// <summary>
        /// The order matters: the connection must exist before tables are created, and the tables
        /// must exist before LogoAnzeigen queries firma. The entry fields are then filled from the
        /// values held in app.
        /// </summary>
        public PageLoginNeu()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            app = Application.Current as App;

            _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

            TabellenAnlegen();
            LogoAnzeigen();
            SetVersion("V. 3.0.9");

            txBenutzer.Text = app.Benutzer;
            txPasswort.Text = app.Passwort;

            LoginAnpassung();
        }

        /// <summary>
        /// On iOS both frames get a corner radius of 110, and the outer frame moves up by 8.5
        /// units. The profile image then shows the Base64 picture from app.Profilbild if there is
        /// one. Otherwise it shows the bundled placeholder at scale 1.5.
        /// </summary>
        private void LoginAnpassung() 
        {
            if (Device.RuntimePlatform == "iOS") 
            {
                frameAussen.CornerRadius = 110;
                frameInnen.CornerRadius = 110;
                frameAussen.Margin = new Thickness(0, -8.5, 0, 0);
            }
            
            if (!string.IsNullOrWhiteSpace(app.Profilbild))
            {
                // The lambda decodes the Base64 text only when the image source opens its stream.
                // Text that is not valid Base64 makes Convert.FromBase64String throw at that
                // moment, not during this assignment.
                imgPersonal.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(app.Profilbild)));
            }
            else
            {
                imgPersonal.Scale = 1.5;
                imgPersonal.Source = ImageSource.FromResource("ZENLEVIA.Images.foto.png", System.Reflection.Assembly.GetExecutingAssembly());
            }

        }

        /// <summary>
        /// Paired with HideLoading. In Login_Clicked, every exit after ShowLoading calls
        /// HideLoading first, so the overlay and spinner do not stay on screen.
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
        /// Runs each time the page is shown again. Values changed in app while another page was on
        /// top then appear in the fields.
        /// </summary>
        protected override void OnAppearing()
        {
            txBenutzer.Text = app.Benutzer;
            txPasswort.Text = app.Passwort;
            base.OnAppearing();
        }

        /// <summary>
        /// The checks run in a fixed order: server and port, then user and password, then the
        /// network. Each failed check returns before anything is sent. Tables are created again
        /// first, so the Arbeitszeiten delete and the Firma query below always find their tables.
        /// </summary>
        private async void Login_Clicked(object sender, EventArgs e)
        {
            TabellenAnlegen();

            // When server or port is missing, the user may open settings. The method returns
            // whatever the answer, so the login has to be tapped again afterwards.
            if (string.IsNullOrWhiteSpace(app.Server) || string.IsNullOrWhiteSpace(app.Port))
            {
                if (await DisplayAlert("Angaben fehlen!", "Es wurde keine Serveradresse oder kein Port angegeben. Möchten Sie die Angaben jetzt vornehmen?", "Ja", "Nein"))
                {
                    PageEinstellungen pageEinstellungen = new PageEinstellungen();
                    pageEinstellungen.FirmendatenWurdenGeladen += new EventHandler(Einstellungen_FirmendatenWurdenGeladen);
                    await Navigation.PushAsync(pageEinstellungen);
                }
                return;
            }

            if (string.IsNullOrWhiteSpace(app.Benutzer) || string.IsNullOrWhiteSpace(app.Passwort))
            {
                await DisplayAlert("Angaben fehlen!", "Es wurde kein Benutzername oder kein Passwort eingegeben.", "OK");
                return;
            }
            
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return;
            }
            else
            {
                ShowLoading("Der Login wird geprüft.");

                // Deletes Arbeitszeiten rows whose datum is at or before this moment minus seven
                // days. For example, a login at 12:00 removes rows up to 12:00 on the same weekday
                // a week earlier.
                _connection.Execute("delete from Arbeitszeiten where datum<=?", new object[] { DateTime.Now.AddDays(-7) });

                // The request is built in sequence: open the writer, add the login block (third
                // argument true here, false in GetProfilImage), add two to-do items, then close
                // it. The Attribute dictionary is reused and cleared between items, so one item's
                // attributes do not carry over into the next.
                System.Xml.XmlTextWriter xmlText = clXML.GetXmlStringOpen();

                Dictionary<string, string> Attribute = new Dictionary<string, string>();
                clXML.AddPersonalLogin(xmlText, Attribute, true);

                Attribute.Clear();
                clXML.GetXmlStringAddToDo(xmlText, "GetUrlaubsanspruch", Attribute);

                Attribute.Clear();
                Attribute.Add("EinstellungSchluessel", "Einstellungen.OnlineArbeitsscheine");
                clXML.GetXmlStringAddToDo(xmlText, "GetIstAbsenderkontoInOnlineEinstellungenVorhanden", Attribute);

                // Senden marks a failure by starting its result with "ERROR:". That text is shown
                // to the user unchanged.
                string returnValue = await clSenden.Senden(clXML.GetXmlStringClose(xmlText), false);

                if (returnValue.StartsWith("ERROR:"))
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", returnValue, "OK");
                    return;
                }

                // A reply that cannot be parsed and a reply without a Login node both end in a
                // connection-failure alert, with slightly different wording.
                XmlDocument xmlDoc = clXML.GetXmlDokument(returnValue);
                if (xmlDoc != null)
                {
                    XmlNode tnNode = clXML.TabelleOpen(xmlDoc, null, "Login");
                    if (tnNode != null)
                    {
                        // Result is lower-cased and compared with "true". Any other value,
                        // including an empty one, takes the refused branch.
                        if (clXML.GetElementAlsString(xmlDoc, tnNode, "Result").ToLower() == "true")
                        {
                            App.Benutzer_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Benutzer_id"));
                            App.Benutzer_name = clXML.GetElementAlsString(xmlDoc, tnNode, "Benutzer_name");
                            App.Personal_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Personal_id"));
                            // GetProfilImage is async void and is not awaited. It runs alongside
                            // the rest of this method and the navigation, and sets imgPersonal
                            // whenever its own reply arrives.
                            GetProfilImage(App.Personal_id);

                            // Personal_id is parsed a second time from the same element and also
                            // stored in clDaten, next to the flag app_arbeitszeit.
                            clDaten.Personal_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Personal_id"));
                            clDaten.App_Arbeitszeit = clFunktionen.StringToBool(clXML.GetElementAlsString(xmlDoc, tnNode, "app_arbeitszeit"));

                            // Company data is saved only when Firmeninfo is "true". Only the first
                            // Firma row is compared. If its Firma_id equals the reply's, the row
                            // is passed to Update. Otherwise the whole table is emptied and the
                            // new row inserted. Example: stored id 5, reply id 7 leads to delete,
                            // then insert of 7. Stored id 7 leads to Update.
                            if (clXML.GetElementAlsString(xmlDoc, tnNode, "Firmeninfo").ToLower() == "true")
                            {
                                SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
                                List<Firma> einFirma = _connection.Query<Firma>("select firma_id,bezeichnung,logo from firma LIMIT 1");
                                // Stays true when the query returns no rows, so an empty table
                                // takes the insert path.
                                bool isNewType = true;

                                if (einFirma != null)
                                {
                                    if (einFirma.Count >= 1)
                                    {
                                        if (einFirma[0].Firma_id == clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_id")))
                                        {
                                            isNewType = false;
                                        }
                                    }
                                }

                                if (isNewType)
                                {
                                    Firma einfirma = new Firma();
                                    einfirma.Firma_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_id"));
                                    einfirma.Bezeichnung = clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_bezeichnung");
                                    einfirma.Latitude = clFunktionen.StringToDouble(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_latitude"));
                                    einfirma.Longitude = clFunktionen.StringToDouble(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_longitude"));
                                    einfirma.Logo = clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_logo");
                                    _connection.Execute("delete from Firma");
                                    _connection.Insert(einfirma);
                                }
                                else
                                {
                                    Firma firmas = new Firma();
                                    firmas.Firma_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_id"));
                                    firmas.Bezeichnung = clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_bezeichnung");
                                    firmas.Latitude = clFunktionen.StringToDouble(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_latitude"));
                                    firmas.Longitude = clFunktionen.StringToDouble(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_longitude"));
                                    firmas.Logo = clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_logo");
                                    _connection.Update(firmas);
                                }
                            }

                            // Each to-do answer sits in its own node named after the to-do. If a
                            // node is missing, the matching clDaten values keep whatever they held
                            // before.
                            XmlNode urlauberanspruchNode = clXML.TabelleOpen(xmlDoc, null, "GetUrlaubsanspruch");
                            if (urlauberanspruchNode != null)
                            {
                                clDaten.UrlaubRestVorjahr = clXML.GetElementAlsString(xmlDoc, urlauberanspruchNode, "UrlaubRestVorjahr");
                                clDaten.UrlaubAnspruch = clXML.GetElementAlsString(xmlDoc, urlauberanspruchNode, "UrlaubAnspruch");
                                clDaten.UrlaubGenommen = clXML.GetElementAlsString(xmlDoc, urlauberanspruchNode, "UrlaubGenommen");
                                clDaten.UrlaubRest = clXML.GetElementAlsString(xmlDoc, urlauberanspruchNode, "UrlaubRest");
                            }

                            XmlNode istAbsenderkontoInOnlineEinstellungenVorhandenNode = clXML.TabelleOpen(xmlDoc, null, "GetIstAbsenderkontoInOnlineEinstellungenVorhanden");
                            if (istAbsenderkontoInOnlineEinstellungenVorhandenNode != null)
                            {
                                clDaten.IstAbsenderkontoInOnlineEinstellungenVorhanden = clFunktionen.StringToBool(clXML.GetElementAlsString(xmlDoc, istAbsenderkontoInOnlineEinstellungenVorhandenNode, "result"));
                            }

                            // The overlay is hidden before the next page is pushed, so it is not
                            // showing when the user comes back to this page.
                            HideLoading();
                            await Navigation.PushAsync(new PageTerminuebersicht());
                        }
                        else
                        {
                            HideLoading();
                            // Shows the server's ERROR text. If that element is empty, a generic
                            // message is shown instead.
                            string ERROR = clXML.GetElementAlsString(xmlDoc, tnNode, "ERROR");
                            if (ERROR == string.Empty)
                            {
                                ERROR = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            }
                            await DisplayAlert("Kein Login möglich!", ERROR, "OK");
                            return;
                        }
                    }
                    else
                    {
                        HideLoading();
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden.", "OK");
                        return;
                    }
                }
                else
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
        }

        /// <summary>
        /// Subscribes before pushing, so company data loaded on the settings page triggers a logo
        /// refresh here.
        /// </summary>
        private async void Einstellungen_Clicked(object sender, EventArgs e)
        {
            PageEinstellungen pageEinstellungen = new PageEinstellungen();
            pageEinstellungen.FirmendatenWurdenGeladen += new EventHandler(Einstellungen_FirmendatenWurdenGeladen);
            await Navigation.PushAsync(pageEinstellungen);
        }

        private async void Menu_Clicked(object sender, EventArgs e)
        {
            PageMenu pageMenu = new PageMenu(PageMenu.enWoher.Main);
            pageMenu.Disappearing += new EventHandler(Menu_Disappearing);
            await Navigation.PushAsync(pageMenu);
        }

        /// <summary>
        /// Reads which menu entry was chosen once the menu page leaves. Any text not matched below,
        /// including an empty one, does nothing.
        /// </summary>
        private async void Menu_Disappearing(object sender, System.EventArgs e)
        {
            string click = (sender as PageMenu).GetOnClickText();
            switch (click)
            {
                case "Einstellungen":
                    PageEinstellungen pageEinstellungen = new PageEinstellungen();
                    pageEinstellungen.FirmendatenWurdenGeladen += new EventHandler(Einstellungen_FirmendatenWurdenGeladen);
                    await Navigation.PushAsync(pageEinstellungen);
                    break;
                case "Impressum":
                    PageImpressum pageImpressum = new PageImpressum();
                    await Navigation.PushAsync(pageImpressum);
                    break;
                // After confirmation, rows are deleted from ten tables. The tables themselves
                // remain, and AppInfo, AppInfoAnlagen and Arbeitszeiten are not touched.
                case "DatenbankLoeschen":
                    if (await DisplayAlert("Datenbank löschen!", "Soll wirklich die interne Datenbank gelöscht werden?", "Ja", "Nein"))
                    {
                        _connection.Execute("delete from Firma");
                        _connection.Execute("delete from Personal");
                        _connection.Execute("delete from Artikel");
                        _connection.Execute("delete from Dienstleistung");
                        _connection.Execute("delete from Termin");
                        _connection.Execute("delete from TerminFotos");
                        _connection.Execute("delete from TerminMitarbeiter");
                        _connection.Execute("delete from TerminArtikel");
                        _connection.Execute("delete from TerminDienstleistung");
                        _connection.Execute("delete from Sendeprotokoll");
                    }
                    break;
                default: break;
            }
        }

        private void Einstellungen_FirmendatenWurdenGeladen(object sender, EventArgs e)
        {
            LogoAnzeigen();
        }

        /// <summary>
        /// If called off the main thread, it queues itself on the main thread and returns, because
        /// it changes UI elements. A null result, an empty firma table or an exception from the
        /// query all show the bundled white logo. On UWP the executing assembly is passed
        /// explicitly to find that resource. Finally, the settings shortcut is visible only while
        /// server or port is missing.
        /// </summary>
        private void LogoAnzeigen()
        {
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(() => { LogoAnzeigen(); });
                return;
            }

            try
            {
                List<Firma> Firmenliste = _connection.Query<Firma>("select bezeichnung,logo from firma LIMIT 1");
                if (Firmenliste != null)
                {
                    if (Firmenliste.Count == 0)
                    {
                        if (Device.RuntimePlatform == "UWP")
                        {
                            PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png", System.Reflection.Assembly.GetExecutingAssembly());
                        }
                        else
                        {
                            PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png");
                        }
                    }
                    else
                    {
                        // The stored logo is decoded only when the image opens its stream. That
                        // happens outside this try block, so a decoding error is not caught by the
                        // catch below.
                        PelveBexLogo.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(Firmenliste[0].Logo)));
                    }

                }
                else
                {
                    if (Device.RuntimePlatform == "UWP")
                    {
                        PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png", System.Reflection.Assembly.GetExecutingAssembly());
                    }
                    else
                    {
                        PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png");
                    }
                }
            }
            catch
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png", System.Reflection.Assembly.GetExecutingAssembly());
                }
                else
                {
                    PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png");
                }
            }

            if (string.IsNullOrWhiteSpace(app.Server) || string.IsNullOrWhiteSpace(app.Port))
            {
                slEinstellungen.IsVisible = true;
            }
            else
            {
                slEinstellungen.IsVisible = false;
            }
        }

        /// <summary>
        /// Called from the constructor and from each login. It asks the connection to create any of
        /// the thirteen mapped tables that do not exist yet.
        /// </summary>
        private void TabellenAnlegen()
        {
             _connection.CreateTable<Firma>();
             _connection.CreateTable<Personal>();
             _connection.CreateTable<Artikel>();
             _connection.CreateTable<Dienstleistung>();
             _connection.CreateTable<Termin>();
             _connection.CreateTable<TerminMitarbeiter>();
             _connection.CreateTable<TerminFotos>();
             _connection.CreateTable<TerminArtikel>();
             _connection.CreateTable<TerminDienstleistung>();
             _connection.CreateTable<Sendeprotokoll>();
             _connection.CreateTable<AppInfo>();
             _connection.CreateTable<AppInfoAnlagen>();
             _connection.CreateTable<Arbeitszeiten>();
        }
        /// <summary>
        /// Sends its own request: a login block (third argument false) plus one GetImageAnsicht
        /// to-do, which asks for the fotos field of the Personalstamm row with this Id. The Row's
        /// fotos value is kept in app.Profilbild, which LoginAnpassung shows the next time this
        /// page is built. Every path that finds no picture sets the placeholder.
        /// </summary>
        private async void GetProfilImage(Int64 Personal_Id)
        {
            System.Xml.XmlTextWriter xmlText = clXML.GetXmlStringOpen();

            Dictionary<string, string> Attribute = new Dictionary<string, string>();
            clXML.AddPersonalLogin(xmlText, Attribute, false);

            Attribute.Clear();
            Attribute.Add("Id", Personal_Id.ToString());
            Attribute.Add("Feldname", "fotos");
            Attribute.Add("Tabelle", "Personalstamm");
            Attribute.Add("ImageList", "false");
            clXML.GetXmlStringAddToDo(xmlText, "GetImageAnsicht", Attribute);

            Attribute.Clear();
            string returnValue = await clSenden.Senden(clXML.GetXmlStringClose(xmlText), false);

            if (returnValue.StartsWith("ERROR:"))
            {
                // Also hides the loading overlay, since this request runs at the same time as the
                // login flow and may fail after it.
                HideLoading();
                imgPersonal.Source = ImageSource.FromResource("ZENLEVIA.Images.foto.png", System.Reflection.Assembly.GetExecutingAssembly());
                return;
            }

            XmlDocument xmlDoc = clXML.GetXmlDokument(returnValue);
            if (xmlDoc != null)
            {
                XmlNode getImageAnsichtNode = clXML.TabelleOpen(xmlDoc, null, "GetImageAnsicht");
                if (getImageAnsichtNode != null)
                {
                    XmlNode RowNode = clXML.TabelleOpen(xmlDoc, getImageAnsichtNode, "Row");
                    if (RowNode != null)
                    {
                        // Overwritten even with an empty value, so an empty answer clears the
                        // picture held in app.
                        app.Profilbild = clXML.GetElementAlsString(xmlDoc, RowNode, "fotos");

                        if (!string.IsNullOrWhiteSpace(app.Profilbild))
                        {
                            imgPersonal.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(app.Profilbild)));
                        }
                        else
                        {
                            imgPersonal.Source = ImageSource.FromResource("ZENLEVIA.Images.foto.png", System.Reflection.Assembly.GetExecutingAssembly());
                        }
                    }
                    else
                    {
                        imgPersonal.Source = ImageSource.FromResource("ZENLEVIA.Images.foto.png", System.Reflection.Assembly.GetExecutingAssembly());
                    }
                }
                else
                {
                    imgPersonal.Source = ImageSource.FromResource("ZENLEVIA.Images.foto.png", System.Reflection.Assembly.GetExecutingAssembly());
                }
            }
            else
            {
                imgPersonal.Source = ImageSource.FromResource("ZENLEVIA.Images.foto.png", System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Copies every change into app. Login_Clicked checks app.Benutzer and app.Passwort, not
        /// the entry fields.
        /// </summary>
        private void txBenutzer_TextChanged(object sender, TextChangedEventArgs e)
        {
            app.Benutzer = e.NewTextValue;
        }

        private void txPasswort_TextChanged(object sender, TextChangedEventArgs e)
        {
            app.Passwort = e.NewTextValue;
        }

        /// <summary>
        /// Puts the given text into the version label. The constructor passes a fixed string.
        /// </summary>
        private void SetVersion(string Version)
        {
            lblVersion.Text = Version;
        }
    }
}
