namespace ZENLEVIA
{
	/// <summary>
	/// Codes of the answers and info texts shown in PageRueckmeldungen.
	/// </summary>
	public class clArtikelmeldungswesen
	{
		public enum RmWoher { Infotext }
		/// <summary>
		/// The kz of a request (perappinfo.kz); 6 marks an info text from the office.
		/// </summary>
		public enum RmKz { Urlaub = 1, Krankheit = 2, Information = 3, Zimmer = 4, Preiskatalog = 5, Cleaningguide = 6 }
		public enum RmStatus { Anfrage = 1, Nachricht = 2, Status = 3 }
	}
}
