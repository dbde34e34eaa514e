/*
 * Lets the user type or scan an Arbeitsschein number, load that document's metafiles from the
 * server into a viewer, and then send a takeover request for it. GetDokumentMetafiles sends a
 * GetMetafileAusArchiv request and, after a successful login, stores the returned number, date and
 * stamm values in the result_ fields. Uebernehmen_Clicked builds its ArbeitsscheinUebernehmen
 * request only from those fields, so a document must be loaded first. Otherwise the request
 * carries empty or default values. NeueAuswahl_Clicked clears the input, the viewer and the
 * result_ fields, and it also runs after each successful takeover.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENLEVIA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageArbeitsscheinUebernehmen : ContentPage
	{
		/// <summary>
		/// Becomes true after the first successful takeover and is never set back to false, not
		/// even by NeueAuswahl_Clicked, so the page's creator can check it afterwards through
		/// GetWurdeEinArbeitsscheinUebernommen.
		/// </summary>
		private bool EsWurdeEinArbeitsscheinUebernommen;
		/// <summary>
		/// The result_ fields hold the last document loaded by GetDokumentMetafiles; their defaults
		/// (empty, MinValue, 0) mean nothing has been loaded since the page opened or was last
		/// reset.
		/// </summary>
		private string result_belegnummer = string.Empty;
		private DateTime result_datum = DateTime.MinValue;
		private int result_stamm_art = 0;
		private long result_stamm_id = 0;

		public PageArbeitsscheinUebernehmen()
		{
			InitializeComponent();

			// The page hides the system navigation bar; PfeilLinks_Clicked provides the way back
			// instead.
			NavigationPage.SetHasNavigationBar(this, false);
		}

		private async void PfeilLinks_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		/// <summary>
		/// Every path that shows this overlay calls HideLoading before it displays an alert, so the
		/// spinner does not stay over the dialog.
		/// </summary>
		private void ShowLoading(string Text)
		{
			MyLoadingText.Text = Text;
			MyLoadingView.IsVisible = true;
			MyActivityIndicator.IsRunning = true;
		}

		private void HideLoading()
		{
			MyActivityIndicator.IsRunning = false;
			MyLoadingView.IsVisible = false;
		}

		public bool GetWurdeEinArbeitsscheinUebernommen()
		{
			return EsWurdeEinArbeitsscheinUebernommen;
		}

		private async void Button_QRCode_Clicked(object sender, EventArgs e)
		{
			var scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage();
			scanPage.Title = "Bitte den QR-Code/Barcode scannen.";
            scanPage.DefaultOverlayShowFlashButton = true;

			scanPage.OnScanResult += (result) =>
			{
				// Scanning stops at the first result, so no further results arrive while the
				// scanner page is being closed.
				scanPage.IsScanning = false;

				// The scan result may be raised off the UI thread, so navigation and control
				// updates are marshalled to the main thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PopAsync();

					if (!string.IsNullOrWhiteSpace(result.Text))
					{
						enAsNummer.Text = result.Text;
                        if (!string.IsNullOrWhiteSpace(enAsNummer.Text))
                        {
                            // Strips any trailing characters of Environment.NewLine; for example,
                            // a scanned "4711\n" becomes "4711" before it is sent as Belegnummer.
                            enAsNummer.Text = enAsNummer.Text.TrimEnd(Environment.NewLine.ToCharArray());
                        }
                        // On any failure GetDokumentMetafiles returns null, which clears the
                        // viewer.
                        mfViewer.MetafilesAsString = await GetDokumentMetafiles();
						
					}
				});
			};

			await Navigation.PushAsync(scanPage);
		}

		private async void Dokumentauswahl_Clicked(object sender, EventArgs e)
		{
			mfViewer.MetafilesAsString = await GetDokumentMetafiles();
		}

		private async void Uebernehmen_Clicked(object sender, EventArgs e)
		{
			ShowLoading("Der Arbeitsschein wird übernommen.");

			XmlTextWriter wrt = clXML.GetXmlStringOpen();

			Dictionary<string, string> attribute = new Dictionary<string, string>();
			clXML.AddPersonalLogin(wrt, attribute, false);

			attribute.Clear();
			attribute.Add("aktion", "ArbeitsscheinUebernehmen");
			// The daten value holds newline-separated key=value lines, for example
			// "belegnummer=4711", then "belegdatum=" with the date in the current culture's short
			// format, then "kunden_id=" with result_stamm_id.
			attribute.Add("daten", "belegnummer=" + result_belegnummer +
								   Environment.NewLine + "belegdatum=" + result_datum.ToShortDateString() +
								   Environment.NewLine + "kunden_id=" + result_stamm_id.ToString());
			clXML.GetXmlStringAddToDo(wrt, "SetDatenAusZENLEVIA", attribute);

			String xmlergebnis = await clSenden.Senden(clXML.GetXmlStringClose(wrt), false);
			// Transport errors come back as a string with the prefix "ERROR:" rather than as XML,
			// so they are checked before parsing.
			if (xmlergebnis.StartsWith("ERROR:"))
			{
				HideLoading();
				await DisplayAlert("Kein Login möglich!", xmlergebnis, "OK");
				return;
			}

			XmlDocument xmlDoc = clXML.GetXmlDokument(xmlergebnis);

			HideLoading();

			if (xmlDoc != null)
			{
				XmlNode xmlLoginNode = clXML.TabelleOpen(xmlDoc, null, "Login");

				if (xmlLoginNode != null)
				{
					if (clXML.GetElementAlsString(xmlDoc, xmlLoginNode, "Result").ToLower() == "true")
					{
						XmlNode IstdatenNode = clXML.TabelleOpen(xmlDoc, null, "SetDatenAusZENLEVIA");

						// Every SetDatenAusZENLEVIA node in the reply is handled, each with its own
						// alert.
						while (IstdatenNode != null)
						{
							if (clXML.GetElementAlsString(xmlDoc, IstdatenNode, "result").ToLower() == "true")
							{
								EsWurdeEinArbeitsscheinUebernommen = true;
								// Resetting after a success clears the result_ fields, so the same
								// document cannot be submitted again without being loaded anew.
								NeueAuswahl_Clicked(null, EventArgs.Empty);

								await DisplayAlert("Arbeitsschein übernommen", "Der Arbeitsschein wurde übernommen.", "OK");
							}
							else
							{
								await DisplayAlert("nicht übernommen", "Der Arbeitsschein wurde nicht übernommen." +
									Environment.NewLine + clXML.GetElementAlsString(xmlDoc, IstdatenNode, "resulttext"), "OK");
							}

							IstdatenNode = clXML.TabelleNext(xmlDoc, "SetDatenAusZENLEVIA", IstdatenNode);
						}
					}
					else
					{
						string msg = clXML.GetElementAlsString(xmlDoc, xmlLoginNode, "ERROR");
						if (msg == string.Empty)
						{
							msg = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
						}
						await DisplayAlert("Kein Login möglich!", msg, "OK");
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
		}

		private void NeueAuswahl_Clicked(object sender, EventArgs e)
		{
			slAuswahl.IsVisible = true;
			mfViewer.MetafilesAsString = null;
			enAsNummer.Text = string.Empty;
			result_belegnummer = string.Empty;
			result_datum = DateTime.MinValue;
			result_stamm_art = 0;
			result_stamm_id = 0;
		}

		/// <summary>
		/// Returns null after any failure (no number, no network, a transport error, failed login,
		/// unparsable reply). After a successful login it returns a list, which is empty when the
		/// reply holds no GetMetafileAusArchiv node or no Row.
		/// </summary>
		private async System.Threading.Tasks.Task<List<string>> GetDokumentMetafiles()
		{
			if (string.IsNullOrWhiteSpace(enAsNummer.Text))
			{
				await DisplayAlert("Keine Arbeitsscheinnummer", "Es wurde keine Arbeitsscheinnummer angegeben.", "OK");
				return null;
			}

			List<string> Metafiles = new List<string>();

			if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
			{
				await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
				return null;
			}

			ShowLoading("Das Dokument wird vom Server gelesen.");

			XmlTextWriter wrt = clXML.GetXmlStringOpen();

			Dictionary<string, string> attribute = new Dictionary<string, string>();
			clXML.AddPersonalLogin(wrt, attribute, false);

			attribute.Clear();
			attribute.Add("Stamm_art", "1");
			attribute.Add("Ausgabe", "200");
			attribute.Add("Belegnummer", enAsNummer.Text);
			clXML.GetXmlStringAddToDo(wrt, "GetMetafileAusArchiv", attribute);

			String xmlergebnis = await clSenden.Senden(clXML.GetXmlStringClose(wrt), false);
			if (xmlergebnis.StartsWith("ERROR:"))
			{
				HideLoading();
				await DisplayAlert("Kein Login möglich!", xmlergebnis, "OK");
				return null;
			}

			XmlDocument xmlDoc = clXML.GetXmlDokument(xmlergebnis);

			if (xmlDoc != null)
			{
				XmlNode xmlLoginNode = clXML.TabelleOpen(xmlDoc, null, "Login");

				if (xmlLoginNode != null)
				{
					if (clXML.GetElementAlsString(xmlDoc, xmlLoginNode, "Result").ToLower() == "true")
					{
						// The selection panel is hidden once the login succeeds, even if no
						// document node follows. In that case the result_ fields keep their
						// earlier values.
						slAuswahl.IsVisible = false;

						XmlNode HauptNode = clXML.TabelleOpen(xmlDoc, null, "GetMetafileAusArchiv");
						if (HauptNode != null)
						{
							// The number stored is the text that was sent, not one read from the
							// reply.
							result_belegnummer = enAsNummer.Text;
							result_datum = clFunktionen.StringToDateTime(clXML.GetElementAlsString(xmlDoc, HauptNode, "belegdatum"));
							result_stamm_art = clFunktionen.StringToInt32(clXML.GetElementAlsString(xmlDoc, HauptNode, "stamm_art"));
							result_stamm_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(xmlDoc, HauptNode, "stamm_id"));

							XmlNode RowNode = clXML.TabelleOpen(xmlDoc, HauptNode, "Row");

							while (RowNode != null)
							{
								// Metafiles are collected in the order in which their Row nodes
								// appear in the reply.
								Metafiles.Add(clXML.GetElementAlsString(xmlDoc, RowNode, "Metafile"));
								RowNode = clXML.TabelleNext(xmlDoc, "Row", RowNode);
							}
						}
						HideLoading();
					}
					else
					{
						HideLoading();
						string msg = clXML.GetElementAlsString(xmlDoc, xmlLoginNode, "ERROR");
						if (msg == string.Empty)
						{
							msg = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
						}
						await DisplayAlert("Kein Login möglich!", msg, "OK");
						return null;
					}
				}
				else
				{
					HideLoading();
					await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
					return null;
				}
			}
			else
			{
				HideLoading();
				await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
				return null;
			}

			return Metafiles;
		}
	}
}
