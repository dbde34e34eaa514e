// Stand-in for the Android head (ZENLEVIA.Droid, not buildable here): starts ZENLEVIA on a
// headless phone and draws each page as text. Commands, one per line on stdin:
//   N              tap/click/select element N (button, tappable image/label/frame, list row,
//                  context menu; toggles a switch/checkbox; search on a search bar; a canvas is
//                  tapped in its middle, a map pin where it is drawn)
//   N = text       type into an entry/editor/search bar (entries then get Completed), pick a
//                  picker item (text or 1-based number), set a switch/checkbox (on|off), a slider,
//                  a date (dd.MM.yyyy) or a time (HH:mm)
//   N x y [x y ..] touch canvas N: press at the first point, move, release at the last
//                  (canvas pixels, as in its PNG)
//                  on a map: a tap x y pixels right of/below its middle
//   png N FILE     save canvas N as PNG
//   swipe N DIR    swipe element N left|right|up|down
//   back           the Android back key (also closes an open dialog)
//   camera FILE    the camera/gallery hands out this picture next
//   scan FILE      the shown scanner sees this picture
//   gps LAT LON    the device position (gps off: none)
//   net on|off     network access
//   push TEXT      a push notification arrives (OneSignal)
//   wait S         let S seconds pass (timers run)
//   show           print the page again
//   quit           the app goes to sleep (settings are saved) and the host ends
// While a dialog is open, the next line answers it (its number or a button's text; for a prompt
// the text to enter). Options: --data DIR (the device's storage; default ~/.zenlevia).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace FormsHost
{
	static class Program
	{
		static int Main(string[] args)
		{
			string daten = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					daten = args[++i];
				else
				{
					Console.Error.WriteLine("usage: FormsHost [--data DIR]");
					return 2;
				}
			}
			if (daten == null)
			{
				string heim = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				daten = Path.Combine(string.IsNullOrEmpty(heim) ? Directory.GetCurrentDirectory() : heim, ".zenlevia");
			}

			Console.InputEncoding = new UTF8Encoding(false);
			Console.OutputEncoding = new UTF8Encoding(false);
			bool echo = Console.IsInputRedirected;

			using (var host = new Host(daten))
			{
				Console.Write(host.Start());

				var zeilen = new BlockingCollection<string>();
				var leser = new Thread(() =>
				{
					string zeile;
					while ((zeile = Console.ReadLine()) != null)
					{
						zeilen.Add(zeile);
						host.Schleife.Post(() => { });
					}
					zeilen.CompleteAdding();
					host.Schleife.Post(() => { });
				}) { IsBackground = true };
				leser.Start();

				while (!host.Beendet && !host.Plattform.BeendenAngefordert)
				{
					if (zeilen.TryTake(out string befehl))
					{
						if (echo)
							Console.WriteLine("> " + befehl);
						Console.Write(host.Execute(befehl));
					}
					else if (zeilen.IsCompleted)
						break;
					else
					{
						host.Schleife.RunOne(TimeSpan.FromMilliseconds(200));
						if (host.NeuerDialog)
							Console.Write(host.Drucken());
					}
				}
			}
			return 0;
		}
	}
}
