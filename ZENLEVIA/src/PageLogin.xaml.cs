/*
 * Login page that, when built, makes sure the local SQLite tables exist and shows the stored
 * company name and logo, or a built-in default. It also shows a settings hint when any connection
 * setting is blank. Clicking login checks those settings and network access, purges old work-time
 * rows, and sends one XML request holding three queries. The reply fills clDaten fields before the
 * appointment overview is opened. The settings page, reachable from the login check, a button or
 * the menu, raises FirmendatenWurdenGeladen, which re-runs the logo display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using Xamarin.Essentials;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ZENLEVIA
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[DesignTimeVisible(false)]
	public partial class PageLogin : ContentPage
	{
		/// <summary>
		/// Synchronous connection from the platform SQLite service, shared by table creation, the
		/// logo lookup, the work-time purge and the menu's delete action.
		/// </summary>
		SQLiteConnection _connection;
		/// <summary>
		/// Current App instance whose Server, Port, Benutzer and Passwort values gate both the
		/// settings hint and the login attempt.
		/// </summary>
		App app;

		public PageLogin()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false); //Ausblenden der Navigationsleiste

			app = Application.Current as App;//Laden der Einstellungen in die Klasse App

			// The connection must be assigned here, before TabellenAnlegen and LogoAnzeigen,
			// because both use it immediately.
			_connection = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

			// Tables are created before LogoAnzeigen so that the firma query has a table to read
			// on a fresh install.
			TabellenAnlegen();
			LogoAnzeigen();
		}


		/// <summary>
		/// Shows the overlay with the given message and starts the spinner; Login_Clicked calls
		/// HideLoading in its result branches before showing an alert or navigating.
		/// </summary>
		void ShowLoading(string Text)
		{
			MyLoadingText.Text = Text;
			MyLoadingView.IsVisible = true;
			MyActivityIndicator.IsRunning = true;
		}

		void HideLoading()
		{
			MyActivityIndicator.IsRunning = false;
			MyLoadingView.IsVisible = false;
		}

		/// <summary>
		/// In sqlite-net, CreateTable creates a missing table and adds new columns to an existing
		/// one, so running it on every page construction keeps the schema current without losing
		/// data.
		/// </summary>
		private void TabellenAnlegen()
		{
			//Datenbanktabellen anlegen
			_connection.CreateTable<Firma>();
			_connection.CreateTable<Personal>();
			_connection.CreateTable<Artikel>();
			_connection.CreateTable<Dienstleistung>();
			_connection.CreateTable<Termin>();
			_connection.CreateTable<TerminMitarbeiter>();
			_connection.CreateTable<TerminFotos>();
			_connection.CreateTable<TerminArtikel>();
			_connection.CreateTable<TerminDienstleistung>();
			_connection.CreateTable<Sendeprotokoll>();
			_connection.CreateTable<AppInfo>();
			_connection.CreateTable<AppInfoAnlagen>();
			_connection.CreateTable<Arbeitszeiten>();
		}

		/// <summary>
		/// Labels and images must be changed on the UI thread. When called from another thread,
		/// such as through the settings event, the method queues itself there and returns, so the
		/// body runs only on the main thread.
		/// </summary>
		private void LogoAnzeigen()
		{
			//Wenn wir nicht im MainThread sind
			if (!MainThread.IsMainThread)
			{
				MainThread.BeginInvokeOnMainThread(() => LogoAnzeigen());

				return;
			}

			try
			{
				// Only the first company row is read, and only its name and logo columns are
				// selected, so other Firma properties stay at their defaults.
				List<Firma> Firmenliste = _connection.Query<Firma>("select bezeichnung,logo from firma LIMIT 1");

				if (Firmenliste != null)
				{
					// No company stored yet, so the default name and the embedded default logo are
					// shown.
					if (Firmenliste.Count == 0)
					{
						lblFirmenname.Text = "PelveBex Software GmbH";

						//Logo von PelveBex im Projekt hinterlegen
						if (Device.RuntimePlatform == "UWP")
						{
							// On UWP the assembly holding the embedded image is passed explicitly;
							// other platforms use the overload without it.
							PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png", Assembly.GetExecutingAssembly());
						}
						else
						{
							PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png");
						}
					}
					else
					{
						// A blank company name leaves the label's current text unchanged. The logo
						// below is decoded from Base64 text each time the image source opens its
						// stream.
						if (!String.IsNullOrWhiteSpace(Firmenliste[0].Bezeichnung))
						{
							lblFirmenname.Text = Firmenliste[0].Bezeichnung;
						}

						//Logo der Firma anzeigen
						PelveBexLogo.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Firmenliste[0].Logo)));
					}
				}
				else
				{
					lblFirmenname.Text = "PelveBex Software GmbH";

					//Logo von PelveBex im Projekt hinterlegen
					if (Device.RuntimePlatform == "UWP")
					{
						PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png", Assembly.GetExecutingAssembly());
					}
					else
					{
						PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png");
					}
				}
			}
			catch
			{
				// Any exception from the query or the branches above falls back to the same
				// defaults used for an empty table.
				lblFirmenname.Text = "PelveBex Software GmbH";

				//Logo von PelveBex im Projekt hinterlegen
				if (Device.RuntimePlatform == "UWP")
				{
					PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png", Assembly.GetExecutingAssembly());
				}
				else
				{
					PelveBexLogo.Source = ImageSource.FromResource("ZENLEVIA.Images.PelveBexLogoWeiss.png");
				}
			}


			// Same four-field check as Login_Clicked: if even one setting is blank, the settings
			// shortcut is shown.
			if (String.IsNullOrWhiteSpace(app.Server) || String.IsNullOrWhiteSpace(app.Port) || String.IsNullOrWhiteSpace(app.Benutzer) || String.IsNullOrWhiteSpace(app.Passwort))
			{
				slEinstellungen.IsVisible = true;
			}
			else
			{
				slEinstellungen.IsVisible = false;
			}
		}

		private async void Login_Clicked(object sender, EventArgs e)
		{
			if (String.IsNullOrWhiteSpace(app.Server) || String.IsNullOrWhiteSpace(app.Port) || String.IsNullOrWhiteSpace(app.Benutzer) || String.IsNullOrWhiteSpace(app.Passwort))
			{
				// Answering "Ja" opens settings, with a subscription to its company-data event so
				// the logo refreshes. Either way, the method returns without contacting the
				// server.
				if (await DisplayAlert("Angaben fehlen!", "Es wurde keine Serveradresse oder kein Port angegeben. Möchten Sie die Angaben jetzt vornehmen?", "Ja", "Nein"))
				{
					PageEinstellungen pageEinstellungen = new PageEinstellungen();
					pageEinstellungen.FirmendatenWurdenGeladen += Einstellungen_FirmendatenWurdenGeladen;

					await Navigation.PushAsync(pageEinstellungen);
				}

				return;
			}

			if (Connectivity.NetworkAccess == NetworkAccess.None)
			{
				await DisplayAlert("Keine Internetverbindung", "Es besteht im Moment keine Internetverbindung.", "OK");
				return;
			}

			// The overlay stays up until one of the result branches below hides it.
			ShowLoading("Der Login wird geprüft.");

			//Löschen aller Zeitbuchungen nach 7 Tagen
			_connection.Execute("delete from Arbeitszeiten where datum<=?", DateTime.Now.AddDays(-7));

			// One XML document collects all three requests so that a single send returns every
			// answer. The Filter dictionary is reused and cleared between entries.
			XmlTextWriter xmlw = clXML.GetXmlStringOpen();
			Dictionary<string, string> Filter = new Dictionary<string, string>();

			clXML.AddPersonalLogin(xmlw, Filter, false);

			Filter.Clear();
			clXML.GetXmlStringAddToDo(xmlw, "GetUrlaubsanspruch", Filter);

			Filter.Clear();
			Filter.Add("EinstellungSchluessel", "Einstellungen.OnlineArbeitsscheine");
			clXML.GetXmlStringAddToDo(xmlw, "GetIstAbsenderkontoInOnlineEinstellungenVorhanden", Filter);

			string strResult = await clSenden.Senden(clXML.GetXmlStringClose(xmlw), false);

			// A send failure is reported as text starting with "ERROR:". That text is shown to the
			// user, and the appointment overview is still opened.
			if (strResult.StartsWith("ERROR:"))
			{
				HideLoading();
				await DisplayAlert("Kein Login möglich!", strResult, "OK");
				await Navigation.PushAsync(new PageTerminuebersicht());
			}
			else
			{
				XmlDocument XMLdoc = clXML.GetXmlDokument(strResult);

				if (XMLdoc != null)
				{
					XmlNode tabelle = clXML.TabelleOpen(XMLdoc, null, "Login");

					if (tabelle != null)
					{
						// ToLower makes the check case-insensitive, so "True" and "TRUE" both
						// count as a successful login.
						if (clXML.GetElementAlsString(XMLdoc, tabelle, "Result").ToLower() == "true")
						{
							//Der Datensatz wurde gelesen
							clDaten.Personal_id = clFunktionen.StringToInt64(clXML.GetElementAlsString(XMLdoc, tabelle, "Personal_id"));
							clDaten.App_Arbeitszeit = clFunktionen.StringToBool(clXML.GetElementAlsString(XMLdoc, tabelle, "app_arbeitszeit"));

							XmlNode GetUrlaubsanspruch = clXML.TabelleOpen(XMLdoc, null, "GetUrlaubsanspruch");

							// The two extra sections are optional. If either is missing from the
							// reply, the matching clDaten values are left as they were.
							if (GetUrlaubsanspruch != null)
							{
								clDaten.UrlaubRestVorjahr = clXML.GetElementAlsString(XMLdoc, GetUrlaubsanspruch, "UrlaubRestVorjahr");
								clDaten.UrlaubAnspruch = clXML.GetElementAlsString(XMLdoc, GetUrlaubsanspruch, "UrlaubAnspruch");
								clDaten.UrlaubGenommen = clXML.GetElementAlsString(XMLdoc, GetUrlaubsanspruch, "UrlaubGenommen");
								clDaten.UrlaubRest = clXML.GetElementAlsString(XMLdoc, GetUrlaubsanspruch, "UrlaubRest");
							}

							XmlNode IstAbsenderkontoInOnlineEinstellungenVorhanden = clXML.TabelleOpen(XMLdoc, null, "GetIstAbsenderkontoInOnlineEinstellungenVorhanden");
							if (IstAbsenderkontoInOnlineEinstellungenVorhanden != null)
							{
								clDaten.IstAbsenderkontoInOnlineEinstellungenVorhanden = clFunktionen.StringToBool(clXML.GetElementAlsString(XMLdoc, IstAbsenderkontoInOnlineEinstellungenVorhanden, "result"));
							}




							HideLoading();
							await Navigation.PushAsync(new PageTerminuebersicht());
						}
						else
						{
							HideLoading();

							string strError = clXML.GetElementAlsString(XMLdoc, tabelle, "ERROR");
							
							// An empty or absent ERROR element is replaced by a generic message
							// asking the user to check their input.
							if(strError==string.Empty)
							{
								strError = "Sie konnten nicht angemeldet werden. Prüfen Sie Ihre Eingaben und versuchen es erneut.";
							}

							await DisplayAlert("Kein Login möglich!", strError, "OK");
						}
					}
					else
					{
						// The reply parsed, but it holds no Login table. As with a send error, a
						// message is shown and then the overview opens.
						HideLoading();
						await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden.", "OK");
						await Navigation.PushAsync(new PageTerminuebersicht());
					}
				}
				else
				{
					// The reply could not be parsed as XML, so the user stays on the login page to
					// retry.
					HideLoading();
					await DisplayAlert("Kein Login möglich!", "Es konnte keine Verbindung zum Server hergestellt werden. Prüfen Sie die Eingabe und versuchen es erneut.", "OK");
				}
			}
		}

		/// <summary>
		/// Shared handler for every settings page this page opens; it reloads the company name,
		/// logo and settings hint.
		/// </summary>
		private void Einstellungen_FirmendatenWurdenGeladen(object sender, System.EventArgs e)
		{
			//Firma aktualisieren
			LogoAnzeigen();
		}

		private async void Einstellungen_Clicked(object sender, EventArgs e)
		{
			PageEinstellungen pageEinstellungen = new PageEinstellungen();
			pageEinstellungen.FirmendatenWurdenGeladen += Einstellungen_FirmendatenWurdenGeladen;

			await Navigation.PushAsync(pageEinstellungen);
		}

		private async void Menu_Clicked(object sender, EventArgs e)
		{
			PageMenu pageMenu = new PageMenu(PageMenu.enWoher.Main);

			// The menu returns the user's choice only through GetOnClickText, so the choice is
			// read once the menu page disappears.
			pageMenu.Disappearing += Menu_Disappearing;

			await Navigation.PushAsync(pageMenu);
		}

		private async void Menu_Disappearing(object sender, EventArgs e)
		{
			// The choice is matched against fixed strings. An unmatched value, including closing
			// the menu without a choice, does nothing.
			PageMenu pageMenu = sender as PageMenu;

			string strRueckgabe = pageMenu.GetOnClickText();

			switch (strRueckgabe)
			{
				case "Einstellungen":
					PageEinstellungen pageEinstellungen = new PageEinstellungen();
					pageEinstellungen.FirmendatenWurdenGeladen += Einstellungen_FirmendatenWurdenGeladen;
					await Navigation.PushAsync(pageEinstellungen);
					break;
				case "Impressum":
					await Navigation.PushAsync(new PageImpressum());
					break;

				case "DatenbankLoeschen":
					// After confirmation, rows are deleted from the listed tables. The tables
					// themselves remain, so the app can keep using them without recreating them.
					if (await DisplayAlert("Datenbank löschen!", "Soll wirklich die interne Datenbank gelöscht werden?", "Ja", "Nein"))
					{
						_connection.Execute("delete from Firma");
						_connection.Execute("delete from Personal");
						_connection.Execute("delete from Artikel");
						_connection.Execute("delete from Dienstleistung");
						_connection.Execute("delete from Termin");
						_connection.Execute("delete from TerminFotos");
						_connection.Execute("delete from TerminMitarbeiter");
						_connection.Execute("delete from TerminArtikel");
						_connection.Execute("delete from Sendeprotokoll");
					}

					break;
			}
		}
	}
}
