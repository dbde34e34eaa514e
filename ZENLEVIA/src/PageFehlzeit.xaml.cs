/*
 * Runs a Xamarin.Forms page that reports an absence: the user sets a from and to date, writes a
 * text, attaches photos from the camera or gallery, and sends. Attachments live in the Anlagen
 * collection, which the constructor binds to the list view; the camera, gallery and delete
 * handlers add or remove entries in it. Sending checks the dates and the network, then stores an
 * AppInfo row in SQLite. It then builds an XML request with login data and the report, including
 * the images as base64, and posts it. The row is marked as sent and the page closed only when both
 * the Login and SetAppInfo results read "true".
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageFehlzeit : ContentPage
    {
        /// <summary>
        /// Holds Application.Current cast to App; the as-cast leaves it null if the running
        /// application is of another type.
        /// </summary>
        App app;
        public PageFehlzeit()
        {
            InitializeComponent();

            // With the bar hidden, the arrow button handled in PfeilLinks_Clicked is the on-page
            // way back.
            NavigationPage.SetHasNavigationBar(this, false);
            app = Application.Current as App;

            // Field initializers run before the constructor body, so Anlagen already exists here;
            // being observable, its adds and removes reach the list view directly.
            lvAnlagen.ItemsSource = Anlagen;
        }


        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack and returns to the page below it.
            await this.Navigation.PopAsync();

        }

        /// <summary>
        /// Paired with HideLoading, which reverses these settings; Senden_Clicked calls HideLoading
        /// before each result message.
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
        /// dasFoto aufnehmen und hinzufügen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Foto_Clicked(object sender, EventArgs e)
        {
            //kann per Kamera ein Foto erstellt werden
            await CrossMedia.Current.Initialize();
            // Both a camera and photo capture support are required; otherwise the handler stops
            // after the alert.
            if (CrossMedia.Current.IsCameraAvailable == false || CrossMedia.Current.IsTakePhotoSupported == false)
            {
                await DisplayAlert("Keine Kamera", "Es wurde keine Kamera gefunden.", "OK");
                return;
            }

            //macht ein Foto per Kamera
            var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                SaveToAlbum = true,
                CompressionQuality = 30,
                CustomPhotoSize = 50,
                DefaultCamera = CameraDevice.Rear,
                MaxWidthHeight = 1028,
                PhotoSize = PhotoSize.MaxWidthHeight,
            });

            //Wenn ein Foto gemacht wurde, das Foto in der Liste anzeigen und löschen Button hinzufügen.
            if (photo != null)
            {

                // Ursprung "Foto" marks a camera image and is later stored as the attachment's
                // ursprung column.
                clAnlage image = new clAnlage();
                image.Ursprung = "Foto";
                image.Pfad = photo.Path;
                //die Bilddaten liegen als Stream vor, können aber hierüber nicht in einer Variable gepeichert werden. Daher als File-Stream in der Klasse speichern.
                image.ImageStream = photo.GetStream();
                // The factory opens a new stream each time the image loads, so displaying it does
                // not consume the stream kept in ImageStream for sending.
                image.Image = ImageSource.FromStream(() =>
                 {
                     return photo.GetStream();
                 });
                Anlagen.Add(image);

                //Forcen eines UI Updates um die Anlagen anzuzeigen
                string text = edText.Text;
                // The editor ends up with its original text, so the user's input is unchanged;
                // only the change events fire.
                edText.Text += "X";
                edText.Text = text;
            }
        }

        /// <summary>
        /// Bilder aus der Galerie auswählen und hinzufügen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Galerie_Clicked(object sender, EventArgs e)
        {//kann man auf die Gallerie zugreifen
            await CrossMedia.Current.Initialize();
            // Only pick support is checked here, not camera availability.
            if (CrossMedia.Current.IsPickPhotoSupported == false)
            {
                await DisplayAlert("Kein Zugriff", "Es kann nicht auf die Galerie zugegriffen werden.", "OK");
                return;
            }

            //auswählen und Bilder in der Gallery auswählen
            List<MediaFile> photo = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions
            {
                MaxWidthHeight = 1028,
                PhotoSize = PhotoSize.MaxWidthHeight,
            });

            // Without this check a null result would throw in the foreach below.
            if (photo != null)
            {
                // Each picked file becomes its own entry; foreach gives every iteration a fresh
                // item, so each lambda opens its own file.
                foreach (MediaFile item in photo)
                {
                    clAnlage image = new clAnlage();
                    image.Ursprung = "Galerie";
                    image.Pfad = item.Path;
                    image.ImageStream = item.GetStream();
                    image.Image = ImageSource.FromStream(() =>
                    {
                        return item.GetStream();
                    });
                    Anlagen.Add(image);

                    //Forcen eines UI Updates um die Anlagen anzuzeigen
                    string text = edText.Text;
                    // The refresh runs once per picked image, not once after the loop.
                    edText.Text += "X";
                    edText.Text = text;
                }
            }
        }



        /// <summary>
        /// die Anlage löschen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Anlage_Delete_Clicked(object sender, EventArgs e)
        {
            // Walks three parents up from the tapped Image to the ViewCell, so this depends on the
            // nesting in the XAML cell template. clAnlage does not override Equals, so Remove
            // matches this exact instance.
            var context = ((sender as Image).Parent.Parent.Parent as ViewCell).BindingContext as clAnlage;
            Anlagen.Remove(context);
        }

        /// <summary>
        /// Die Meldung an den Server senden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Senden_Clicked(object sender, EventArgs e)
        {
            //Pflichteingaben prüfen = Datum
            if (dpVon.Date == DateTime.MinValue)
            {
                // The date checks run in order and stop at the first failure, showing one message
                // at a time.
                await DisplayAlert("von Datum", "Bitte geben Sie ein von Datum ein.", "OK");
                return;
            }

            if (dpBis.Date == DateTime.MinValue)
            {
                await DisplayAlert("bis Datum", "Bitte geben Sie ein bis Datum ein.", "OK");
                return;
            }

            // Equal dates pass, so a one-day absence is allowed.
            if (dpBis.Date < dpVon.Date)
            {
                await DisplayAlert("von/bis Datum", "Prüfen Sie das von und bis Datum.", "OK");
                return;
            }

            // The from-date is compared with a date derived from one month before now; earlier
            // dates are refused and must go to the office as a remark.
            if (dpVon.Date < clFunktionen.GetErstenTagDesMonats(DateTime.Now.AddMonths(-1)))
            {
                await DisplayAlert("von Datum", "Das Datum liegt vor dem Vormonat und kann nicht mehr erfasst werden. Senden Sie der Zentrale eine Bemerkung mit Ihrem Anliegen.", "OK");
                return;
            }

            //Prüfen Internetverbindung
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                // Only NetworkAccess.None is caught; limited or local-only access passes this
                // check.
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung. ", "OK");
                return;
            }

            //Senden
            ShowLoading("Die Daten werden gesendet.");
            //die Daten in der Datenbank ablegen
            AppInfo appinfo = new AppInfo();

            // kz 2 must match the "kz" value sent to the server below.
            appinfo.kz = 2;
            appinfo.kz_bez = "Krank/Fehlzeitmeldung";
            appinfo.von = dpVon.Date;
            appinfo.bis = dpBis.Date;
            appinfo.text = edText.Text;
            appinfo.rm = true;
            appinfo.erfasst_zeit = DateTime.Now;
            // The row stays 0 (unsent) until the server confirms it, when the update below sets it
            // to 1.
            appinfo.gesendet_kz = 0;

            SQLite.SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            // In sqlite-net, Insert returns the number of rows added, not the new key, so a result
            // of 0 or less means nothing was stored.
            int appinfo_id = _connection.Insert(appinfo);
            if (appinfo_id <= 0)
            {
                HideLoading();
                await DisplayAlert("Fehler beim Speichern", "Die Daten konnten nicht gespeichert werden.", "OK");
                return;
            }
            // Reads the real row id; last_insert_rowid is per connection, so it must run on this
            // same connection right after the insert.
            appinfo_id = _connection.ExecuteScalar<int>("SELECT last_insert_rowid()");

            //Die Daten zum Server senden und bearbeiten
            XmlTextWriter xmlWriter = clXML.GetXmlStringOpen();
            // One dictionary is reused for both XML sections.
            Dictionary<string, string> db = new Dictionary<string, string>();

            //Daten, um sich ein Mitarbeiter anmelden zu können
            clXML.AddPersonalLogin(xmlWriter, db, false);
            // Clearing keeps the login keys out of the SetAppInfo block; Dictionary.Add would also
            // throw on a repeated key.
            db.Clear();

            //Daten der Fehlzeitmeldung
            db.Add("kz", "2");
            db.Add("text", edText.Text);
            db.Add("antwort", "true");
            // ToShortDateString uses the device's current culture, so the date format sent depends
            // on its locale.
            db.Add("von", dpVon.Date.ToShortDateString());
            db.Add("bis", dpBis.Date.ToShortDateString());

            if (Anlagen.Count > 0)
            {
                // This is the full list count, even if some attachments later yield no bytes and
                // get no anlage_ key.
                db.Add("anzahl_anlagen", Anlagen.Count.ToString());

                for (int i = 0; i < Anlagen.Count; i++)
                {
                    byte[] bytes = clFunktionen.GetBytesFromImageStream(Anlagen[i].ImageStream);
                    if (bytes != null)
                    {
                        // Keys are 1-based while lfdnr is 0-based: the third attachment is sent as
                        // anlage_3 and stored with lfdnr 2.
                        db.Add("anlage_" + (i + 1).ToString(), Convert.ToBase64String(bytes));
                    

                    //Anlagen auch lokal ablegen
                    AppInfoAnlagen anlage = new AppInfoAnlagen();
                    // Links the local attachment row to the AppInfo row through the id read above.
                    anlage.appinfo_id = appinfo_id;
                    anlage.lfdnr = i;
                    anlage.ursprung = Anlagen[i].Ursprung;
                    anlage.dateiname = Anlagen[i].Pfad;
                    _connection.Insert(anlage);
                    }
                }
            }

            // Wraps the report fields as a SetAppInfo to-do inside the request opened above.
            clXML.GetXmlStringAddToDo(xmlWriter, "SetAppInfo", db);
            string liefer = await clSenden.Senden(clXML.GetXmlStringClose(xmlWriter), false);

            // The sender returns text with an "ERROR:" prefix on failure, and that text is shown
            // as is.
            if (liefer.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", liefer, "OK");
                return;
            }

            //Das Ergebnis prüfen
            XmlDocument xmldokument = clXML.GetXmlDokument(liefer);
            // A reply that does not parse as XML gives null and leads to the connection message
            // below.
            if (xmldokument != null)
            {
                // The Login result is checked first; SetAppInfo is only examined after a
                // successful login.
                XmlNode xmlnode = clXML.TabelleOpen(xmldokument, null, "Login");

                if (xmlnode != null)
                {
                    if (clXML.GetElementAlsString(xmldokument, xmlnode, "Result").ToLower() == "true")
                    {
                        HideLoading();
                        //erfolgreich, aber ist der Befehl auch gesendet worden
                        xmlnode = clXML.TabelleOpen(xmldokument, null, "SetAppInfo");
                        // If login succeeds but SetAppInfo is missing or not "true", a message is
                        // shown and the record keeps gesendet_kz 0.
                        if (xmlnode != null && clXML.GetElementAlsString(xmldokument, xmlnode, "Result").ToLower() == "true")
                        {
                            //die Tabelle als gesendet markieren
                            _connection.Execute("update AppInfo set gesendet_kz=1 where id=?", appinfo_id);

                            await DisplayAlert("Die Daten wurden gesendet", "Die Daten wurden zum Server gesendet.", "OK");
                            // The page closes only after full success; on every other outcome it
                            // stays open with the input kept, so the user can retry.
                            await this.Navigation.PopAsync();
                        }
                        else
                        {
                            await DisplayAlert("Fehler beim Senden", "Die Daten konnten nicht zum Server gesendet werden.", "OK");
                        }
                    }
                    else
                    {
                        HideLoading();
                        // The server's ERROR text from the Login node is shown; if it is empty, a
                        // generic message is used instead.
                        string error = clXML.GetElementAlsString(xmldokument, xmlnode, "ERROR");
                        if (error == string.Empty) error = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        await DisplayAlert("Kein Login möglich!", error, "OK");
                    }
                }
                else
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }
            else
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
            }
        }


        /// <summary>
        /// Holds one attachment: its file path, its origin tag ("Foto" or "Galerie"), the source
        /// the list displays, and an open stream read when sending.
        /// </summary>
        public class clAnlage
        {
            public string Pfad { get; set; }
            public string Ursprung { get; set; }
            public ImageSource Image { get; set; }
            public Stream ImageStream { get; set; } //wird gefüllt wenn die Daten ausgelesen werden

           
        }

       /// <summary>
       /// Shared by the list view binding, the add and delete handlers, and the send step, which
       /// reads it by index.
       /// </summary>
       ObservableCollection<clAnlage> Anlagen = new ObservableCollection<clAnlage>();
    }
}
