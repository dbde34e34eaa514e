/*
 * Declares field-only types nested in PageTerminkalender: a per-day record with date parts, flags
 * and counters, a dated Feiertag entry, and two records that each pair a personal_id with a
 * von/bis range.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

namespace ZENLEVIA
{
    public partial class PageTerminkalender : ContentPage
    {
        public class clTag
        {
            public long Termin_id = 0;
            /// <summary>
            /// Tag, Monat and Jahr are separate fields, not derived from Datum here, so callers
            /// must keep them in step.
            /// </summary>
            public DateTime Datum = DateTime.MinValue;
            public string TerminBezeichnung = string.Empty;
            public string BU = string.Empty;
            public int Tag = 0;
            public int Monat = 0;
            public int Jahr = 0;
            public int KW = 0;
            public bool Ausfallzeit = false;
            public bool Wochenende = false;
            public int AnzahlTermine = 0;
            public double Stunden = 0;
            public override string ToString()
            {
                // Returns only the day number, e.g. "5" for Tag = 5, so text built from ToString
                // omits month and year.
                return Tag.ToString();
            }
        }

        public class clFeiertag
        {
            /// <summary>
            /// Without initializers, Datum starts as DateTime.MinValue and Feiertag as null, not
            /// string.Empty.
            /// </summary>
            public DateTime Datum;
            public string Feiertag;
        }

        public class clUrlaub
        {
            public long personal_id = 0;
            /// <summary>
            /// Nothing here checks that von is not after bis.
            /// </summary>
            public DateTime von = DateTime.MinValue;
            public DateTime bis = DateTime.MinValue;
            public string tage = string.Empty;
        }
        public class clFehlzeit
        {
            public long personal_id = 0;
            public DateTime von = DateTime.MinValue;
            public DateTime bis = DateTime.MinValue;
            public string fehlzeit = string.Empty;
        }

    }
}
