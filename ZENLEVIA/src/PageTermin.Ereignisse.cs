/*
 * Event handlers for the appointment page. Each button, gesture or list tap either changes the
 * current appointment held in Termin (photos, comment, work sheet, start/stop entries of the
 * appointment and its staff) or pushes a child page and subscribes to its Disappearing event,
 * where the child's result is read back. Changes reach the local database through _connection,
 * mostly as SQL updates keyed by Ablist_id and Tourenplan_id, with Personal_id added for staff
 * rows. After a change a handler clears DatenWurdenErstellt, calls TermindatenLesen and, in most
 * cases, awaits clDaten.TerminAenderungenPruefenAsync. Menu_Disappearing reuses the click handlers
 * with a null sender, and EMailSenden posts an XML request through clSenden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZENLEVIA.clDaten;

namespace ZENLEVIA
{
    public partial class PageTermin : ContentPage
    {
        #region Events
        /// <summary>
        /// Takes one photo with the rear camera and stores it both as a TerminFotos row and in the
        /// appointment's in-memory Base64 list, then refreshes the page. Any exception from
        /// permissions, capture or storage ends up in one error alert.
        /// </summary>
        private async void Foto_Clicked(object sender, EventArgs e)
        {
            // The media plugin is initialized first, because the availability flags checked next
            // are read from it.
            await Plugin.Media.CrossMedia.Current.Initialize();

            // Both a camera and photo-capture support are required. If either is missing the user
            // sees an alert and nothing else happens.
            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Keine Kamera", "Es wurde keine Kamera gefunden.", "OK");
                return;
            }

            try
            {
                // Camera permission is requested only when its current status is anything other
                // than Granted.
                if (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CameraPermission>() != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.CameraPermission>();
                }

                bool tmp = Plugin.Media.CrossMedia.Current.IsTakePhotoSupported;
                // The plugin scales the photo so its longer side is at most 1028 pixels, saves it
                // with compression quality 30 and also stores a copy in the device album.
                var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    CompressionQuality = 30,
                    CustomPhotoSize = 50,                                       // Prozentuale Skalierung, zwischen 1-100
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                    MaxWidthHeight = 1028,                                      // Skalierung die auf die länger Seite angewendet wird it, wenn PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
                });

                // A null result means no photo came back, so nothing is stored.
                if (file is not null)
                {
                    // The image stream is turned into bytes. A null byte array skips storing
                    // without any message.
                    byte[] bytesImage = clFunktionen.GetBytesFromImageStream(file.GetStream());
                    if (bytesImage is not null)
                    {
                        TerminFotos fotos = new TerminFotos();
                        fotos.Termin_id = Termin.Id;
                        fotos.Art = 2;
                        // The running number follows the in-memory list. With two photos already
                        // listed, the new row gets Lfdnr 3.
                        fotos.Lfdnr = Termin.FotosBase64ImageListe.Count + 1;
                        fotos.FotoAlsBase64 = Convert.ToBase64String(bytesImage);
                        fotos.Ablist_id = Termin.Ablist_id;
                        // The row is inserted before the same Base64 text is added to the list, so
                        // the list count and the next Lfdnr stay in step with the stored rows.
                        _connection.Insert(fotos);

                        // Adding to the list here is what moves the next running number forward.
                        Termin.FotosBase64ImageListe.Add(Convert.ToBase64String(bytesImage));
                        // DatenWurdenErstellt is cleared just before TermindatenLesen, the same
                        // pairing used after every change in this file.
                        DatenWurdenErstellt = false;
                        TermindatenLesen();

                        await clDaten.TerminAenderungenPruefenAsync(Termin);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fehler", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Lets the user pick several photos from the gallery and stores each the same way as a
        /// camera photo. The page is refreshed and checked for changes only once, after the whole
        /// selection is processed.
        /// </summary>
        private async void Galerie_Clicked(object sender, EventArgs e)
        {
            await Plugin.Media.CrossMedia.Current.Initialize();

            // Only photo-picking support is checked here; no permission is requested in this
            // handler.
            if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Kein Zugriff", "Es kann nicht auf die Galerie zugegriffen werden.", "OK");
                return;
            }

            try
            {
                // Picked photos are scaled so the longer side is at most 1028 pixels. No
                // compression or album options are set.
                var files = await Plugin.Media.CrossMedia.Current.PickPhotosAsync(new Plugin.Media.Abstractions.PickMediaOptions
                {
                    MaxWidthHeight = 1028,
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
                });

                // A null or empty selection leaves the appointment untouched and skips the
                // refresh.
                if (files is not null && files.Count > 0)
                {
                    foreach (var file in files)
                    {
                        byte[] bytesImage = clFunktionen.GetBytesFromImageStream(file.GetStream());
                        if (bytesImage is not null)
                        {
                            TerminFotos fotos = new TerminFotos();
                            fotos.Termin_id = Termin.Id;
                            fotos.Art = 2;
                            // Each photo added to the list in the previous iteration raises the
                            // count. With one existing photo and three picked, the rows get 2, 3
                            // and 4.
                            fotos.Lfdnr = Termin.FotosBase64ImageListe.Count + 1;
                            fotos.FotoAlsBase64 = Convert.ToBase64String(bytesImage);
                            fotos.Ablist_id = Termin.Ablist_id;
                            _connection.Insert(fotos);

                            // Adding inside the loop keeps the next iteration's Lfdnr correct.
                            Termin.FotosBase64ImageListe.Add(Convert.ToBase64String(bytesImage));
                        }
                    }

                    // The refresh and the change check run once for the whole batch rather than
                    // once per photo.
                    DatenWurdenErstellt = false;
                    TermindatenLesen();

                    await clDaten.TerminAenderungenPruefenAsync(Termin);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fehler", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Opens the image viewer at the tapped picture. The sender must be a ViewHImagelist with
        /// at least one image, otherwise the tap is ignored.
        /// </summary>
        private async void Hil_ImageClicked(object sender, EventArgs e)
        {
            var hil = sender as Controls.ViewHImagelist;
            if (hil is null)
            {
                return;
            }

            if (hil.Base64ImageListe != null && hil.Base64ImageListe.Count > 0)
            {
                // The viewer gets the whole appointment plus the selected index, not just the
                // single image.
                PageImageanzeige PageImageanzeige = new PageImageanzeige(Termin, hil.GetSelectedImageIndex());
                // Imageanzeige_Disappearing runs the change check once the viewer closes.
                PageImageanzeige.Disappearing += Imageanzeige_Disappearing;
                await Navigation.PushAsync(PageImageanzeige);
            }
        }

        private async void Kalender_Clicked(object sender, EventArgs e)
        {
            // Kalender_Disappearing reloads the page only if the calendar page reports that the
            // appointment was moved.
            PageTerminkalender PageTerminkalender = new PageTerminkalender(Termin);
            PageTerminkalender.Disappearing += Kalender_Disappearing;
            await Navigation.PushAsync(PageTerminkalender);
        }

        private async void Kommentar_Clicked(object sender, EventArgs e)
        {
            // The comment page is filled with the current comment before it is shown. The edited
            // text is read back in Kommentar_Disappearing.
            PageKommentar PageKommentar = new PageKommentar();
            PageKommentar.SetKommentar(Termin.Kommentar);
            PageKommentar.Disappearing += Kommentar_Disappearing;
            await Navigation.PushAsync(PageKommentar);
        }

        private async void KundeObjektDetails_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PageObjektdetails(Termin));
        }

        /// <summary>
        /// Opens the detail page for a tapped staff member. Taps on a null item or on anything that
        /// is not a clMitarbeiter are ignored.
        /// </summary>
        private async void Lv_Mitarbeiter_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            clMitarbeiter mitarbeiter = e.Item as clMitarbeiter;
            if (mitarbeiter == null)
            {
                return;
            }

            PageMitarbeiter PageMitarbeiter = new PageMitarbeiter(Termin, mitarbeiter);
            PageMitarbeiter.Disappearing += PageMitarbeiter_Disappearing;

            await Navigation.PushAsync(PageMitarbeiter);
        }

        private async void Menu_Clicked(object sender, EventArgs e)
        {
            // The menu page is told it was opened from the appointment. Its chosen entry is acted
            // on in Menu_Disappearing.
            PageMenu PageMenu = new PageMenu(PageMenu.enWoher.Termin);
            PageMenu.Disappearing += Menu_Disappearing;
            await Navigation.PushAsync(PageMenu);
        }

        private async void Mitarbeiter_Clicked(object sender, EventArgs e)
        {
            PageWeitereMitarbeiter PageWeitereMitarbeiter = new PageWeitereMitarbeiter(Termin);
            PageWeitereMitarbeiter.Disappearing += Mitarbeiter_Disappearing;
            await Navigation.PushAsync(PageWeitereMitarbeiter);
        }

        /// <summary>
        /// Starts the appointment if needed, then starts every staff member not yet started. Each
        /// changed status and sign-in list is written straight to the Termin or TerminMitarbeiter
        /// table.
        /// </summary>
        private async void Mitarbeiter_Start_Clicked(object sender, EventArgs e)
        {
            bool startenOk = false;

            // Hauptmitarbeiter im Termin starten
            if (Termin.Status != (int)clTermin.enStatus.gestartet)
            {
                // This confirmation appears only when the appointment is not yet started.
                // Answering No ends the handler without touching any staff member.
                startenOk = await DisplayAlert("Termin starten?", "Soll der Termin gestartet werden?", "Ja", "Nein");
                if (startenOk)
                {
                    // Only one appointment may be in the started state at a time. If another one
                    // already is, nothing is changed.
                    if (clDaten.IstBereitsEinTerminGestartet(Termin))
                    {
                        await DisplayAlert("Offener Termin", "Es wurde bereits ein anderer Termin gestartet.", "OK");
                        return;
                    }

                    Termin.Status = (int)clTermin.enStatus.gestartet;
                    // AddAnAbmeldung appends the current time to the appointment's
                    // sign-in/sign-out string.
                    Termin.AnAbmeldungen = clFunktionen.AddAnAbmeldung(Termin.AnAbmeldungen, DateTime.Now); // Anmeldung hinzufügen

                    // The started state is persisted before the correction check, so it is already
                    // stored even if that check ends the handler.
                    _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?"
                                        , Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);

                    // When the correction check returns true, the staff members are left as they
                    // are.
                    if (WarEineKorrekturZumTerminErforderlich(true))
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // Weitere Mitarbeiter starten
            if (Termin.Mitarbeiter.Count > 1)
            {
                startenOk = await DisplayAlert("Mitarbeiter starten?", "Sollen alle Mitarbeiter gestartet werden?", "Ja", "Nein");
            }
            else
            {
                startenOk = true;
            }

            if (startenOk)
            {
                foreach (var m in Termin.Mitarbeiter)
                {
                    // Staff already started are skipped, so their sign-in lists get no duplicate
                    // entry.
                    if (m.Status != (int)clMitarbeiter.enStatus.gestartet)
                    {
                        m.Status = (int)clMitarbeiter.enStatus.gestartet;
                        m.AnAbmeldungen = clFunktionen.AddAnAbmeldung(m.AnAbmeldungen, DateTime.Now);

                        // Staff rows are identified by the appointment keys plus the staff
                        // member's Personal_id.
                        _connection.Execute("update TerminMitarbeiter set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=? and Personal_id=?"
                                            , m.AnAbmeldungen, m.Status, Termin.Ablist_id, Termin.Tourenplan_id, m.Personal.Personal_id);
                    }
                }

                // The correction check's result is not used here; it runs before the reload and
                // the change check.
                WarEineKorrekturZumTerminErforderlich(false);
                DatenWurdenErstellt = false;
                TermindatenLesen();

                await clDaten.TerminAenderungenPruefenAsync(Termin);

                // The appointment row is written again after the change check, with whatever
                // AnAbmeldungen and Status Termin holds at that point.
                _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?"
                                    , Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
            }
        }

        /// <summary>
        /// Stops the staff members of an appointment that is no longer in the started state, then
        /// reminds the user if a finished appointment still has no work sheet. The appointment row
        /// is written at the end even when the user declines.
        /// </summary>
        private async void Mitarbeiter_Stop_Clicked(object sender, EventArgs e)
        {
            bool startenOk;

            // With more than one staff member the user confirms first. With one or none the stop
            // goes ahead without asking.
            if (Termin.Mitarbeiter.Count > 1)
            {
                startenOk = await DisplayAlert("Mitarbeiter stoppen?", "Sollen alle Mitarbeiter gestoppt werden?", "Ja", "Nein");
            }
            else
            {
                startenOk = true;
            }

            if (startenOk)
            {
                foreach (var m in Termin.Mitarbeiter)
                {
                    // This check sits inside the loop. While the appointment is started, the first
                    // iteration shows the warning and returns before any staff member changes and
                    // before the final write. With an empty staff list no warning appears.
                    if (Termin.Status == (int)clTermin.enStatus.gestartet)
                    {
                        await DisplayAlert("Achtung", "Es muss solange der Termin gestartet ist auch mindestens\neine Person angemeldet sein!\nUm alle Mitarbeiter beenden zu können, müssen Sie den Termin erst beenden.", "Okay");
                        return;
                    }

                    // Mitarbeiter stoppen
                    if (m.Status == (int)clMitarbeiter.enStatus.gestartet || m.Status == (int)clMitarbeiter.enStatus.pausiert)
                    {
                        // A paused staff member gets no new entry, so only a running one receives
                        // a sign-out time. For example, a started member's list gains the current
                        // time, while a paused member's list stays as it was.
                        if (m.Status != (int)clMitarbeiter.enStatus.pausiert)
                        {
                            m.AnAbmeldungen = clFunktionen.AddAnAbmeldung(m.AnAbmeldungen, DateTime.Now); // Abmeldung hinzufügen
                        }
                        m.Status = (int)clMitarbeiter.enStatus.beendet;

                        _connection.Execute("update TerminMitarbeiter set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=? and Personal_id=?"
                                            , m.AnAbmeldungen, m.Status, Termin.Ablist_id, Termin.Tourenplan_id, m.Personal.Personal_id);
                    }
                }

                WarEineKorrekturZumTerminErforderlich(false);
                DatenWurdenErstellt = false;
                TermindatenLesen();

                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }

            // FehlendenArbeitsscheinAnzeigen is async void and not awaited, so the write below
            // runs without waiting for its alert to close.
            FehlendenArbeitsscheinAnzeigen();

            _connection.Execute("update Termin set AnAbmeldungen=?,Status=? where Ablist_id=? and Tourenplan_id=?"
                                    , Termin.AnAbmeldungen, Termin.Status, Termin.Ablist_id, Termin.Tourenplan_id);
        }

        /// <summary>
        /// Opens the right work-sheet form for the appointment. Without network, or when an offline
        /// form is already signed, it opens the offline form; otherwise it opens the online form,
        /// optionally for several finished appointments at the same site.
        /// </summary>
        private async void New_Arbeitsschein_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                // Before the offline form opens, the user is told that a signed offline form can
                // no longer be swapped for another form, even once the network is back.
                await DisplayAlert("Hinweis", "Momentan besteht keine Internetverbindung!\nEs wird das Offlineformular aufgerufen.\nWenn dieses unterschrieben ist kann man danach nicht mehr,\ntrotz bestehender Internetverbindung, ein anderes Formular auswählen!", "OK");

                PageOfflineFormular PageOfflineFormular = new PageOfflineFormular(Termin);
                PageOfflineFormular.Disappearing += PageOffline_Disappearing;

                await Navigation.PushAsync(PageOfflineFormular);
            }
            else
            {
                // A signed offline form keeps this appointment on the offline form even with
                // network access.
                if (Termin.OfflineUnterschrieben)
                {
                    PageOfflineFormular PageOfflineFormular = new PageOfflineFormular(Termin);
                    PageOfflineFormular.Disappearing += PageOffline_Disappearing;
                    await Navigation.PushAsync(PageOfflineFormular);
                }
                else
                {
                    if (AnzahlWeitereTermine > 0)
                    {
                        // The multi-appointment question is asked only if further appointments
                        // exist and at least one of them is finished. In every other case the
                        // online form opens for this appointment alone.
                        if (GibtEsWeitereBeendeteTermineZumObjekt())
                        {
                            bool pruefung = await DisplayAlert("Weitere Termine", "Sollen Arbeitsscheine auch für weitere Termine erstellt werden?", "Ja", "Nein");
                            if (pruefung)
                            {
                                // Multi-select mode limited to finished appointments. The chosen
                                // ones are combined with this appointment in
                                // ArbeitsscheinTerminauswahlZumKndObj_Disappearing.
                                PageTerminauswahlZumKndObj PageTerminauswahlZumKndObj = new PageTerminauswahlZumKndObj(
                                                                                                Termin
                                                                                                , PageTerminauswahlZumKndObj.enMode.MehrfachAuswahl
                                                                                                , PageTerminauswahlZumKndObj.enStatus.Beendete
                                                                                                , false);
                                PageTerminauswahlZumKndObj.Disappearing += ArbeitsscheinTerminauswahlZumKndObj_Disappearing;
                                await Navigation.PushAsync(PageTerminauswahlZumKndObj);
                            }
                            else
                            {
                                PageAsFormular PageAsFormular = new PageAsFormular(Termin, true);
                                PageAsFormular.Disappearing += PageAsFormular_Disappearing;
                                await Navigation.PushAsync(PageAsFormular);
                            }
                        }
                        else
                        {
                            PageAsFormular PageAsFormular = new PageAsFormular(Termin, true);
                            PageAsFormular.Disappearing += PageAsFormular_Disappearing;
                            await Navigation.PushAsync(PageAsFormular);
                        }
                    }
                    else
                    {
                        PageAsFormular PageAsFormular = new PageAsFormular(Termin, true);
                        PageAsFormular.Disappearing += PageAsFormular_Disappearing;
                        await Navigation.PushAsync(PageAsFormular);
                    }
                }
            }
        }

        private async void PfeilLinks_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Positionstext_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PagePositionstext(Termin));
        }

        /// <summary>
        /// Shows the existing work sheet. It passes false as the second argument, where creating a
        /// new one passes true.
        /// </summary>
        private async void Show_Arbeitsschein_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PageAsFormular(Termin, false));
        }

        private async void TapGestureRecognizer_LabelDatumAendernTapped(object sender, EventArgs e)
        {
            // The stored sign-in/sign-out string is converted to a DateTime list for editing.
            // DatumUhrzeit_Disappearing converts the edited list back into a string.
            PageDatumZeitAendern PageDatumZeitAendern = new PageDatumZeitAendern(clFunktionen.GetAnAbmeldungenAlsDatTimeListe(Termin.AnAbmeldungen), Termin.Status);
            PageDatumZeitAendern.Disappearing += DatumUhrzeit_Disappearing;
            await Navigation.PushAsync(PageDatumZeitAendern);
        }

        /// <summary>
        /// Clears the work sheet only in the in-memory appointment. No SQL statement runs here; the
        /// cleared value goes to the reload and the change check.
        /// </summary>
        private async void Trash_Arbeitsschein_Clicked(object sender, EventArgs e)
        {
            bool pruefung = await DisplayAlert("Arbeitsschein/Unterschrift löschen!", "Soll der Arbeitsschein gelöscht werden?", "Ja", "Nein");
            if (pruefung)
            {
                Termin.FormularIniString = string.Empty;
                DatenWurdenErstellt = false;
                TermindatenLesen();

                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        /// <summary>
        /// Removes every photo of the appointment after confirmation. The in-memory list is cleared
        /// and the page refreshed before the rows are deleted.
        /// </summary>
        private async void Trash_Foto_Clicked(object sender, EventArgs e)
        {
            bool pruefung = await DisplayAlert("Alle Fotos/Bilder löschen!", "Sollen wirklich alle Fotos/Bilder gelöscht werden?", "Ja", "Nein");
            if (pruefung)
            {
                Termin.FotosBase64ImageListe.Clear();
                DatenWurdenErstellt = false;
                TermindatenLesen();

                // The delete matches on Ablist_id alone, so all TerminFotos rows with that
                // Ablist_id are removed, whatever their Tourenplan_id.
                _connection.Execute("delete from TerminFotos where Ablist_id=?", Termin.Ablist_id);

                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        /// <summary>
        /// Clears the comment in memory and in the Termin row after confirmation.
        /// </summary>
        private async void Trash_Kommentar_Clicked(object sender, EventArgs e)
        {
            bool pruefung = await DisplayAlert("Kommentar löschen!", "Soll der Kommentar gelöscht werden?", "Ja", "Nein");
            if (pruefung)
            {
                Termin.Kommentar = string.Empty;
                DatenWurdenErstellt = false;
                TermindatenLesen();

                // Matches on Ablist_id and Tourenplan_id, like the save in Kommentar_Disappearing.
                _connection.Execute("update Termin set Kommentar=? where Ablist_id=? and Tourenplan_id=?", string.Empty, Termin.Ablist_id, Termin.Tourenplan_id);

                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        /// <summary>
        /// Opens the appointment selection for information only, covering all statuses. No
        /// Disappearing handler is attached, so nothing is read back.
        /// </summary>
        private async void WeitereTermine_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PageTerminauswahlZumKndObj(
                                                    Termin
                                                    , PageTerminauswahlZumKndObj.enMode.Info
                                                    , PageTerminauswahlZumKndObj.enStatus.Alle
                                                    , false));
        }

        #region Events: Disappearing
        /// <summary>
        /// Runs when the selection of further finished appointments closes. If the user chose to
        /// take over appointments, one work-sheet form is opened for this appointment plus the
        /// selected ones.
        /// </summary>
        private async void ArbeitsscheinTerminauswahlZumKndObj_Disappearing(object sender, EventArgs e)
        {
            // Each Disappearing handler with this check acts only when the last entry of the
            // navigation stack is the expected child page type at the moment the event fires. In
            // any other state it returns without reading the child's results.
            if (Navigation.NavigationStack.Last() is not PageTerminauswahlZumKndObj)
            {
                return;
            }

            var pTerminauswahl = sender as PageTerminauswahlZumKndObj;
            if (pTerminauswahl is not null)
            {
                if (pTerminauswahl.SollenTermineUebernommenWerden())
                {
                    // The current appointment is always first in the list. Its email address is
                    // used later in PageAsFormular_Disappearing.
                    List<clTermin> liTermine = new() { Termin };
                    liTermine.AddRange(pTerminauswahl.GetTermineDerAuswahl());
                    PageAsFormular PageAsFormular = new PageAsFormular(liTermine, true);
                    PageAsFormular.Disappearing += PageAsFormular_Disappearing;
                    await Navigation.PushAsync(PageAsFormular);
                }
            }
        }

        /// <summary>
        /// Takes over edited sign-in/sign-out times only when the date page reports that they were
        /// saved. Otherwise the appointment stays unchanged.
        /// </summary>
        private async void DatumUhrzeit_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageDatumZeitAendern)
            {
                return;
            }

            var pDatumZeitAendern = sender as PageDatumZeitAendern;
            if (pDatumZeitAendern is null)
            {
                return;
            }

            if (pDatumZeitAendern.WurdeDieAenderungGespeichert())
            {
                // The edited DateTime list is turned back into the string format kept in
                // AnAbmeldungen. It is changed in memory here, with no SQL statement in this
                // handler.
                Termin.AnAbmeldungen = clFunktionen.GetAnAbmeldungenAlsString(pDatumZeitAendern.GetAnAbmeldungen());
                DatenWurdenErstellt = false;
                TermindatenLesen();

                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        /// <summary>
        /// Rebuilds the appointment's email field from multi-line input, one address per line.
        /// Unlike the other Disappearing handlers, it does not check the navigation stack.
        /// </summary>
        private async void EMailBearbeiten_Disappearing(object sender, EventArgs e)
        {
            var texteingabe = sender as PageTexteingabe;
            if (texteingabe is null)
            {
                return;
            }

            // Splitting on CR and LF separately leaves empty pieces between the two characters of
            // a CRLF pair. Those pieces are dropped by the blank check below.
            var eMailTmp = texteingabe.GetText().Split(new[] { '\r', '\n' });
            Termin.mobas_email = string.Empty;

            foreach (var email in eMailTmp)
            {
                if (email.Trim() != string.Empty)
                {
                    // Pieces are trimmed and joined with semicolons, so the input "A\r\n\r\n B "
                    // becomes "A;B". A blank input leaves the field empty.
                    if (Termin.mobas_email != string.Empty)
                    {
                        Termin.mobas_email += ";";
                    }

                    Termin.mobas_email += email.Trim();
                }
            }

            DatenWurdenErstellt = false;
            TermindatenLesen();

            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }

        /// <summary>
        /// Records a successful offline send and reloads the page when the offline form is signed.
        /// It does not run the change check.
        /// </summary>
        private void PageOffline_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageOfflineFormular)
            {
                return;
            }

            if ((sender as PageOfflineFormular).GetErfolgreichGesendet())
            {
                // The form is read again from the server before the sent flag is set.
                FormularNeuVomServerLesen(Termin);
                Termin.OfflineVersendet = true;

                // The flag is written twice: by this direct UPDATE, and below by loading the row
                // as the ZENLEVIA.Termin table type and saving it with Update. The full type name
                // keeps the table class apart from the page's Termin property.
                _connection.Execute("update Termin set OfflineVersendet=? where Ablist_id=? and Tourenplan_id=?"
                                    , Termin.OfflineVersendet, Termin.Ablist_id, Termin.Tourenplan_id);

                List<ZENLEVIA.Termin> liTerminTMP = _connection.Query<ZENLEVIA.Termin>("select * from Termin where Ablist_id=? and Tourenplan_id=?"
                                                                , Termin.Ablist_id, Termin.Tourenplan_id);
                // The first row returned by the query is the one that gets updated.
                liTerminTMP[0].OfflineVersendet = true;
                _connection.Update(liTerminTMP[0]);
            }

            // The page reloads whenever the offline form is signed, whether or not it was sent in
            // this visit.
            if (Termin.OfflineUnterschrieben)
            {
                DatenWurdenErstellt = false;
                TermindatenLesen();
            }
        }

        /// <summary>
        /// The image viewer edits the appointment it was given, so only the change check is run
        /// here. The page is not reloaded.
        /// </summary>
        private async void Imageanzeige_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageImageanzeige)
            {
                return;
            }

            // War eine Fotoaenderung?
            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }

        /// <summary>
        /// Reloads only when the calendar page reports that the appointment was moved. No change
        /// check is run here.
        /// </summary>
        private void Kalender_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageTerminkalender)
            {
                return;
            }

            var ptk = sender as PageTerminkalender;
            if (ptk is null)
            {
                return;
            }

            if (ptk.WurdeDerTerminVerschoben())
            {
                DatenWurdenErstellt = false;
                TermindatenLesen();
            }
        }

        /// <summary>
        /// Stores an edited comment only when the comment page reports that it was saved. The text
        /// goes into memory, the Termin row and the change check.
        /// </summary>
        private async void Kommentar_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageKommentar)
            {
                return;
            }

            var pk = sender as PageKommentar;
            if (pk is null)
            {
                return;
            }

            if (pk.WurdeDerKommentarGespeichert())
            {
                Termin.Kommentar = pk.GetKommentar();
                DatenWurdenErstellt = false;
                TermindatenLesen();

                _connection.Execute("update Termin set Kommentar=? where Ablist_id=? and Tourenplan_id=?"
                                        , Termin.Kommentar, Termin.Ablist_id, Termin.Tourenplan_id);

                await clDaten.TerminAenderungenPruefenAsync(Termin);
            }
        }

        /// <summary>
        /// Carries out the entry picked in the menu by calling the matching handler with a null
        /// sender; none of the shown handlers read sender. Text that matches no case does nothing,
        /// and there is no navigation stack check here.
        /// </summary>
        private async void Menu_Disappearing(object sender, EventArgs e)
        {
            switch ((sender as PageMenu).GetOnClickText())
            {
                case "Ausführungsort":
                    KundeObjektDetails_Clicked(null, EventArgs.Empty);
                    break;
                case "Positionstext":
                    Positionstext_Clicked(null, EventArgs.Empty);
                    break;
                case "Mitarbeiter":
                    Mitarbeiter_Clicked(null, EventArgs.Empty);
                    break;
                case "Kommentar":
                    Kommentar_Clicked(null, EventArgs.Empty);
                    break;
                case "Arbeitsschein":
                    // A missing or blank work sheet leads to creating a new one; otherwise the
                    // existing one is shown.
                    if (string.IsNullOrWhiteSpace(Termin.FormularIniString))
                    {
                        New_Arbeitsschein_Clicked(null, EventArgs.Empty);
                    }
                    else
                    {
                        Show_Arbeitsschein_Clicked(null, EventArgs.Empty);
                    }
                    break;
                case "Nächster Termin":
                    // DateTime.MinValue in nt_termin counts as "no next appointment" and only
                    // produces an alert.
                    if (Termin.nt_termin == DateTime.MinValue)
                    {
                        await DisplayAlert("Kein nächster Termin", "Es wurde kein nächster Termin angegeben.", "OK");
                    }
                    else
                    {
                        Kalender_Clicked(null, EventArgs.Empty);
                    }
                    break;
                case "Leistungsverzeichnis":
                    // The service list page is pushed directly, with no Disappearing handler, so
                    // nothing is read back.
                    await Navigation.PushAsync(new PageLvUebersicht(Termin));
                    break;
                case "Artikel":
                    Artikel_Clicked(null, EventArgs.Empty);
                    break;
                case "Dienstleistung":
                    Dienstleistung_Clicked(null, EventArgs.Empty);
                    break;
                case "RWStart":
                    Start_Rueckwirkend_Clicked(null, EventArgs.Empty);
                    break;
                case "RWPause":
                    Pause_Rueckwirkend_Clicked(null, EventArgs.Empty);
                    break;
                case "RWStop":
                    Stop_Rueckwirkend_Clicked(null, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Reloads and checks the appointment after the further-staff page closes. Both guards must
        /// pass; the correction check's result is not used.
        /// </summary>
        private async void Mitarbeiter_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageWeitereMitarbeiter)
            {
                return;
            }

            if (sender is not PageWeitereMitarbeiter)
            {
                return;
            }

            WarEineKorrekturZumTerminErforderlich(false);
            DatenWurdenErstellt = false;
            TermindatenLesen();

            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }

        /// <summary>
        /// Applies a saved work sheet to every appointment the form covered, offers to email it,
        /// and reloads when the form reports changed data. The last check runs even when nothing
        /// was saved.
        /// </summary>
        private async void PageAsFormular_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageAsFormular)
            {
                return;
            }

            var paf = sender as PageAsFormular;
            if (paf is null)
            {
                return;
            }

            if (paf.GetWurdeDasFormularGespeichert())
            {
                foreach (var t in paf.GetTermine())
                {
                    // Each appointment gets its own INI text, chosen by its Ablist_id, and its own
                    // change check.
                    t.FormularIniString = paf.GetMetafileAlsIniString(t.Ablist_id);
                    await clDaten.TerminAenderungenPruefenAsync(t);

                    // Only an appointment with this page's Ablist_id triggers a reload of the
                    // page.
                    if (t.Ablist_id == Termin.Ablist_id)
                    {
                        DatenWurdenErstellt = false;
                        TermindatenLesen();
                    }
                }

                // The offer uses this page's appointment address and needs both an address and
                // network access.
                if (!String.IsNullOrWhiteSpace(Termin.mobas_email)
                    && Connectivity.NetworkAccess != NetworkAccess.None)
                {
                    bool email = await DisplayAlert("E-Mail", "Soll der Arbeitsschein direkt an " + Termin.mobas_email + " versendet werden?", "Ja", "Nein");
                    if (email)
                    {
                        List<clTermin> lTermine = paf.GetTermine();
                        // The send covers only the first appointment of the form's list. In the
                        // multi-appointment case that is this page's own appointment, which was
                        // added first.
                        EMailSenden(lTermine.FirstOrDefault());
                    }
                }
            }

            if (paf.GetWurdenDatenGeaendert())
            {
                DatenWurdenErstellt = false;
                // FotosAusDBgelesen is cleared before the reload, together with
                // DatenWurdenErstellt.
                Termin.FotosAusDBgelesen = false;
                TermindatenLesen();
            }
        }

        /// <summary>
        /// Same follow-up as after the further-staff page: correction check with its result
        /// ignored, reload, then the change check.
        /// </summary>
        private async void PageMitarbeiter_Disappearing(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Last() is not PageMitarbeiter)
            {
                return;
            }

            if (sender is not PageMitarbeiter)
            {
                return;
            }

            WarEineKorrekturZumTerminErforderlich(false);
            DatenWurdenErstellt = false;
            TermindatenLesen();

            await clDaten.TerminAenderungenPruefenAsync(Termin);
        }
        #endregion

        /// <summary>
        /// Sends one request holding the staff login and an action. The server answers with a Login
        /// table and a SetDatenAusZENLEVIA table, each having a Result.
        /// </summary>
        private async void EMailSenden(clTermin Termin)
        {
            // Without network nothing is sent and the user gets no message.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                return;
            }

            // Every path after this line hides the loading indicator again before showing its
            // alert.
            ShowLoading("Die Daten werden gesendet.");

            var xmlText = clXML.GetXmlStringOpen();

            // Login-Daten hinzufügen
            Dictionary<string, string> dicDatenLogin = new Dictionary<string, string>();
            // The login entries go into the request first; the same dictionary is then cleared so
            // only the action entries below form the SetDatenAusZENLEVIA part.
            clXML.AddPersonalLogin(xmlText, dicDatenLogin, false);

            // Absenden-Daten
            dicDatenLogin.Clear();
            dicDatenLogin.Add("aktion", "ArbeitsscheinPerEMailSenden");
            // The data value is a set of key=value lines separated by Environment.NewLine: the
            // Ablist_id, the address list and a settings key.
            dicDatenLogin.Add("daten", "ablist_id=" + Termin.Ablist_id.ToString() 
                                       + Environment.NewLine + "mobas_email=" + Termin.mobas_email
                                       + Environment.NewLine + "EinstellungSchluessel=Einstellungen.OnlineArbeitsscheine");
            clXML.GetXmlStringAddToDo(xmlText, "SetDatenAusZENLEVIA", dicDatenLogin);

            // XML-Datei schliessen und senden
            string strResponseXMLTmp = await clSenden.Senden(clXML.GetXmlStringClose(xmlText), false);
            // A response starting with "ERROR:" is shown as is and ends the send.
            if (strResponseXMLTmp.StartsWith("ERROR:"))
            {
                HideLoading();
                await DisplayAlert("Kein Login möglich!", strResponseXMLTmp, "OK");
                return;
            }

            // XML-String in XML-Dokumentet umwandeln
            XmlDocument xmlRead = clXML.GetXmlDokument(strResponseXMLTmp);
            if (xmlRead is not null)
            {
                XmlNode xmlNode = clXML.TabelleOpen(xmlRead, null, "Login");
                if (xmlNode is not null)
                {
                    // Hat Anmeldung geklappt
                    if (clXML.GetElementAlsString(xmlRead, xmlNode, "Result").ToLower() == "true")
                    {
                        HideLoading();

                        // If the login succeeded but the answer holds no SetDatenAusZENLEVIA
                        // table, the indicator is hidden and no alert is shown.
                        xmlNode = clXML.TabelleOpen(xmlRead, null, "SetDatenAusZENLEVIA");
                        if (xmlNode is not null)
                        {
                            if (clXML.GetElementAlsString(xmlRead, xmlNode, "Result").ToLower() == "true")
                            {
                                await DisplayAlert("gesendet", "Die E-Mail wurde versendet.", "OK");
                            }
                            else
                            {
                                string resulttext = clXML.GetElementAlsString(xmlRead, xmlNode, "resulttext");
                                await DisplayAlert("nicht gesendet", "Die E-Mail wurde nicht versendet." + Environment.NewLine + resulttext, "OK");
                            }
                        }
                    }
                    else
                    {
                        HideLoading();
                        string err = clXML.GetElementAlsString(xmlRead, xmlNode, "ERROR");
                        // An empty ERROR element is replaced by a generic login failure text.
                        if (err == string.Empty)
                        {
                            err = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                        }

                        await DisplayAlert("Kein Login möglich!", err, "OK");
                    }
                }
                else
                {
                    // A response without a Login table gets the same connection message as a
                    // response that could not be parsed.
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
        /// Shows a reminder only when the appointment is finished and has no work-sheet INI text.
        /// Callers do not await it, since it is async void.
        /// </summary>
        private async void FehlendenArbeitsscheinAnzeigen()
        {
            if (Termin.Status == (int)clTermin.enStatus.beendet && string.IsNullOrWhiteSpace(Termin.FormularIniString))
            {
                await DisplayAlert("Arbeitsschein fehlt", "Es wurde noch keinen Arbeitsschein mit/ohne Unterschrift erstellt.", "OK");
            }
        }

        /// <summary>
        /// Lets other code read the appointment this page is working on.
        /// </summary>
        public clTermin GetTermin()
        {
            return Termin;
        }
        #endregion
    }
}
