/*
 * Defines a SQLite table row tying one Dienstleistung_id to a Termin_id, with its own Nummer, text
 * and Mengeneinheit columns plus a double Menge.
 */
namespace ZENLEVIA
{
	public class TerminDienstleistung
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		/// <summary>
		/// Indexed so the rows for one Termin_id are found without a full table scan.
		/// </summary>
		[SQLite.Indexed]
		public long Termin_id { get; set; } = 0;
		public long Ablist_id { get; set; } = 0;
		public int Lfdnr { get; set; } = 0;
		public long Dienstleistung_id { get; set; } = 0;
		public int Nummer { get; set; } = 0;
		public string Bezeichnung { get; set; } = string.Empty;
		public string Text { get; set; } = string.Empty;
		public string Mengeneinheit { get; set; } = string.Empty;
		public double Menge { get; set; } = 0;
	}//class TerminDienstleistung
}
