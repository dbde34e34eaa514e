using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using Xamarin.Essentials;

namespace ZENLEVIA
{
    public class clFunktionen
	{
		#region -- Funktionen Konvertierung von Wert als Währung mit Nachkommastellen --

		public static string StringToWaehrung(string wert, int nachkomma)
		{
			double d = StringToDouble(wert);
			if (nachkomma < 0)
			{
				throw new ArgumentException("Decimal places cannot be negative.");
			}
			// The pattern always has a point. Zero places gives "0." and nothing after it. The
			// text is parsed with the current culture, but the euro sign is fixed.
			string formatString = "0." + new string('0', nachkomma);
			string result = d.ToString(formatString) + " €";
			return result;
		}

		#endregion


		#region -- Funktionen Rundung --

		/// <summary>
		/// Liefert gerundeten Wert mit der angegebenen Anzahl Dezimalstellen.
		/// </summary>
		/// <param name="d">Der zu rundende Wert.</param>
		/// <param name="Dezimalanzahl">Die Anzahl Dezimalstellen auf die gerundet werden soll.</param>
                public static double Runden(double d, int Dezimalanzahl)
		{
			// NaN and infinity would make Convert.ToDecimal throw, so they map to 0. Zero returns
			// early because it needs no rounding.
			if (Double.IsNaN(d)) return 0;
			if (d == 0) return 0;
			if (Double.IsInfinity(d)) return 0;
			decimal my_d = System.Convert.ToDecimal(d);
			decimal my_sign = decimal.One;

			// The sign is taken off first so that Floor(x + 0.5) rounds halves away from zero on
			// both sides. For example, -2.345 at 2 places gives 234.5 + 0.5 = 235, which becomes
			// -2.35.
			if (my_d < decimal.Zero)
			{
				my_d *= decimal.MinusOne;
				my_sign = decimal.MinusOne;
			}
			// A very negative Dezimalanzahl makes Math.Pow so small that it converts to decimal
			// zero. That case returns the input unchanged instead of dividing by zero.
			decimal Factor = System.Convert.ToDecimal(Math.Pow(10, Dezimalanzahl));
			if (Factor == decimal.Zero) return d;
			// The maths is done in decimal so that the factor scaling does not add binary error.
			// For example, 1.005 * 100 stays exactly 100.5 and rounds to 1.01.
			double my_rnd = System.Convert.ToDouble(Math.Floor((my_d * Factor) + 0.5M) / (Factor));
			if (my_sign < decimal.Zero) my_rnd = my_rnd * -1;
			return my_rnd;
		}
                public static double Runden(string Text, int Dezimalanzahl)
                {
                       return Runden(StringToDouble(Text), Dezimalanzahl);
                }
		#endregion


		#region -- Funktionen (Object) Konvertierung --

		/// <summary>
		/// Konvertiert ein Objekt in int32. Keine Exception!
		/// </summary>
		public static int ToInt32(object o)
		{
			// Null, DBNull and values whose text is empty all give 0 without calling Convert. Any
			// conversion error is logged and also gives 0.
			if (o == null) return 0;
			if (o == DBNull.Value) return 0;
			if (o.ToString() == string.Empty) return 0;
			try
			{
				return System.Convert.ToInt32(o);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("ToInt32 " + ex.Message);
			}
			return 0;
		}
		public static int StringToInt32(string o)
		{
			return ToInt32(o);
		}

		/// <summary>
		/// Konvertiert ein Objekt in int64. Keine Exception!
		/// </summary>
		public static long ToInt64(object o)
		{
			if (o == null) return 0;
			if (o == DBNull.Value) return 0;
			if (o.ToString() == string.Empty) return 0;
			try
			{
				return System.Convert.ToInt64(o);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("ToInt64 " + ex.Message);
			}
			return 0;
		}
		public static long StringToInt64(string o)
		{
			return ToInt64(o);
		}

		/// <summary>
		/// Konvertiert ein Objekt in double. Keine Exception!
		/// </summary>
		public static double ToDouble(object o)
		{
			if (o == null) return 0;
			if (o == DBNull.Value) return 0;
			if (o.ToString() == string.Empty) return 0;
			try
			{
				return System.Convert.ToDouble(o);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("ToDouble " + ex.Message);
			}
			return 0;
		}
		public static double StringToDouble(string o)
		{
			return ToDouble(o);
		}

		public static float StringToSingle(string s)
		{
			return StringToSingle(s, ',');
		}
		public static float StringToSingle(string s, char Dezimaltrennzeichen)
		{
			float rueck = 0;
			if (string.IsNullOrEmpty(s)) return rueck;
			// A custom separator is turned into ','. float.TryParse then uses the current culture,
			// so ',' only counts as the decimal separator where the culture says so.
			if (Dezimaltrennzeichen != ',') s = s.Replace(Dezimaltrennzeichen, ',');
			//Destination Type= Single
			if (!float.TryParse(s, out rueck)) rueck = 0;
			return rueck;
		}
		public static string StringToZahlenString(string s)
		{
			if (string.IsNullOrEmpty(s)) return string.Empty;
			// This is a fast path. A string made only of digits is returned as it is, without
			// being rebuilt.
			bool reine = true;
			foreach (char c in s)
			{
				if (!Ziffern0bis9.Contains(c.ToString()))
				{
					reine = false;
					break;
				}
			}
			if (reine) return s;
			string rueck = string.Empty;
			for (int i = 0; i < s.Length; i++)
			{
				switch (s[i])
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						rueck = rueck + s[i].ToString();
						break;
				}
			}
			return rueck;
		}

		/// <summary>
		/// Konvertiert einen einen String in ein Color-Objekt
		/// </summary>
		public static Color StringToColor(string s)
		{
			Color mycolor = Color.Empty;
			if (string.IsNullOrEmpty(s)) return mycolor;
			// Eight characters are read as AARRGGBB. The alpha pair at index 0-1 is skipped, so
			// the colour is always opaque. Any other text is looked up as a colour name.
			if (s.Length == 8)
			{
				//muster sind meist wie folgt AARRGGBB
				if (int.TryParse(s.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out int R)
					&& int.TryParse(s.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out int G)
					&& int.TryParse(s.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out int B))
					mycolor = Color.FromArgb(R, G, B);
			}
			if (mycolor.IsEmpty) mycolor = Color.FromName(s);
			return mycolor;
		}

		/// <summary>
		/// Liefert den linken Teil einer String zurück.
		/// </summary>
		public static string StringLeft(string s, int Laenge)
		{
			if (string.IsNullOrEmpty(s)) return string.Empty;
			if (Laenge <= 0) return string.Empty;
			if (s.Length <= Laenge) return s;
			return s.Substring(0, Laenge);
		}

		/// <summary>
		/// Liefert den rechten Teil als neuen String zurück, ab dem angegebenen Index in der Ursprungs-Zeichenfolge.
		/// </summary>
		public static string StringRightAbIndex(string s, int abIndex)
		{
			if (string.IsNullOrEmpty(s)) return string.Empty;
			if (abIndex < 0) return string.Empty;
			if (s.Length <= abIndex) return string.Empty;
			return s.Substring(abIndex, s.Length - abIndex);
		}

		/// <summary>
		/// Konvertiert ein Objekt in boolean. Keine Exception!
		/// </summary>
		public static bool ToBool(object o)
		{
			bool rueck = false;
			if (o == null) return rueck;
			if (o == DBNull.Value) return rueck;
			if (o.ToString() == string.Empty) return rueck;
			if (o is string)
			{
				// The listed words are matched before Convert.ToBoolean, which only knows "True"
				// and "False". Anything not recognised gives false.
				if (o as string == "0") return false;
				if (o as string == "1") return true;
				if ((o as string).Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
				if ((o as string).Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
				if ((o as string).Equals("nein", StringComparison.OrdinalIgnoreCase)) return false;
				if ((o as string).Equals("ja", StringComparison.OrdinalIgnoreCase)) return true;
				if ((o as string).Equals("no", StringComparison.OrdinalIgnoreCase)) return false;
				if ((o as string).Equals("yes", StringComparison.OrdinalIgnoreCase)) return true;
				if ((o as string).Equals("n", StringComparison.OrdinalIgnoreCase)) return false;
				if ((o as string).Equals("j", StringComparison.OrdinalIgnoreCase)) return true;
				if ((o as string).Equals("y", StringComparison.OrdinalIgnoreCase)) return true;
			}
			try
			{
				rueck = System.Convert.ToBoolean(o);
			}
			catch
			{
				rueck = false;
			}
			return rueck;
		}
		public static bool StringToBool(string o)
		{
			return ToBool(o);
		}

		#endregion

		#region -- Funktionen (DateTime & String) Konvertierung --
		/// <summary>
		/// Konvertiert einen String in einen DateTime (sieht den Datumsstring als dd.MM.yyyy hh:mm:ss)
		/// </summary>
		public static DateTime StringToDateTime(string d)
		{
			if (string.IsNullOrEmpty(d)) return DateTime.MinValue;
			DateTime Rueck = new DateTime();
			try
			{
				// The culture's own parser is tried first. Only if it fails is the text rebuilt as
				// dd.MM.yyyy, and if that also fails the result is MinValue.
				if (!DateTime.TryParse(d, out Rueck))
				{
					d = StringToDateString(d);
					if (!DateTime.TryParse(d, out Rueck)) Rueck = DateTime.MinValue;
				}
			}
			catch
			{
				Rueck = DateTime.MinValue;
			}
			return Rueck;
		}

		public static string StringToDateString(string s)
		{
			if (string.IsNullOrEmpty(s)) return "01.01.0001";
			if (s.Trim() == string.Empty) return "01.01.0001";
			DateTime Jetzt = DateTime.Now;
			if (s.Trim() == string.Empty) return Jetzt.ToShortDateString();
			// Example: "5.3" splits into "05" and "03", which join to "0503". Length 4 then adds
			// the current year, giving "05.03.yyyy".
			s = s.TrimEnd('.');
			//enthält er Sonderzeichen als Trenner
			if (s.IndexOfAny(new char[] { '.', '-', '/', ' ' }) >= 0)
			{
				//Trenner durch einen Punkt ersetzen
				string[] s2 = s.Split(new char[] { '.', '-', '/', ' ' });
				// Each part is padded to two digits, so that after the separators are removed
				// every two characters form a day or a month.
				for (int j = 0; j < s2.Length; j++)
				{
					//Die Null vorne einfügen, falls nur ein Byte enthalten ist
					if (s2[j].Length < 2) s2[j] = "0" + s2[j];
				}
				s = string.Join(".", s2);
				//die doppelten Trenner-Punkte löschen
				while (s.IndexOf('.') != -1)
				{
					s = s.Remove(s.IndexOf('.'), 1);
				}
			}
			//Nochmals überprüfen, ob er immer noch gegen das Längenprinzip verstößt.
			if (s.Length % 2 != 0) s = s.Insert(0, "0");
			//Bei Länge 2 => Monat und Jahr hinzufügen
			if (s.Length == 2)
			{
				s = s + Jetzt.Month.ToString("00");
				s = s + Jetzt.Year.ToString("0000");
			}
			//wenn Länge = 4, dann ist er tag+Monat
			if (s.Length == 4)
			{
				s = s + Jetzt.Year.ToString("0000");
			}
			//Wenn Länge = 6, dann ist es fehlerhaft, aber ich füge ihn einfach ein (ein fehlendes Jahrhundert)
			if (s.Length == 6)
			{
				// Six digits are read as ddMMyy. The current century goes in front of the year, so
				// "050324" becomes "05032024" in this century.
				s = s.Insert(4, Jetzt.Year.ToString("0000").Substring(0, 2));
			}
			//jetzt müsste die länge stimmen
			s = s.Insert(2, ".");
			s = s.Insert(5, ".");
			// Anything after ten characters, such as a time part, is cut off.
			if (s.Length > 10) s = s.Substring(0, 10);
			string[] Zerlegung = s.Split(new char[] { '.' });
			if (Zerlegung.Length == 3)
			{
				//Plausibel prüfen
				try
				{
					if (StringToInt32(Zerlegung[1]) < 1) Zerlegung[1] = "01";
					if (StringToInt32(Zerlegung[1]) > 12) Zerlegung[1] = "12";
					if (StringToInt32(Zerlegung[0]) < 1) Zerlegung[0] = "01";
					// Days above 28 are checked against the real month length. For example,
					// 31.02.2024 becomes 29.02.2024. If the parts do not parse, the string is left
					// as it is.
					if (StringToInt32(Zerlegung[0]) > 28 && StringToInt32(Zerlegung[0]) > DateTime.DaysInMonth(StringToInt32(Zerlegung[2]), StringToInt32(Zerlegung[1])))
						Zerlegung[0] = DateTime.DaysInMonth(StringToInt32(Zerlegung[2]), StringToInt32(Zerlegung[1])).ToString();
					s = string.Join(".", Zerlegung);
				}
				catch
				{
				}
			}
			return s;
		}

		/// <summary>
		/// Liefert einen String von DateTime mit der Kombination aus Datum UND Uhrzeit im Format (dd.MM.yyyy hh:mm:ss).
		/// </summary>
		public static string DateTimeToDateAndTimeString(DateTime Datum)
		{
			return string.Format("{0:d2}.{1:d2}.{2:d4} {3:d2}:{4:d2}:{5:d2}", Datum.Day, Datum.Month, Datum.Year, Datum.Hour, Datum.Minute, Datum.Second);
		}

		/// <summary>
		/// Liefert die Kalenderwoche für angegebenes Datum zurück als Int.
		/// </summary>
		public static int DateTimeToKw(DateTime date)
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			System.Globalization.Calendar calender = culture.Calendar;
			// The week number follows the current culture's week rule and first weekday, not a
			// fixed standard.
			int calendarWeek = calender.GetWeekOfYear(date, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
			//Wenn er eine Woche größer 52 hat, dann wird er sie kulturell anders Anordnen
			if (calendarWeek > 52)
			{
				date = date.AddDays(7);
				if (calender.GetWeekOfYear(date, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek) == 2) calendarWeek = 1;
			}
			// The year adjustments below only change a local value. The method returns only the
			// week number.
			int year = date.Year;
			//Prüfen, ob es sich um den uberlappenden 01.01. handelt (Kalenderwoche 1 stimmt dann nicht mit dem Jahre überein)
			if (calendarWeek == 1 && date.Month == 12) year++;
			if (calendarWeek >= 52 && date.Month == 1) year--;
			string sKw = calendarWeek.ToString();
			if (sKw.Length == 1) sKw = sKw.Insert(0, "0");
			return ToInt32(sKw);
		}

		/// <summary>
		/// Liefert einen String von DateTime mit der Kombination aus Monat.Jahr im Format (MM.yyyy).
		/// </summary>
		public static string DateTimeToMonthString(DateTime Datum)
		{
			return string.Format("{0:d2}.{1:d4}", Datum.Month, Datum.Year);
		}

		/// <summary>
		/// Liefert die Woche 1-Montak, 7-Sonntag
		/// </summary>
		public static int GetTagDerWoche(DateTime Datum)
		{
			return GetTagDerWocheAusDayOfWeek(Datum.DayOfWeek);
		}
		/// <summary>
		/// 1 - Montag
		/// </summary>
		public static int GetTagDerWocheAusDayOfWeek(DayOfWeek d)
		{
			int rueck = 1;
			switch (d)
			{
				case DayOfWeek.Monday:
					rueck = 1;
					break;
				case DayOfWeek.Tuesday:
					rueck = 2;
					break;
				case DayOfWeek.Wednesday:
					rueck = 3;
					break;
				case DayOfWeek.Thursday:
					rueck = 4;
					break;
				case DayOfWeek.Friday:
					rueck = 5;
					break;
				case DayOfWeek.Saturday:
					rueck = 6;
					break;
				case DayOfWeek.Sunday:
					rueck = 7;
					break;
			}
			return rueck;
		}

		/// <summary>
		/// Liefert den ersten Tag des Monats, des angegebenen Datums 00:00:00.
		/// </summary>
		public static DateTime GetErstenTagDesMonats(DateTime Datum)
		{
			return new DateTime(Datum.Year, Datum.Month, 1, 0, 0, 0);
		}
		/// <summary>
		/// Liefert den letzten Tag des Monats, des angegebenen Datums 00:00:00.
		/// </summary>
		public static DateTime GetLetztenTagDesMonats(DateTime Datum)
		{
			return new DateTime(Datum.Year, Datum.Month, DateTime.DaysInMonth(Datum.Year, Datum.Month), 0, 0, 0);
		}
		/// <param name="Kz">2-Kürzel, 0-Ausgeschrieben</param>
		public static string BezeichnungTag(DateTime Datum, int Kz)
		{
			return BezeichnungTag(GetTagDerWoche(Datum), Kz);
		}
		/// <param name="Laenge">2-Kürzel, 0-Ausgeschrieben</param>
		public static string BezeichnungTag(int Tag, int Laenge)
		{
			string Rueck = string.Empty;
			switch (Tag)
			{
				case 1:
					Rueck = "Montag";
					break;
				case 2:
					Rueck = "Dienstag";
					break;
				case 3:
					Rueck = "Mittwoch";
					break;
				case 4:
					Rueck = "Donnerstag";
					break;
				case 5:
					Rueck = "Freitag";
					break;
				case 6:
					Rueck = "Samstag";
					break;
				case 7:
					Rueck = "Sonntag";
					break;
			}
			if (Rueck != string.Empty)
			{
				// Only 2 gives the two-letter short form. Every other value gives the full name.
				if (Laenge == 2)
					return Rueck.Substring(0, 2);
				else
					return Rueck;
			}
			return Rueck;
		}

		/// <summary>
		/// Erwartet als Parameter einen String mit dem Format hh:mm liefert ein Datetime mit dem heutigen Datum
		/// und mit der angegebenen Zeit.
		/// </summary>
		public static DateTime TimeStringToDateTime(string Uhrzeit)
		{
			return TimeStringToDateTime(DateTime.Now, Uhrzeit);
		}
		/// <summary>
		/// Erwartet als Parameter einen String mit dem Format hh:mm liefert ein Datetime mit dem angegebenen Datum
		/// und mit der angegebenen Zeit.
		/// </summary>
		public static DateTime TimeStringToDateTime(DateTime Tag, string Uhrzeit)
		{
			int s = 0;
			int m = 0;
			if (Uhrzeit.IndexOf(':') > -1)
			{
				s = StringToInt32(Uhrzeit.Split(':')[0]);
				m = StringToInt32(Uhrzeit.Split(':')[1]);
			}
			else
			{
				s = StringToInt32(Uhrzeit);
			}
			// An hour above 23 or a minute above 59 is set to 0 instead of throwing. The date part
			// comes from Tag.
			if (s > 23) s = 0;
			if (m > 59) m = 0;
			return new DateTime(Tag.Year, Tag.Month, Tag.Day, s, m, 0);
		}

		/// <summary>
		/// Liefert die Differenz in Stunden in double.
		/// </summary>
		public static double ZeitDifferenzAlsDouble(string Uhrzeit1, string Uhrzeit2, int Nachkommastellen)
		{
			DateTime dt1 = TimeStringToDateTime(Uhrzeit1);
			DateTime dt2 = TimeStringToDateTime(Uhrzeit2);
			return ZeitDifferenzAlsDouble(dt1, dt2, Nachkommastellen);
		}
		/// <summary>
		/// Liefert die Differenz in Stunden in double.
		/// </summary>
		public static double ZeitDifferenzAlsDouble(DateTime ueb_dt1, DateTime ueb_dt2, int Nachkommastellen)
		{
			//von einer auf minuten umacnen
			DateTime dt1 = new DateTime(ueb_dt1.Year, ueb_dt1.Month, ueb_dt1.Day, ueb_dt1.Hour, ueb_dt1.Minute, ueb_dt1.Second);
			// The values are rebuilt to the second so that sub-second ticks do not affect the
			// difference.
			DateTime dt2 = new DateTime(ueb_dt2.Year, ueb_dt2.Month, ueb_dt2.Day, ueb_dt2.Hour, ueb_dt2.Minute, ueb_dt2.Second);
			TimeSpan dt;
			//das kleinere datum zum größeren 
			if (dt2.Ticks > dt1.Ticks)
			{
				dt = new TimeSpan(dt2.Ticks - dt1.Ticks);
			}
			else
			{
				dt = new TimeSpan(dt1.Ticks - dt2.Ticks);
			}
			double d = 0;
			// Whole days count as 24 hours each and minutes as fractions of an hour. Seconds are
			// not counted. For example, 08:00 to 16:45 gives 8.75.
			if (dt.Days > 0) d = d + (((float)dt.Days) * 24);
			d = d + (((float)dt.Hours));
			if (dt.Minutes > 0) d = d + (((float)dt.Minutes) / 60);
			return Runden(d, Nachkommastellen);
		}

		/// <summary>
		/// Gibt eine benutzerfreundliche Uhrzeit (hh:mm) ohne Sekunden zurück
		/// Bsp. 12,50 entspricht 12:30, -12,50 entspricht -12:30
		/// </summary>
		public static string ZahlToUhrzeit(double Zahl)
		{
			string Stunde = string.Empty;
			bool negativ = false;
			if (Zahl < 0)
			{
				//Negatives Vorzeichen merken und dann wieder hinzufügen
				negativ = true;
				Zahl = Zahl * -1;
			}
			try
			{
				double NAStunden = Math.Floor(Zahl);
				double NAMinuten = Zahl - NAStunden;
				if (NAMinuten != 0)
				{
					// The fraction is in decimal hours, and (f / 100) * 6000 equals f * 60. For
					// example, 12.5 gives 30 minutes, which becomes "12:30". Whole hours give just
					// "12".
					NAMinuten = (NAMinuten / 100) * 6000;
				}
				double NASekunden = 0;
				NAMinuten = Runden(NAMinuten, 0);
				NAMinuten = Math.Floor(NAMinuten);

				int Stunden = System.Convert.ToInt32(NAStunden);
				int Minuten = System.Convert.ToInt32(NAMinuten);
				if (System.Convert.ToInt32(NASekunden) > 59) Minuten++;
				// Rounding can produce 60 minutes. For example, 1.999 gives 59.94, which rounds to
				// 60, and that rolls over to "2".
				if (Minuten > 59)
				{
					Stunden++;
					Minuten = 0;
				}
				if (Minuten == 0)
				{
					Stunde = string.Format("{0:d}", Stunden);
				}
				else
				{
					Stunde = string.Format("{0:d}:{1:d2}", Stunden, Minuten);
				}
				if (negativ) Stunde = Stunde.Insert(0, "-");
			}
			catch
			{
			}
			return Stunde;
		}

		/// <param name="Laenge">1 oder weniger-Ausgeschrieben, sonst Anzahl Zeichen</param>
		public static string BezeichnungMonat(int Monat, int Laenge)
		{
			string Rueck = string.Empty;
			switch (Monat)
			{
				case 1:
					Rueck = "Januar";
					break;
				case 2:
					Rueck = "Februar";
					break;
				case 3:
					Rueck = "März";
					break;
				case 4:
					Rueck = "April";
					break;
				case 5:
					Rueck = "Mai";
					break;
				case 6:
					Rueck = "Juni";
					break;
				case 7:
					Rueck = "Juli";
					break;
				case 8:
					Rueck = "August";
					break;
				case 9:
					Rueck = "September";
					break;
				case 10:
					Rueck = "Oktober";
					break;
				case 11:
					Rueck = "November";
					break;
				case 12:
					Rueck = "Dezember";
					break;
			}
			if (Rueck != string.Empty)
			{
				// A Laenge greater than 1 is used as a character count. It must not be longer than
				// the name, or Substring throws. For example, "Mai" with 4 throws.
				if (Laenge <= 1)
					return Rueck;
				else
					return Rueck.Substring(0, Laenge);
			}
			return Rueck;
		}

		/// <summary>
		/// Alias für AlsBetrag(d,2,true,false,true) (2 Nachkomma, Tausenderpunkt, kein +, Null wird leer zurückgegben)
		/// </summary>
		public static string AlsBetrag(double d)
		{
			return AlsBetrag(d, 2, true, false, true);
		}
		public static string AlsBetrag(double d, int Nachkomma, bool Tausenderpunkt, bool ImmerMitVorzeichen, bool NullLeerZurueckgeben)
		{
			string Rueck = string.Empty;
			// The zero check always rounds to 2 places, whatever Nachkomma is. So 0.004 gives
			// empty text even when 3 places are asked for.
			if (NullLeerZurueckgeben && Runden(d, 2) == 0) return string.Empty;
			try
			{
				if (Nachkomma > 0)
				{
					string nk = "";
					nk = ".";
					for (int i = 1; i <= Nachkomma; i++)
					{
						nk += "0";
					}
					if (Tausenderpunkt)
					{
						if (d > 0 & ImmerMitVorzeichen)
						{
							Rueck = "+" + d.ToString("#,##0" + nk);
						}
						else
						{
							Rueck = d.ToString("#,##0" + nk);
						}
					}
					else
					{
						if (d > 0 & ImmerMitVorzeichen)
						{
							Rueck = "+" + d.ToString("0" + nk);
						}
						else
						{
							Rueck = d.ToString("0" + nk);
						}
					}
				}
				else
				{
					// With zero or negative places, N0 is used, which includes the culture's group
					// separator whatever Tausenderpunkt says.
					if (d > 0 & ImmerMitVorzeichen)
					{
						Rueck = "+" + d.ToString("N0");
					}
					else
					{
						Rueck = d.ToString("N0");
					}
				}
			}
			catch
			{
			}
			return Rueck;
		}

		/// <summary>
		/// Erwartet als Uhezeit einen String hh:mm und als Arbeitszeit double
		/// im Format 8 Stunden und 28 Minuten oder 8,28
		/// Antwort ist neue Uhrzeit im Format hh:mm
		/// </summary>
		public static string UhrzeitPlusArbeitszeit(string Uhrzeit, double Arbeitszeit)
		{
			DateTime Zeitpunkt = TimeStringToDateTime(Uhrzeit);
			// The fractional part is read as decimal hours. For example, 8.28 gives 8 h plus 0.28
			// * 60 = 16.8, which rounds to 17 min. The result is shown as short time in the
			// current culture.
			double h = Runden(Math.Truncate(Arbeitszeit), 0);
			double m = Runden((Arbeitszeit - h) * 60, 0);
			Zeitpunkt = Zeitpunkt.AddHours(h);
			Zeitpunkt = Zeitpunkt.AddMinutes(m);
			return Zeitpunkt.ToShortTimeString();
		}

		public static string StringToBase64String(string plainText)
		{
			if (string.IsNullOrWhiteSpace(plainText))
				return string.Empty;

			try
			{
				var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(plainTextBytes);
			}
			catch
			{
			}
			return string.Empty;
		}

		public static string Base64StringToString(string base64EncodedData)
		{
			if (string.IsNullOrWhiteSpace(base64EncodedData))
				return string.Empty;

			try
			{
				var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
				return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Wandelt Datum in SQL-Datum um
		/// </summary>
		public static string GetSqlDateString(DateTime Datum)
		{
			return string.Format("{0:d4}-{1:d2}-{2:d2}", Datum.Year, Datum.Month, Datum.Day);
		}
		/// <summary>
		/// Liefert die Bytes eines Image-Streams
		/// </summary>
		public static byte[] GetBytesFromImageStream(System.IO.Stream imagestream)
		{
			if (imagestream == null) return null;
			try
			{
				byte[] buffer;
				//In einen MemeoruryStream konvertieren
				using (MemoryStream memorystream = new MemoryStream())
				{
					imagestream.CopyTo(memorystream);
					buffer = memorystream.ToArray();
				}
				return buffer;
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Wandelt einen String in ein stringliste um.
		/// </summary>
		public static List<string> StringToStringListe(string Text, bool mitLeerzeilen)
		{
			return StringToStringListe(Text, mitLeerzeilen, '\n');
		}
		/// <summary>
		/// Wandelt einen String in ein stringliste um.
		/// </summary>
		public static List<string> StringToStringListe(string Text, bool mitLeerzeilen, char Trennzeichen)
		{
			List<string> rueck = new List<string>();
			if (Text == null) return rueck;
			string[] s;
			if (Trennzeichen != '\n')
			{
				s = Text.Split(Trennzeichen);
			}
			else
			{
				// For the newline separator, '\r' is removed first so that text with CRLF line
				// ends does not leave a trailing '\r' on each line.
				Text = Text.Replace("\r","");
				s = Text.Split('\n');
			}
			rueck.AddRange(s);
			if (!mitLeerzeilen)
			{
				// Entries are removed from the end backwards so that the indexes still to be
				// checked do not move.
				for (int i = rueck.Count - 1; i >= 0; i--)
				{
					if (rueck[i] == string.Empty) rueck.RemoveAt(i);
				}
			}
			return rueck;
		}

		/// <summary>
		/// Wandelt eine Stringliste in einen String um.
		/// </summary>
		public static string StringListeToString(List<string> Liste, string Trennzeichen)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in Liste)
			{
				if (s != string.Empty)
				{
					if (sb.Length > 0) sb.Append(Trennzeichen);
					sb.Append(s);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Ersetzt ein NewLine durch die Zeichen &lt;&lt;RET>>
		/// </summary>
		public static string NewLineInRET(string Text)
		{
			// A lone CR or a lone LF is replaced directly. If both occur, only CRLF pairs are
			// replaced.
			if (Text.IndexOf('\r') >= 0 && Text.IndexOf('\n') == -1)
			{
				Text = Text.Replace("\r", "<<RET>>");
			}
			else if (Text.IndexOf('\n') >= 0 && Text.IndexOf('\r') == -1)
			{
				Text = Text.Replace("\n", "<<RET>>");
			}
			else
			{
				Text = Text.Replace("\r\n", "<<RET>>");
			}
			return Text;
		}

		/// <summary>
		/// Ersetzt die Zeichen &lt;&lt;RET>> durch Environment.NewLine oder auch &lt;&lt;MFRET>> durch Environment.NewLine
		/// </summary>
		public static string RETInNewLine(string Text)
		{
			if (string.IsNullOrWhiteSpace(Text)) return string.Empty;
			// Only one kind of marker is replaced. If "<<RET>>" is present, any "<<MFRET>>" stays
			// as it is.
			if (Text.IndexOf("<<RET>>", StringComparison.Ordinal) >= 0)
				return Text.Replace("<<RET>>", Environment.NewLine);
			if (Text.IndexOf("<<MFRET>>", StringComparison.Ordinal) >= 0)
				return Text.Replace("<<MFRET>>", Environment.NewLine);
			return Text;
		}

		/// <summary>
		/// XmlString
		/// </summary>
		public static string GetXmlStringFromString(string xmlString)
		{
			// '&' must be escaped first, or the '&' inside the entities added later would be
			// escaped a second time.
			xmlString = xmlString.Replace("&", "&amp;");
			xmlString = xmlString.Replace("'", "&apos;");
			xmlString = xmlString.Replace("<", "&lt;");
			xmlString = xmlString.Replace(">", "&gt;");
			xmlString = xmlString.Replace("\"", "&quot;");
			xmlString = xmlString.Replace("Ä", "&#196;");
			xmlString = xmlString.Replace("Ö", "&#214;");
			xmlString = xmlString.Replace("Ü", "&#220;");
			xmlString = xmlString.Replace("ä", "&#228;");
			xmlString = xmlString.Replace("ö", "&#246;");
			xmlString = xmlString.Replace("ü", "&#252;");
			xmlString = xmlString.Replace("ß", "&#223;");
			return xmlString;
		}

		/// <summary>
		/// Gibt den Pixelwert von mm aus.
		/// </summary>
		public static int MMToPixel(float mm)
		{
			//96Pixel = 1 inch = 25,4mm
			double aufloesung = 0;
			// The display density is read once and cached in Density. After that it is reused.
			if (Density == 0)
			{
				//Wir müssen die physikalisch vorhandene Auflösung des Ausgabegerätes holen
				var disp = DeviceDisplay.MainDisplayInfo;
				aufloesung = 96 * disp.Density;
				Density = disp.Density;
			}
			else
			{
				aufloesung = 96 * Density;
			}
			return MMToPixel(mm, aufloesung);
		}
		public static int MMToPixel(float mm, double Aufloesung)
		{
			// 96 pixels per inch times the density, divided by 25.4 mm per inch. For example, 10
			// mm at density 2 gives 10 * 192 / 25.4 = 76 pixels.
			return Convert.ToInt32(mm * Aufloesung / 25.399999618530273d);
		}
		public static string Int64ListeToString(List<long> Liste, string Trennzeichen)
		{
			StringBuilder sb = new StringBuilder();
			foreach (long s in Liste)
			{
				if (sb.Length > 0) sb.Append(Trennzeichen);
				sb.Append(s.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Liefert eine Liste der An- und Abmeldungen als Liste
		/// </summary>
		public static List<DateTime> GetAnAbmeldungenAlsDatTimeListe(string AnAbmeldungenAlsString)
		{
			List<DateTime> rueck = new List<DateTime>();
			if (string.IsNullOrWhiteSpace(AnAbmeldungenAlsString)) return rueck;
			string[] s = AnAbmeldungenAlsString.Split(';');
			foreach (var item in s)
			{
				if (item != string.Empty)
				{
					// Entries shorter than ten characters cannot hold a full dd.MM.yyyy date, so
					// they are skipped.
					if (item.Length < 10) continue;
					rueck.Add(StringToDateTime(item));
				}
			}
			return rueck;
		}
		/// <summary>
		/// Gibt die An- und Abmeldungen als String zurück.
		/// </summary>
		public static string GetAnAbmeldungenAlsString(List<DateTime> AnAbmeldungenAlsDatTimeListe)
		{
			if (AnAbmeldungenAlsDatTimeListe == null) return string.Empty;
			if (AnAbmeldungenAlsDatTimeListe.Count == 0) return string.Empty;
			string rueck = string.Empty;
			foreach (DateTime dt in AnAbmeldungenAlsDatTimeListe)
			{
				if (rueck != string.Empty) rueck = rueck + ";";
				rueck = rueck + DateTimeToDateAndTimeString(dt);
			}
			return rueck;
		}
		/// <summary>
		/// Fügt einen Zeiteintrag für die Anmeldung oder Abmeldung mit dem angegebenen Datum hinzu. 
		/// Ein Semikolon wird als Trennzeichen verwendet. Format Anmeldungszeiteen ist DD.MM.YYYY HH:MM:SS. 
		/// Fügt an erster Stelle eine Anmeldung hinzu. Jeder weitere Eintrag eine Abmeldung und umgekehrt.
		/// </summary>
		public static string AddAnAbmeldung(string AnAbmeldungenAlsString, DateTime Datum)
		{
			if (string.IsNullOrWhiteSpace(AnAbmeldungenAlsString))
			{
				// Entries are only appended, so whether an entry is a clock-in or a clock-out
				// depends only on its position.
				AnAbmeldungenAlsString = DateTimeToDateAndTimeString(Datum);
			}
			else
			{
				AnAbmeldungenAlsString = AnAbmeldungenAlsString + ";" + DateTimeToDateAndTimeString(Datum);
			}
			return AnAbmeldungenAlsString;
		}
		/// <summary>
		/// Liefert die Differenz der in der Liste enthaltenen An- und Abmeldungen in Form der Arbeitszeit als doube.
		/// Im Falle einer ungeraden Anzahl wird der letzte Wert nicht gewertet.
		/// </summary>
		public static double GetAnAbmeldungenAlsArbeitszeit(string AnAbmeldungenAlsString)
		{
			double rueck = 0;
			List<DateTime> Liste = clFunktionen.GetAnAbmeldungenAlsDatTimeListe(AnAbmeldungenAlsString);
			int Anmeldung = 0;
			DateTime dt1 = DateTime.MinValue;
			DateTime dt2 = DateTime.MinValue;
			foreach (var item in Liste)
			{
				// Entries are paired in order: first and second, third and fourth, and so on. A
				// last entry with no partner is ignored. Each pair is rounded to 4 places and the
				// total to 2.
				Anmeldung++;
				if (Anmeldung == 1)
				{
					dt1 = item;
				}
				if (Anmeldung == 2)
				{
					dt2 = item;
					rueck = rueck + clFunktionen.ZeitDifferenzAlsDouble(dt1, dt2, 4);
					Anmeldung = 0;
				}
			}
			return clFunktionen.Runden(rueck, 2);
		}
		/// <summary>
		/// Liefert das letzte DateTime-Datum in der Liste der An- und Abmeldungen.
		/// </summary>
		public static DateTime GetLetztesDatumDerAnAbmeldungen(string AnAbmeldungenAlsString)
		{
			DateTime rueck = DateTime.MinValue;
			if (string.IsNullOrWhiteSpace(AnAbmeldungenAlsString)) return rueck;
			string[] s = AnAbmeldungenAlsString.Split(';');
			foreach (var item in s)
			{
				if (item != string.Empty)
				{
					if (item.Length < 10) continue;
					// The latest date is returned, not the last entry. An empty or unreadable list
					// gives MinValue.
					if (StringToDateTime(item) > rueck) rueck = StringToDateTime(item);
				}
			}
			return rueck;
		}

		/// <summary>
		/// Ersetzt Zeichenfolgen ohne case-sensitive
		/// </summary>
		public static string StringAustauschen(string Text, string AlterWert, string NeuerWert)
		{
			int startPosition = 0;
			int Index = 0;
			try
			{
				while (Index >= 0)
				{
					Index = Text.IndexOf(AlterWert, startPosition, StringComparison.OrdinalIgnoreCase);
					if (Index >= 0)
					{
						Text = Text.Remove(Index, AlterWert.Length);
						Text = Text.Insert(Index, NeuerWert);
						// The search goes on after the inserted text. This keeps a replacement
						// that contains the search text, such as "-" becoming "- ", from being
						// matched again and looping forever.
						startPosition = Index + NeuerWert.Length;
					}
				}
			}
			catch
			{
			}
			return Text;
		}

		/// <summary>
		/// teilt Text dem Ausgaberahmen entsprechend der angegebenen Ausgaberahmenbreite in die einzelnen Zeilen auf
		/// </summary>
		public static List<string> ZeilenNachBreiteUndZeilenAufteilen(string TextZurAufteilung, float VerfuegbareBreite, float ZeichenBreite)
		{
			List<string> rueck = new List<string>();
			if (string.IsNullOrEmpty(TextZurAufteilung))
			{
				rueck.Add(string.Empty);
				return rueck;
			}

			// The text is trimmed once overall and CR characters are removed. Each LF line is then
			// wrapped on its own.
			TextZurAufteilung = TextZurAufteilung.Trim();
			//neue Zeilen werden abgeschnitten
			TextZurAufteilung = TextZurAufteilung.Replace("\r", "");
			foreach (string tmp in TextZurAufteilung.Split('\n'))
			{
				//entscheidend ist of der text dens Strings scon in die Breite passt
				//oder ob er verteilt werden muss
				if (tmp.Length * ZeichenBreite <= VerfuegbareBreite)
				{
					rueck.Add(tmp);
				}
				else
				{
					string AufgebautesWort = string.Empty;
					bool eingebaut = false;			//zur Abfrage ob ein fehlschalg aufgetreten ist

					string Striche = tmp;
					if (Striche.IndexOf('-') >= 0)
					{
						// A space after each hyphen lets a break fall after the hyphen. The hyphen
						// stays at the end of the line.
						Striche = StringAustauschen(Striche, "-", "- ");
					}
					foreach (var wort in Striche.Split(new char[] { ' ', '\n' }))
					{
						eingebaut = false;
						if (AufgebautesWort == string.Empty)
						{
							//wenn ja, dann ist die Übernahme sehr einfach, wenn dies der
							//erste ist
							if (wort.Length * ZeichenBreite <= VerfuegbareBreite)
							{
								AufgebautesWort = wort;
								eingebaut = true;
							}
						}
						else
						{
							//prüfen, ob das passt
							if ((AufgebautesWort + " " + wort).Length * ZeichenBreite <= VerfuegbareBreite)
							{
								AufgebautesWort = AufgebautesWort + " " + wort;
								eingebaut = true;
							}
						}
						//Prüfen, ob Einbau geglückt
						if (!eingebaut)
						{
							//gucken, ob wir noch Daten auf die andere Seite schreiben müssen
							if (AufgebautesWort != string.Empty)
							{
								rueck.Add(AufgebautesWort);
								AufgebautesWort = string.Empty;
							}
							//prüfen, ob das wort mit seiner restlichen Breite alleine passt
							if (wort.Length * ZeichenBreite <= VerfuegbareBreite)
							{
								AufgebautesWort = wort;
								eingebaut = true;
							}
							//wenn das wort so nicht eingebaut werden kann, muss es zeichenweise aufgeteilt werden
							if (!eingebaut)
							{
								//vor dem aufteilen am anfang
								if (AufgebautesWort != string.Empty) AufgebautesWort = AufgebautesWort + " ";
								string rest = wort;
								while (rest.Length > 0)
								{
									// The check counts one more character than is appended. This
									// leaves one character of room on each split line.
									if ((AufgebautesWort + " " + rest.Substring(0, 1)).Length * ZeichenBreite > VerfuegbareBreite)
									{
										rueck.Add(AufgebautesWort);
										AufgebautesWort = rest.Substring(0, 1);
									}
									else
									{
										AufgebautesWort = AufgebautesWort + rest.Substring(0, 1);
									}
									rest = rest.Remove(0, 1);
								}
							}
						}
					}
					//am Ende muss der letzte Aufgebaute noch bearbeitet werden
					if (AufgebautesWort != string.Empty)
					{
						rueck.Add(AufgebautesWort);
					}
				}
			}
			return rueck;
		}

		#endregion

		#region -- Wertkonstanten --

		/// <summary>
		/// 0-9
		/// </summary>
		static string Ziffern0bis9 = "0123456789";

		/// <summary>
		/// Zwischengespeicherte Displaydichte für MMToPixel.
		/// </summary>
		static double Density = 0;

		#endregion

		#region -- Status --

		/// <summary>
		/// Status eines Termins (Termin.Status)
		/// </summary>
		public enum TerminStatus { pausiert = 2, beendet = 3 }

		/// <summary>
		/// Status eines Mitarbeiters im Termin (TerminMitarbeiter.Status)
		/// </summary>
		public enum TerminMitarbeiterStatus { pausiert = 2, beendet = 3 }

		#endregion
	}
}
