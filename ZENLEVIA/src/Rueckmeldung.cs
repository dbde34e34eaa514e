/*
 * Supplies the list rows for feedback entries (Rueckmeldung) and picks a row template for each
 * one. Rueckmeldung stores plain values and derives display values from them: a status line, a
 * category icon chosen from Kz and a state icon chosen from RmStatus.
 * RueckmeldungDataTemplateSelector decides by the same two tests the Status text uses. An entry
 * whose Woher equals the Infotext name counts as sent information, and every other entry counts as
 * a request. A request counts as answered once Bereitgestellt holds a value other than
 * DateTime.MinValue.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
    /// <summary>
    /// Bindable row item; its computed properties recalculate on each get and hold no state of
    /// their own.
    /// </summary>
    public class Rueckmeldung
    {
        public String Bezeichnung { get; set; }
        public String Text { get; set; }
        public String Woher { get; set; }
        public DateTime Angefordert { get; set; }
        public DateTime Bereitgestellt { get; set; }
        public DateTime GesendetAm { get; set; }
        public String GesendetVon { get; set; }
        public Int32 Kz { get; set; }
        public Int32 RmStatus { get; set; }

        /// <summary>
        /// Woher is compared with the enum member's name as text, so Woher must hold exactly
        /// "Infotext" to take the sent branch. For any other origin with Bereitgestellt still at
        /// its default, only the request date is shown.
        /// </summary>
        public String Status
        {
            get
            {
                if (Woher == clArtikelmeldungswesen.RmWoher.Infotext.ToString())
                    return "Gesendet von: " + GesendetVon + " am: " + GesendetAm.ToShortDateString();
                else
                {
                    // DateTime.MinValue is the default of an unset DateTime and marks a request
                    // that has not been answered.
                    if (Bereitgestellt == DateTime.MinValue)
                        return "Angefordert: " + Angefordert.ToShortDateString();
                    else
                        return "Angefordert: " + Angefordert.ToShortDateString() + " Antwort: " + Bereitgestellt.ToShortDateString();
                }
            }
        }
        
        public ImageSource BezeichnungImage
        {
            get
            {
                // Kz is cast to RmKz without a range check; a number that matches no listed member
                // falls through to default and the row shows no icon. Zimmer and Preiskatalog
                // share one image, and Information and Cleaningguide share another.
                switch((clArtikelmeldungswesen.RmKz)Kz)
                {
                    case clArtikelmeldungswesen.RmKz.Urlaub:
                        // Each image is an embedded resource in the assembly that holds
                        // Rueckmeldung. The full resource name must match exactly, or no image
                        // loads.
                        return ImageSource.FromResource("ZENLEVIA.Images.Urlaub.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmKz.Krankheit:
                        return ImageSource.FromResource("ZENLEVIA.Images.Krank.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmKz.Information:
                        return ImageSource.FromResource("ZENLEVIA.Images.info_blau.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmKz.Zimmer:
                        return ImageSource.FromResource("ZENLEVIA.Images.kopierenplus.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmKz.Preiskatalog:
                        return ImageSource.FromResource("ZENLEVIA.Images.kopierenplus.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmKz.Cleaningguide:
                        return ImageSource.FromResource("ZENLEVIA.Images.info_blau.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    default:
                        return null;
                }
            }
            
        }
        public ImageSource StatusImage
        {
            get
            {
                // Same pattern as BezeichnungImage: each of the three RmStatus values gets its own
                // coloured marker, and any other number gets null.
                switch ((clArtikelmeldungswesen.RmStatus)RmStatus)
                {
                    case clArtikelmeldungswesen.RmStatus.Anfrage:
                        return ImageSource.FromResource("ZENLEVIA.Images.orange_kreis.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmStatus.Nachricht:
                        return ImageSource.FromResource("ZENLEVIA.Images.rot.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    case clArtikelmeldungswesen.RmStatus.Status:
                        return ImageSource.FromResource("ZENLEVIA.Images.gruen.png", typeof(Rueckmeldung).GetTypeInfo().Assembly);
                    default:
                        return null;
                }
            }

        }
    }
    /// <summary>
    /// Each DataTemplate property has to be set, usually in XAML, before the list renders; an unset
    /// one returns null for its kind of row.
    /// </summary>
    public class RueckmeldungDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MitRueckmeldungTemplate { get; set; }
        public DataTemplate OhneRueckmeldungTemplate { get; set; }
        public DataTemplate InfotextTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item is cast straight to Rueckmeldung, so a list bound to any other item type
            // throws InvalidCastException here.
            if (((Rueckmeldung)item).Woher == clArtikelmeldungswesen.RmWoher.Infotext.ToString())
            {
                return InfotextTemplate;
            }
            else
            {
                // Strictly greater than MinValue is the counterpart of the equality test in
                // Status, so the template and the status text always agree on whether an answer
                // exists.
                if (((Rueckmeldung)item).Bereitgestellt > DateTime.MinValue)
                {
                    return MitRueckmeldungTemplate;
                }
                else
                {
                    return OhneRueckmeldungTemplate;
                }
            }
        }
    }
}
