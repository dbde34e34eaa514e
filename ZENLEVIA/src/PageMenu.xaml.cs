/*
 * Shows a list of menu entries chosen by the context passed to the constructor, and records which
 * entry was picked. OnAppearing builds the clEintrag items for that context and binds them to
 * lvMenu. Tapping an item stores its onclick key in OnClickText and pops the page off the
 * navigation stack. The back arrow also pops the page but leaves OnClickText as it was, which is
 * empty unless an item was tapped before. GetOnClickText hands the stored key to any code holding
 * a reference to the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMenu : ContentPage
    {
        /// <summary>
        /// Selects which menu OnAppearing builds: Main yields 3 entries, Uebersicht 12 and Termin
        /// 12.
        /// </summary>
        public enum enWoher { Main, Uebersicht, Termin };
        /// <summary>
        /// Key of the tapped entry. It starts empty and is only set in lvMenu_ItemTapped, so an
        /// empty value means no entry was tapped.
        /// </summary>
        private string OnClickText = string.Empty;
        /// <summary>
        /// The default is always replaced by the constructor argument. It only matters if that
        /// assignment is removed.
        /// </summary>
        private enWoher Woher = enWoher.Uebersicht;
        /// <summary>
        /// The context is stored here and is only read later in OnAppearing, so the list is not
        /// built until the page first appears.
        /// </summary>
        public PageMenu(enWoher Woher)
        {
            InitializeComponent();
            // With the navigation bar hidden, PfeilLinks_Clicked and a tap in lvMenu are the two
            // exits this page wires up itself.
            NavigationPage.SetHasNavigationBar(this, false);
            this.Woher = Woher;
        }

        /// <summary>
        /// Rebuilds the whole list on every appearance instead of caching it. The entries depend
        /// only on Woher, so the result is the same each time. The switch has no default branch, so
        /// a Woher value outside the three members binds an empty list.
        /// </summary>
        protected override void OnAppearing()
        {
            // Each clEintrag pairs the shown text with an onclick key and an icon. The key, not
            // the text, is what gets reported back, and the two often differ (for example
            // "Datenbank löschen" maps to "DatenbankLoeschen").
            List<clEintrag> Liste = new List<clEintrag>();
            switch (Woher)
            {
                // Icons are embedded resources looked up by their full resource name in the
                // executing assembly, so renaming or moving an image file requires changing the
                // string here as well.
                case enWoher.Main:
                    Liste.Add(new clEintrag()
                    {
                        text = "Einstellungen",
                        onclick = "Einstellungen",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Einstellungen.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Impressum",
                        onclick = "Impressum",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Impressum.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Datenbank löschen",
                        onclick = "DatenbankLoeschen",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.muelleimer_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    break;
                // The key "Mitarbeiter" also appears in the Termin menu. The key alone therefore
                // does not say which menu it came from, only the Woher the page was created with
                // does.
                case enWoher.Uebersicht:
                    Liste.Add(new clEintrag()
                    {
                        text = "Bemerkung (Info/Foto) senden",
                        onclick = "InfoSenden",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.bemerkungen_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Infotexte/Antworten",
                        onclick = "Antworten",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.info_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Mitarbeiter",
                        onclick = "Mitarbeiter",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.team_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Neue Termine abrufen",
                        onclick = "TermineAbrufen",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Import_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Arbeitsschein übernehmen",
                        onclick = "ArbeitsscheinUebernehmen",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.QR_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });

                    // List order is display order, so inserting an entry here moves every entry
                    // below it down in lvMenu.
                    Liste.Add(new clEintrag()
                    {
                        text = "Termine auf Abruf",
                        onclick = "Abruftermine",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Termin_Abruf_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Termine weiterleiten",
                        onclick = "TermineWeiterleiten",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Termin_weiterleiten_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Termine freigeben/zurückschicken",
                        onclick = "TermineFreigeben",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Termin_freigeben_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Karten-/Terminübersicht",
                        onclick = "Kartenuebersicht",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Standort.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });

                    Liste.Add(new clEintrag()
                    {
                        text = "Urlaubsantrag stellen",
                        onclick = "Urlaubsantrag",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Urlaub.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Krankheit/Fehlzeit melden",
                        onclick = "Krankheit",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Krank.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Protokoll Urlaub/Krank/Bemerkung",
                        onclick = "ProtokollUrlaubKrank",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Protokoll.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });




                    break;
                // Several keys in this branch contain umlauts or spaces ("Ausführungsort",
                // "Nächster Termin"). They are returned unchanged, so any comparison against them
                // must use exactly the same spelling.
                case enWoher.Termin:
                    Liste.Add(new clEintrag()
                    {
                        text = "Ausführungsort",
                        onclick = "Ausführungsort",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.info_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Positions-/Ausführungstext",
                        onclick = "Positionstext",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Notizen_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Mitarbeiter",
                        onclick = "Mitarbeiter",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.team_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Kommentar/Bemerkung",
                        onclick = "Kommentar",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.bemerkungen_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Arbeitsschein/Unterschrift",
                        onclick = "Arbeitsschein",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.bearbeiten_stiftpapier_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Nächster Termin",
                        onclick = "Nächster Termin",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Kalender_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Leistungsverzeichnis",
                        onclick = "Leistungsverzeichnis",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.dienstleistung_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Artikel/Verbrauchsmaterial",
                        onclick = "Artikel",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Bestellung_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    // This entry reuses the icon of "Leistungsverzeichnis", so the two rows differ
                    // only by text and key.
                    Liste.Add(new clEintrag()
                    {
                        text = "Dienstleistung/Sonderreinigung",
                        onclick = "Dienstleistung",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.dienstleistung_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Rückwirkender Start",
                        onclick = "RWStart",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_start_rueckwirkend2_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Rückwirkende Pause/Unterbrechung",
                        onclick = "RWPause",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_stop_rueckwirkend2_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });
                    Liste.Add(new clEintrag()
                    {
                        text = "Rückwirkender Stop",
                        onclick = "RWStop",
                        icon = ImageSource.FromResource("ZENLEVIA.Images.Aufnahme_rueckwirkend2_weiss.png", System.Reflection.Assembly.GetExecutingAssembly())
                    });

                    break;
            }

            // Assigning a new list replaces whatever lvMenu showed before, so entries from an
            // earlier appearance never pile up.
            lvMenu.ItemsSource = Liste;
            base.OnAppearing();
        }

        /// <summary>
        /// Leaves the page without touching OnClickText. A caller reading GetOnClickText afterwards
        /// sees either an empty string or the key from an earlier tap on the same instance.
        /// </summary>
        async void PfeilLinks_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Returns the stored key as is. It is only meaningful after the page was left through a
        /// tap; before that it returns string.Empty.
        /// </summary>
        public string GetOnClickText()
        {
            return OnClickText;
        }

        /// <summary>
        /// async void because it is an event handler. An exception from PopAsync is not returned to
        /// the caller of any method.
        /// </summary>
        async void lvMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The as cast yields null when the tapped item is not a clEintrag, and the null check
            // below then ignores the tap.
            var item = e.Item as clEintrag;

            if (item == null)
                return;

            // Set before PopAsync so the key is already in place when the previous page reappears
            // and its code runs.
            OnClickText = item.onclick;

            // Pops this page, returning to whichever page pushed it. A second tap while the pop is
            // still running would overwrite OnClickText with the newer key.
            await Navigation.PopAsync();
        }
    }
}
