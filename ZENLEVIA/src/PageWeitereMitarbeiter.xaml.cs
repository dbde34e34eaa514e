/*
 * Shows the extra staff (clMitarbeiter) attached to one Termin, and lets the user add, remove,
 * search, sort and open details for them. Termin.Mitarbeiter is the in-memory list that every
 * handler edits. PersonallisteFuellen rebuilds the ListView from it after each change. Removals
 * also delete TerminMitarbeiter rows in the local SQLite database. Additions insert such rows only
 * on the offline path. Adding goes through PagePersonalHinzufuegen: with no network the person
 * comes from the local Personal table, otherwise from an XML query sent to the server.
 */
using System;
using SQLite;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageWeitereMitarbeiter : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and shared by all handlers; its Mitarbeiter list is changed
        /// in place, so the caller's Termin object sees every addition and removal.
        /// </summary>
        private clDaten.clTermin Termin;
        /// <summary>
        /// The connection is fetched when the page is constructed and used synchronously for every
        /// Query, Insert and Execute below.
        /// </summary>
        SQLiteConnection _connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
        App app = Application.Current as App;

        /// <summary>
        /// Cleared while SearchBar_TextChanged rebuilds the list, so a TextChanged event raised
        /// during that rebuild is ignored instead of nesting.
        /// </summary>
        private bool doSearchBarEvent = true;
        /// <summary>
        /// Either "AbisZ" or "1bis9"; PersonallisteFuellen sorts by name only for "AbisZ" and by
        /// Nummer for any other value.
        /// </summary>
        private string sort = "AbisZ";

        public PageWeitereMitarbeiter(clDaten.clTermin Termin)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            this.Termin = Termin;

            // Fills the list at once with no search text, so every current Mitarbeiter is shown
            // sorted by name.
            PersonallisteFuellen();
        }

        //--------------------------------------------------------------------
        //
        // Übergeordnete Funktionen
        //
        //--------------------------------------------------------------------
        async void PfeilLinks_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        //--------------------------------------------------------------------
        //
        // Loading...
        //
        //--------------------------------------------------------------------
        private void ShowLoading(string Text)
        {
            // The overlay stays visible until HideLoading is called, so each exit path of the
            // server request must call it.
            MyLoadingText.Text = Text;
            MyLoadingView.IsVisible = true;
            MyActivityIndicator.IsRunning = true;
        }
        private void HideLoading()
        {
            MyActivityIndicator.IsRunning = false;
            MyLoadingView.IsVisible = false;
        }


        //--------------------------------------------------------------------
        //
        // ListView
        //
        //--------------------------------------------------------------------
        private void lvPersonal_ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            // Taps on anything that is not a clMitarbeiter are ignored; otherwise its Personal is
            // passed on, which DetailsAnzeigen accepts directly.
            var row = e.Item as clDaten.clMitarbeiter;
            if (row == null)
            {
                return;
            }

            DetailsAnzeigen(row.Personal);
        }


        //--------------------------------------------------------------------
        //
        // AddPersonal
        //
        //--------------------------------------------------------------------
        private async void AddPersonal_Clicked(System.Object sender, System.EventArgs e)
        {
            var p = new PagePersonalHinzufuegen();
            // The picker page raises OnSelection with the chosen row; the handler below does the
            // duplicate check and the actual adding.
            p.OnSelection += AddPersonal_OnSelection;
            await Navigation.PushAsync(p);
        }

        private async void AddPersonal_OnSelection(object sender, PagePersonalHinzufuegen.RowEventArgs e)
        {
            if (e.Row == null)
            {
                return;
            }

            // The picker row's Id is treated as the Personal_id for every check and lookup that
            // follows.
            var Personal_id = e.Row.Id;
            // Rejects a person already on the Termin before any database or network work starts.
            foreach (clDaten.clMitarbeiter eMitarbeiter in Termin.Mitarbeiter)
            {
                if (eMitarbeiter.Personal.Personal_id == Personal_id)
                {
                    await DisplayAlert("Mitarbeiter bereits vorhanden", "Dieser Mitarbeiter wurde bereits ausgewählt.", "OK");
                    return;
                }
            }

            // Only NetworkAccess.None counts as offline; every other state, including limited
            // access, takes the server path.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                //Wenn kein Internet vorhanden ist, dann muss die bekannte Personalliste herangezogen werden.
                Personal p = _connection.Query<Personal>("select * from Personal").Find(x => x.Id == Personal_id);
                if (p != null)
                {
                    // Copies the stored row field by field into a new clPersonal, because
                    // Termin.Mitarbeiter holds clDaten types, not table rows.
                    clDaten.clMitarbeiter m = new clDaten.clMitarbeiter();
                    var y = new clDaten.clPersonal();
                    y.Personal_id = p.Personal_id;
                    y.Adresse = p.Adresse;
                    y.Bezeichnung = p.Bezeichnung;
                    y.Bildalsbase64 = p.BildAlsBase64;
                    y.Email = p.Email;
                    y.Mobiltelefon = p.Mobiltelefon;
                    y.Nummer = p.Nummer;
                    y.Telefon = p.Telefon;
                    m.Personal = y;

                    foreach (clDaten.clMitarbeiter x in Termin.Mitarbeiter)
                    {
                        if (x.Personal.Personal_id == y.Personal_id)
                        {
                            await DisplayAlert("Achtung", "Diese Person ist bereits vorhanden!", "OK");
                            return;
                        }
                    }

                    // The in-memory entry is added before the database row, so both exist once
                    // Insert succeeds.
                    Termin.Mitarbeiter.Add(m);

                    TerminMitarbeiter myMitarbeiter = new TerminMitarbeiter();
                    myMitarbeiter.Termin_id = Termin.Id;
                    myMitarbeiter.Ablist_id = Termin.Ablist_id;
                    myMitarbeiter.Tourenplan_id = Termin.Tourenplan_id;
                    myMitarbeiter.Personal_id = y.Personal_id;
                    // New rows start with Status 0 and an empty AnAbmeldungen string.
                    myMitarbeiter.Status = 0;
                    myMitarbeiter.AnAbmeldungen = string.Empty;
                    _connection.Insert(myMitarbeiter);
                }
                else
                {
                    //Personal wurde auf Webschnittstelle neu hinzugefügt.
                    clDaten.clPersonal x = new clDaten.clPersonal();
                    // Only Id, name and Nummer are known from the picker row; Nummer is converted
                    // from its string form by clFunktionen.StringToInt32.
                    x.Personal_id = Personal_id;
                    x.Bezeichnung = e.Row.Bezeichnung;
                    x.Nummer = clFunktionen.StringToInt32(e.Row.Nummer);
                    // Registered in the shared clDaten.ListePersonal so the person can be found by
                    // Personal_id later.
                    clDaten.ListePersonal.Add(x);

                    clDaten.clMitarbeiter m = new clDaten.clMitarbeiter();
                    m.Personal = x;

                    foreach (clDaten.clMitarbeiter y in Termin.Mitarbeiter)
                    {
                        if (y.Personal.Personal_id == x.Personal_id)
                        {
                            await DisplayAlert("Achtung", "Diese Person ist bereits vorhanden!", "OK");
                            return;
                        }
                    }

                    Termin.Mitarbeiter.Add(m);

                    TerminMitarbeiter myMitarbeiter = new TerminMitarbeiter();
                    myMitarbeiter.Termin_id = Termin.Id;
                    myMitarbeiter.Ablist_id = Termin.Ablist_id;
                    myMitarbeiter.Tourenplan_id = Termin.Tourenplan_id;
                    myMitarbeiter.Personal_id = x.Personal_id;
                    myMitarbeiter.Status = 0;
                    myMitarbeiter.AnAbmeldungen = string.Empty;
                    _connection.Insert(myMitarbeiter);
                }
            }
            else
            {
                // The overlay covers the page while the request runs; each branch below hides it
                // before showing a dialog.
                ShowLoading("Ihre Auswahl wird vom Server gelesen.");

                // The request is built as one XML document: open the writer, add the login part,
                // add the query for this Personal_id, then close it and send the resulting string.
                XmlTextWriter wrXml = clXML.GetXmlStringOpen();
                Dictionary<string, string> Logindaten = new Dictionary<string, string>();

                clXML.AddPersonalLogin(wrXml, Logindaten, false);
                clXML.AddPersonalAbfrage(wrXml, Logindaten, Personal_id.ToString());

                string ret = await clSenden.Senden(clXML.GetXmlStringClose(wrXml), false);
                // A reply beginning with "ERROR:" is a failure text and is shown to the user
                // unchanged.
                if (ret.StartsWith("ERROR:"))
                {
                    HideLoading();

                    //Anmeldung war nicht erfolgreich
                    //Fehlermeldung vom Server: ret
                    await DisplayAlert("Kein Login möglich!", ret, "OK");
                    return;
                }

                // A null document means the reply could not be read as XML; this is reported as no
                // connection to the server.
                XmlDocument xmlDoc = clXML.GetXmlDokument(ret);
                if (xmlDoc != null)
                {
                    //Das Dokument hat die Personaldaten enthalten.
                    XmlNode xn = clXML.TabelleOpen(xmlDoc, null, "Login");
                    if (xn != null)
                    {
                        // The login succeeded only if the Login table's Result element reads
                        // "true", compared without regard to case.
                        if (clXML.GetElementAlsString(xmlDoc, xn, "Result").ToLower() == "true")
                        {
                            //Anmeldung war erfolgreich
                            clDaten.clPersonal k = clDaten.GetPersonalFromXmlDoc(xmlDoc);
                            if (k != null)
                            {
                                //Prüfen ob der Mitarbeiter bereits vorhanden ist
                                clDaten.clPersonal pPers = clDaten.ListePersonal.Find(x => x.Personal_id == k.Personal_id);
                                if (pPers != null)
                                {
                                    clDaten.clMitarbeiter m = new clDaten.clMitarbeiter();
                                    m.Personal = pPers;
                                    // This path only adds the person in memory; no
                                    // TerminMitarbeiter row is inserted here.
                                    Termin.Mitarbeiter.Add(m);
                                }
                                else
                                {
                                    //Den Mitarbeiter in die Liste aufnehmen.
                                    clDaten.ListePersonal.Add(k);

                                    clDaten.clMitarbeiter m = new clDaten.clMitarbeiter();
                                    m.Personal = k;
                                    Termin.Mitarbeiter.Add(m);
                                }
                                
                            }

                            HideLoading();
                            PersonallisteFuellen();
                            //Personalliste aktualisieren
                        }
                        else
                        {
                            HideLoading();

                            //Anmeldung war nicht erfolgreich
                            //Fehlermeldung vom Server: ret
                            string ER = clXML.GetElementAlsString(xmlDoc, xn, "ERROR");
                            // The server's ERROR element is used when present; an empty one is
                            // replaced by a generic message.
                            if (ER == string.Empty)
                            {
                                ER = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
                            }
                            await DisplayAlert("Kein Login möglich!", ER, "OK");
                        }
                    }
                    else
                    {
                        HideLoading();

                        //Anmeldung war nicht erfolgreich
                        //Fehlermeldung, dass der Server nicht erreichbar ist.
                        await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                    }
                }
                else
                {
                    HideLoading();

                    //Anmeldung war nicht erfolgreich
                    //Fehlermeldung, dass der Server nicht erreichbar ist.
                    await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
                }
            }

            // Every path that has not returned earlier ends here, so the overlay is hidden and the
            // list rebuilt even after the error dialogs above.
            HideLoading();
            PersonallisteFuellen();
        }


        //--------------------------------------------------------------------
        //
        // DeleteAllPersonal
        //
        //--------------------------------------------------------------------
        private async void DeleteAllPersonal_Clicked(System.Object sender, System.EventArgs e)
        {
            if (Termin.Mitarbeiter.Count == 0)
            {
                return;
            }

            bool answer = await DisplayAlert("Löschen!", "Sollen alle weiteren Mitarbeiter gelöscht werden?", "Ja", "Nein");
            if (answer == true)
            {
                // This deletes the stored TerminMitarbeiter rows of the listed persons and clears the in-memory list.
                // With an empty list the method returns before asking, so no dialog appears.
                foreach (clDaten.clMitarbeiter eMitarbeiter in Termin.Mitarbeiter)
                {
                    _connection.Execute("delete from TerminMitarbeiter where Ablist_id=? and Personal_id=? ",
                              new object[] { Termin.Ablist_id, eMitarbeiter.Personal.Personal_id });
                }
                Termin.Mitarbeiter.Clear();
                PersonallisteFuellen();
            }
        }


        //--------------------------------------------------------------------
        //
        // Loeschen
        //
        //--------------------------------------------------------------------
        private async void Loeschen_Clicked(System.Object sender, System.EventArgs e)
        {
            // The direct cast throws for a sender that is not an ImageButton; the null check below
            // catches only a null sender.
            ImageButton button = (ImageButton)sender;
            if (button == null)
            {
                return;
            }

            // The button's CommandParameter is expected to carry its row's clMitarbeiter; anything
            // else is ignored.
            clDaten.clMitarbeiter p = button.CommandParameter as clDaten.clMitarbeiter;
            if (p == null)
            {
                return;
            }

            bool answer = await DisplayAlert("Löschen!", "Soll der Mitarbeiter gelöscht werden?", "Ja", "Nein");
            if (answer == true)
            {
                // The entry is removed from memory first, then its stored row is deleted using the
                // same Ablist_id and Personal_id pair written on insert.
                Termin.Mitarbeiter.Remove(p);
                _connection.Execute("delete from TerminMitarbeiter where Ablist_id=? and Personal_id=? ",
                          new object[] { Termin.Ablist_id, p.Personal.Personal_id });
                PersonallisteFuellen();
            }
        }


        //--------------------------------------------------------------------
        //
        // DetailsAnzeigen
        //
        //--------------------------------------------------------------------
        private void Details_Clicked(System.Object sender, System.EventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            // No type check here, because DetailsAnzeigen itself ignores null and unsupported
            // parameters.
            DetailsAnzeigen(button.CommandParameter);
        }

        private void MenuItem_Info_Clicked(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if(mi==null)
			{
                return;
			}

            DetailsAnzeigen(mi.CommandParameter);
        }

        /// <summary>
        /// Accepts either a clPersonal or a clMitarbeiter, taking the Personal from the latter; any
        /// other type, or a clMitarbeiter with no Personal, returns without navigating.
        /// </summary>
        private async void DetailsAnzeigen(object cm)
        {
            if(cm==null)
			{
                return;
			}

            clDaten.clPersonal row = null;
            if (cm is clDaten.clPersonal)
			{
                row = cm as clDaten.clPersonal;
			}
            if (cm is clDaten.clMitarbeiter)
			{
                row = (cm as clDaten.clMitarbeiter).Personal;
			}

            if (row == null)
            {
                return;
            }

            Page page = new PagePersonaldetails(row.Personal_id);
            // When the details page goes away the list is rebuilt, so changes made there show up.
            page.Disappearing += P_PersonalDetails_Disappearing;
            await Navigation.PushAsync(page);
        }

        private void P_PersonalDetails_Disappearing(object sender, EventArgs e)
        {
            // Reuses the current search text so the filter stays in place after returning.
            PersonallisteFuellen(sbSuche.Text);
        }


        //--------------------------------------------------------------------
        //
        // Suchleiste
        //
        //--------------------------------------------------------------------
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (doSearchBarEvent == false)
            {
                return;
            }

            // The flag is reset right after the rebuild, so the next user keystroke is handled
            // normally.
            doSearchBarEvent = false;
            PersonallisteFuellen(e.NewTextValue);
            doSearchBarEvent = true;
        }


        //--------------------------------------------------------------------
        //
        // Allgemeine Funktionen (Bearbeiten, Sortieren usw)
        //
        //--------------------------------------------------------------------
        int PersonalNameSort(clDaten.clMitarbeiter x, clDaten.clMitarbeiter y)
        {
            // String comparison of names; a null Bezeichnung on x throws here.
            return x.Personal.Bezeichnung.CompareTo(y.Personal.Bezeichnung);
        }
        int PersonalNummerSort(clDaten.clMitarbeiter x, clDaten.clMitarbeiter y)
        {
            // Numeric comparison, so Nummer 9 sorts before 10, whereas comparing the names would
            // order by text.
            return x.Personal.Nummer.CompareTo(y.Personal.Nummer);
        }

        /// <summary>
        /// Builds a fresh filtered and sorted copy each time; Termin.Mitarbeiter itself is neither
        /// filtered nor reordered.
        /// </summary>
        private void PersonallisteFuellen(string SearchText = null)
        {
            // Clearing ItemsSource first makes the ListView drop its old items before the new list
            // is assigned.
            lvPersonal.ItemsSource = null;

            List<clDaten.clMitarbeiter> ListePersonal = new List<clDaten.clMitarbeiter>();
            foreach (clDaten.clMitarbeiter p in Termin.Mitarbeiter)
            {
                // A null, empty or whitespace-only search shows everyone.
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    ListePersonal.Add(p);
                }
                else if (p.Personal.Nummer.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                         p.Personal.Bezeichnung.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ListePersonal.Add(p);
                }
            }

            if (sort == "AbisZ")
            {
                ListePersonal.Sort(PersonalNameSort);
            }
            else
            {
                ListePersonal.Sort(PersonalNummerSort);
            }

            lvPersonal.ItemsSource = ListePersonal;
        }

        private void btnAbisZ_Clicked(object sender, EventArgs e)
        {
            // Keeps the current search text, so switching the sort order does not clear the
            // filter.
            sort = "AbisZ";
            PersonallisteFuellen(sbSuche.Text);
        }

        private void btn1bis9_Clicked(object sender, EventArgs e)
        {
            // Any value other than "AbisZ" makes PersonallisteFuellen sort by Nummer.
            sort = "1bis9";
            PersonallisteFuellen(sbSuche.Text);
        }
    }
}
