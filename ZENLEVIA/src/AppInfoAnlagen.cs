/*
 * Defines a SQLite table row with a database-assigned id; appinfo_id is indexed for fast lookup by
 * that value.
 */
namespace ZENLEVIA
{
    public class AppInfoAnlagen
    {
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int id { get; set; }
		[SQLite.Indexed]
		public long appinfo_id { get; set; } = 0;
		public int lfdnr { get; set; } = 0;
		public string ursprung { get; set; }
		public string dateiname { get; set; }

	}//class AppInfoAnlagen
}
