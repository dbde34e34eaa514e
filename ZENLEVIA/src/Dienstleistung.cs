/*
 * Defines a SQLite table row with a database-assigned Id; text columns start empty rather than
 * null, and ZuletztVerwendet starts at DateTime.MinValue.
 */
using System;

namespace ZENLEVIA
{
	public class Dienstleistung
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		public long Dienstleistung_id { get; set; } = 0;
		public int Nummer { get; set; } = 0;
		public string Bezeichnung { get; set; } = string.Empty;
		public string Text { get; set; } = string.Empty;
		public string Mengeneinheit { get; set; } = string.Empty;
		public DateTime ZuletztVerwendet { get; set; } = System.DateTime.MinValue;

		
	}//class Dienstleistung
}
