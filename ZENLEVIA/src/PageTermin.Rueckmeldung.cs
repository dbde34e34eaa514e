/*
 * Asks the server whether the current appointment needs feedback and stores the answer in
 * Rueckmeldung. It builds an XML request holding the personal login and a multi-row query filtered
 * by Termin.Ablist_id, sends it, and reads the RUECKMELDUNG column. A failed login or missing
 * answer shows an alert instead.
 */
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;

namespace ZENLEVIA
{
	public partial class PageTermin : ContentPage
	{
		private async void RueckmeldungChecken()
		{
			_ = Application.Current;

			XmlTextWriter XmlString = clXML.GetXmlStringOpen();

			Dictionary<string, string> Parameter = new Dictionary<string, string>();

			clXML.AddPersonalLogin(XmlString, Parameter, false);

			// Emptied so that only Info and Abfrage go with the query.
			Parameter.Clear();

			Parameter.Add("Info", "Rueckmeldung");

			string SQL = "SELECT r.ID, r.DSSTAT, r.FIRMA_ID, r.KUNDEN_ID, r.OBJEKT_ID, r.AUFTRAG_ID, r.BELEGNUMMER, r.BELEGDATUM, r.TERMINEBIS, r.SCHEINLAUF_ID, r.TOUR_ID, r.RUECKMELDUNG, r.ERPROTOKOLL_ID, r.RMPROTOKOLL_ID, r.MOBILERAS FROM DLGASRM r join dlgasrmdetails d on d.KOPF_ID=r.ID WHERE d.ablauf_id=" + Termin.Ablist_id.ToString();

			Parameter.Add("Abfrage", SQL);

			clXML.GetXmlStringAddToDo(XmlString, "GetDbMultiSelect", Parameter);

            string Output = clXML.GetXmlStringClose(XmlString);

			string Result = await clSenden.Senden(Output, false);

			// A reply starting with "ERROR:" only hides the loading indicator, with no alert.
			if (Result.StartsWith("ERROR:"))
			{
				HideLoading();
				return;
			}

			XmlDocument d = clXML.GetXmlDokument(Result);

			if (d is object)
			{
				XmlNode n = clXML.TabelleOpen(d, null, "Login");
				if (n is object)
				{
					// The check ignores case, so "True" also passes.
					if (clXML.GetElementAlsString(d, n, "Result").ToLower() == "true")
					{
						XmlNode m = clXML.TabelleOpen(d, null, "Rueckmeldung");
						if (m is object)
						{
							XmlNode n2 = clXML.TabelleOpen(d, m, "Row");
							if (n2 is object)
							{
								// If the Rueckmeldung table or its Row is missing, Rueckmeldung
								// keeps its previous value.
								Rueckmeldung = clFunktionen.StringToBool(clXML.GetElementAlsString(d, n2, "RUECKMELDUNG"));
							}
						}
					}
					else
					{
						string Fehler = clXML.GetElementAlsString(d, n, "ERROR");

						// Falls back to a general message when the server sends no ERROR text.
						if (Fehler == string.Empty)
						{
							Fehler = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
						}
						await DisplayAlert("Kein Login möglich!", Fehler, "OK");
					}
				}
				else
				{
					await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
				}
			}
			else
			{
				await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
			}

			HideLoading();
		}

	}
}
