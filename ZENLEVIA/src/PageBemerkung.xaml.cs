/*
 * Lets the user write a remark, attach photos from the camera or the gallery, and send it to the
 * server. The attachments are held in an ObservableCollection bound to the list view; the camera
 * and gallery handlers add to it and the delete handler removes from it. On send, the remark is
 * first stored locally as an AppInfo row marked unsent, and its attachments are stored as
 * AppInfoAnlagen rows. An XML request with a login block and a SetAppInfo action is then built,
 * carrying the attachments as Base64. The reply is parsed first for the login result and then for
 * the SetAppInfo result, and only then is the local row marked as sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageBemerkung : ContentPage
    {
        /// <summary>
        /// Set in the constructor from Application.Current cast to App; it is null if the running
        /// application is not an App.
        /// </summary>
        private App app;
        /// <summary>
        /// One attachment: Pfad is the media file path, Ursprung is "Foto" or "Galerie", Image
        /// feeds the list cell and ImageStream supplies the bytes that are uploaded.
        /// </summary>
        public class clAnlage
        {
            public string Pfad { get; set; }
            public string Ursprung { get; set; }
            public ImageSource Image { get; set; }
            public System.IO.Stream ImageStream { get; set; }
        }
        /// <summary>
        /// Assigned as the list's ItemsSource in the constructor, so every Add or Remove shows up
        /// in the list at once.
        /// </summary>
        ObservableCollection<clAnlage> Anlagen = new ObservableCollection<clAnlage>();
        public PageBemerkung()
        {
            InitializeComponent();
            // The navigation bar is hidden, so PfeilLinks_Clicked is the way back; it pops this
            // page.
            NavigationPage.SetHasNavigationBar(this, false);
            app = Xamarin.Forms.Application.Current as App;
            lvAnlagen.ItemsSource = Anlagen;
                                                }

        /// <summary>
        /// Shows the overlay with a message and spinner while sending; HideLoading must be called
        /// on every exit path after this.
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


        async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private async void Foto_Clicked(object sender, EventArgs e)
        {
            await Plugin.Media.CrossMedia.Current.Initialize();
            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Keine Kamera", "Es wurde keine Kamera gefunden.", "OK");
                return;
            }
            // The photo is scaled so its longer side is at most 1028 pixels, stored at quality 30,
            // and also saved to the device album.
            var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                SaveToAlbum = true,
                CompressionQuality = 30,
                CustomPhotoSize = 50,
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                MaxWidthHeight = 1028,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
            });
            // photo is null when the user cancels the camera, and then nothing is added.
            if (photo != null)
            {
                clAnlage A = new clAnlage();
                A.Ursprung = "Foto";
                A.Pfad = photo.Path;
                // ImageStream is opened once here and read later by Senden_Clicked, while the
                // Image factory below calls GetStream again each time, so showing the image does
                // not use up the upload stream.
                A.ImageStream= photo.GetStream();
                A.Image = Xamarin.Forms.ImageSource.FromStream(() => { return photo.GetStream(); });
                Anlagen.Add(A);
                // Appending "X" and restoring the saved text leaves the editor content as it was
                // but raises two text changes on the editor.
                string S = edText.Text;
                edText.Text += "X";
                edText.Text = S;
            }
        }
        private async void Galerie_Clicked(object sender, EventArgs e)
        {
            await Plugin.Media.CrossMedia.Current.Initialize();
            if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Kein Zugriff", "Es kann nicht auf die Galerie zugegriffen werden.", "OK");
                return;
            }
            var photos = await Plugin.Media.CrossMedia.Current.PickPhotosAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                MaxWidthHeight = 1028,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
            });
            if (photos != null)
            {
                // Each picked photo becomes its own attachment, built the same way as a camera
                // photo but with Ursprung "Galerie".
                foreach (Plugin.Media.Abstractions.MediaFile photo in photos)
                {
                    clAnlage A = new clAnlage();
                    A.Ursprung = "Galerie";
                    A.Pfad = photo.Path;
                    A.ImageStream = photo.GetStream();
                    A.Image = Xamarin.Forms.ImageSource.FromStream(() => { return photo.GetStream(); });
                    Anlagen.Add(A);
                    string S = edText.Text;
                    edText.Text += "X";
                    edText.Text = S;
                }
            }
        }

        private void Anlage_Delete_Clicked(object sender, EventArgs e)
        {
            // Walks three parents up from the tapped delete Image to the ViewCell whose
            // BindingContext is the attachment; if the cell's XAML nesting changes, a cast yields
            // null and the Parent chain throws.
            clAnlage A = ((((sender as Image).Parent.Parent.Parent as Xamarin.Forms.ViewCell)).BindingContext) as clAnlage;
            Anlagen.Remove(A);
        }

        private async void Senden_Clicked(object sender, EventArgs e)
        {
            // A remark without text is rejected even when attachments are present.
            if(string.IsNullOrEmpty(edText.Text))
            {
                await DisplayAlert("Text", "Bitte geben Sie einen Text ein.", "OK");
                return;
            }
            // Only NetworkAccess.None is refused; limited or local access still goes on to send.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung. ", "OK");
                return;
            }
            ShowLoading("Die Daten werden gesendet.");
            // The record is written locally before any network call, so a failed send leaves a row
            // with gesendet_kz 0; every press of send inserts a new row.
            AppInfo A = new AppInfo();
            A.kz = 3; // Bemerkung/allgemeine Info
            A.kz_bez = "Allgemeine Info";
            A.text = edText.Text;
            A.rm = swAntwort.IsToggled;
            A.erfasst_zeit = DateTime.Now;
            A.gesendet_kz = 0;  // not send yet
            SQLite.SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
            // sqlite-net's Insert returns the number of rows added, not the key, so a value above
            // zero only confirms the insert.
            int appinfo_id = _connection.Insert(A);
            if(appinfo_id>0)
            {
                // last_insert_rowid on the same connection returns the id of the row just
                // inserted, which links the attachments and the later update to it.
                appinfo_id = _connection.ExecuteScalar<int>("SELECT last_insert_rowid()");

                // now we can send it to the server
                // Login und Senden an Server senden
                System.Xml.XmlTextWriter xmlWriter = clXML.GetXmlStringOpen();
                Dictionary<string, string> dicContent = new Dictionary<string, string>();
                // The login block is written into the XML first, and the dictionary is cleared
                // afterwards so none of its entries reach the SetAppInfo payload.
                clXML.AddPersonalLogin(xmlWriter, dicContent, false);

                dicContent.Clear();
                dicContent.Add("kz", "3");                              // Bemerkung / allgemeine Info
                dicContent.Add("text", edText.Text);                    // message
                // bool.ToString sends "True" or "False".
                dicContent.Add("antwort", swAntwort.IsToggled.ToString());   // do we neet an answer?
                if (Anlagen.Count > 0)
                {
                    // The count covers all attachments, but anlage_N keys are added only for
                    // images whose bytes are not null; with three attachments and a null second
                    // one, anzahl_anlagen is 3 and the keys are anlage_1 and anlage_3.
                    dicContent.Add("anzahl_anlagen", Anlagen.Count.ToString());
                    for (int i = 0; i < Anlagen.Count; i++)
                    {
                        byte[] byImage = clFunktionen.GetBytesFromImageStream(Anlagen[i].ImageStream);
                        if (byImage != null)
                        {
                            // Keys are 1-based while lfdnr below is 0-based, so anlage_1 matches
                            // lfdnr 0.
                            dicContent.Add("anlage_" + (i + 1).ToString(), Convert.ToBase64String(byImage));
                            // save Attachments, too
                            AppInfoAnlagen AA = new AppInfoAnlagen();
                            AA.appinfo_id = appinfo_id;
                            AA.lfdnr = i;
                            AA.ursprung = Anlagen[i].Ursprung;
                            AA.dateiname = Anlagen[i].Pfad;
                            // Attachment rows are stored before the server call, whatever its
                            // outcome.
                            _connection.Insert(AA);
                        }
                    }
                }
                clXML.GetXmlStringAddToDo(xmlWriter, "SetAppInfo", dicContent);

                // A reply starting with "ERROR:" marks a failed transfer, and the method stops
                // before any XML parsing.
                string sServerAntwort = await clSenden.Senden(clXML.GetXmlStringClose(xmlWriter), false);
                if (sServerAntwort.StartsWith("ERROR:"))  // Fehler aufgetreten
                {
                    HideLoading();
                    await DisplayAlert("Kein Login möglich!", sServerAntwort, "OK");
                    return;
                }
                // Weitere Kommunikation mit dem Server
                System.Xml.XmlDocument xmlServerDOM = clXML.GetXmlDokument(sServerAntwort);
                // GetXmlDokument gives null when the reply cannot be read as XML.
                if (xmlServerDOM != null)
                {
                    // Login erhalten
                    System.Xml.XmlNode xmlInfoTable = clXML.TabelleOpen(xmlServerDOM, null, "Login");
                    // The SetAppInfo result is checked only after the Login table reports Result
                    // "true", compared case-insensitively.
                    if (xmlInfoTable != null)
                    {
                        // Login erfolgreich?
                        if (clXML.GetElementAlsString(xmlServerDOM, xmlInfoTable, "Result").ToLower() == "true")
                        {
                            // Login erfolgreich
                            HideLoading();

                            xmlInfoTable = clXML.TabelleOpen(xmlServerDOM, null, "SetAppInfo");
                            if (xmlInfoTable != null)
                            {
                                if (clXML.GetElementAlsString(xmlServerDOM, xmlInfoTable, "Result").ToLower() == "true")
                                {
                                    // Meldung wurde erfolgreich auf den Server übertragen
                                    _connection.Execute("update AppInfo set gesendet_kz=1 where id=?", appinfo_id);
                                    await DisplayAlert("Die Daten wurden gesendet", "Die Daten wurden zum Server gesendet.", "OK");
                                    // The page is left only on success; on failure it stays open
                                    // with its text and attachments, so the user can send again.
                                    await Navigation.PopAsync(); // Seite verlassen
                                }
                                else
                                {
                                    await DisplayAlert("Fehler beim Senden", "Die Daten konnten nicht zum Server gesendet werden.", "OK");
                                }
                            }
                            else
                            {
                                await DisplayAlert("Fehler beim Senden", "Die Daten konnten nicht zum Server gesendet werden.", "OK");
                            }

                        }
                        else
                        {
                            HideLoading();
                            // Login nicht erfolgreich
                            string sServerMessage = clXML.GetElementAlsString(xmlServerDOM, xmlInfoTable, "ERROR");
                            // gibt es eine Fehlermeldung des Servers?
                            if (sServerMessage == string.Empty)
                                sServerMessage = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            await DisplayAlert("Kein Login möglich!", sServerMessage, "OK");
                        }
                    }
                    else
                    {
                        HideLoading();
                        // error: "table: Login" not found
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
                else
                {
                    HideLoading();
                    // error: no XMLDOM
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }


            }
            else
            {
                // Reached when Insert reported zero rows, so nothing was sent.
                HideLoading();
                // not saved to Database
                await DisplayAlert("Fehler beim Speichern", "Die Daten konnten nicht gespeichert werden.", "OK");
            }

        }


    }
}
