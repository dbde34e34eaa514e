/*
 * Defines a SQLite table row storing an Aktion, its Daten, a creation time and an int gesendet
 * value.
 */
using System;

namespace ZENLEVIA
{
	public class Sendeprotokoll
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		public DateTime ErstelltAm { get; set; }
		public string Aktion { get; set; }
		public string Daten { get; set; }
		public int gesendet { get; set; }
	}//class Sendeprotokoll
}
