namespace ZENLEVIA
{
	/// <summary>
	/// Article line recorded on a job; Nummer, EAN, Bezeichnung, Mengeneinheit and the picture are
	/// stored here as copies rather than looked up through Artikel_id.
	/// </summary>
	public class TerminArtikel
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }
		[SQLite.Indexed]
		public long Termin_id { get; set; } = 0;
		public long Ablist_id { get; set; } = 0;
		public int Lfdnr { get; set; } = 0;
		public long Artikel_id { get; set; } = 0;
		public string Nummer { get; set; } = string.Empty;
		public string EAN { get; set; } = string.Empty;
		public string Bezeichnung { get; set; } = string.Empty;
		public string Mengeneinheit { get; set; } = string.Empty;
		public double Menge { get; set; } = 0;
		public string Bildalsbase64 { get; set; } = string.Empty;
		/// <summary>
		/// True for an article typed in by hand rather than taken from the article master.
		/// </summary>
		public bool Manuell { get; set; } = false;
	}//class TerminArtikel
}
