/*
 * Defines the SQLite table row for one Termin, holding Kunde, Objekt, Kostenstelle, Personal and
 * Team ids, texts and coordinates in its own columns instead of linking to other tables.
 */
using System;

namespace ZENLEVIA
{
	public class Termin
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		public long Ablist_id { get; set; } = 0;
		public long Tourenplan_id { get; set; } = 0;
		public long Position_id { get; set; } = 0;
		public int Status { get; set; } = 0;
		/// <summary>
		/// String columns here have no initializer, so unlike the empty-string defaults in Artikel
		/// or Personal they read as null on a new row.
		/// </summary>
		public string AnAbmeldungen { get; set; }
		public long Kunde_id { get; set; } = 0;
		public string Kunde_nummer { get; set; }
		public string Kunde_bezeichnung { get; set; }
		public string Kunde_adresse { get; set; }
		/// <summary>
		/// Coordinates default to 0, so a row that never received values reads as latitude 0,
		/// longitude 0 rather than as missing.
		/// </summary>
		public double Kunde_latitude { get; set; } = 0;
		public double Kunde_longitude { get; set; } = 0;
		public long Objekt_id { get; set; } = 0;
		public string Objekt_nummer { get; set; }
		public string Objekt_bezeichnung { get; set; }
		public string Objekt_adresse { get; set; }
		public double Objekt_latitude { get; set; } = 0;
		public double Objekt_longitude { get; set; } = 0;
		public long Kostenstelle_id { get; set; } = 0;
		public string Kostenstelle_bez { get; set; }
		public long Personal_id { get; set; } = 0;
		public string Personal_bezeichnung { get; set; }
		public long Team_id { get; set; } = 0;
		public string Team_bezeichnung { get; set; }
		public string mobas_email { get; set; }
		/// <summary>
		/// DateTime.MinValue marks a date that has not been set; nt_termin, WeitereTermine and
		/// Akkord_von use the same default.
		/// </summary>
		public DateTime Datum { get; set; } = System.DateTime.MinValue;
		public string Uhrzeit { get; set; }
		public double Stunden { get; set; } = 0;
		public string Pos_Bezeichnung { get; set; }
		public string Pos_Metafile { get; set; }
		public string Dlg_Bezeichnung { get; set; }
		public long nt_id { get; set; } = 0;
		public DateTime nt_termin { get; set; } = System.DateTime.MinValue;
		public string nt_uhrzeit { get; set; }
		public string Kommentar { get; set; }
		public string BemerkungFuerASApp { get; set; }
		/// <summary>
		/// Bool flags start false and Gestueckelt starts at 0 for a newly created row.
		/// </summary>
		public bool RueckwirkendGestartet { get; set; } = false;
		public bool RueckwirkendGestoppt { get; set; } = false;
		public int Gestueckelt { get; set; } = 0;
		public string WeitereMitarbeiter { get; set; }
		public DateTime WeitereTermine { get; set; } = System.DateTime.MinValue;
		public string WeitereUhrzeit { get; set; }
		public bool Rueckmeldung { get; set; } = false;
		public long Akkord_id { get; set; } = 0;
		public DateTime Akkord_von { get; set; } = System.DateTime.MinValue;
		public string Akkord_art { get; set; }
		public string Akkord_wert { get; set; }
		public bool OfflineVersendet { get; set; } = false;
		public bool OfflineUnterschrieben { get; set; } = false;
		/// <summary>
		/// The TerminAenderungen text as read from the server or queued last; only a state that
		/// differs from it is sent.
		/// </summary>
		public string ZuletztGemeldet { get; set; }
	}//class Termin
}
