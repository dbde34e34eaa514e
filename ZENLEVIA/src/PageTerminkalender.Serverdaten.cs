/*
 * Loads one month of appointments for the calendar page from the server, and moves or creates the
 * next appointment on the selected day. TermineLesen builds an XML request with login data and the
 * month range, sends it and, after a successful login, hands the reply to clDaten and fills the
 * holiday, vacation and absence lists. The click handler writes the new date to the local SQLite
 * table, queues a Sendeprotokoll entry, sends pending data and then redraws the calendar.
 * TerminWurdeVerschobenOderhinzugefuegt records that a change happened and is read through
 * WurdeDerTerminVerschoben.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Type = System.Type;

namespace ZENLEVIA
	{
    public partial class PageTerminkalender : ContentPage
		{
		/// <summary>
		/// Returns an empty list when offline, on an "ERROR:" reply, on an unparsable reply, on a
		/// missing Login table or on a refused login, each time with an alert. Every path after
		/// ShowLoading calls HideLoading before it returns.
		/// </summary>
		private async Task<List<clDaten.clTermin>> TermineLesen()
			{
			List<clDaten.clTermin> Liste = new List<clDaten.clTermin>();
			if (Connectivity.NetworkAccess == NetworkAccess.None)
				{
				await DisplayAlert("Keine Internetverbindung",
						"Es besteht im Moment keine Internetverbindung.", "OK");
				return Liste;
				}
			ShowLoading("Die Termine werden gelesen.");
			XmlTextWriter XmlDoc = clXML.GetXmlStringOpen();
			Dictionary<string, string> Params = new Dictionary<string, string>();
			clXML.AddPersonalLogin(XmlDoc, Params, false);
			Params.Clear(); 
			Params.Add("Info", "Arbeitsscheintermine");
			Params.Add("mitBeendetenTerminen", "false");
			Params.Add("PersonallisteFuellen", "true");
			Params.Add("mitFeiertagsliste", "true");
			Params.Add("mitUrlaubsliste", "true");
			Params.Add("mitFehlzeitenliste", "true");
			// The range covers the whole month of AktuellerMonat, so a 30-day month is sent as day
			// 1 through day 30.
			DateTime Von = clFunktionen.GetErstenTagDesMonats(AktuellerMonat);
			DateTime Bis = clFunktionen.GetLetztenTagDesMonats(AktuellerMonat);
			// ToShortDateString uses the device's current culture, so the server must accept that
			// date format.
			Params.Add("von", Von.ToShortDateString());
			Params.Add("bis", Bis.ToShortDateString());
			clXML.GetXmlStringAddToDo(XmlDoc, "GetArbeitsscheintermine", Params);
			string Result = await clSenden.Senden(clXML.GetXmlStringClose(XmlDoc), false);
			// Transport failures come back as text with an "ERROR:" prefix, and that text is shown
			// to the user as it is.
			if (Result.StartsWith("ERROR:"))
				{
				HideLoading();
				await DisplayAlert("Kein Login möglich!", Result, "OK");
				return Liste;
				}
			var XmlResult = clXML.GetXmlDokument(Result);
			if (XmlResult != null)
				{
				var TabelleLogin = clXML.TabelleOpen(XmlResult, null, "Login");
				if (TabelleLogin != null)
					{
					string XmlAuskunft = clXML.GetElementAlsString(XmlResult, TabelleLogin, "Result");
					// ToLower makes the check case-insensitive, so "True" is accepted as well.
					if (XmlAuskunft.ToLower() == "true")
						{
						clDaten.FillTermineFromXmlDoc(XmlResult);
						Liste = clDaten.FillListeTermineTermineFromXmlDoc(XmlResult);
						FTURFZ_ListenFuellen(XmlResult);
						HideLoading();
						}
					else
						{
						HideLoading();
						string ErrorText = clXML.GetElementAlsString(XmlResult, TabelleLogin, "ERROR");
						// A fallback message is used when the server sends no error text.
						if (ErrorText == string.Empty)
							ErrorText = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
						await DisplayAlert("Kein Login möglich!", ErrorText, "OK");
						}
					}
				else
					{
					HideLoading();
					await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
					}
				}
			else
				{
				HideLoading();
				await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
				}
			return Liste;
			}

		private async void TerminHierhinVerschieben_Clicked(object sender, EventArgs e)
			{
			// Nothing happens when the next appointment is already on the selected day.
			if (Termin.nt_termin.Date == AktuellerTag.Date)
				return;
			bool Result = false;
			bool Erledigt = false;
			// A next date of DateTime.MinValue counts as no appointment yet, so the question asks
			// about creating one; the branch below is chosen by nt_id, not by this date.
			if (Termin.nt_termin == DateTime.MinValue)
				Result = await DisplayAlert("Termin anlegen", "Möchten Sie am " + AktuellerTag.ToShortDateString() + " einen neuen Termin anlegen?",
														"Ja", "Nein");
			else
				Result = await DisplayAlert("Termin verschieben", "Möchten Sie den nächsten Termin vom " + Termin.nt_termin.ToShortDateString() + " auf den " +
																	AktuellerTag.ToShortDateString() + " verschieben?", "Ja", "Nein");
			if (Result == false)
				return;
			// With nt_id 0, the date is stored locally and queued as TerminZurPositionHinzufuegen
			// with the position id, date and time.
			if (Termin.nt_id == 0) 
				{ // Termin hinzufügen
				TerminWurdeVerschobenOderhinzugefuegt = true;
				Erledigt = true;
				Termin.nt_termin = AktuellerTag.Date;
				lblTermin.Text = Termin.nt_termin.ToShortDateString();
				var Conn = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
				Conn.Execute("update Termin set nt_termin=? where id=?", Termin.nt_termin, Termin.Id);
				Sendeprotokoll SP = new Sendeprotokoll();
				SP.ErstelltAm = DateTime.Now;
				SP.Aktion = "TerminZurPositionHinzufuegen";
				SP.Daten = "position_id=" + Termin.Position_id.ToString() + Environment.NewLine +
								"datum=" + Termin.nt_termin.ToShortDateString() + Environment.NewLine +
								"uhrzeit=" + Termin.Uhrzeit;
				// The queue entry is inserted before OffeneDatenSenden, so that sending run can
				// include it.
				Conn.Insert(SP);
				await clSenden.OffeneDatenSenden();
				}
			else
				{ // Termin verschieben
				// The matching list entry is found by Ablist_id; if none matches, Erledigt stays
				// false and only the error alert is shown.
				foreach (clDaten.clTermin TerminX in Terminliste)
					{
					if (TerminX.Ablist_id == Termin.nt_id)
						{
						TerminWurdeVerschobenOderhinzugefuegt = true;
						Erledigt = true;
						Termin.nt_termin = AktuellerTag.Date;
						lblTermin.Text = Termin.nt_termin.ToShortDateString();
						TerminX.Datum = Termin.nt_termin;
						var Conn = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
						Conn.Execute("update Termin set nt_termin=? where id=?", Termin.nt_termin, Termin.Id);
						// All local Termin rows that carry this Ablist_id get the new date, not
						// only the current row.
						Conn.Execute("update Termin set Datum=? where Ablist_id=?", Termin.nt_termin, Termin.nt_id);
						Sendeprotokoll SP = new Sendeprotokoll();
						SP.ErstelltAm = DateTime.Now;
						SP.Aktion = "TerminVerschieben";
						SP.Daten = "ablist_id=" + Termin.nt_id.ToString() + Environment.NewLine +
										"datum=" + Termin.nt_termin.ToShortDateString();
						Conn.Insert(SP);
						await clSenden.OffeneDatenSenden();
						break;
						}
					}
				}
			// Any confirmed change that did not complete ends here without redrawing the calendar.
			if (Erledigt != true)
				{
				if (Termin.nt_id == 0)
					await DisplayAlert("Fehler", "Der Termin konnte nicht angelegt werden!", "OK");
				else
					await DisplayAlert("Fehler", "Der Termin konnte nicht verschoben werden!", "OK");
				return;
				}
			// The calendar is rebuilt so the moved or new date shows up.
			KalenderFuellen();
			}

		/// <summary>
		/// Lets the caller find out whether an appointment was moved or created while the page was
		/// open.
		/// </summary>
		public bool WurdeDerTerminVerschoben()
			{
			return TerminWurdeVerschobenOderhinzugefuegt;
			}

		/// <summary>
		/// Each list is cleared first, so a table missing from the reply leaves that list empty
		/// instead of stale. The rows of each table are read with TabelleNext until it returns
		/// null.
		/// </summary>
		private void FTURFZ_ListenFuellen(XmlDocument xmlDoc)
			{
			Feiertagsliste.Clear();
			var T = clXML.TabelleOpen(xmlDoc, null, "Feiertagsliste");
			if (T != null)
				{
				var X = clXML.TabelleOpen(xmlDoc, T, "Row");
				while (X != null)
					{
					var Zeile = new clFeiertag();
					Zeile.Datum = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xmlDoc, X, "Datum"));
					Zeile.Feiertag = clXML.GetElementAlsString(xmlDoc, X, "Feiertag");
					Feiertagsliste.Add(Zeile);
					X = clXML.TabelleNext(xmlDoc, "Row", X);
					}
				}
			Urlaubsliste.Clear();
			T = clXML.TabelleOpen(xmlDoc, null, "Urlaubsliste");
			if (T != null)
				{
				var X = clXML.TabelleOpen(xmlDoc, T, "Row");
				while (X != null)
					{
					var Zeile = new clUrlaub();
					Zeile.personal_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, X, "personal_id"));
					Zeile.von = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xmlDoc, X, "von"));
					Zeile.bis = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xmlDoc, X, "bis"));
					Zeile.tage = clXML.GetElementAlsString(xmlDoc, X, "tage");
					Urlaubsliste.Add(Zeile);
					X = clXML.TabelleNext(xmlDoc, "Row", X);
					}
				}
			Fehlzeitenliste.Clear();
			T = clXML.TabelleOpen(xmlDoc, null, "Fehlzeitenliste");
			if (T != null)
				{
				var X = clXML.TabelleOpen(xmlDoc, T, "Row");
				while (X != null)
					{
					var Zeile = new clFehlzeit();
					Zeile.personal_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, X, "personal_id"));
					Zeile.von = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xmlDoc, X, "von"));
					Zeile.bis = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xmlDoc, X, "bis"));
					Zeile.fehlzeit = clXML.GetElementAlsString(xmlDoc, X, "fehlzeit");
					Fehlzeitenliste.Add(Zeile);
					X = clXML.TabelleNext(xmlDoc, "Row", X);
					}
				}
			}
		}
	}
