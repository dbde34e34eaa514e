namespace ZENLEVIA
{
	/// <summary>
	/// Local SQLite row for the company of the login; the table holds at most one row. Firma_id
	/// is the key the server sends, so Update finds the stored row by it.
	/// </summary>
	public class Firma
	{
		[SQLite.PrimaryKey]
		public long Firma_id { get; set; } = 0;
		public string Bezeichnung { get; set; } = string.Empty;
		public double Latitude { get; set; } = 0;
		public double Longitude { get; set; } = 0;
		/// <summary>
		/// The logo as Base64 text.
		/// </summary>
		public string Logo { get; set; } = string.Empty;
	}//class Firma
}
