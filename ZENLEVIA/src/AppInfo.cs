/*
 * Defines a SQLite table row with a database-assigned id, a von/bis DateTime range, text, and
 * flags that start at zero or false.
 */
using System;

namespace ZENLEVIA
{
    public class AppInfo
    {
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int id { get; set; }
		public int kz { get; set; } = 0;
		public string kz_bez { get; set; }
		public DateTime von { get; set; }
		public DateTime bis { get; set; }
		public string text { get; set; }
		public bool rm { get; set; } = false;
		public DateTime erfasst_zeit { get; set; }
		public int gesendet_kz { get; set; } = 0;


		
	}//class AppInfo
}
