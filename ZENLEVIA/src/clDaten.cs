using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using SQLite;
using Xamarin.Forms;

namespace ZENLEVIA
{
	/// <summary>
	/// Data of the logged-in user held while the app runs: the appointments and staff in memory,
	/// the row classes the pages show, and the exchange of appointments with the local tables and
	/// the server (GetArbeitsscheintermine in, SetDatenAusZENLEVIA "TerminAenderungen" out).
	/// </summary>
	public class clDaten
	{
		#region -- Angemeldeter Benutzer --

		public static long Personal_id = 0;
		public static bool App_Arbeitszeit = false;

		/// <summary>
		/// Leave figures as the server sends them (e.g. "12,50").
		/// </summary>
		public static string UrlaubRestVorjahr = string.Empty;
		public static string UrlaubAnspruch = string.Empty;
		public static string UrlaubGenommen = string.Empty;
		public static string UrlaubRest = string.Empty;

		/// <summary>
		/// False means the server has no sender account, so work sheets cannot be e-mailed.
		/// </summary>
		public static bool IstAbsenderkontoInOnlineEinstellungenVorhanden = false;

		#endregion

		#region -- Listen --

		/// <summary>
		/// The appointments of the overview. The pages keep references to these objects, so they
		/// are updated in place rather than replaced.
		/// </summary>
		public static List<clTermin> ListeTermine = new List<clTermin>();
		public static List<clPersonal> ListePersonal = new List<clPersonal>();

		#endregion

		#region -- Enums --

		/// <summary>
		/// Termin.Status; 0 is open.
		/// </summary>
		public enum StatusArt { angetreten = 1, pausiert = 2, beendet = 3 }

		/// <summary>
		/// TerminFotos.Art: 1 the work sheet or signature, 2 a photo.
		/// </summary>
		public enum DokumentArt { FormularIni = 1, Foto = 2 }

		#endregion

		#region -- Klassen --

		#region "clTermin"
		/// <summary>
		/// An appointment as the pages use it: the Termin row plus its staff, articles, services,
		/// photos and the texts, colours and images the lists bind.
		/// </summary>
		public class clTermin : Termin, INotifyPropertyChanged
		{
			public enum enStatus { gestartet = 1, beendet = 3 }

			public event PropertyChangedEventHandler PropertyChanged;

			public List<clMitarbeiter> Mitarbeiter { get; set; } = new List<clMitarbeiter>();
			public List<clArtikel> ArtikelListe { get; set; } = new List<clArtikel>();
			public List<clDienstleistung> DienstleistungsListe { get; set; } = new List<clDienstleistung>();
			public List<string> FotosBase64ImageListe { get; set; } = new List<string>();
			/// <summary>
			/// The work sheet (TerminFotos Art 1) as Base64.
			/// </summary>
			public string FormularIniString { get; set; } = string.Empty;

			/// <summary>
			/// Set once the lists above hold what the local tables hold; from then on the lists
			/// are the current state.
			/// </summary>
			public bool FotosAusDBgelesen { get; set; } = false;
			public bool ArtikelAusDBgelesen { get; set; } = false;
			public bool DienstleistungAusDBgelesen { get; set; } = false;

			public bool AbrufGewaehlt { get; set; } = false;
			public bool CheckboxAnzeigen { get; set; } = false;
			public bool Checked { get; set; } = false;
			public bool KundeObjektHatWeitereTermine { get; set; } = false;

			public clTermin()
			{
				LeereTexte(this);
			}

			public clTermin(Termin Zeile)
			{
				Kopieren(Zeile, this);
				LeereTexte(this);
			}

			double? _Entfernung;
			/// <summary>
			/// Distance in km from the own position to the site. Setting 0 computes it again; -1 the
			/// site has no coordinates, -2 no own position, -3 GPS is off.
			/// </summary>
			public double Entfernung
			{
				get
				{
					if (_Entfernung == null) _Entfernung = EntfernungBerechnen();
					return _Entfernung.Value;
				}
				set
				{
					_Entfernung = value == 0 ? EntfernungBerechnen() : value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Entfernung)));
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EntfernungAlsString)));
				}
			}

			double EntfernungBerechnen()
			{
				if (!App.GpsButtonAn) return -3;
				if (Latitude == 0 && Longitude == 0) return -1;
				if (App.Standort_latitude == 0 && App.Standort_longitude == 0) return -2;
				return clGEO.CalculateDistance(new Xamarin.Essentials.Location(App.Standort_latitude, App.Standort_longitude), new Xamarin.Essentials.Location(Latitude, Longitude));
			}

			public string EntfernungAlsString
			{
				get
				{
					double e = Entfernung;
					if (e >= 0) return e.ToString("0.0", De) + " km";
					if (e == -1) return "ohne Koordinaten";
					if (e == -2) return "ohne Standort";
					return string.Empty;
				}
			}

			/// <summary>
			/// The site's coordinates, or the customer's when the site has none.
			/// </summary>
			double Latitude => (Objekt_latitude != 0 || Objekt_longitude != 0) ? Objekt_latitude : Kunde_latitude;
			double Longitude => (Objekt_latitude != 0 || Objekt_longitude != 0) ? Objekt_longitude : Kunde_longitude;

			public string BezeichnungKundeOderObjekt => Objekt_id > 0 ? "Objekt" : "Kunde";
			public string KundeObjekt_Nummer => Objekt_id > 0 ? Objekt_nummer : Kunde_nummer;
			public string Bezeichnung => (Objekt_id > 0 ? Objekt_bezeichnung : Kunde_bezeichnung) ?? string.Empty;
			public string BezeichnungUndAdresse => MitAdresse(Bezeichnung, Objekt_id > 0 ? Objekt_adresse : Kunde_adresse);

			/// <summary>
			/// Who carries the appointment out: the team, or else the staff member.
			/// </summary>
			public string Ausfuehrung => (Team_id > 0 ? Team_bezeichnung : Personal_bezeichnung) ?? string.Empty;
			public string Dlg_BezeichnungMitAblistId => Dlg_Bezeichnung + " (" + Ablist_id.ToString() + ")";
			public string TerminFormatiert => Datum == DateTime.MinValue ? string.Empty : Datum.ToString("ddd dd.MM.yyyy", De);
			public string StundenFormatiert => Stunden > 0 ? clFunktionen.ZahlToUhrzeit(Stunden) + " Std." : string.Empty;
			public string StatusText => StatusTextVon(Status);
			public Color StatusColor => StatusFarbe(Status);
			public Color StatusTextColor => Status == (int)StatusArt.angetreten ? Color.White : Color.FromHex("#263286");

			public ImageSource KundeObjekt_Bild => Bildquelle("Standort.png");
			public ImageSource Ausfuehrung_Bild => Bildquelle(Team_id > 0 ? "team_weiss.png" : "Login_person.png");
			public ImageSource Dienstleistung_Bild => Bildquelle("dienstleistung_weiss.png");
			public ImageSource Position_Bild => Bildquelle("notes_button.png");
			public ImageSource Koordinaten_Bild => (Latitude != 0 || Longitude != 0) ? Bildquelle("MapPinRed.png") : null;
			public ImageSource HatWeitereTermineImage => KundeObjektHatWeitereTermine ? Bildquelle("kalender_button.png") : null;
			public ImageSource Checkbox => !CheckboxAnzeigen ? null : Bildquelle(Checked ? "Checked.png" : "orange_kreis.png");
		}//class clTermin
		#endregion

		#region "clMitarbeiter"
		/// <summary>
		/// A staff member on an appointment (TerminMitarbeiter with the person itself).
		/// </summary>
		public class clMitarbeiter
		{
			public enum enStatus { gestartet = 1, pausiert = 2, beendet = 3 }

			public long Ablist_id { get; set; } = 0;
			public long Tourenplan_id { get; set; } = 0;
			public int Status { get; set; } = 0;
			public string AnAbmeldungen { get; set; } = string.Empty;
			public clPersonal Personal { get; set; }

			public clMitarbeiter()
			{
			}

			public clMitarbeiter(TerminMitarbeiter Zeile)
			{
				Ablist_id = Zeile.Ablist_id;
				Tourenplan_id = Zeile.Tourenplan_id;
				Status = Zeile.Status;
				AnAbmeldungen = Zeile.AnAbmeldungen ?? string.Empty;
				Personal = PersonalSuchen(Zeile.Personal_id);
			}

			public string StatusText => StatusTextVon(Status);
			public Color StatusColor => StatusFarbe(Status);

			/// <summary>
			/// e.g. "gestartet (05.03.2024 08:00)" with the last start/stop stamp.
			/// </summary>
			public string StatusMitTextDatumUndZeit
			{
				get
				{
					DateTime Letztes = clFunktionen.GetLetztesDatumDerAnAbmeldungen(AnAbmeldungen);
					if (Letztes == DateTime.MinValue) return StatusText;
					return StatusText + " (" + Letztes.ToString("dd.MM.yyyy HH:mm", De) + ")";
				}
			}
		}//class clMitarbeiter
		#endregion

		#region "clPersonal"
		/// <summary>
		/// A staff member as the pages use it (the Personal row).
		/// </summary>
		public class clPersonal : Personal
		{
			public string Bildalsbase64 { get => BildAlsBase64; set => BildAlsBase64 = value; }

			public clPersonal()
			{
			}

			public clPersonal(Personal Zeile)
			{
				Personal_id = Zeile.Personal_id;
				Nummer = Zeile.Nummer;
				Bezeichnung = Zeile.Bezeichnung;
				Adresse = Zeile.Adresse;
				Telefon = Zeile.Telefon;
				Mobiltelefon = Zeile.Mobiltelefon;
				Email = Zeile.Email;
				BildAlsBase64 = Zeile.BildAlsBase64;
			}
		}//class clPersonal
		#endregion

		#region "clArtikel"
		/// <summary>
		/// An article on an appointment with its quantity.
		/// </summary>
		public class clArtikel : Artikel
		{
			public double Menge { get; set; } = 0;
			/// <summary>
			/// True for an article typed in by hand.
			/// </summary>
			public bool Manuell { get; set; } = false;

			public ImageSource ImgMinus => Bildquelle("Minus.png");

			public clArtikel Copy()
			{
				return (clArtikel)MemberwiseClone();
			}
		}//class clArtikel
		#endregion

		#region "clDienstleistung"
		/// <summary>
		/// A service on an appointment with its quantity.
		/// </summary>
		public class clDienstleistung : Dienstleistung
		{
			public double Menge { get; set; } = 0;

			public clDienstleistung Copy()
			{
				return (clDienstleistung)MemberwiseClone();
			}
		}//class clDienstleistung
		#endregion

		#region "clKundeObjekt"
		/// <summary>
		/// A customer/site of the map overview.
		/// </summary>
		public class clKundeObjekt
		{
			public long Kunde_id { get; set; } = 0;
			public string Kunde_nummer { get; set; } = string.Empty;
			public string Kunde_bezeichnung { get; set; } = string.Empty;
			public string Kunde_adresse { get; set; } = string.Empty;
			public double Kunde_latitude { get; set; } = 0;
			public double Kunde_longitude { get; set; } = 0;
			public long Objekt_id { get; set; } = 0;
			public string Objekt_nummer { get; set; } = string.Empty;
			public string Objekt_bezeichnung { get; set; } = string.Empty;
			public string Objekt_adresse { get; set; } = string.Empty;
			public double Objekt_latitude { get; set; } = 0;
			public double Objekt_longitude { get; set; } = 0;
			public string mobas_email { get; set; } = string.Empty;
			/// <summary>
			/// The distance as text (clTermin.EntfernungAlsString).
			/// </summary>
			public string Entfernung { get; set; } = string.Empty;

			public double Latitude => (Objekt_latitude != 0 || Objekt_longitude != 0) ? Objekt_latitude : Kunde_latitude;
			public double Longitude => (Objekt_latitude != 0 || Objekt_longitude != 0) ? Objekt_longitude : Kunde_longitude;
			public string Bezeichnung => (Objekt_id > 0 ? Objekt_bezeichnung : Kunde_bezeichnung) ?? string.Empty;
			public string BezeichnungUndAdresse => MitAdresse(Bezeichnung, Objekt_id > 0 ? Objekt_adresse : Kunde_adresse);
		}//class clKundeObjekt
		#endregion

		#endregion

		#region -- Termine vom Server --

		/// <summary>
		/// Stores the answer of GetArbeitsscheintermine in the local tables: Personalliste and
		/// Dienstleistungsliste by Personal_id / Dienstleistung_id, every Termin with its staff by
		/// Ablist_id + Tourenplan_id. An appointment with changes not yet sent (a queued
		/// TerminAenderungen row, or a signed offline form not yet sent) keeps its local status,
		/// start/stop stamps, comment and staff; the offline flags are always kept.
		/// </summary>
		public static void FillTermineFromXmlDoc(XmlDocument xmlDoc)
		{
			SQLiteConnection conn = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

			foreach (XmlNode Zeile in Zeilen(xmlDoc, clXML.TabelleOpen(xmlDoc, null, "Personalliste"), "Row"))
			{
				Personal p = Lesen<Personal>(xmlDoc, Zeile);
				Personal alt = conn.Query<Personal>("select * from Personal where Personal_id=?", p.Personal_id).FirstOrDefault();
				p.ZuletztVerwendet = DateTime.Now;
				if (alt == null)
				{
					conn.Insert(p);
				}
				else
				{
					p.Id = alt.Id;
					conn.Update(p);
				}
			}

			foreach (XmlNode Zeile in Zeilen(xmlDoc, clXML.TabelleOpen(xmlDoc, null, "Dienstleistungsliste"), "Row"))
			{
				Dienstleistung d = Lesen<Dienstleistung>(xmlDoc, Zeile);
				Dienstleistung alt = conn.Query<Dienstleistung>("select * from Dienstleistung where Dienstleistung_id=?", d.Dienstleistung_id).FirstOrDefault();
				d.ZuletztVerwendet = DateTime.Now;
				if (alt == null)
				{
					conn.Insert(d);
				}
				else
				{
					d.Id = alt.Id;
					conn.Update(d);
				}
			}

			foreach (XmlNode Knoten in Zeilen(xmlDoc, clXML.TabelleOpen(xmlDoc, null, "Arbeitsscheintermine"), "Termin"))
			{
				Termin neu = Lesen<Termin>(xmlDoc, Knoten);
				Termin alt = conn.Query<Termin>("select * from Termin where Ablist_id=? and Tourenplan_id=?", neu.Ablist_id, neu.Tourenplan_id).FirstOrDefault();
				bool LokaleAenderungen = false;
				if (alt == null)
				{
					conn.Insert(neu);
				}
				else
				{
					LokaleAenderungen = (alt.OfflineUnterschrieben && !alt.OfflineVersendet) || HatOffeneAenderungen(conn, alt.Ablist_id, alt.Tourenplan_id);
					neu.Id = alt.Id;
					neu.OfflineUnterschrieben = alt.OfflineUnterschrieben;
					neu.OfflineVersendet = alt.OfflineVersendet;
					if (LokaleAenderungen)
					{
						neu.ZuletztGemeldet = alt.ZuletztGemeldet;
						neu.Status = alt.Status;
						neu.AnAbmeldungen = alt.AnAbmeldungen;
						neu.Kommentar = alt.Kommentar;
						neu.RueckwirkendGestartet = alt.RueckwirkendGestartet;
						neu.RueckwirkendGestoppt = alt.RueckwirkendGestoppt;
					}
					conn.Update(neu);
				}

				if (!LokaleAenderungen)
				{
					MitarbeiterLoeschen(conn, neu.Ablist_id, neu.Tourenplan_id, neu.Id);
					foreach (XmlNode MaKnoten in Zeilen(xmlDoc, Knoten, "Mitarbeiter"))
					{
						TerminMitarbeiter m = Lesen<TerminMitarbeiter>(xmlDoc, MaKnoten);
						m.Termin_id = neu.Id;
						m.Ablist_id = neu.Ablist_id;
						m.Tourenplan_id = neu.Tourenplan_id;
						conn.Insert(m);
					}
					// The state as read counts as reported: only a later change on the phone is sent.
					clTermin Gelesen = new clTermin(neu);
					Gelesen.Mitarbeiter = conn.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Termin_id=? order by Id", neu.Id).Select(x => new clMitarbeiter(x)).ToList();
					conn.Execute("update Termin set ZuletztGemeldet=? where Id=?", AenderungenText(conn, Gelesen), neu.Id);
				}
			}
		}

		/// <summary>
		/// The appointments of a GetArbeitsscheintermine answer as clTermin, without storing
		/// anything. An appointment already in ListeTermine is returned as that object; otherwise
		/// it is built from its local row (as FillTermineFromXmlDoc stored it) or else from the
		/// answer.
		/// </summary>
		public static List<clTermin> FillListeTermineTermineFromXmlDoc(XmlDocument xmlDoc)
		{
			List<clTermin> Liste = new List<clTermin>();
			SQLiteConnection conn = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

			foreach (XmlNode Knoten in Zeilen(xmlDoc, clXML.TabelleOpen(xmlDoc, null, "Arbeitsscheintermine"), "Termin"))
			{
				Termin neu = Lesen<Termin>(xmlDoc, Knoten);
				clTermin t = ListeTermine.Find(x => x.Ablist_id == neu.Ablist_id && x.Tourenplan_id == neu.Tourenplan_id);
				if (t == null)
				{
					Termin lokal = conn.Query<Termin>("select * from Termin where Ablist_id=? and Tourenplan_id=?", neu.Ablist_id, neu.Tourenplan_id).FirstOrDefault();
					t = new clTermin(lokal ?? neu);
					List<TerminMitarbeiter> Ma = new List<TerminMitarbeiter>();
					if (lokal != null)
						Ma = conn.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where Ablist_id=? and Tourenplan_id=? order by Id", neu.Ablist_id, neu.Tourenplan_id);
					else
						foreach (XmlNode MaKnoten in Zeilen(xmlDoc, Knoten, "Mitarbeiter"))
							Ma.Add(Lesen<TerminMitarbeiter>(xmlDoc, MaKnoten));
					foreach (TerminMitarbeiter m in Ma)
					{
						if (!t.Mitarbeiter.Exists(x => x.Personal.Personal_id == m.Personal_id))
						{
							m.Ablist_id = t.Ablist_id;
							m.Tourenplan_id = t.Tourenplan_id;
							t.Mitarbeiter.Add(new clMitarbeiter(m));
						}
					}
				}
				Liste.Add(t);
			}
			return Liste;
		}

		/// <summary>
		/// Reads the answer of clXML.AddPersonalAbfrage (GetDbSingleSelect "Personalstamm");
		/// null when the answer holds no such person.
		/// </summary>
		public static clPersonal GetPersonalFromXmlDoc(XmlDocument xmlDoc)
		{
			XmlNode Knoten = clXML.TabelleOpen(xmlDoc, null, "Personalstamm");
			if (Knoten == null) return null;
			string Wert(string Feld) => clXML.GetElementAlsString(xmlDoc, Knoten, Feld).Trim();

			clPersonal p = new clPersonal();
			p.Personal_id = clFunktionen.StringToInt64(Wert("id"));
			if (p.Personal_id == 0) return null;
			p.Nummer = clFunktionen.StringToInt32(Wert("nummer"));
			p.Bezeichnung = string.Join(" ", new[] { Wert("titel"), Wert("vorname"), Wert("namensvorsatz"), Wert("nachname") }.Where(x => x != string.Empty));
			string Strasse = string.Join(" ", new[] { Wert("strasse"), Wert("hausnummer") }.Where(x => x != string.Empty));
			string Ort = string.Join(" ", new[] { Wert("plz"), Wert("ort") }.Where(x => x != string.Empty));
			if (Wert("land") != string.Empty && Ort != string.Empty) Ort = Wert("land") + "-" + Ort;
			p.Adresse = string.Join(Environment.NewLine, new[] { Strasse, Ort }.Where(x => x != string.Empty));
			p.Telefon = Wert("telefon");
			p.Mobiltelefon = Wert("mobiltelefon");
			p.Email = Wert("email");
			p.Bildalsbase64 = Wert("fotos");
			return p;
		}

		#endregion

		#region -- Termin-Änderungen --

		/// <summary>
		/// Stores the appointment's state in the local tables (Termin, TerminMitarbeiter,
		/// TerminFotos, new staff in Personal), queues it as a Sendeprotokoll row "TerminAenderungen"
		/// when it differs from what was read from the server or queued last (Termin.ZuletztGemeldet),
		/// and then sends what is open.
		/// </summary>
		public static async Task TerminAenderungenPruefenAsync(clTermin t)
		{
			if (t == null) return;
			SQLiteConnection conn = DependencyService.Get<ISQLiteDb>().GetSyncConnection();

			#region Termin
			Termin Zeile = conn.Query<Termin>("select * from Termin where Ablist_id=? and Tourenplan_id=?", t.Ablist_id, t.Tourenplan_id).FirstOrDefault();
			if (Zeile == null)
			{
				Zeile = new Termin();
				Kopieren(t, Zeile);
				Zeile.Id = 0;
				conn.Insert(Zeile);
			}
			else
			{
				Zeile.Status = t.Status;
				Zeile.AnAbmeldungen = t.AnAbmeldungen;
				Zeile.Kommentar = t.Kommentar;
				Zeile.mobas_email = t.mobas_email;
				Zeile.RueckwirkendGestartet = t.RueckwirkendGestartet;
				Zeile.RueckwirkendGestoppt = t.RueckwirkendGestoppt;
				Zeile.OfflineUnterschrieben = t.OfflineUnterschrieben;
				Zeile.OfflineVersendet = t.OfflineVersendet;
				conn.Update(Zeile);
			}
			t.Id = Zeile.Id;
			#endregion

			#region Mitarbeiter
			foreach (clMitarbeiter m in t.Mitarbeiter)
			{
				m.Ablist_id = t.Ablist_id;
				m.Tourenplan_id = t.Tourenplan_id;
				if (m.Personal != null && conn.ExecuteScalar<int>("select count(*) from Personal where Personal_id=?", m.Personal.Personal_id) == 0)
				{
					conn.Insert(new Personal
					{
						Personal_id = m.Personal.Personal_id,
						Nummer = m.Personal.Nummer,
						Bezeichnung = m.Personal.Bezeichnung,
						Adresse = m.Personal.Adresse,
						Telefon = m.Personal.Telefon,
						Mobiltelefon = m.Personal.Mobiltelefon,
						Email = m.Personal.Email,
						BildAlsBase64 = m.Personal.BildAlsBase64,
						ZuletztVerwendet = DateTime.Now
					});
				}
			}
			List<TerminMitarbeiter> MaAlt = conn.Query<TerminMitarbeiter>("select * from TerminMitarbeiter where (Ablist_id=? and Tourenplan_id=?) or (Termin_id=? and Ablist_id=0) order by Id", t.Ablist_id, t.Tourenplan_id, t.Id);
			List<clMitarbeiter> MaNeu = t.Mitarbeiter.Where(x => x.Personal != null).ToList();
			if (string.Join("\n", MaAlt.Select(x => x.Termin_id + "|" + x.Personal_id + "|" + x.Status + "|" + x.AnAbmeldungen))
				!= string.Join("\n", MaNeu.Select(x => t.Id + "|" + x.Personal.Personal_id + "|" + x.Status + "|" + x.AnAbmeldungen)))
			{
				MitarbeiterLoeschen(conn, t.Ablist_id, t.Tourenplan_id, t.Id);
				foreach (clMitarbeiter m in MaNeu)
				{
					conn.Insert(new TerminMitarbeiter { Termin_id = t.Id, Ablist_id = t.Ablist_id, Tourenplan_id = t.Tourenplan_id, Personal_id = m.Personal.Personal_id, Status = m.Status, AnAbmeldungen = m.AnAbmeldungen });
				}
			}
			#endregion

			#region Fotos und Arbeitsschein
			List<TerminFotos> Fotos = conn.Query<TerminFotos>("select * from TerminFotos where Ablist_id=? and Art=? order by Lfdnr, Id", t.Ablist_id, (int)DokumentArt.Foto);
			if (t.FotosAusDBgelesen)
			{
				List<string> FotosNeu = t.FotosBase64ImageListe ?? new List<string>();
				if (!Fotos.Select(x => x.FotoAlsBase64).SequenceEqual(FotosNeu))
				{
					conn.Execute("delete from TerminFotos where Ablist_id=? and Art=?", t.Ablist_id, (int)DokumentArt.Foto);
					for (int i = 0; i < FotosNeu.Count; i++)
						conn.Insert(new TerminFotos { Termin_id = t.Id, Ablist_id = t.Ablist_id, Art = (int)DokumentArt.Foto, Lfdnr = i + 1, FotoAlsBase64 = FotosNeu[i] });
				}
			}

			// The work sheet is known once the photos were read, or when it was just set.
			if (t.FotosAusDBgelesen || !string.IsNullOrEmpty(t.FormularIniString))
			{
				List<TerminFotos> Formular = conn.Query<TerminFotos>("select * from TerminFotos where Ablist_id=? and Art=? order by Id", t.Ablist_id, (int)DokumentArt.FormularIni);
				if (string.IsNullOrEmpty(t.FormularIniString))
				{
					conn.Execute("delete from TerminFotos where Ablist_id=? and Art=?", t.Ablist_id, (int)DokumentArt.FormularIni);
				}
				else if (Formular.Count == 0)
				{
					conn.Insert(new TerminFotos { Termin_id = t.Id, Ablist_id = t.Ablist_id, Art = (int)DokumentArt.FormularIni, Lfdnr = 1, FotoAlsBase64 = t.FormularIniString });
				}
				else if (Formular.Last().FotoAlsBase64 != t.FormularIniString)
				{
					conn.Execute("update TerminFotos set FotoAlsBase64=? where Id=?", t.FormularIniString, Formular.Last().Id);
				}
			}
			#endregion

			#region Meldung
			string Daten = AenderungenText(conn, t);
			if (Zeile.ZuletztGemeldet != Daten)
			{
				// An older unsent state of this appointment is replaced by the new one.
				string Kopf = AenderungenKopf(t.Ablist_id, t.Tourenplan_id);
				conn.Execute("delete from Sendeprotokoll where gesendet=0 and Aktion=? and substr(Daten,1,?)=?", "TerminAenderungen", Kopf.Length, Kopf);
				conn.Insert(new Sendeprotokoll { ErstelltAm = DateTime.Now, Aktion = "TerminAenderungen", Daten = Daten, gesendet = 0 });
				conn.Execute("update Termin set ZuletztGemeldet=? where Id=?", Daten, t.Id);
			}
			#endregion

			await clSenden.OffeneDatenSenden();
		}

		/// <summary>
		/// The TerminAenderungen text of an appointment: its state, its staff with a Personal, the
		/// articles and services (from the local tables until the lists were read) and the stored photos.
		/// </summary>
		static string AenderungenText(SQLiteConnection conn, clTermin t)
		{
			List<clMitarbeiter> MaNeu = t.Mitarbeiter.Where(x => x.Personal != null).ToList();
			List<TerminFotos> Fotos = conn.Query<TerminFotos>("select * from TerminFotos where Ablist_id=? and Art=? order by Lfdnr, Id", t.Ablist_id, (int)DokumentArt.Foto);
			List<clArtikel> Artikel = t.ArtikelListe;
			if (!t.ArtikelAusDBgelesen || Artikel == null)
			{
				Artikel = conn.Query<TerminArtikel>("select * from TerminArtikel where Ablist_id=? order by Lfdnr, Id", t.Ablist_id)
					.Select(x => new clArtikel { Artikel_id = x.Artikel_id, Menge = x.Menge, Mengeneinheit = x.Mengeneinheit, Nummer = x.Nummer, EAN = x.EAN, Bezeichnung = x.Bezeichnung }).ToList();
			}
			List<clDienstleistung> Dienstleistungen = t.DienstleistungsListe;
			if (!t.DienstleistungAusDBgelesen || Dienstleistungen == null)
			{
				Dienstleistungen = conn.Query<TerminDienstleistung>("select * from TerminDienstleistung where Ablist_id=? order by Lfdnr, Id", t.Ablist_id)
					.Select(x => new clDienstleistung { Dienstleistung_id = x.Dienstleistung_id, Menge = x.Menge, Mengeneinheit = x.Mengeneinheit, Bezeichnung = x.Bezeichnung, Text = x.Text }).ToList();
			}

			string Kopf = AenderungenKopf(t.Ablist_id, t.Tourenplan_id);
			StringBuilder sb = new StringBuilder(Kopf);
			sb.Append("status=" + t.Status + "\n");
			sb.Append("ananmeldungen=" + Zeilenwert(t.AnAbmeldungen) + "\n");
			sb.Append("rueckwirkendgestartet=" + t.RueckwirkendGestartet.ToString() + "\n");
			sb.Append("rueckwirkendgestoppt=" + t.RueckwirkendGestoppt.ToString() + "\n");
			sb.Append("kommentar=" + Zeilenwert(t.Kommentar) + "\n");
			sb.Append("mitarbeiter_anzahl=" + MaNeu.Count + "\n");
			for (int i = 0; i < MaNeu.Count; i++)
				sb.Append("mitarbeiter_" + (i + 1) + "=" + MaNeu[i].Personal.Personal_id + "|" + MaNeu[i].Status + "|" + Zeilenwert(MaNeu[i].AnAbmeldungen) + "\n");
			sb.Append("artikel_anzahl=" + Artikel.Count + "\n");
			for (int i = 0; i < Artikel.Count; i++)
				sb.Append("artikel_" + (i + 1) + "=" + Artikel[i].Artikel_id + "|" + Artikel[i].Menge.ToString(De) + "|" + Zeilenwert(Artikel[i].Mengeneinheit) + "|"
					+ Zeilenwert(Artikel[i].Nummer) + "|" + Zeilenwert(Artikel[i].EAN) + "|" + Zeilenwert(Artikel[i].Bezeichnung) + "\n");
			sb.Append("dienstleistungen_anzahl=" + Dienstleistungen.Count + "\n");
			for (int i = 0; i < Dienstleistungen.Count; i++)
				sb.Append("dienstleistung_" + (i + 1) + "=" + Dienstleistungen[i].Dienstleistung_id + "|" + Dienstleistungen[i].Menge.ToString(De) + "|"
					+ Zeilenwert(Dienstleistungen[i].Mengeneinheit) + "|" + Zeilenwert(Dienstleistungen[i].Bezeichnung) + "|" + Zeilenwert(Dienstleistungen[i].Text) + "\n");
			sb.Append("fotos_anzahl=" + Fotos.Count);
			for (int i = 0; i < Fotos.Count; i++)
				sb.Append("\nfoto_" + (i + 1) + "=" + Fotos[i].FotoAlsBase64);
			return sb.ToString();
		}

		#endregion

		#region -- Prüfungen und Sortierung --

		/// <summary>
		/// True when another appointment than t is running (status 1), in memory or in the local
		/// table.
		/// </summary>
		public static bool IstBereitsEinTerminGestartet(clTermin t)
		{
			if (ListeTermine.Exists(x => x.Status == (int)StatusArt.angetreten && !(x.Ablist_id == t.Ablist_id && x.Tourenplan_id == t.Tourenplan_id)))
				return true;
			SQLiteConnection conn = DependencyService.Get<ISQLiteDb>().GetSyncConnection();
			return conn.ExecuteScalar<int>("select count(*) from Termin where Status=? and not (Ablist_id=? and Tourenplan_id=?)",
				(int)StatusArt.angetreten, t.Ablist_id, t.Tourenplan_id) > 0;
		}

		/// <summary>
		/// True when ListeTermine holds another appointment at the same customer/site, carried out
		/// by the same, up to six days ahead (what PageTerminauswahlZumKndObj then lists).
		/// </summary>
		public static bool GibtEsMehrereTermineZumKundenObjekt(clTermin t)
		{
			return ListeTermine.Exists(x => x != t && x.Kunde_id == t.Kunde_id && x.Objekt_id == t.Objekt_id
				&& x.Ausfuehrung == t.Ausfuehrung && x.Datum.Date <= DateTime.Now.Date.AddDays(6));
		}

		/// <summary>
		/// Order of the appointment lists: by date, then time ("HH:mm", none first).
		/// </summary>
		public static int TerminSort(clTermin x, clTermin y)
		{
			int r = x.Datum.Date.CompareTo(y.Datum.Date);
			if (r == 0) r = string.CompareOrdinal(x.Uhrzeit ?? string.Empty, y.Uhrzeit ?? string.Empty);
			if (r == 0) r = x.Ablist_id.CompareTo(y.Ablist_id);
			if (r == 0) r = x.Tourenplan_id.CompareTo(y.Tourenplan_id);
			return r;
		}

		#endregion

		#region -- Hilfsfunktionen --

		static readonly CultureInfo De = new CultureInfo("de-DE");

		static ImageSource Bildquelle(string Name)
		{
			return ImageSource.FromResource("ZENLEVIA.Images." + Name, typeof(clDaten).GetTypeInfo().Assembly);
		}

		static string StatusTextVon(int Status)
		{
			switch (Status)
			{
				case 1: return "gestartet";
				case 2: return "pausiert";
				case 3: return "beendet";
				default: return "offen";
			}
		}

		static Color StatusFarbe(int Status)
		{
			switch (Status)
			{
				case 1: return Color.Green;
				case 2: return Color.FromHex("#E8AD00");
				case 3: return Color.FromHex("#CCFFCC");
				default: return Color.LightGray;
			}
		}

		static string MitAdresse(string Bezeichnung, string Adresse)
		{
			if (string.IsNullOrWhiteSpace(Adresse)) return Bezeichnung;
			return Bezeichnung + Environment.NewLine + Adresse;
		}

		/// <summary>
		/// The staff of a TerminMitarbeiter row: from ListePersonal, else from the Personal table
		/// (then added to ListePersonal), else a person with only the id.
		/// </summary>
		static clPersonal PersonalSuchen(long Personal_id)
		{
			clPersonal p = ListePersonal.Find(x => x.Personal_id == Personal_id);
			if (p != null) return p;
			Personal Zeile = DependencyService.Get<ISQLiteDb>().GetSyncConnection()
				.Query<Personal>("select * from Personal where Personal_id=?", Personal_id).FirstOrDefault();
			if (Zeile == null) return new clPersonal { Personal_id = Personal_id };
			p = new clPersonal(Zeile);
			ListePersonal.Add(p);
			return p;
		}

		/// <summary>
		/// The first lines of an appointment's TerminAenderungen text; they identify it in the queue.
		/// </summary>
		static string AenderungenKopf(long Ablist_id, long Tourenplan_id)
		{
			return "ablist_id=" + Ablist_id + "\ntourenplan_id=" + Tourenplan_id + "\n";
		}

		static bool HatOffeneAenderungen(SQLiteConnection conn, long Ablist_id, long Tourenplan_id)
		{
			string Kopf = AenderungenKopf(Ablist_id, Tourenplan_id);
			return conn.ExecuteScalar<int>("select count(*) from Sendeprotokoll where gesendet=0 and Aktion=? and substr(Daten,1,?)=?", "TerminAenderungen", Kopf.Length, Kopf) > 0;
		}

		/// <summary>
		/// Deletes the staff rows of an appointment, including rows written without its keys.
		/// </summary>
		static void MitarbeiterLoeschen(SQLiteConnection conn, long Ablist_id, long Tourenplan_id, long Termin_id)
		{
			conn.Execute("delete from TerminMitarbeiter where (Ablist_id=? and Tourenplan_id=?) or (Termin_id=? and Ablist_id=0)", Ablist_id, Tourenplan_id, Termin_id);
		}

		/// <summary>
		/// A value for one key=value line: line breaks become &lt;&lt;RET>>.
		/// </summary>
		static string Zeilenwert(string Text)
		{
			return (Text ?? string.Empty).Replace("\r\n", "<<RET>>").Replace("\r", "<<RET>>").Replace("\n", "<<RET>>");
		}

		/// <summary>
		/// The children named Name of Tabelle (none when Tabelle is null).
		/// </summary>
		static IEnumerable<XmlNode> Zeilen(XmlDocument xmlDoc, XmlNode Tabelle, string Name)
		{
			if (Tabelle == null) yield break;
			for (XmlNode n = clXML.TabelleOpen(xmlDoc, Tabelle, Name); n != null; n = clXML.TabelleNext(xmlDoc, Name, n))
				yield return n;
		}

		/// <summary>
		/// A row of T from the children of Knoten named like its properties (not Id and
		/// ZuletztVerwendet); values as the server writes them (de-DE).
		/// </summary>
		static T Lesen<T>(XmlDocument xmlDoc, XmlNode Knoten) where T : new()
		{
			T Zeile = new T();
			foreach (PropertyInfo p in typeof(T).GetProperties())
			{
				if (!p.CanWrite || p.Name == "Id" || p.Name == "ZuletztVerwendet") continue;
				string Text = clXML.GetElementAlsString(xmlDoc, Knoten, p.Name);
				string s = Text.Trim();
				if (p.PropertyType == typeof(string))
					p.SetValue(Zeile, Text);
				else if (p.PropertyType == typeof(long))
					p.SetValue(Zeile, long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : 0L);
				else if (p.PropertyType == typeof(int))
					p.SetValue(Zeile, int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0);
				else if (p.PropertyType == typeof(double))
					p.SetValue(Zeile, double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, De, out double d) ? d : 0d);
				else if (p.PropertyType == typeof(bool))
					p.SetValue(Zeile, clFunktionen.StringToBool(s));
				else if (p.PropertyType == typeof(DateTime))
					p.SetValue(Zeile, DateTime.TryParse(s, De, DateTimeStyles.None, out DateTime dt) ? dt : DateTime.MinValue);
			}
			return Zeile;
		}

		/// <summary>
		/// Copies the Termin columns (Id included).
		/// </summary>
		static void Kopieren(Termin Von, Termin Nach)
		{
			foreach (PropertyInfo p in typeof(Termin).GetProperties())
				if (p.CanWrite) p.SetValue(Nach, p.GetValue(Von));
		}

		/// <summary>
		/// Texts never set are empty, not null, so the lists can search and show them.
		/// </summary>
		static void LeereTexte(Termin t)
		{
			foreach (PropertyInfo p in typeof(Termin).GetProperties())
				if (p.CanWrite && p.PropertyType == typeof(string) && p.GetValue(t) == null) p.SetValue(t, string.Empty);
		}

		#endregion
	}
}
