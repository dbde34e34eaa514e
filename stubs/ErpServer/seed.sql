-- Stand-in for the ERP server's data: one company with its staff, customers, orders and appointments
-- around today. Dates are computed when the database is made (date('now','localtime',…)).
-- A blob written as '#bild:RRGGBB' is replaced by a small generated PNG of that colour.

insert into firma values (1, 'Gebäudereinigung Sauber & Co. KG', 48.1372, 11.5755, '#bild:1F4E99');
insert into firma values (2, 'Sauber Nord GmbH', 53.5511, 9.9937, null);

-- Bezeichnungen: 1-3 Anreden und Titel, 10-15 Mengeneinheiten, 20-24 Leistungsarten
insert into aufbezeichnungstamm values (1, 'Herr'), (2, 'Frau'), (3, 'Dr.'),
  (10, 'Stück'), (11, 'Liter'), (12, 'm²'), (13, 'Std.'), (14, 'kg'), (15, 'Sack'),
  (20, 'Unterhaltsreinigung'), (21, 'Glasreinigung'), (22, 'Winterdienst'), (23, 'Grundreinigung'), (24, 'Treppenhausreinigung');

insert into gemintern values (296, 1, 'Urlaubsanfrage'), (296, 2, 'Krank-/Fehlzeitmeldung'), (296, 3, 'Allgemeine Info'),
  (296, 4, 'Rückfrage'), (296, 5, 'Sonstiges');

-- Personen und Personal
insert into gempersonen values
  (1, 'Hans', null, 'Müller', 'Hans Müller', 1, null, 'Lindwurmstraße', '88', 'D', '80337', 'München', 48.1268, 11.5532),
  (2, 'Petra', null, 'Schmidt', 'Dr. Petra Schmidt', 2, 3, 'Schleißheimer Straße', '120', 'D', '80797', 'München', 48.1610, 11.5660),
  (3, 'Anna', null, 'Weber', 'Anna Weber', 2, null, 'Rosenheimer Straße', '55', 'D', '81667', 'München', 48.1270, 11.5960),
  (4, 'Jürgen', null, 'Özdemir', 'Jürgen Özdemir', 1, null, 'Dachauer Straße', '200', 'D', '80637', 'München', 48.1600, 11.5380),
  (5, 'Klaus', 'von', 'Alt', 'Klaus von Alt', 1, null, 'Kapuzinerstraße', '3', 'D', '80337', 'München', 48.1240, 11.5650),
  (6, 'Sabine', null, 'Brandt', 'Sabine Brandt (Büro)', 2, null, null, null, 'D', null, 'München', null, null),
  (7, 'Max', null, 'Neumann', 'Max Neumann', 1, null, 'Mönckebergstraße', '7', 'D', '20095', 'Hamburg', 53.5500, 10.0000);
insert into gemkommunikation values (1, '089 1234560', '0170 1111111', 'h.mueller@sauber-co.example'),
  (2, '089 1234561', '0170 2222222', 'p.schmidt@sauber-co.example'), (3, null, '0170 3333333', 'a.weber@sauber-co.example'),
  (4, null, '0170 4444444', null);
insert into personalstamm values (1, 101, 1, 0, 1, 1, 0, '#bild:C0504D', 1), (2, 102, 2, 0, 1, 1, 0, null, 2),
  (3, 103, 3, 0, 1, 1, 0, null, 3), (4, 104, 4, 0, 1, 0, 1, null, 4), (5, 105, 5, 0, 1, 0, 0, null, null),
  (6, 201, 7, 0, 2, 1, 0, null, null);
insert into pereinaustritte values (1, 1, '2015-04-01', '0001-01-01'), (2, 2, '2018-09-01', '0001-01-01'),
  (3, 3, date('now', 'localtime', '-2 years'), '0001-01-01'), (4, 4, '2020-01-15', '0001-01-01'),
  (5, 5, '2010-01-01', date('now', 'localtime', 'start of year', '-1 day')), (6, 6, '2019-01-01', '0001-01-01');
insert into sysbenutzer values (1, 6);
insert into appbenutzer (id, benutzername, passwort, personal_id, app_arbeitszeit) values
  (1, 'mueller', 'geheim', 1, 1), (2, 'schmidt', 'geheim', 2, 0), (3, 'weber', 'geheim', 3, 1), (4, 'neumann', 'geheim', 6, 0);
insert into dlgteamstamm values (1, 1, 'Team Nord', 0, 1), (2, 2, 'Team Süd', 0, 1), (3, 3, 'Team Hamburg', 0, 2);
insert into dlgteammitglieder values (1, 1), (1, 2), (2, 3), (3, 6);

-- Kunden, Objekte, Aufträge
insert into gemadressen values
  (1, 'Müller Immobilien GmbH', 'Leopoldstraße', '10', '80802', 'München', 48.1590, 11.5862),
  (2, 'Bäckerei Schön', 'Sendlinger Straße', '5', '80331', 'München', 48.1352, 11.5706),
  (3, 'Autohaus Gruber KG', 'Landsberger Straße', '300', '80687', 'München', 48.1423, 11.5101),
  (4, 'Bürohaus Leopoldstraße', 'Leopoldstraße', '12', '80802', 'München', 48.1596, 11.5864),
  (5, 'Wohnanlage Schwabing', 'Hohenzollernstraße', '40', '80801', 'München', 48.1612, 11.5766),
  (6, 'Filiale Sendling', 'Plinganserstraße', '20', '81369', 'München', 48.1188, 11.5454),
  (7, 'Ausstellungshalle Gruber', 'Landsberger Straße', '302', '80687', 'München', 48.1421, 11.5090);
insert into aufkundenstamm values (1, 10001, 1, 0, 1, 'hausverwaltung@mueller-immobilien.example'),
  (2, 10002, 2, 0, 1, 'info@baeckerei-schoen.example'), (3, 10003, 3, 0, 1, null);
insert into aufbereichestamm values (1, 20001, 4, 0, 1), (2, 20002, 5, 0, 1), (3, 20003, 6, 0, 1), (4, 20004, 7, 0, 1);
insert into kostenstellen values (1, 'Reinigung'), (2, 'Winterdienst');
insert into aufauftragkopf values (1, 1, 0, 2, 1), (2, 2, 0, 2, 1), (3, 3, 0, 2, 1);
insert into aufauftragpositionen values
  (1, 1, 1, 0, 0, 'Unterhaltsreinigung Büroflächen', 'Büroflächen EG und 1. OG:
- Papierkörbe leeren
- Böden saugen und feucht wischen
- Sanitärräume reinigen und Verbrauchsmaterial auffüllen', 2.5, 20, 1),
  (2, 1, 1, 1, 0, 'Glasreinigung Fensterfront', 'Fensterfront Leopoldstraße innen und außen, Rahmen feucht abwischen.', 3.0, 21, 1),
  (3, 1, 2, 0, 0, 'Treppenhausreinigung', 'Treppenhaus Haus A und B:
- Stufen kehren und wischen
- Geländer abwischen', 1.5, 24, 1),
  (4, 1, 2, 1, 0, 'Winterdienst Gehwege', 'Gehwege vor der Wohnanlage räumen und streuen.', 1.0, 22, 2),
  (5, 2, 3, 0, 0, 'Unterhaltsreinigung Verkaufsraum', 'Verkaufsraum, Theke und Eingangsbereich reinigen.', 1.0, 20, 1),
  (6, 2, 3, 1, 0, 'Grundreinigung Backstube', 'Backstube komplett grundreinigen, Böden maschinell.', 4.0, 23, 1),
  (7, 3, 4, 0, 0, 'Unterhaltsreinigung Ausstellungshalle', 'Ausstellungsfläche, Kundenbereich und Büros reinigen.', 3.0, 20, 1),
  (8, 3, 4, 1, 1, 'Glasreinigung Schaufenster (storniert)', null, 2.0, 21, 1);

-- Termine (Ablaufliste) von Hans Müller (Personal 1) und Kollegen
insert into aufablist (id, tourenplan_id, position_id, personal_id, team_id, datum, uhrzeit, stunden, status, ananmeldungen, kommentar, bemerkungfuerasapp) values
  (1, 7, 1, 1, 0, date('now', 'localtime'), '06:00', 2.5, 3,
     strftime('%d.%m.%Y', 'now', 'localtime') || ' 06:00:00;' || strftime('%d.%m.%Y', 'now', 'localtime') || ' 07:15:00', 'Alles erledigt.', null),
  (2, 7, 3, 1, 0, date('now', 'localtime'), '07:30', 1.5, 1, strftime('%d.%m.%Y', 'now', 'localtime') || ' 07:30:00', null,
     'Schlüssel beim Hausmeister (Erdgeschoss links).'),
  (3, 7, 5, 1, 0, date('now', 'localtime'), '10:00', 1.0, 0, null, null, 'Bitte Rückmeldung an den Filialleiter.'),
  (4, 7, 2, 1, 0, date('now', 'localtime'), '13:00', 3.0, 0, null, null, null),
  (5, 7, 7, 1, 0, date('now', 'localtime', '+1 day'), '08:00', 3.0, 0, null, null, null),
  (6, 7, 1, 1, 0, date('now', 'localtime', '+2 day'), '06:00', 2.5, 0, null, null, null),
  (7, 7, 3, 1, 0, date('now', 'localtime', '+4 day'), '07:30', 1.5, 0, null, null, null),
  (8, 7, 5, 1, 0, date('now', 'localtime', '+12 day'), '10:00', 1.0, 0, null, null, null),
  (9, 7, 7, 1, 0, date('now', 'localtime', '+20 day'), '08:00', 3.0, 0, null, null, null),
  (10, 7, 3, 1, 0, date('now', 'localtime', '-2 day'), '07:30', 1.5, 2,
     strftime('%d.%m.%Y', 'now', 'localtime', '-2 day') || ' 07:30:00;' || strftime('%d.%m.%Y', 'now', 'localtime', '-2 day') || ' 08:10:00',
     'Pausiert, Reinigungsmittel fehlte.', null),
  (11, 7, 1, 1, 0, date('now', 'localtime', '-3 day'), '06:00', 2.5, 3,
     strftime('%d.%m.%Y', 'now', 'localtime', '-3 day') || ' 06:00:00;' || strftime('%d.%m.%Y', 'now', 'localtime', '-3 day') || ' 08:30:00', null, null),
  (12, 7, 6, 2, 0, date('now', 'localtime', '+1 day'), '10:00', 4.0, 0, null, null, null),
  (13, 7, 4, 2, 0, date('now', 'localtime'), '09:00', 1.0, 0, null, null, null),
  (14, 7, 7, 3, 0, date('now', 'localtime', '+3 day'), '08:00', 3.0, 0, null, null, null),
  (15, 7, 5, 0, 1, date('now', 'localtime', '+5 day'), '11:00', 1.0, 0, null, null, 'Teamtermin: Sonderreinigung nach Umbau.');
update aufablist set akkord_id = 1, akkord_von = date('now', 'localtime', '-30 day'), akkord_art = 'Flächenakkord', akkord_wert = '120 m²' where id = 4;
update aufablist set gestueckelt = 1 where id = 7;
insert into aufablistmitarbeiter (ablist_id, personal_id, status, ananmeldungen)
  select id, personal_id, status, ananmeldungen from aufablist where personal_id > 0;
insert into aufablistmitarbeiter (ablist_id, personal_id, status, ananmeldungen) values (3, 2, 0, null), (15, 1, 0, null), (15, 2, 0, null);
insert into aufablistartikel (ablist_id, lfdnr, artikel_id, nummer, ean, bezeichnung, menge, mengeneinheit) values
  (1, 1, 1, '1001', '4006381333931', 'Allzweckreiniger 1 l', 2, 'Liter');
insert into aufablistdienstleistungen (ablist_id, lfdnr, dienstleistung_id, bezeichnung, text, menge, mengeneinheit) values
  (1, 1, 4, 'Anfahrt', null, 1, 'Stück');
insert into dlgasrm values (1, 0, 1, 2, 3, 2, 'RM-5002', date('now', 'localtime'), date('now', 'localtime', '+30 day'), 1, 7, 1, null, null, 1);
insert into dlgasrmdetails values (1, 3);

-- Artikel und Dienstleistungen
insert into artartikelstamm values
  (1, '1001', '4006381333931', 'Allzweckreiniger 1 l', 'ALLZWECKREINIGER', '#bild:4BACC6', 1, 1, 0, 1, 11),
  (2, '1002', '4012345678901', 'Glasreiniger Konzentrat 1 l', 'GLASREINIGER', null, 1, 1, 0, 1, 11),
  (3, '1003', null, 'Müllbeutel 120 l (Rolle 25 Stück)', 'MÜLLBEUTEL', null, 1, 1, 0, 1, 10),
  (4, '1004', '4000000000013', 'Streusalz 25 kg', 'STREUSALZ', '#bild:F79646', 1, 1, 0, 1, 15),
  (5, '1005', '4260123456788', 'Mikrofasertuch blau', 'MIKROFASERTUCH', null, 1, 1, 0, 1, 10),
  (6, '1006', '5901234123457', 'Bodenpflege Öl-Seife (ausgelistet)', 'BODENPFLEGE', null, 0, 1, 0, 1, 11),
  (7, '2001', null, 'Hamburger Reiniger', 'HAMBURGER', null, 1, 1, 0, 2, 11);
insert into dlgdienstleistungstamm values (1, 1, 'Sonderreinigung', 'Reinigung außerhalb des Leistungsverzeichnisses', 13, 0, 1),
  (2, 2, 'Fensterreinigung innen', null, 12, 0, 1), (3, 3, 'Entsorgung Sperrmüll', 'Abtransport und Entsorgung', 10, 0, 1),
  (4, 4, 'Anfahrt', null, 10, 0, 1), (5, 1, 'Hafenreinigung', null, 13, 0, 2);

-- Arbeitsschein-Vorlagen: Platzhalter [Name] werden aus der Anfrage gefüllt, [Markierung…] sind Eingabefelder
insert into perappdokumente values (1, 'Arbeitsschein', 0, 2, ' ', '[Ft1]
Font.Name=Arial
Font.Size=3
Font.Style=Regular
[Ft2]
Font.Name=Arial
Font.Size=7
Font.Style=Bold
[Ft3]
Font.Name=Arial
Font.Size=3
Font.Style=Bold
[Sf1]
StringFormat.Alignment=Near
StringFormat.LineAlignment=Near
[Pen1]
Pen.Color=Black
Pen.Width=1
[DrawString]
Text=[Firma]
Ft=3
Sf=1
Brush=Gray
Rectangle=15;8;180;6
[DrawString]
Text=Arbeitsschein [Belegnummer]
Ft=2
Sf=1
Brush=Black
Rectangle=15;14;180;10
[DrawLine]
Pen=1
Point1=15;25
Point2=195;25
[DrawString]
Text=Ausführungsort:
Ft=3
Sf=1
Brush=Black
Rectangle=15;28;42;6
[DrawString]
Text=[Ausfuehrungsort]
Ft=1
Sf=1
Brush=Black
Rectangle=60;28;135;26
[DrawString]
Text=Ausgeführt durch:
Ft=3
Sf=1
Brush=Black
Rectangle=15;55;42;6
[DrawString]
Text=[Ausfuehrungdurch]
Ft=1
Sf=1
Brush=Black
Rectangle=60;55;135;19
[DrawString]
Text=Datum: [Ausfuehrungsdatum]
Ft=1
Sf=1
Brush=Black
Rectangle=15;76;85;6
[DrawString]
Text=Termin-Nr.: [Arbeitsscheintext]
Ft=1
Sf=1
Brush=Black
Rectangle=105;76;90;6
[DrawString]
Text=Beginn: [Beginndatum] [Beginnzeit]
Ft=1
Sf=1
Brush=Black
Rectangle=15;82;85;6
[DrawString]
Text=Ende: [Endedatum] [Endezeit]
Ft=1
Sf=1
Brush=Black
Rectangle=105;82;90;6
[DrawString]
Text=Mitarbeiter: [AnzahlMitarbeiter]
Ft=1
Sf=1
Brush=Black
Rectangle=15;88;85;6
[DrawString]
Text=Arbeitszeit: [Arbeitszeit] Std.
Ft=1
Sf=1
Brush=Black
Rectangle=105;88;90;6
[DrawString]
Text=Bemerkung:
Ft=3
Sf=1
Brush=Black
Rectangle=15;95;42;6
[DrawString]
Text=[Bemerkung]
Ft=1
Sf=1
Brush=Black
Rectangle=60;95;135;19
[DrawLine]
Pen=1
Point1=15;116
Point2=195;116
[DrawString]
Text=Material:
Ft=3
Sf=1
Brush=Black
Rectangle=15;119;42;6
[DrawString]
Text=[HinzugefuegteArtikel]
Ft=1
Sf=1
Brush=Black
Rectangle=60;119;135;37
[DrawString]
Text=Leistungen:
Ft=3
Sf=1
Brush=Black
Rectangle=15;158;42;6
[DrawString]
Text=[HinzugefuegteDienstleistungen]
Ft=1
Sf=1
Brush=Black
Rectangle=60;158;135;37
[DrawString]
Text=[Firma] - Arbeitsschein [Belegnummer]
Ft=1
Sf=1
Brush=Gray
Rectangle=15;285;180;6
[Seitenumbruch]
[Ft1]
Font.Name=Arial
Font.Size=3
Font.Style=Regular
[Ft2]
Font.Name=Arial
Font.Size=7
Font.Style=Bold
[Ft3]
Font.Name=Arial
Font.Size=3
Font.Style=Bold
[Sf1]
StringFormat.Alignment=Near
StringFormat.LineAlignment=Near
[Pen1]
Pen.Color=Black
Pen.Width=1
[DrawString]
Text=[Firma]
Ft=3
Sf=1
Brush=Gray
Rectangle=15;8;180;6
[DrawString]
Text=Abnahme zum Arbeitsschein [Belegnummer]
Ft=2
Sf=1
Brush=Black
Rectangle=15;14;180;10
[DrawLine]
Pen=1
Point1=15;25
Point2=195;25
[DrawString]
Text=Ausführungsort:
Ft=3
Sf=1
Brush=Black
Rectangle=15;28;42;6
[DrawString]
Text=[Ausfuehrungsort]
Ft=1
Sf=1
Brush=Black
Rectangle=60;28;135;26
[DrawString]
Text=Anmerkung:
Ft=3
Sf=1
Brush=Black
Rectangle=15;59;42;6
[DrawRectangle]
Pen=1
Rectangle=60;58;135;26
[Markierung1]
IdKey=Texteingabe
IdDaten=Id=Anmerkung_Kunde
Rectangle=60;58;135;26
[DrawRectangle]
Pen=1
Rectangle=15;88;6;6
[Markierung2]
IdKey=Checkbox
IdDaten=Id=Arbeiten_erledigt
Rectangle=15;88;6;6
[DrawString]
Text=Die Arbeiten wurden ordnungsgemäß ausgeführt.
Ft=1
Sf=1
Brush=Black
Rectangle=25;88;170;6
[DrawString]
Text=Name des Unterzeichners:
Ft=3
Sf=1
Brush=Black
Rectangle=15;99;62;6
[DrawRectangle]
Pen=1
Rectangle=80;98;115;8
[Markierung3]
IdKey=Texteingabe
IdDaten=Id=Name_Unterzeichner
Rectangle=80;98;115;8
[DrawString]
Text=Unterschrift Kunde:
Ft=3
Sf=1
Brush=Black
Rectangle=15;117;42;6
[DrawRectangle]
Pen=1
Rectangle=60;112;120;20
[Markierung4]
IdKey=Unterschrift
IdDaten=Id=Unterschrift_Kunde
Rectangle=60;112;120;20
[DrawString]
Text=[Firma] - Arbeitsschein [Belegnummer]
Ft=1
Sf=1
Brush=Gray
Rectangle=15;285;180;6
');
insert into perappdokumente values (2, 'Kurzbericht', 0, 2, '/F1/', '[Ft1]
Font.Name=Arial
Font.Size=3
Font.Style=Regular
[Ft2]
Font.Name=Arial
Font.Size=7
Font.Style=Bold
[Ft3]
Font.Name=Arial
Font.Size=3
Font.Style=Bold
[Sf1]
StringFormat.Alignment=Near
StringFormat.LineAlignment=Near
[Pen1]
Pen.Color=Black
Pen.Width=1
[DrawString]
Text=Kurzbericht [Belegnummer]
Ft=2
Sf=1
Brush=Black
Rectangle=15;14;180;10
[DrawString]
Text=[Ausfuehrungsort]
Ft=1
Sf=1
Brush=Black
Rectangle=15;28;180;26
[DrawString]
Text=Am [Ausfuehrungsdatum], Arbeitszeit [Arbeitszeit] Std., [AnzahlMitarbeiter] Mitarbeiter
Ft=1
Sf=1
Brush=Black
Rectangle=15;56;180;6
[DrawRectangle]
Pen=1
Rectangle=15;64;180;31
[Markierung1]
IdKey=Texteingabe
IdDaten=Id=Bericht
Rectangle=15;64;180;31
[DrawString]
Text=Unterschrift:
Ft=3
Sf=1
Brush=Black
Rectangle=15;103;42;6
[DrawRectangle]
Pen=1
Rectangle=45;98;120;15
[Markierung2]
IdKey=Unterschrift
IdDaten=Id=Unterschrift
Rectangle=45;98;120;15
');
insert into perappdokumente values (3, 'Arbeitsschein Nord', 0, 2, '/F2/', null), (4, 'Preisliste', 0, 1, ' ', null),
  (5, 'Arbeitsschein (alt)', 1, 2, ' ', null);
-- Ein im Büro gedruckter Arbeitsschein (Seiten werden beim Anlegen der Datenbank aus der Vorlage erzeugt)
insert into dlgarchiv values (1, '100001', date('now', 'localtime'), 1, 2, 12, 1, 2, datetime('now', 'localtime'));
insert into onlineeinstellungen values ('Einstellungen.OnlineArbeitsscheine', 'arbeitsschein@sauber-co.example');

-- Leistungsverzeichnisse
insert into lvkopf values (1, 1, 'LV Bürohaus Leopoldstraße', date('now', 'localtime', 'start of year')),
  (2, 3, 'LV Filiale Sendling', date('now', 'localtime', 'start of year'));
insert into lvtaetigkeiten values (1, 1, 'Büroflächen', 'EG Empfang', 'Unterhaltsreinigung'),
  (2, 1, 'Sanitärbereiche', '1. OG WC-Anlagen', 'Sanitärreinigung'), (3, 2, 'Verkaufsraum', 'Verkaufsraum', 'Unterhaltsreinigung');
insert into lvlisten (taetigkeit_id, liste, titel, text) values
  (1, 'RB', 'Raumbuch', 'Raum: Empfang EG
Fläche: 85 m²
Bodenbelag: Naturstein
Möblierung: Empfangstheke, 6 Stühle'),
  (1, 'TN', 'Tätigkeitsnachweis', 'Papierkörbe leeren: täglich
Boden feucht wischen: täglich
Theke abwischen: täglich'),
  (1, 'RP1', 'Reinigungsplan täglich', 'Mo-Fr: Papierkörbe, Boden, Theke
Sichtflächen auf Augenhöhe abwischen'),
  (1, 'RP7', 'Reinigungsplan wöchentlich', 'Montag: Glastüren innen
Mittwoch: Heizkörper abwischen
Freitag: Sockelleisten'),
  (2, 'RB', 'Raumbuch', 'Raum: WC-Anlagen 1. OG
Fläche: 24 m²
Bodenbelag: Fliesen'),
  (2, 'TN', 'Tätigkeitsnachweis', 'WC und Urinale reinigen: täglich
Verbrauchsmaterial auffüllen: täglich'),
  (2, 'RP1', 'Reinigungsplan täglich', 'Mo-Fr: Sanitärobjekte, Spiegel, Boden'),
  (2, 'RP7', 'Reinigungsplan wöchentlich', 'Dienstag: Fliesenwände
Donnerstag: Trennwände'),
  (3, 'RB', 'Raumbuch', 'Raum: Verkaufsraum
Fläche: 60 m²
Bodenbelag: Fliesen'),
  (3, 'TN', 'Tätigkeitsnachweis', 'Boden feucht wischen: täglich
Theke und Vitrinen: täglich'),
  (3, 'RP1', 'Reinigungsplan täglich', 'Mo-Sa: Boden, Theke, Vitrinen, Eingangstür'),
  (3, 'RP7', 'Reinigungsplan wöchentlich', 'Samstag: Regale auswischen');

-- Anfragen, Infotexte, Feiertage, Urlaub, Fehlzeiten
insert into perappinfo values
  (1, 1, 'EVVENIA-AS', 1, date('now', 'localtime', '+40 day'), date('now', 'localtime', '+44 day'), 'Urlaub im Sommer', 2,
     'Ihr Urlaub wurde genehmigt.', datetime('now', 'localtime', '-5 day'), datetime('now', 'localtime', '-1 day'), null),
  (2, 1, 'EVVENIA-AS', 3, null, null, 'Der Staubsauger im Bürohaus ist defekt.', 1, null, datetime('now', 'localtime', '-2 day'), null, null),
  (3, 1, 'EVVENIA-AS', 2, date('now', 'localtime', '-10 day'), date('now', 'localtime', '-8 day'), 'Krankmeldung', 3,
     'Gute Besserung!', datetime('now', 'localtime', '-10 day'), datetime('now', 'localtime', '-9 day'), date('now', 'localtime', '-7 day')),
  (4, 2, 'EVVENIA-AS', 1, date('now', 'localtime', '+60 day'), date('now', 'localtime', '+70 day'), 'Urlaub', 2,
     'Genehmigt.', datetime('now', 'localtime', '-3 day'), datetime('now', 'localtime', '-2 day'), null);
insert into mabinfotext values
  (1, 1, 1, 'Ab Montag gilt der neue Tourenplan.', datetime('now', 'localtime', '-1 day'), 0, 0, null),
  (2, 1, 1, 'Bitte die Schlüssel für das Bürohaus im Büro abholen.', datetime('now', 'localtime', '-3 hour'), 0, 0, null),
  (3, 1, 1, 'Betriebsversammlung am Freitag um 15 Uhr.', datetime('now', 'localtime', '-6 day'), 1, 0, date('now', 'localtime', '-5 day')),
  (4, 2, 1, 'Neue Reinigungsmittel sind im Lager.', datetime('now', 'localtime', '-2 day'), 0, 0, null);
insert into gemfeiertage (datum, bezeichnung)
  select j || m, b from (select strftime('%Y', 'now', 'localtime') as j union select strftime('%Y', 'now', 'localtime', '+1 year'))
  join (select '-01-01' as m, 'Neujahr' as b union select '-01-06', 'Heilige Drei Könige' union select '-05-01', 'Tag der Arbeit'
    union select '-08-15', 'Mariä Himmelfahrt' union select '-10-03', 'Tag der Deutschen Einheit' union select '-11-01', 'Allerheiligen'
    union select '-12-25', '1. Weihnachtstag' union select '-12-26', '2. Weihnachtstag');
insert into gemfeiertage (datum, bezeichnung) values (date('now', 'localtime', 'start of month', '+14 day'), 'Betriebsfeiertag');
insert into perurlaub (personal_id, von, bis, tage) values
  (1, date('now', 'localtime', 'start of month', '+19 day'), date('now', 'localtime', 'start of month', '+21 day'), 3),
  (1, date('now', 'localtime', 'start of year', '+40 day'), date('now', 'localtime', 'start of year', '+44 day'), 5),
  (2, date('now', 'localtime', 'start of month', '+7 day'), date('now', 'localtime', 'start of month', '+8 day'), 2);
insert into perfehlzeiten (personal_id, von, bis, fehlzeit) values
  (1, date('now', 'localtime', 'start of month', '+3 day'), date('now', 'localtime', 'start of month', '+4 day'), 'Krank'),
  (1, date('now', 'localtime', 'start of month', '+24 day'), date('now', 'localtime', 'start of month', '+24 day'), 'Schulung');
insert into perurlaubsanspruch values (1, cast(strftime('%Y', 'now', 'localtime') as integer), 3.5, 30),
  (2, cast(strftime('%Y', 'now', 'localtime') as integer), 0, 28), (3, cast(strftime('%Y', 'now', 'localtime') as integer), 2, 30);
