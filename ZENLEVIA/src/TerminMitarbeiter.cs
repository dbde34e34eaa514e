/*
 * Defines a SQLite table row that attaches a Personal_id, with a Status and AnAbmeldungen text, to
 * a Termin_id, which is indexed for lookup.
 */
namespace ZENLEVIA
{
	public class TerminMitarbeiter
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		[SQLite.Indexed]
		public long Termin_id { get; set; } = 0;
		public long Ablist_id { get; set; } = 0;
		public long Tourenplan_id { get; set; } = 0;
		public long Personal_id { get; set; } = 0;
		public int Status { get; set; } = 0;
		public string AnAbmeldungen { get; set; }
		
	}//class TerminMitarbeiter
}
