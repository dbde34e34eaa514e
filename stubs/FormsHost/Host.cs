// Stand-in for the Android head's activity and the Xamarin.Forms platform (Platform/renderers): it
// starts the app on the host's loop, sends Appearing/Disappearing as the navigation and modal
// stacks change, shows DisplayAlert/DisplayActionSheet/DisplayPromptAsync as dialogs the user
// answers, and turns text commands into the user's touches and the device's inputs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
	/// <summary>A dialog the app is waiting on.</summary>
	public class Dialog
	{
		/// <summary>alert, actionsheet or prompt.</summary>
		public string Art { get; internal set; }

		public string Titel { get; internal set; }

		public string Text { get; internal set; }

		/// <summary>The buttons, numbered from 1 in this order.</summary>
		public List<string> Knoepfe { get; } = new List<string>();

		internal object Argumente;
	}

	/// <summary>
	/// The app on a headless phone. All calls come from one thread, which is the app's main thread
	/// while a call runs.
	/// </summary>
	public class Host : IDisposable
	{
		readonly List<Eintrag> eintraege = new List<Eintrag>();
		readonly List<Dialog> dialoge = new List<Dialog>();
		readonly List<string> meldungen = new List<string>();
		readonly HashSet<Page> beobachtet = new HashSet<Page>();
		List<Page> sichtbar = new List<Page>();
		bool abgleichGeplant;
		Dialog gezeigterDialog;

		/// <summary>How long the app must stay quiet to count as idle.</summary>
		static readonly TimeSpan Ruhezeit = TimeSpan.FromMilliseconds(60);

		/// <summary>Waiting for the app to become idle gives up after this long.</summary>
		static readonly TimeSpan Hoechstzeit = TimeSpan.FromSeconds(30);

		public Host(string datenOrdner)
		{
			DatenOrdner = Path.GetFullPath(datenOrdner);
			Schleife = new Schleife();
			Schleife.FehlerGemeldet = ex => meldungen.Add("!! unhandled exception: " + ex.GetType().FullName + ": " + ex.Message);
		}

		#region Öffentliche Schnittstelle
		public string DatenOrdner { get; }

		public Schleife Schleife { get; }

		public Plattform Plattform { get; private set; }

		public Application App { get; private set; }

		/// <summary>The lines of the last printed page, by number.</summary>
		public IReadOnlyList<Eintrag> Eintraege => eintraege;

		/// <summary>The dialog the app waits on (the next command answers it), or null.</summary>
		public Dialog Dialog => dialoge.FirstOrDefault();

		/// <summary>Exceptions that reached the loop unhandled (the app would have crashed).</summary>
		public List<Exception> Fehler => Schleife.Fehler;

		/// <summary>The page the user sees.</summary>
		public Page TopPage => Kette().LastOrDefault();

		/// <summary>True once quit ran or the app asked to quit.</summary>
		public bool Beendet { get; private set; }

		/// <summary>The text of the last print.</summary>
		public string Ausgabe { get; private set; } = "";

		/// <summary>Sets up the platform in the data folder, builds the app and shows its main page.</summary>
		public string Start()
		{
			return Aufruf(() =>
			{
				Plattform = Plattform.Init(DatenOrdner, Schleife);
				// A phone as it comes: network on, no position yet, nothing in the camera.
				Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
				Xamarin.Essentials.Geolocation.Position = null;
				lock (Plugin.Media.CrossMedia.Pictures)
					Plugin.Media.CrossMedia.Pictures.Clear();
				// The user allowed notifications on this phone: it is subscribed under its device id.
				OneSignalSDK.Xamarin.OneSignal.Default.Subscribe(new Geraet().GetDeviceId());
				App = new ZENLEVIA.App();
				App.PropertyChanged += App_PropertyChanged;
				App.ModalPushed += App_ModalGeaendert;
				App.ModalPopped += App_ModalGeaendert;
				MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => DialogMelden(a));
				MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => DialogMelden(a));
				MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => DialogMelden(a));
				App.SendStart();
				Abgleichen();
				RunUntilIdleIntern();
				return Drucken();
			});
		}

		/// <summary>
		/// Runs one command (see Program.cs for the list), lets the app run until idle and returns
		/// the printed top page. Mistakes in the command come back as a line starting with "?".
		/// </summary>
		public string Execute(string befehl)
		{
			return Aufruf(() =>
			{
				try
				{
					Ausfuehren((befehl ?? "").Trim());
				}
				catch (BefehlsFehler f)
				{
					meldungen.Add("? " + f.Message);
				}
				catch (Exception ex)
				{
					// A handler threw while the command ran: on the phone the app would crash.
					Schleife.Fehler.Add(ex);
					Schleife.FehlerGemeldet?.Invoke(ex);
				}
				if (Beendet)
					return string.Concat(meldungen.Select(m => m + Environment.NewLine)) + "(the app went to sleep, the host ends)" + Environment.NewLine;
				RunUntilIdleIntern();
				return Drucken();
			});
		}

		/// <summary>Lets the loop run for a while (timers fire), then until idle.</summary>
		public string Warten(TimeSpan dauer)
		{
			return Aufruf(() =>
			{
				Laufen(dauer);
				RunUntilIdleIntern();
				return Drucken();
			});
		}

		/// <summary>Prints the top page (and the open dialog) without doing anything.</summary>
		public string Drucken()
		{
			return Aufruf(() =>
			{
				var sb = new StringBuilder();
				foreach (var m in meldungen)
					sb.AppendLine(m);
				meldungen.Clear();
				eintraege.Clear();
				if (App != null)
				{
					Vorbereiten();
					var kette = Kette();
					if (kette.Count > 0)
						sb.Append(Anzeige.Drucken(kette.Last(), kette, eintraege));
				}
				var dialog = Dialog;
				gezeigterDialog = dialog;
				if (dialog != null)
				{
					sb.Append("-- ").Append(dialog.Art).Append(": \"").Append(Anzeige.Einzeilig(dialog.Titel)).AppendLine("\" --");
					if (!string.IsNullOrEmpty(dialog.Text))
						foreach (var zeile in dialog.Text.Replace("\r\n", "\n").Split('\n'))
							sb.Append("    ").AppendLine(zeile);
					for (int i = 0; i < dialog.Knoepfe.Count; i++)
						sb.Append((i + 1).ToString().PadLeft(3)).Append(" [").Append(dialog.Knoepfe[i]).AppendLine("]");
					sb.AppendLine(dialog.Art == "prompt"
						? "    (answer: a number, or the text to enter)"
						: "    (answer with a number or a button's text)");
				}
				Ausgabe = sb.ToString();
				return Ausgabe;
			});
		}

		/// <summary>True when a dialog came up that was not printed yet.</summary>
		public bool NeuerDialog => Dialog != null && Dialog != gezeigterDialog;

		/// <summary>The first printed line whose text contains the given text (case-insensitive).</summary>
		public Eintrag Suchen(string text)
		{
			return eintraege.FirstOrDefault(e => e.Name == text)
				?? eintraege.FirstOrDefault(e => e.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		/// <summary>The number of the first printed line containing text; throws when there is none.</summary>
		public int Nummer(string text)
		{
			var e = Suchen(text);
			if (e == null)
				throw new InvalidOperationException($"No element \"{text}\" on the page:\n{Ausgabe}");
			return e.Nummer;
		}

		/// <summary>Taps the first printed element whose line contains text (or whose name is text).</summary>
		public string Tippen(string text) => Execute(Nummer(text).ToString());

		/// <summary>Types wert into (or picks/sets) the first printed element whose line contains text.</summary>
		public string Eingeben(string text, string wert) => Execute($"{Nummer(text)} = {wert}");

		/// <summary>Answers the open dialog with the button of that text (or number).</summary>
		public string Antworten(string knopf)
		{
			if (Dialog == null)
				throw new InvalidOperationException($"No dialog is open:\n{Ausgabe}");
			return Execute(knopf);
		}

		/// <summary>The app goes to sleep (its properties are saved) and the host lets it go.</summary>
		public void Beenden()
		{
			if (App == null || Beendet)
				return;
			Aufruf(() =>
			{
				App.SendSleep();
				RunUntilIdleIntern();
				Loesen();
				return 0;
			});
		}

		public void Dispose()
		{
			Beenden();
			Schleife.Dispose();
		}
		#endregion

		#region Schleife
		T Aufruf<T>(Func<T> aktion)
		{
			var vorher = SynchronizationContext.Current;
			Schleife.Thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(Schleife);
			try
			{
				return aktion();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(vorher);
			}
		}

		bool RunUntilIdleIntern()
		{
			DateTime ende = DateTime.UtcNow + Hoechstzeit;
			DateTime ruhigSeit = DateTime.UtcNow;
			while (true)
			{
				bool aktionen = Schleife.HatAktionen;
				if (Schleife.RunOne(TimeSpan.FromMilliseconds(5)) && aktionen)
				{
					ruhigSeit = DateTime.UtcNow;
					continue;
				}
				DateTime jetzt = DateTime.UtcNow;
				bool beschaeftigt = Schleife.OffeneAnfragen > 0 || (Schleife.OffeneVorgaenge > 0 && Dialog == null);
				if (beschaeftigt)
					ruhigSeit = jetzt;
				else if (jetzt - ruhigSeit >= Ruhezeit)
					return true;
				if (jetzt >= ende)
				{
					meldungen.Add($"!! still busy after {Hoechstzeit.TotalSeconds:0} s ({Schleife.OffeneVorgaenge} handlers running, {Schleife.OffeneAnfragen} requests open)");
					return false;
				}
			}
		}

		void Laufen(TimeSpan dauer)
		{
			DateTime ende = DateTime.UtcNow + dauer;
			while (DateTime.UtcNow < ende)
				Schleife.RunOne(ende - DateTime.UtcNow);
		}

		/// <summary>Runs what is queued right now (between the steps of one gesture).</summary>
		void Abarbeiten()
		{
			while (Schleife.HatAktionen)
				Schleife.RunOne(TimeSpan.Zero);
		}

		void Loesen()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
			App.PropertyChanged -= App_PropertyChanged;
			App.ModalPushed -= App_ModalGeaendert;
			App.ModalPopped -= App_ModalGeaendert;
			foreach (var seite in beobachtet.OfType<NavigationPage>())
			{
				seite.Pushed -= Navigation_Geaendert;
				seite.Popped -= Navigation_Geaendert;
				seite.PoppedToRoot -= Navigation_Geaendert;
				seite.ChildRemoved -= Navigation_KindEntfernt;
				((INavigationPageController)seite).PopRequested -= Navigation_PopAngefordert;
			}
			beobachtet.Clear();
			Schleife.TimerLoeschen();
			Beendet = true;
		}
		#endregion

		#region Seiten: sichtbar, Appearing/Disappearing
		List<Page> Kette()
		{
			var kette = new List<Page>();
			if (App?.MainPage == null)
				return kette;
			var modal = App.MainPage.Navigation.ModalStack;
			Page seite = modal.Count > 0 ? modal[modal.Count - 1] : App.MainPage;
			while (seite != null)
			{
				kette.Add(seite);
				Beobachten(seite);
				seite = (seite as IPageContainer<Page>)?.CurrentPage;
			}
			return kette;
		}

		void Beobachten(Page seite)
		{
			if (!(seite is NavigationPage nav) || !beobachtet.Add(seite))
				return;
			nav.Pushed += Navigation_Geaendert;
			nav.Popped += Navigation_Geaendert;
			nav.PoppedToRoot += Navigation_Geaendert;
			nav.ChildRemoved += Navigation_KindEntfernt;
			((INavigationPageController)nav).PopRequested += Navigation_PopAngefordert;
		}

		/// <summary>As on Android, the popped page disappears while it is still the last page of the stack.</summary>
		void Navigation_PopAngefordert(object sender, NavigationRequestedEventArgs e)
		{
			if (sichtbar.Contains(e.Page))
				e.Page.SendDisappearing();
		}

		void Navigation_Geaendert(object sender, NavigationEventArgs e) => Planen();

		void Navigation_KindEntfernt(object sender, ElementEventArgs e) => Planen();

		void App_ModalGeaendert(object sender, EventArgs e) => Planen();

		void App_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Application.MainPage))
				Planen();
		}

		/// <summary>As a renderer, the host brings a stack change to the screen after the call that made it.</summary>
		void Planen()
		{
			if (abgleichGeplant)
				return;
			abgleichGeplant = true;
			Schleife.Post(Abgleichen);
		}

		/// <summary>Pages that left the screen disappear, then the new ones are made native and appear.</summary>
		void Abgleichen()
		{
			abgleichGeplant = false;
			var neu = Kette();
			foreach (var seite in Enumerable.Reverse(sichtbar).ToList())
				if (!neu.Contains(seite))
					seite.SendDisappearing();
			neu = Kette();
			Vorbereiten();
			foreach (var seite in neu)
				seite.SendAppearing();
			sichtbar = neu;
		}

		void Vorbereiten()
		{
			if (App?.MainPage == null)
				return;
			Anzeige.Vorbereiten(App.MainPage);
			foreach (var modal in App.MainPage.Navigation.ModalStack)
				Anzeige.Vorbereiten(modal);
		}
		#endregion

		#region Dialoge
		void DialogMelden(object argumente)
		{
			var d = new Dialog { Argumente = argumente };
			switch (argumente)
			{
				case AlertArguments a:
					d.Art = "alert";
					d.Titel = a.Title;
					d.Text = a.Message;
					if (a.Accept != null)
						d.Knoepfe.Add(a.Accept);
					d.Knoepfe.Add(a.Cancel);
					break;
				case ActionSheetArguments s:
					d.Art = "actionsheet";
					d.Titel = s.Title;
					d.Knoepfe.AddRange(s.Buttons.Where(b => b != null));
					if (s.Destruction != null)
						d.Knoepfe.Add(s.Destruction);
					if (s.Cancel != null)
						d.Knoepfe.Add(s.Cancel);
					break;
				case PromptArguments p:
					d.Art = "prompt";
					d.Titel = p.Title;
					d.Text = p.Message + (string.IsNullOrEmpty(p.InitialValue) ? "" : $"\n(text: \"{p.InitialValue}\")") + (string.IsNullOrEmpty(p.Placeholder) ? "" : $"\n(placeholder \"{p.Placeholder}\")");
					d.Knoepfe.Add(p.Accept);
					d.Knoepfe.Add(p.Cancel);
					break;
			}
			dialoge.Add(d);
		}

		void Beantworten(string antwort)
		{
			var d = dialoge[0];
			int knopf = -1;
			if (int.TryParse(antwort, out int n) && n >= 1 && n <= d.Knoepfe.Count)
				knopf = n - 1;
			else
				knopf = d.Knoepfe.FindIndex(k => string.Equals(k, antwort, StringComparison.OrdinalIgnoreCase));

			switch (d.Argumente)
			{
				case AlertArguments a:
					if (knopf < 0)
						throw new BefehlsFehler($"answer the dialog with 1..{d.Knoepfe.Count} or a button's text");
					dialoge.RemoveAt(0);
					a.SetResult(a.Accept != null && knopf == 0);
					break;
				case ActionSheetArguments s:
					if (knopf < 0)
						throw new BefehlsFehler($"answer the dialog with 1..{d.Knoepfe.Count} or a button's text");
					dialoge.RemoveAt(0);
					s.SetResult(d.Knoepfe[knopf]);
					break;
				case PromptArguments p:
					dialoge.RemoveAt(0);
					if (knopf == 0)
						p.SetResult(p.InitialValue ?? "");
					else if (knopf == 1)
						p.SetResult(null);
					else
						p.SetResult(antwort);
					break;
			}
		}

		/// <summary>The back key closes a dialog as its cancel button does.</summary>
		void DialogSchliessen()
		{
			var d = dialoge[0];
			dialoge.RemoveAt(0);
			switch (d.Argumente)
			{
				case AlertArguments a: a.SetResult(false); break;
				case ActionSheetArguments s: s.SetResult(s.Cancel); break;
				case PromptArguments p: p.SetResult(null); break;
			}
		}
		#endregion

		#region Befehle
		class BefehlsFehler : Exception
		{
			public BefehlsFehler(string text) : base(text) { }
		}

		void Ausfuehren(string befehl)
		{
			if (App == null || Beendet)
				throw new BefehlsFehler("the app is not running");
			var teile = befehl.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			string wort = teile.Length > 0 ? teile[0].ToLowerInvariant() : "";

			if (wort == "quit")
			{
				Beenden();
				return;
			}
			if (Dialog != null)
			{
				if (wort == "back")
					DialogSchliessen();
				else
					Beantworten(befehl);
				return;
			}
			switch (wort)
			{
				case "":
				case "show":
					return;
				case "back":
					Zurueck();
					return;
				case "wait":
					Laufen(TimeSpan.FromSeconds(teile.Length > 1 ? ZahlLesen(teile[1]) : 1));
					return;
				case "net":
					if (teile.Length < 2 || (teile[1] != "on" && teile[1] != "off"))
						throw new BefehlsFehler("net on|off");
					Xamarin.Essentials.Connectivity.NetworkAccess = teile[1] == "on" ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None;
					meldungen.Add($"(network {teile[1]})");
					return;
				case "gps":
					if (teile.Length == 2 && teile[1] == "off")
					{
						Xamarin.Essentials.Geolocation.Position = null;
						meldungen.Add("(no position)");
						return;
					}
					if (teile.Length != 3)
						throw new BefehlsFehler("gps LAT LON | gps off");
					Xamarin.Essentials.Geolocation.Position = new Xamarin.Essentials.Location(ZahlLesen(teile[1]), ZahlLesen(teile[2]));
					meldungen.Add($"(position {teile[1]} {teile[2]})");
					return;
				case "push":
					var push = OneSignalSDK.Xamarin.OneSignal.Default.DeliverNotification(new OneSignalSDK.Xamarin.Core.Notification { body = befehl.Substring(4).Trim() });
					meldungen.Add(push == null ? "(push suppressed by the app)" : "(push notification shown)");
					return;
				case "camera":
					string bild = DateiPruefen(befehl, teile);
					lock (Plugin.Media.CrossMedia.Pictures)
						Plugin.Media.CrossMedia.Pictures.Add(bild);
					meldungen.Add($"(camera/gallery holds {Plugin.Media.CrossMedia.Pictures.Count} picture(s))");
					return;
				case "scan":
					string code = DateiPruefen(befehl, teile);
					if (!(TopPage is ZXing.Net.Mobile.Forms.ZXingScannerPage scanner))
						throw new BefehlsFehler("no scanner is shown");
					var ergebnis = scanner.Scan(code);
					meldungen.Add(ergebnis == null ? "(no barcode found)" : $"(scanned {ergebnis.BarcodeFormat}: \"{ergebnis.Text}\")");
					return;
				case "png":
					if (teile.Length < 3)
						throw new BefehlsFehler("png N FILE");
					if (!(EintragHolen(teile[1]).Element is SKCanvasView leinwand))
						throw new BefehlsFehler($"{teile[1]} is not a canvas");
					string datei = Path.GetFullPath(befehl.Substring(befehl.IndexOf(teile[2], befehl.IndexOf(teile[1]) + teile[1].Length)).Trim());
					leinwand.SavePng(datei);
					meldungen.Add($"(saved {datei})");
					return;
				case "swipe":
					if (teile.Length < 3 || !Enum.TryParse(teile[2], true, out SwipeDirection richtung))
						throw new BefehlsFehler("swipe N left|right|up|down");
					Wischen(EintragHolen(teile[1]), richtung);
					return;
			}

			var zuweisung = System.Text.RegularExpressions.Regex.Match(befehl, @"^(\d+)\s*=\s?(.*)$", System.Text.RegularExpressions.RegexOptions.Singleline);
			if (zuweisung.Success)
			{
				Setzen(EintragHolen(zuweisung.Groups[1].Value), zuweisung.Groups[2].Value);
				return;
			}
			if (!int.TryParse(teile[0], out _))
				throw new BefehlsFehler($"unknown command \"{befehl}\"");
			var eintrag = EintragHolen(teile[0]);
			if (teile.Length >= 3)
			{
				if (teile.Length % 2 == 0)
					throw new BefehlsFehler("N x y [x y ...]");
				var punkte = new List<SKPoint>();
				for (int i = 1; i < teile.Length; i += 2)
					punkte.Add(new SKPoint((float)ZahlLesen(teile[i]), (float)ZahlLesen(teile[i + 1])));
				Beruehren(eintrag, punkte);
			}
			else if (teile.Length == 1)
			{
				Tippen(eintrag);
			}
			else
			{
				throw new BefehlsFehler($"unknown command \"{befehl}\"");
			}
		}

		Eintrag EintragHolen(string nummer)
		{
			if (!int.TryParse(nummer, out int n) || n < 1 || n > eintraege.Count)
				throw new BefehlsFehler($"no element {nummer} on the page");
			return eintraege[n - 1];
		}

		static double ZahlLesen(string text)
		{
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double wert))
				return wert;
			if (double.TryParse(text, NumberStyles.Float, new CultureInfo("de-DE"), out wert))
				return wert;
			throw new BefehlsFehler($"\"{text}\" is not a number");
		}

		static string DateiPruefen(string befehl, string[] teile)
		{
			if (teile.Length < 2)
				throw new BefehlsFehler($"{teile[0]} FILE");
			string datei = Path.GetFullPath(befehl.Substring(teile[0].Length).Trim());
			if (!File.Exists(datei))
				throw new BefehlsFehler($"no file {datei}");
			return datei;
		}

		void Zurueck()
		{
			var modal = App.MainPage.Navigation.ModalStack;
			if (modal.Count > 0)
			{
				var oben = modal[modal.Count - 1];
				if (!oben.SendBackButtonPressed())
					_ = App.MainPage.Navigation.PopModalAsync();
				return;
			}
			if (!App.MainPage.SendBackButtonPressed())
				meldungen.Add("(back on the first page: Android would close the app)");
		}

		void Tippen(Eintrag e)
		{
			if (e.Ziel is VisualElement ve && !ve.IsEnabled)
				throw new BefehlsFehler($"{e.Nummer} is disabled");
			switch (e.Ziel)
			{
				case Button b:
					b.SendPressed();
					b.SendReleased();
					b.SendClicked();
					return;
				case ImageButton ib:
					ib.SendPressed();
					ib.SendReleased();
					ib.SendClicked();
					return;
				case Cell zelle when e.Liste != null:
					if (!e.Liste.IsEnabled)
						throw new BefehlsFehler("the list is disabled");
					if (e.Gruppe >= 0)
						e.Liste.NotifyRowTapped(e.Gruppe, e.Index, zelle);
					else
						e.Liste.NotifyRowTapped(e.Index, zelle);
					return;
				case MenuItem menue:
					((IMenuItemController)menue).Activate();
					return;
				case Switch s:
					s.IsToggled = !s.IsToggled;
					return;
				case CheckBox c:
					c.IsChecked = !c.IsChecked;
					return;
				case SearchBar suche:
					((ISearchBarController)suche).OnSearchButtonPressed();
					return;
				case SKCanvasView leinwand:
					Beruehren(e, new List<SKPoint> { new SKPoint((float)(leinwand.Width * Plattform.Dichte / 2), (float)(leinwand.Height * Plattform.Dichte / 2)) });
					return;
				case ZENLEVIA.MapsUIView _:
					throw new BefehlsFehler("tap one of the map's pins");
				case View v:
					for (Element x = v; x != null && !(x is Page) && !(x is Cell); x = x.Parent)
					{
						if (x is View tv && tv.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
						{
							if (!tv.IsEnabled)
								throw new BefehlsFehler("the element is disabled");
							foreach (var g in tv.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
								g.SendTapped(tv);
							return;
						}
					}
					throw new BefehlsFehler($"{e.Nummer} cannot be tapped; type into inputs with \"{e.Nummer} = text\"");
			}
			if (e.Art == "pin" && e.Element is ZENLEVIA.MapsUIView k)
			{
				Karte.Tippen(k, e.Ziel);
				return;
			}
			throw new BefehlsFehler($"{e.Nummer} cannot be tapped");
		}

		void Setzen(Eintrag e, string wert)
		{
			switch (e.Element)
			{
				case Entry entry:
					if (!entry.IsEnabled || entry.IsReadOnly)
						throw new BefehlsFehler("the entry is disabled or read-only");
					entry.Text = wert;
					entry.SendCompleted();
					return;
				case Editor editor:
					if (!editor.IsEnabled || editor.IsReadOnly)
						throw new BefehlsFehler("the editor is disabled or read-only");
					editor.Text = wert;
					return;
				case SearchBar suche:
					suche.Text = wert;
					((ISearchBarController)suche).OnSearchButtonPressed();
					return;
				case Switch s:
					s.IsToggled = Wahrheit(wert);
					return;
				case CheckBox c:
					c.IsChecked = Wahrheit(wert);
					return;
				case Slider regler:
					regler.Value = ZahlLesen(wert.Trim());
					return;
				case Picker auswahl:
					int index = auswahl.Items.IndexOf(wert);
					if (index < 0)
						index = auswahl.Items.ToList().FindIndex(p => string.Equals(p, wert.Trim(), StringComparison.OrdinalIgnoreCase));
					if (index < 0 && int.TryParse(wert.Trim(), out int n) && n >= 1 && n <= auswahl.Items.Count)
						index = n - 1;
					if (index < 0)
						index = auswahl.Items.ToList().FindIndex(p => p.IndexOf(wert.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
					if (index < 0)
						throw new BefehlsFehler($"the picker has no item \"{wert}\"");
					auswahl.SelectedIndex = index;
					return;
				case DatePicker datum:
					if (!DateTime.TryParseExact(wert.Trim(), new[] { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
						throw new BefehlsFehler("a date is dd.MM.yyyy");
					datum.Date = d;
					return;
				case TimePicker zeit:
					if (!TimeSpan.TryParseExact(wert.Trim(), new[] { @"h\:mm", @"hh\:mm" }, CultureInfo.InvariantCulture, out TimeSpan t))
						throw new BefehlsFehler("a time is HH:mm");
					zeit.Time = t;
					return;
			}
			throw new BefehlsFehler($"{e.Nummer} takes no value");
		}

		static bool Wahrheit(string wert)
		{
			switch (wert.Trim().ToLowerInvariant())
			{
				case "on": case "1": case "true": case "ja": case "x": case "yes": return true;
				case "off": case "0": case "false": case "nein": case "": case "no": return false;
			}
			throw new BefehlsFehler("on or off");
		}

		void Wischen(Eintrag e, SwipeDirection richtung)
		{
			for (Element x = e.Element; x != null && !(x is Page); x = x.Parent)
			{
				if (x is View v && v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any(g => (g.Direction & richtung) != 0))
				{
					foreach (var g in v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => (g.Direction & richtung) != 0).ToList())
						g.SendSwiped(v, richtung);
					return;
				}
			}
			throw new BefehlsFehler($"{e.Nummer} takes no swipe {richtung.ToString().ToLowerInvariant()}");
		}

		/// <summary>
		/// A gesture on a canvas, points in canvas pixels (as in the saved PNG): pressed at the first,
		/// moved through the others, released at the last. It goes to the canvas's Touch (which, as
		/// on Android, gets the rest only if it handled the press) and to a TouchEffect on the parent.
		/// </summary>
		void Beruehren(Eintrag e, List<SKPoint> punkte)
		{
			if (e.Element is ZENLEVIA.MapsUIView karte && e.Art != "pin" && punkte.Count == 1)
			{
				Karte.TippenBei(karte, punkte[0].X, punkte[0].Y);
				return;
			}
			if (!(e.Element is SKCanvasView leinwand))
				throw new BefehlsFehler($"{e.Nummer} is not a canvas");
			if (punkte.Count == 1)
				punkte.Add(punkte[0]);
			var eltern = leinwand.Parent as View;
			var effekt = eltern?.Effects.OfType<TouchTracking.TouchEffect>().FirstOrDefault();
			long id = Environment.TickCount64;
			bool weiter = true;
			for (int i = 0; i < punkte.Count; i++)
			{
				bool erster = i == 0, letzter = i == punkte.Count - 1;
				var p = punkte[i];
				if (weiter)
				{
					var art = erster ? SKTouchAction.Pressed : letzter ? SKTouchAction.Released : SKTouchAction.Moved;
					bool behandelt = leinwand.SendTouch(id, art, p, !letzter);
					if (erster && !behandelt)
						weiter = false;
				}
				if (effekt != null)
				{
					var art = erster ? TouchTracking.TouchActionType.Pressed : letzter ? TouchTracking.TouchActionType.Released : TouchTracking.TouchActionType.Moved;
					var ort = new Point(leinwand.X + p.X / Plattform.Dichte, leinwand.Y + p.Y / Plattform.Dichte);
					effekt.OnTouchAction(eltern, new TouchTracking.TouchActionEventArgs(id, art, ort, !letzter));
				}
				Abarbeiten();
			}
		}
		#endregion
	}
}
