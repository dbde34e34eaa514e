/*
 * Defines a SQLite table row for one datum and tagesabschnitt number, with a beginn/ende pair and
 * three numbered p blocks, each time kept twice as _uhrzeit and _erfasst.
 */
using System;

namespace ZENLEVIA
{
    public class Arbeitszeiten
    {
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int id { get; set; }
		/// <summary>
		/// Indexed so queries that filter by datum can use an index instead of scanning the table.
		/// </summary>
		[SQLite.Indexed]
		public DateTime datum { get; set; }
		public int tagesabschnitt { get; set; } = 0;
		public DateTime beginn_uhrzeit { get; set; }
		public DateTime beginn_erfasst { get; set; }
		public DateTime ende_uhrzeit { get; set; }
		public DateTime ende_erfasst { get; set; }
		/// <summary>
		/// DateTime columns with no initializer start at DateTime.MinValue until they are set.
		/// </summary>
		public DateTime p1_beginn_uhrzeit { get; set; }
		public DateTime p1_beginn_erfasst { get; set; }
		public DateTime p1_ende_uhrzeit { get; set; }
		public DateTime p1_ende_erfasst { get; set; }
		public DateTime p2_beginn_uhrzeit { get; set; }
		public DateTime p2_beginn_erfasst { get; set; }
		public DateTime p2_ende_uhrzeit { get; set; }
		public DateTime p2_ende_erfasst { get; set; }
		public DateTime p3_beginn_uhrzeit { get; set; }
		public DateTime p3_beginn_erfasst { get; set; }
		public DateTime p3_ende_uhrzeit { get; set; }
		public DateTime p3_ende_erfasst { get; set; }
		/// <summary>
		/// Both flags start at 0 for a newly created row.
		/// </summary>
		public int geloescht_kz { get; set; } = 0;
		public int gesendet_kz { get; set; } = 0;



	}//class Arbeitszeiten
}
