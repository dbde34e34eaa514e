/*
 * Edits server, port, user name and password, which are stored in the App properties. Saving then
 * logs in to fetch the company data. The Login table of the answer must report Result and
 * Firmeninfo as true before its fields replace the single row of the Firma table. Each failure
 * comes back as text and is shown in an alert, and the page stays open.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageEinstellungen : ContentPage
    {
        /// <summary>
        /// Application.Current is cast to App and taken as non-null; its stored values fill the
        /// fields when the page opens.
        /// </summary>
        App app;

        /// <summary>
        /// Wird ausgelöst, nachdem die Firmendaten vom Server in die Tabelle Firma geschrieben wurden
        /// </summary>
        public event EventHandler FirmendatenWurdenGeladen;

        public PageEinstellungen()
        {
            InitializeComponent();

            // Navigationsleiste ausblenden
            NavigationPage.SetHasNavigationBar(this, false);

            app = Application.Current as App;
            txServer.Text = app.Server;
            txPort.Text = app.Port;
            txBenutzer.Text = app.Benutzer;
            txPasswort.Text = app.Passwort;
        }

        /// <summary>
        /// Pfeil links (Aus Navigationsleiste)
        /// </summary>
        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Speichert die Angaben in den App-Properties und lädt danach die Firmendaten vom Server
        /// </summary>
        private async void Speichern_Clicked(object sender, EventArgs e)
        {
            // Values are stored before they are checked, so incomplete input is kept as well. Only
            // the password is left untrimmed.
            app.Server = (txServer.Text ?? string.Empty).Trim();
            app.Port = (txPort.Text ?? string.Empty).Trim();
            app.Benutzer = (txBenutzer.Text ?? string.Empty).Trim();
            app.Passwort = txPasswort.Text ?? string.Empty;
            // Writes the properties at once, so they are not left waiting for the app to go to
            // sleep.
            await Application.Current.SavePropertiesAsync();

            if (string.IsNullOrWhiteSpace(app.Server) || string.IsNullOrWhiteSpace(app.Port) || string.IsNullOrWhiteSpace(app.Benutzer) || string.IsNullOrWhiteSpace(app.Passwort))
            {
                await DisplayAlert("Angaben fehlen!", "Zum Laden der Firmendaten werden Server, Port, Benutzername und Passwort benötigt.", "OK");
                return;
            }

            // This is checked before the request, so an offline device gets a clear message
            // instead of a failed send.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
                return;
            }

            // Disabling the button stops a second tap from starting a parallel load. It is enabled
            // again before any error alert appears.
            btnSpeichern.IsEnabled = false;
            string fehler = await FirmendatenLaden();
            btnSpeichern.IsEnabled = true;

            // FirmendatenLaden returns string.Empty on success, so any other text is the message
            // to show.
            if (fehler != string.Empty)
            {
                await DisplayAlert("Firmendaten konnten nicht geladen werden!", fehler, "OK");
                return;
            }

            FirmendatenWurdenGeladen?.Invoke(this, EventArgs.Empty);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Holt die Firmendaten per Login (SendFirmeninfo) und ersetzt damit die Zeile in der Tabelle Firma.
        /// Gibt einen leeren String oder den Fehlertext zurück.
        /// </summary>
        private async System.Threading.Tasks.Task<string> FirmendatenLaden()
        {
            XmlTextWriter xmlText = clXML.GetXmlStringOpen();
            clXML.AddPersonalLogin(xmlText, new Dictionary<string, string>(), true);

            // clSenden.Senden reports failure as text starting with ERROR:, and that text is
            // passed on unchanged.
            string returnValue = await clSenden.Senden(clXML.GetXmlStringClose(xmlText), false);
            if (returnValue.StartsWith("ERROR:"))
            {
                return returnValue;
            }

            // An answer that cannot be parsed and an answer without a Login table both end in the
            // same no-connection message.
            XmlDocument xmlDoc = clXML.GetXmlDokument(returnValue);
            XmlNode tnNode = xmlDoc == null ? null : clXML.TabelleOpen(xmlDoc, null, "Login");
            if (tnNode == null)
            {
                return "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.";
            }

            // Result is compared case-insensitively. When the login fails, the server's ERROR text
            // is shown, or a generic message if that text is empty.
            if (clXML.GetElementAlsString(xmlDoc, tnNode, "Result").ToLower() != "true")
            {
                string ERROR = clXML.GetElementAlsString(xmlDoc, tnNode, "ERROR");
                return ERROR == string.Empty ? "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut." : ERROR;
            }

            if (clXML.GetElementAlsString(xmlDoc, tnNode, "Firmeninfo").ToLower() != "true")
            {
                return "Der Server hat keine Firmendaten gesendet.";
            }

            // Id and coordinates go through clFunktionen's converters; the logo stays Base64 text.
            Firma einfirma = new Firma();
            einfirma.Firma_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_id"));
            einfirma.Bezeichnung = clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_bezeichnung");
            einfirma.Latitude = clFunktionen.StringToDouble(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_latitude"));
            einfirma.Longitude = clFunktionen.StringToDouble(clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_longitude"));
            einfirma.Logo = clXML.GetElementAlsString(xmlDoc, tnNode, "Firma_logo");

            SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            // Deleting before inserting keeps the table at one row. An earlier return leaves the
            // old row untouched.
            _connection.Execute("delete from Firma");
            _connection.Insert(einfirma);
            return string.Empty;
        }
    }
}
