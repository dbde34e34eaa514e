// Stand-in for the Xamarin.Forms Android renderers: makes the elements of a shown page "native"
// (IsPlatformEnabled, layout on a phone screen, a MapControl for the map view) and draws the page
// as text, one numbered line per element the user can see or touch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace FormsHost
{
	/// <summary>One numbered line of the printed page.</summary>
	public class Eintrag
	{
		public int Nummer { get; internal set; }

		/// <summary>label, button, imagebutton, entry, editor, search, switch, checkbox, slider,
		/// picker, date, time, tap, swipe, row, menu, webview, canvas, map, pin.</summary>
		public string Art { get; internal set; }

		/// <summary>The printed line without the number.</summary>
		public string Text { get; internal set; }

		/// <summary>The element (for a row its cell, for a pin the map view).</summary>
		public Element Element { get; internal set; }

		/// <summary>x:Name (field name) of the element, if found.</summary>
		public string Name { get; internal set; }

		internal ListView Liste;
		internal int Gruppe = -1;
		internal int Index;
		internal object Ziel;

		public override string ToString() => $"{Nummer,3} {Text}";
	}

	public static class Anzeige
	{
		static readonly Assembly Forms = typeof(View).Assembly;

		#region Vorbereiten (Renderer)
		/// <summary>
		/// What the renderers do for a page that is put on screen: every element becomes platform
		/// enabled, map views get their native MapControl, and the page is laid out on the screen.
		/// </summary>
		public static void Vorbereiten(Page wurzel)
		{
			if (wurzel == null)
				return;
			Aktivieren(wurzel);
			// The page is laid out only once, against the fixed Plattform.Bildschirm size, with no
			// later pass unless Vorbereiten runs again; on a device the renderers lay the page out
			// again whenever the native view's size changes.
			wurzel.Layout(new Rectangle(0, 0, Plattform.Bildschirm.Width, Plattform.Bildschirm.Height));
			Neuanordnen(wurzel);
			Malen(wurzel);
		}

		static readonly ConditionalWeakTable<SKCanvasView, object> gemalt = new ConditionalWeakTable<SKCanvasView, object>();

		/// <summary>A canvas is painted when it is first shown and whenever its size changes.</summary>
		static void Malen(Element element)
		{
			if (element is VisualElement ve && !ve.IsVisible)
				return;
			if (element is SKCanvasView leinwand && leinwand.Width > 0 && leinwand.Height > 0)
			{
				var groesse = new Size(leinwand.Width, leinwand.Height);
				// The canvas is invalidated only on first show or when its size differs from the
				// last size stored in gemalt, and exceptions are collected in the loop's Fehler
				// list; on a device, Android also redraws the view whenever the system asks it to.
				if (!gemalt.TryGetValue(leinwand, out var alt) || !alt.Equals(groesse))
				{
					gemalt.AddOrUpdate(leinwand, groesse);
					try
					{
						leinwand.InvalidateSurface();
					}
					catch (Exception ex)
					{
						var schleife = Plattform.Aktuell?.Schleife;
						schleife?.Fehler.Add(ex);
						schleife?.FehlerGemeldet?.Invoke(ex);
					}
				}
			}
			foreach (var kind in Kinder(element))
				Malen(kind);
		}

		static void Aktivieren(Element element)
		{
			if (element is VisualElement ve && !ve.IsPlatformEnabled)
				ve.IsPlatformEnabled = true;
			if (element is ZENLEVIA.MapsUIView karte)
				Karte.Verbinden(karte);
			foreach (var kind in Kinder(element))
				Aktivieren(kind);
		}

		static void Neuanordnen(Element element)
		{
			if (element is VisualElement ve && !ve.IsVisible)
				return;
			if (element is Page seite)
				seite.ForceLayout();
			else if (element is Layout layout)
				layout.ForceLayout();
			foreach (var kind in Kinder(element))
				Neuanordnen(kind);
		}

		static IEnumerable<Element> Kinder(Element element)
		{
			// ListView contents are not walked, so their cells are neither enabled nor laid out
			// here; on Android the ListView renderer builds native views for the rows that are on
			// screen.
			if (element is ListView)
				return Enumerable.Empty<Element>();
			return ((IElementController)element).LogicalChildren.ToList();
		}
		#endregion

		#region Drucken
		/// <summary>Draws the page as text; fills eintraege with the numbered lines.</summary>
		public static string Drucken(Page seite, IList<Page> kette, List<Eintrag> eintraege)
		{
			var sb = new StringBuilder();
			var namen = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
			string titel = seite.Title;
			sb.Append("== ").Append(seite.GetType().Name);
			if (!string.IsNullOrEmpty(titel))
				sb.Append(" \"").Append(Einzeilig(titel)).Append('"');
			if (kette != null && kette.Count > 1)
				sb.Append("   [").Append(string.Join(" > ", kette.Select(p => p.GetType().Name))).Append(']');
			sb.AppendLine(" ==");

			var d = new Drucker(sb, eintraege, namen);
			d.NamenSammeln(seite);
			d.Besuchen(seite, 0);
			return sb.ToString();
		}

		class Drucker
		{
			readonly StringBuilder sb;
			readonly List<Eintrag> eintraege;
			readonly Dictionary<object, string> namen;

			public Drucker(StringBuilder sb, List<Eintrag> eintraege, Dictionary<object, string> namen)
			{
				this.sb = sb;
				this.eintraege = eintraege;
				this.namen = namen;
			}

			/// <summary>x:Name and code-made fields of pages and own controls name their elements.</summary>
			public void NamenSammeln(object wurzel)
			{
				for (var typ = wurzel.GetType(); typ != null && typ.Assembly != Forms; typ = typ.BaseType)
				{
					foreach (var feld in typ.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!typeof(Element).IsAssignableFrom(feld.FieldType) && !typeof(GestureRecognizer).IsAssignableFrom(feld.FieldType))
							continue;
						var wert = feld.GetValue(wurzel);
						if (wert != null && wert != wurzel && !namen.ContainsKey(wert))
							namen[wert] = feld.Name.StartsWith("<") ? null : feld.Name;
					}
				}
			}

			string Name(object element) => element != null && namen.TryGetValue(element, out var n) ? n : null;

			public Eintrag Zeile(string art, string text, object element, int tiefe, Action<Eintrag> fuellen = null)
			{
				var e = new Eintrag { Nummer = eintraege.Count + 1, Art = art, Text = text, Element = element as Element, Name = Name(element), Ziel = element };
				fuellen?.Invoke(e);
				eintraege.Add(e);
				sb.Append(e.Nummer.ToString().PadLeft(3)).Append(' ').Append(new string(' ', tiefe * 2)).AppendLine(text);
				return e;
			}

			void Hinweis(string text, int tiefe) =>
				sb.Append("    ").Append(new string(' ', tiefe * 2)).AppendLine(text);

			string NamePraefix(object element)
			{
				string n = Name(element);
				return n != null ? n + " " : "";
			}

			public void Besuchen(Element element, int tiefe, bool inZeile = false)
			{
				if (element is VisualElement ve && !ve.IsVisible)
					return;
				if (element.GetType().Assembly != Forms && !(element is Page))
					NamenSammeln(element);

				var view = element as View;
				bool tippbar = view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
				bool wischbar = view != null && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any();
				string marken = (tippbar ? " [tap]" : "") + (wischbar ? " [swipe]" : "") + (view != null && !view.IsEnabled ? " (disabled)" : "");

				switch (element)
				{
					case Label label:
						string text = Plattform.LabelText(label);
						if (inZeile && !tippbar)
							return;
						if (text.Length > 0 || tippbar)
							Zeile("label", $"{NamePraefix(label)}\"{Einzeilig(text)}\"{marken}", label, tiefe);
						return;
					case Button button:
						Zeile("button", $"button {NamePraefix(button)}\"{Einzeilig(button.Text)}\"{marken}", button, tiefe);
						return;
					case ImageButton bildknopf:
						Zeile("imagebutton", $"imagebutton {NamePraefix(bildknopf)}{Bildname(bildknopf.Source)}{marken}", bildknopf, tiefe);
						return;
					case Entry entry:
						Zeile("entry", $"entry {NamePraefix(entry)}= \"{Verdeckt(entry.Text, entry.IsPassword)}\"" + Platzhalter(entry.Placeholder) + (entry.IsPassword ? " (password)" : "") + (entry.IsReadOnly ? " (read-only)" : "") + marken, entry, tiefe);
						return;
					case Editor editor:
						Zeile("editor", $"editor {NamePraefix(editor)}= \"{Einzeilig(editor.Text)}\"" + Platzhalter(editor.Placeholder) + (editor.IsReadOnly ? " (read-only)" : "") + marken, editor, tiefe);
						return;
					case SearchBar suche:
						Zeile("search", $"search {NamePraefix(suche)}= \"{Einzeilig(suche.Text)}\"" + Platzhalter(suche.Placeholder) + marken, suche, tiefe);
						return;
					case Switch schalter:
						Zeile("switch", $"switch {NamePraefix(schalter)}[{(schalter.IsToggled ? "on" : "off")}]{marken}", schalter, tiefe);
						return;
					case CheckBox kasten:
						Zeile("checkbox", $"checkbox {NamePraefix(kasten)}[{(kasten.IsChecked ? "x" : " ")}]{marken}", kasten, tiefe);
						return;
					case Slider regler:
						Zeile("slider", $"slider {NamePraefix(regler)}= {Zahl(regler.Value)} ({Zahl(regler.Minimum)}..{Zahl(regler.Maximum)}){marken}", regler, tiefe);
						return;
					case Picker auswahl:
						var punkte = auswahl.Items.Select((p, i) => $"{i + 1}:{p}");
						string gewaehlt = auswahl.SelectedIndex >= 0 && auswahl.SelectedIndex < auswahl.Items.Count ? auswahl.Items[auswahl.SelectedIndex] : "";
						Zeile("picker", $"picker {NamePraefix(auswahl)}= \"{gewaehlt}\"" + (string.IsNullOrEmpty(auswahl.Title) ? "" : $" ({auswahl.Title})") + $" {{{string.Join(" | ", punkte)}}}{marken}", auswahl, tiefe);
						return;
					case DatePicker datum:
						Zeile("date", $"date {NamePraefix(datum)}= {datum.Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}{marken}", datum, tiefe);
						return;
					case TimePicker zeit:
						Zeile("time", $"time {NamePraefix(zeit)}= {zeit.Time:hh\\:mm}{marken}", zeit, tiefe);
						return;
					case ActivityIndicator aktivitaet:
						if (aktivitaet.IsRunning)
							Hinweis("(busy indicator running)", tiefe);
						return;
					case WebView web:
						Zeile("webview", $"webview {NamePraefix(web)}".TrimEnd(), web, tiefe);
						if (web.Source is HtmlWebViewSource html)
							foreach (var z in HtmlText(html.Html))
								Hinweis("| " + z, tiefe + 1);
						return;
					case SKCanvasView leinwand:
						Zeile("canvas", $"canvas {NamePraefix(leinwand)}{Zahl(leinwand.Width)}x{Zahl(leinwand.Height)} dp = {Pixel(leinwand.Width)}x{Pixel(leinwand.Height)} px{marken}", leinwand, tiefe);
						return;
					case ZENLEVIA.MapsUIView karte:
						Zeile("map", $"map {NamePraefix(karte)}".TrimEnd(), karte, tiefe);
						foreach (var (beschriftung, ziel) in Karte.Pins(karte))
							Zeile("pin", $"pin \"{Einzeilig(beschriftung)}\"", karte, tiefe + 1, e => e.Ziel = ziel);
						return;
					case ListView liste:
						Liste(liste, tiefe);
						return;
					case Image bild:
						if (tippbar || wischbar)
							Zeile(tippbar ? "tap" : "swipe", $"image {NamePraefix(bild)}{Bildname(bild.Source)}{marken}", bild, tiefe);
						return;
				}

				if (view != null && (tippbar || wischbar))
				{
					string inhalt = string.Join(" | ", Texte(view).Take(4));
					Zeile(tippbar ? "tap" : "swipe", $"{view.GetType().Name} {NamePraefix(view)}\"{Einzeilig(inhalt)}\"{marken}", view, tiefe);
					tiefe++;
				}
				foreach (var kind in ((IElementController)element).LogicalChildren.ToList())
					Besuchen(kind, tiefe, inZeile);
			}

			void Liste(ListView liste, int tiefe)
			{
				var vorlagen = liste.TemplatedItems;
				if (liste.IsGroupingEnabled)
				{
					for (int g = 0; g < vorlagen.Count; g++)
					{
						var gruppe = ((ITemplatedItemsList<Cell>)vorlagen).GetGroup(g);
						var kopfzelle = vorlagen[g];
						string gruppenText = string.Join(" | ", ZellenTexte(kopfzelle));
						Hinweis("# " + (gruppenText.Length > 0 ? gruppenText : gruppe.Name ?? ""), tiefe);
						for (int i = 0; i < gruppe.Count; i++)
							Zeilenzelle(liste, g, i, gruppe[i], tiefe);
					}
				}
				else
				{
					for (int i = 0; i < vorlagen.Count; i++)
						Zeilenzelle(liste, -1, i, vorlagen[i], tiefe);
				}
			}

			void Zeilenzelle(ListView liste, int gruppe, int index, Cell zelle, int tiefe)
			{
				if (zelle == null)
					return;
				if (zelle is ViewCell vc && vc.View != null && !vc.View.IsVisible)
					return;
				string inhalt = string.Join(" | ", ZellenTexte(zelle));
				Zeile("row", $"row {NamePraefix(liste)}\"{Einzeilig(inhalt)}\"" + (liste.SelectedItem != null && Equals(liste.SelectedItem, zelle.BindingContext) ? " (selected)" : ""), zelle, tiefe,
					e => { e.Liste = liste; e.Gruppe = gruppe; e.Index = index; });
				foreach (var menue in zelle.ContextActions)
					Zeile("menu", $"menu \"{menue.Text}\"", menue, tiefe + 1);
				if (zelle is ViewCell viewCell && viewCell.View != null)
					Besuchen(viewCell.View, tiefe + 1, inZeile: true);
			}
		}

		/// <summary>The app's lists all use ViewCells.</summary>
		static IEnumerable<string> ZellenTexte(Cell zelle) =>
			zelle is ViewCell vc && vc.View != null ? Texte(vc.View) : Enumerable.Empty<string>();

		/// <summary>Texts of the visible labels (and inputs) inside an element.</summary>
		internal static IEnumerable<string> Texte(Element element)
		{
			if (element is VisualElement ve && !ve.IsVisible)
				yield break;
			switch (element)
			{
				case Label l:
					string t = Plattform.LabelText(l);
					if (t.Length > 0)
						yield return t;
					yield break;
				case Button b:
					if (!string.IsNullOrEmpty(b.Text))
						yield return b.Text;
					yield break;
				case Entry en:
					if (!string.IsNullOrEmpty(en.Text))
						yield return en.Text;
					yield break;
				case ListView _:
					yield break;
			}
			foreach (var kind in ((IElementController)element).LogicalChildren.ToList())
				foreach (var s in Texte(kind))
					yield return s;
		}

		static string Zahl(double wert) => double.IsNaN(wert) ? "?" : wert.ToString("0.##", CultureInfo.InvariantCulture);

		static int Pixel(double dp) => dp > 0 ? (int)Math.Round(dp * Plattform.Dichte) : 0;

		static string Platzhalter(string text) => string.IsNullOrEmpty(text) ? "" : $" (placeholder \"{Einzeilig(text)}\")";

		static string Verdeckt(string text, bool passwort) => passwort ? new string('*', (text ?? "").Length) : Einzeilig(text);

		internal static string Einzeilig(string text) => (text ?? "").Replace("\r\n", "\n").Replace("\n", "\\n");

		static IEnumerable<string> HtmlText(string html)
		{
			string text = Regex.Replace(html ?? "", @"<\s*br\s*/?\s*>|</\s*(p|div|h\d|li|tr)\s*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", "");
			text = System.Net.WebUtility.HtmlDecode(text);
			return text.Split('\n').Select(z => Regex.Replace(z, @"\s+", " ").Trim()).Where(z => z.Length > 0);
		}

		/// <summary>The name of an image: the embedded resource (the app's images are resources or streams).</summary>
		public static string Bildname(ImageSource quelle)
		{
			switch (quelle)
			{
				case null:
					return "(no image)";
				case StreamImageSource strom:
					return Ressourcenname(strom.Stream, 0) ?? "(image from stream)";
				default:
					return quelle.GetType().Name;
			}
		}

		/// <summary>ImageSource.FromResource keeps the resource name in its stream lambda's closure.</summary>
		static string Ressourcenname(Delegate d, int tiefe)
		{
			if (d?.Target == null || tiefe > 3)
				return null;
			foreach (var feld in d.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var wert = feld.GetValue(d.Target);
				if (wert is string s && feld.Name.Contains("resource"))
					return s;
				if (wert is Delegate inner)
				{
					string n = Ressourcenname(inner, tiefe + 1);
					if (n != null)
						return n;
				}
			}
			return null;
		}
		#endregion
	}
}
