using System;
using System.IO;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(ZENLEVIA.SQLiteDb))]
namespace ZENLEVIA
{
	/// <summary>
	/// Gives the app's local SQLite database.
	/// </summary>
	public interface ISQLiteDb
	{
		SQLiteConnection GetSyncConnection();
	}

	/// <summary>
	/// Opens ZENLEVIA.db3 in the app-data folder, or in the folder named by the environment
	/// variable ZENLEVIA_DATA when the host sets it. DependencyService keeps one instance, so the
	/// whole app shares one connection (SQLite's serialized mode).
	/// </summary>
	public class SQLiteDb : ISQLiteDb
	{
		SQLiteConnection Verbindung;

		public SQLiteConnection GetSyncConnection()
		{
			lock (this)
			{
				if (Verbindung == null)
				{
					string Ordner = Environment.GetEnvironmentVariable("ZENLEVIA_DATA");
					if (string.IsNullOrWhiteSpace(Ordner))
						Ordner = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					Directory.CreateDirectory(Ordner);
					Verbindung = new SQLiteConnection(Path.Combine(Ordner, "ZENLEVIA.db3"));
				}
				return Verbindung;
			}
		}
	}
}
