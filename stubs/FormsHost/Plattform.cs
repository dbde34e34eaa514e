// Stand-in for the Android head (MainActivity + Forms.Init of Xamarin.Forms.Platform.Android): the
// platform services Xamarin.Forms needs (RuntimePlatform "Android", phone idiom, main-thread
// dispatch onto the host's loop, timers, named font sizes, native sizes of controls), the system
// resources, the store of Application.Properties and the app's PlatformSpecificInterface, all
// kept in one data folder. What the app never asks for (opening a URI, web images, isolated
// storage) is not supported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
	/// <summary>Platform part of the host: Init once per data folder, before new App().</summary>
	public class Plattform : IPlatformServices
	{
		/// <summary>Screen size in device-independent units (a 6" Android phone).</summary>
		public static Size Bildschirm { get; } = new Size(411, 823);

		/// <summary>Pixels per device-independent unit (the display of the Xamarin.Essentials stand-in).</summary>
		public static double Dichte => Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

		public static Plattform Aktuell { get; private set; }

		/// <summary>The folder that holds the app's data (properties, device id, database).</summary>
		public static string DatenOrdner { get; private set; }

		/// <summary>The loop that stands for the main thread.</summary>
		public Schleife Schleife { get; internal set; }

		/// <summary>Set when the app asked to quit (Application.Quit).</summary>
		public bool BeendenAngefordert { get; internal set; }

		static bool dienstRegistriert;

		/// <summary>
		/// Sets up Xamarin.Forms as the Android head does before the app is built: platform
		/// services, idiom, device info, system resources, the properties store and the device
		/// interface, all in dataDir (made if missing). ZENLEVIA_DATA names dataDir for the app's
		/// database. Call again with another folder for a fresh device.
		/// </summary>
		public static Plattform Init(string dataDir, Schleife schleife)
		{
			dataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(dataDir);
			DatenOrdner = dataDir;
			Environment.SetEnvironmentVariable("ZENLEVIA_DATA", dataDir);

			var plattform = new Plattform { Schleife = schleife };
			Aktuell = plattform;
			Device.PlatformServices = plattform;
			Device.Info = new Geraeteinfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlowDirection(FlowDirection.LeftToRight);
			Ticker.SetDefault(new Taktgeber());

			if (!dienstRegistriert)
			{
				DependencyService.Register<ISystemResourcesProvider, Systemressourcen>();
				DependencyService.Register<IDeserializer, Eigenschaftenspeicher>();
				DependencyService.Register<ZENLEVIA.PlatformSpecificInterface, Geraet>();
				dienstRegistriert = true;
			}
			AppDiensteZuruecksetzen();
			return plattform;
		}

		/// <summary>
		/// Drops the instances DependencyService made of the app's own services (like its database
		/// access), so a new data folder is used by them too.
		/// </summary>
		static void AppDiensteZuruecksetzen()
		{
			var feld = typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.NonPublic | BindingFlags.Static);
			if (!(feld?.GetValue(null) is System.Collections.IDictionary eintraege))
				return;
			foreach (var daten in eintraege.Values.Cast<object>().Where(d => d != null))
				daten.GetType().GetProperty("GlobalInstance")?.SetValue(daten, null);
		}

		#region IPlatformServices
		public bool IsInvokeRequired => !Schleife.IstEigenerThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Schleife.Post(action);

		public Ticker CreateTicker() => new Taktgeber();

		public Assembly[] GetAssemblies()
		{
			// The app's assembly is loaded first, so its [assembly: Dependency] entries are found.
			var app = typeof(ZENLEVIA.App).Assembly;
			return new[] { app }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != app && !a.IsDynamic)).ToArray();
		}

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		/// <summary>Android's sizes in device-independent units.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Title: return 24;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

		public void OpenUriAction(Uri uri) => throw new NotSupportedException();

		public void StartTimer(TimeSpan interval, Func<bool> callback) => Schleife.StartTimer(interval, callback);

		public void QuitApplication() => BeendenAngefordert = true;

		/// <summary>
		/// What the native controls would measure, estimated from text length and font size
		/// (average glyph width 0.55 em, line height 1.2 em) and Android's control heights.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			Size groesse;
			switch (view)
			{
				case Label label:
					groesse = TextGroesse(LabelText(label), Schrift(label.FontSize), widthConstraint,
						label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap, label.MaxLines);
					groesse = new Size(groesse.Width + label.Padding.HorizontalThickness, groesse.Height + label.Padding.VerticalThickness);
					break;
				case Button button:
					var t = TextGroesse(button.Text ?? "", Schrift(button.FontSize), double.PositiveInfinity, false, 1);
					groesse = new Size(Math.Max(88, t.Width + 32 + (button.ImageSource != null ? 32 : 0)), 48);
					break;
				case Editor editor:
					var e = TextGroesse(string.IsNullOrEmpty(editor.Text) ? editor.Placeholder ?? "" : editor.Text, Schrift(editor.FontSize), Breite(widthConstraint, 200) - 16, true, -1);
					groesse = new Size(Breite(widthConstraint, 200), Math.Max(45, e.Height + 20));
					break;
				case Entry entry:
					groesse = new Size(Eingabebreite(entry.Text, entry.Placeholder, entry.FontSize, widthConstraint), 45);
					break;
				case SearchBar suche:
					groesse = new Size(Breite(widthConstraint, 200), 48);
					break;
				case Picker picker:
					groesse = new Size(Eingabebreite(picker.SelectedItem?.ToString() ?? picker.Title, null, picker.FontSize, widthConstraint), 45);
					break;
				case DatePicker datum:
					groesse = new Size(Eingabebreite(datum.Date.ToString(datum.Format ?? "d"), null, datum.FontSize, widthConstraint), 45);
					break;
				case TimePicker zeit:
					groesse = new Size(Eingabebreite(DateTime.Today.Add(zeit.Time).ToString(zeit.Format ?? "t"), null, zeit.FontSize, widthConstraint), 45);
					break;
				case Switch _:
					groesse = new Size(52, 48);
					break;
				case CheckBox _:
				case ActivityIndicator _:
				case ImageButton _:
					groesse = new Size(48, 48);
					break;
				case Slider _:
					groesse = new Size(Breite(widthConstraint, 200), 40);
					break;
				case Image _:
					groesse = new Size(40, 40);
					break;
				case WebView _:
					groesse = new Size(Breite(widthConstraint, Bildschirm.Width), Breite(heightConstraint, 400));
					break;
				default:
					groesse = new Size(Breite(widthConstraint, 100), Breite(heightConstraint, 100));
					break;
			}
			return new SizeRequest(groesse, new Size(Math.Min(groesse.Width, 20), Math.Min(groesse.Height, 20)));
		}
		#endregion

		#region Textmaße
		internal static string LabelText(Label label)
		{
			if (label.FormattedText != null)
				return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
			return label.Text ?? "";
		}

		static double Schrift(double groesse) => groesse > 0 ? groesse : 14;

		static double Breite(double vorgabe, double sonst) => double.IsInfinity(vorgabe) || double.IsNaN(vorgabe) ? sonst : vorgabe;

		static double Eingabebreite(string text, string platzhalter, double schrift, double vorgabe)
		{
			string laengster = (text ?? "").Length >= (platzhalter ?? "").Length ? text ?? "" : platzhalter;
			double breite = Math.Max(60, TextGroesse(laengster, Schrift(schrift), double.PositiveInfinity, false, 1).Width + 24);
			return double.IsInfinity(vorgabe) ? breite : Math.Min(breite, vorgabe);
		}

		static Size TextGroesse(string text, double schrift, double breiteMax, bool umbrechen, int maxZeilen)
		{
			double zeichen = schrift * 0.55;
			double zeilenhoehe = Math.Ceiling(schrift * 1.2);
			double breite = 0;
			int zeilen = 0;
			foreach (var absatz in (text ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				double b = absatz.Length * zeichen;
				if (umbrechen && !double.IsInfinity(breiteMax) && breiteMax > zeichen && b > breiteMax)
				{
					zeilen += (int)Math.Ceiling(b / breiteMax);
					b = breiteMax;
				}
				else
				{
					zeilen++;
				}
				breite = Math.Max(breite, b);
			}
			if (maxZeilen > 0)
				zeilen = Math.Min(zeilen, maxZeilen);
			if (!double.IsInfinity(breiteMax) && breite > breiteMax)
				breite = breiteMax;
			return new Size(Math.Ceiling(breite), zeilen * zeilenhoehe);
		}
		#endregion
	}

	/// <summary>Screen of the phone the host stands in for.</summary>
	class Geraeteinfo : DeviceInfo
	{
		public Geraeteinfo()
		{
			CurrentOrientation = DeviceOrientation.Portrait;
		}

		public override Size PixelScreenSize => new Size(Plattform.Bildschirm.Width * Plattform.Dichte, Plattform.Bildschirm.Height * Plattform.Dichte);

		public override Size ScaledScreenSize => Plattform.Bildschirm;

		public override double ScalingFactor => Plattform.Dichte;
	}

	/// <summary>
	/// Animation ticker of a device whose animations are switched off (Android's animator duration
	/// scale 0): Xamarin.Forms then finishes every animation at once.
	/// </summary>
	class Taktgeber : Ticker
	{
		bool laeuft;

		public override bool SystemEnabled => false;

		protected override void EnableTimer()
		{
			if (laeuft)
				return;
			laeuft = true;
			Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
			{
				if (laeuft)
					SendSignals();
				return laeuft;
			});
		}

		protected override void DisableTimer() => laeuft = false;
	}

	/// <summary>The platform's system styles (Device.Styles keys): the app uses none of them.</summary>
	public class Systemressourcen : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>
	/// Keeps Application.Properties in the data folder, serialized as Xamarin.Forms does on Android
	/// (DataContractSerializer of the dictionary).
	/// </summary>
	public class Eigenschaftenspeicher : IDeserializer
	{
		const string Datei = "PropertyStore.forms";

		static string Pfad => Path.Combine(Plattform.DatenOrdner, Datei);

		static DataContractSerializer Serializer() => new DataContractSerializer(typeof(Dictionary<string, object>));

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> werte = null;
			if (File.Exists(Pfad) && new FileInfo(Pfad).Length > 0)
			{
				try
				{
					using (var datei = File.OpenRead(Pfad))
						werte = (IDictionary<string, object>)Serializer().ReadObject(datei);
				}
				catch (SerializationException)
				{
					werte = null;
				}
			}
			return Task.FromResult(werte);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			var kopie = new Dictionary<string, object>(properties);
			string neu = Pfad + ".tmp";
			using (var datei = File.Create(neu))
				Serializer().WriteObject(datei, kopie);
			File.Move(neu, Pfad, true);
			return Task.CompletedTask;
		}
	}

	/// <summary>The app's device interface: a device id kept in the data folder; a real device.</summary>
	public class Geraet : ZENLEVIA.PlatformSpecificInterface
	{
		public string GetDeviceId()
		{
			string datei = Path.Combine(Plattform.DatenOrdner, "device-id");
			if (File.Exists(datei))
			{
				string id = File.ReadAllText(datei).Trim();
				if (id.Length > 0)
					return id;
			}
			string neu = Guid.NewGuid().ToString("N");
			File.WriteAllText(datei, neu);
			return neu;
		}

		public bool CheckIfSimulator() => false;
	}
}
