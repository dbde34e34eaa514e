-- Stand-in for the ERP server's database: the tables the app's SQL names, plus the server's own
-- tables behind the other requests. Dates are ISO text (DATE 'yyyy-MM-dd', TIMESTAMP
-- 'yyyy-MM-dd HH:mm:ss'); the declared types tell the server how to format a column for the app.

-- Stammdaten
create table firma (id integer primary key, bezeichnung varchar, latitude double, longitude double, logo blob);
create table aufbezeichnungstamm (id integer primary key, bezeichnung varchar);
create table gemintern (intnr integer, nummer integer, bezeichnung varchar);
create table gempersonen (id integer primary key, vorname varchar, namensvorsatz varchar, nachname varchar, anzeigename varchar,
  anrede_id integer, titel_id integer, strasse varchar, hausnummer varchar, land varchar, plz varchar, ort varchar, latitude double, longitude double);
create table gemkommunikation (id integer primary key, telefon varchar, mobiltelefon varchar, email varchar);
create table gemadressen (id integer primary key, anzeigename varchar, strasse varchar, hausnummer varchar, plz varchar, ort varchar,
  latitude double, longitude double);
create table personalstamm (id integer primary key, nummer integer, person_id integer, dsstat integer default 0, firma_id integer,
  app_zenlevia smallint default 0, olw_immer_aktiv smallint default 0, fotos blob, kommunikation_id integer);
create table pereinaustritte (id integer primary key, personal_id integer, eintrittsdatum date, austrittsdatum date);
create table sysbenutzer (id integer primary key, person_id integer);
create table dlgteamstamm (id integer primary key, nummer integer, anzeigename varchar, dsstat integer default 0, firma_id integer);
create table dlgteammitglieder (team_id integer, personal_id integer);
create table aufkundenstamm (id integer primary key, nummer integer, adresse_id integer, dsstat integer default 0, firma_id integer, mobas_email varchar);
create table aufbereichestamm (id integer primary key, nummer integer, adresse_id integer, dsstat integer default 0, firma_id integer);
create table kostenstellen (id integer primary key, bezeichnung varchar);
create table artartikelstamm (id integer primary key, nummer varchar, ean varchar, anzeigename varchar, sortname varchar, bild blob,
  aktiv smallint default 1, mobil smallint default 1, dsstat integer default 0, firma_id integer, mengeneinheit_id integer);
create table dlgdienstleistungstamm (id integer primary key, nummer integer, bezeichnung varchar, text varchar, mengeneinheit_id integer,
  dsstat integer default 0, firma_id integer);

-- Aufträge und Termine (aufablist = Ablaufliste, ein Termin je Zeile)
create table aufauftragkopf (id integer primary key, stamm_id integer, dsstat integer default 0, auftragsart smallint, firma_id integer);
create table aufauftragpositionen (id integer primary key, kopf_id integer, bereich_id integer, aufabruf smallint default 0,
  dsstat integer default 0, bezeichnung varchar, text varchar, stunden double, leistungsart_id integer, kostenstelle_id integer);
create table aufablist (id integer primary key, tourenplan_id integer default 0, position_id integer, personal_id integer default 0,
  team_id integer default 0, datum date, uhrzeit varchar, stunden double, status smallint default 0, ananmeldungen varchar,
  kommentar varchar, bemerkungfuerasapp varchar, rueckwirkendgestartet smallint default 0, rueckwirkendgestoppt smallint default 0,
  gestueckelt smallint default 0, akkord_id integer default 0, akkord_von date, akkord_art varchar, akkord_wert varchar,
  offlineversendet smallint default 0, offlineunterschrieben smallint default 0, freigegeben smallint default 0, dsstat integer default 0);
create table aufablistmitarbeiter (id integer primary key, ablist_id integer, personal_id integer, status smallint default 0, ananmeldungen varchar);
create table aufablistartikel (id integer primary key, ablist_id integer, lfdnr integer, artikel_id integer, nummer varchar, ean varchar,
  bezeichnung varchar, menge double, mengeneinheit varchar);
create table aufablistdienstleistungen (id integer primary key, ablist_id integer, lfdnr integer, dienstleistung_id integer,
  bezeichnung varchar, text varchar, menge double, mengeneinheit varchar);
create table mabfotos (id integer primary key, aufablist_id integer, unterschrift smallint default 0, anm_art smallint, anm_id integer,
  objekt_id integer, kunden_id integer, position_id integer, datumzeit timestamp, fotoalsbase64 text);
create table dlgasrm (id integer primary key, dsstat integer default 0, firma_id integer, kunden_id integer, objekt_id integer,
  auftrag_id integer, belegnummer varchar, belegdatum date, terminebis date, scheinlauf_id integer, tour_id integer,
  rueckmeldung smallint, erprotokoll_id integer, rmprotokoll_id integer, mobileras smallint);
create table dlgasrmdetails (kopf_id integer, ablauf_id integer);

-- Arbeitsscheine: Vorlagen (Metafile mit [Markierung…]-Abschnitten) und Archiv
create table perappdokumente (id integer primary key, bezeichnung varchar, dsstat integer default 0, dokkz smallint, firma_zug varchar, metafile text);
create table dlgarchiv (id integer primary key, belegnummer varchar, belegdatum date, stamm_art smallint, stamm_id integer,
  ablist_id integer, dokument_id integer, personal_id integer, erstellt timestamp);
create table dlgarchivseiten (id integer primary key, archiv_id integer, seite integer, metafile text);
create table offlinearbeitsscheine (id integer primary key, erhalten timestamp, personal_id integer, ablist_id integer, tourenplan_id integer,
  kunden_id integer, objekt_id integer, position_id integer, firma_id integer, status smallint, ananmeldungen varchar, kommentar varchar,
  ausfuehrungsort varchar, ausfuehrungsortdetails varchar, position_bezeichnung varchar, unterschrift text,
  koordinaten_kz varchar, latitude varchar, longitude varchar, altitude varchar, koordinaten_fehler varchar);
create table mailausgang (id integer primary key, erstellt timestamp, personal_id integer, ablist_id integer, absender varchar,
  empfaenger varchar, betreff varchar, text varchar, belegnummer varchar, anhang text);
create table onlineeinstellungen (schluessel varchar primary key, absender_email varchar);

-- Leistungsverzeichnis je Objekt
create table lvkopf (id integer primary key, bereich_id integer, bezeichnung varchar, gueltig_ab date);
create table lvtaetigkeiten (id integer primary key, lv_id integer, leistungsbereich varchar, objekt varchar, taetigkeitsbereich varchar);
create table lvlisten (id integer primary key, taetigkeit_id integer, liste varchar, titel varchar, text varchar);

-- Mitarbeiter-Anfragen, Infotexte, Abwesenheiten, Arbeitszeiten
create table perappinfo (id integer primary key, personal_id integer, appname varchar, kz smallint, von date, bis date, text varchar,
  rmstatus smallint default 0, rmtext varchar, erhaltenam timestamp, rmbereitam timestamp, rmabgeholtam date);
create table perappinfoanlagen (id integer primary key, appinfo_id integer, lfdnr integer, anlage blob);
create table mabinfotext (id integer primary key, personal_id integer, benutzer_id integer, text varchar, datum timestamp,
  status smallint default 0, dsstat integer default 0, abgeholtam date);
create table gemfeiertage (id integer primary key, datum date, bezeichnung varchar);
create table perurlaub (id integer primary key, personal_id integer, von date, bis date, tage double);
create table perfehlzeiten (id integer primary key, personal_id integer, von date, bis date, fehlzeit varchar);
create table perurlaubsanspruch (personal_id integer, jahr integer, rest_vorjahr double, anspruch double);
create table arbeitszeiten (id integer primary key, personal_id integer, datum date, tagesabschnitt integer,
  beginn_uhrzeit varchar, beginn_erfasst timestamp, ende_uhrzeit varchar, ende_erfasst timestamp,
  p1_beginn_uhrzeit varchar, p1_beginn_erfasst timestamp, p1_ende_uhrzeit varchar, p1_ende_erfasst timestamp,
  p2_beginn_uhrzeit varchar, p2_beginn_erfasst timestamp, p2_ende_uhrzeit varchar, p2_ende_erfasst timestamp,
  p3_beginn_uhrzeit varchar, p3_beginn_erfasst timestamp, p3_ende_uhrzeit varchar, p3_ende_erfasst timestamp,
  geaendert timestamp, unique (personal_id, datum, tagesabschnitt));

-- App-Zugang: Benutzer, Geräte-Schlüssel, Eingänge aus SetDatenAusZENLEVIA
create table appbenutzer (id integer primary key, benutzername varchar, passwort varchar, personal_id integer, app_arbeitszeit smallint default 0,
  geraete_id varchar, geraete_info varchar, geraete_os varchar, push_user_id varchar, letzter_login timestamp);
create table geraeteschluessel (appname varchar, geraete_id varchar, des_key blob, des_iv blob, vorher_key blob, vorher_iv blob,
  erstellt timestamp, primary key (appname, geraete_id));
create table zenleviadaten (id integer primary key, erhalten timestamp, personal_id integer, geraete_id varchar, datensatz_id varchar,
  aktion varchar, daten text, result smallint, resulttext varchar);
