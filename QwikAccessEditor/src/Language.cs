/*
 * Holds a fixed table of user-interface strings in five languages and returns one by numeric
 * index. Each language has its own 100-slot array, and one index names the same phrase in all
 * five, so index 12 is the word for database in every array. The constructor fills slots 0 through
 * 86. Callers then set defaultLang or currentLang and call GetText, which passes the index and a
 * language name to the private Text lookup. The name is upper-cased and matched against four
 * names, and anything else, including the empty starting value, selects English.
 */
namespace QwikAccessEditor
{

    /// <summary>
    /// Each instance builds and keeps its own copy of every table in the constructor, and nothing
    /// here is static, so the current language of one instance does not affect another.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Each array has 100 slots, so GetText with an index of 100 or more, or below zero, throws
        /// IndexOutOfRangeException. Slots 87 to 99 are never assigned, so they hold null and
        /// GetText returns null for them.
        /// </summary>
        private string[] m_English = new string[100]; //can increase this array size later if needed
        /// <summary>
        /// The other four arrays must keep the same length as m_English, because Text reads
        /// whichever array it chooses with the same index.
        /// </summary>
        private string[] m_Spanish = new string[100];
        private string[] m_French = new string[100];
        private string[] m_German = new string[100];
        private string[] m_Russian = new string[100];
        /// <summary>
        /// m_default starts empty. Writing defaultLang also overwrites m_current, so setting the
        /// default after currentLang discards the current choice.
        /// </summary>
        private string m_default = "";
        /// <summary>
        /// The one-argument GetText reads m_current. While it is empty, Text falls to its default
        /// branch and returns English.
        /// </summary>
        private string m_current = "";

        /// <summary>
        /// Every slot from 0 to 86 is assigned in all five arrays, so no lookup in that range
        /// returns null. A slot with no translation holds the empty string instead, and GetText
        /// returns that string as is; it does not substitute the English entry.
        /// </summary>
        public Language()
        {
            //Language					0
            m_English[0] = "English";
            // Slot 0 holds each language's own name written in that language, so reading slot 0
            // from each of the five arrays lists every language by its own name.
            m_Spanish[0] = "Español";
            m_French[0] = "Français";
            m_German[0] = "Deutsch";
            m_Russian[0] = "Pусский язык";

            //Language					1
            m_English[1] = "Language";
            // Slots 0 to 7, 12, 14 and 15 are the only ones with text in all five languages.
            // Elsewhere the Spanish, French and Russian entries are empty strings.
            m_Spanish[1] = "Idioma";
            m_French[1] = "Langue";
            m_German[1] = "Sprache";
            m_Russian[1] = "язык";


            //Setup						    2
            m_English[2] = "Setup";
            // Example for slot 2: GetText(2, "german") upper-cases the name to GERMAN, matches
            // that case in Text and returns m_German[2].
            m_Spanish[2] = "Disposición";
            m_French[2] = "Configuration";
            m_German[2] = "Einstellungen";
            m_Russian[2] = "установка";


            //Door Devices				        3
            m_English[3] = "Door Devices";
            m_Spanish[3] = "Dispositivos de puertas";
            m_French[3] = "Dispositifs de portes";
            m_German[3] = "Tür Geräte";
            m_Russian[3] = "Дверь устройства";


            //People & Tags				        4
            m_English[4] = "People & Tags";
            m_Spanish[4] = "Gente Y Etiquetas";
            m_French[4] = "People & Balises";
            m_German[4] = "Personen & Schlüssel";
            m_Russian[4] = "Люди и тэги";

            //Change Database					5
            m_English[5] = "Change Database";
            m_Spanish[5] = "Cambiar base de datos";
            m_French[5] = "Changer de base de données";
            m_German[5] = "Datenbank ändern";
            m_Russian[5] = "Изменить базу данных";

            //Welcome to the QwikAccess Configuration screen...			6
            m_English[6] = "Welcome to the QwikAccess Configuration screen.\nSelect a button to continue.";
            // Only the English text of slot 6 contains a \n, so only the English message breaks
            // onto two lines. The other four languages keep it on one line, joined by a space.
            m_Spanish[6] = "Bienvenido a la pantalla de configuración QwikAccess. Seleccione un botón para continuar.";
            m_French[6] = "Bienvenue dans l'écran de configuration QwikAccess. Sélectionnez un bouton pour continuer.";
            m_German[6] = "Willkommen auf dem QwikAccess Konfigurationsbildschirm. Klicken Sie einen der Menüpunkte an um fortzufahren.";
            m_Russian[6] = "Добро пожаловать в QwikAccess экран конфигурации. Выберите кнопку для продолжения.";

            //OK											7
            m_English[7] = "OK";
            m_Spanish[7] = "Hecho";
            m_French[7] = "Fait";
            m_German[7] = "OK";
            m_Russian[7] = "сделанный";

            //Specify the Serial Comm Port number that the STR Translator (TL333) is connected to				8
            m_English[8] = "Specify the Serial Comm Port number that the STR Translator (TL333) is connect to.";
            // From slot 8 on, only English and German have text, apart from slots 12, 14 and 15.
            // For example, GetText(8, "French") returns an empty string rather than the English
            // sentence.
            m_Spanish[8] = "";
            m_French[8] = "";
            m_German[8] = "Geben Sie die Serielle Com-Port Nummer ein, mit welcher der STR-Translator verbunden ist.";
            m_Russian[8] = "";

            //NOTE: The STR Translator must be..... (PelviRio Hub software)  ***comm port on the hub***			9
            m_English[9] = "NOTE: the STR Translator must be connected to a serial comm port that is on the machine that has the PelviRio Hub software installed on it.";
            m_Spanish[9] = "";
            m_French[9] = "";
            m_German[9] = "Hinweis: Der STR-Translator muss mit einem seriellen COM-Port des Computers verbunden sein, auf welchem die PelviRio Hub Software installiert ist.";
            m_Russian[9] = "";

            //STR Translator Comm Port Number: 						10
            m_English[10] = "STR Translator Comm Port Number:";
            // Slot 10 carries its own trailing colon in both English and German, so the label text
            // already includes its separator.
            m_Spanish[10] = "";
            m_French[10] = "";
            m_German[10] = "STR-Translator COM-Port-Nummer:";
            m_Russian[10] = "";


            //Program each Tag Reader (EAM333) or Keypad (COM333) that will be used for entry... Door opener....   11
            m_English[11] = "Program each Tag Reader (EAM333) or Keypad (COM333) that will be used for entry. At each entry a door opener (SM333) can also be programmed.";
            m_Spanish[11] = "";
            m_French[11] = "";
            m_German[11] = "Programmieren Sie jedes Lesegerät oder Tastenfeld, welches für den Zutritt benutzt wird. An jeder Eingangstür kann zu dem ein Türöffner programmiert werden.";
            m_Russian[11] = "";


            //Database     12 
            m_English[12] = "Database";
            m_Spanish[12] = "Base de datos";
            m_French[12] = "Base de données";
            m_German[12] = "Datenbank";
            m_Russian[12] = "база данных";

            //Enable programming on the QwikAccess device now. This frame will automatically close once an address for the device is received. 13
            m_English[13] = "Enable programming on the QwikAccess device now. This frame will automatically close once an address for the device is received.";
            m_Spanish[13] = "";
            m_French[13] = "";
            m_German[13] = "Starten Sie jetzt die Programmierung an dem QwikAccess Gerät. Dieses Fenster wird automatisch geschlossen, sobald eine Adresse empfangen wurde.";
            m_Russian[13] = "";


            //Search										14
            m_English[14] = "Search";
            m_Spanish[14] = "Buscar";
            m_French[14] = "Rechercher";
            m_German[14] = "Suche";
            m_Russian[14] = "Поиск";

            //Reports	15
            m_English[15] = "Reports";
            m_Spanish[15] = "Informes";
            m_French[15] = "Rapports";
            m_German[15] = "Berichte";
            m_Russian[15] = "Отчеты";

            //Program new Device											16
            m_English[16] = "Program New Device";
            // From slot 16 through slot 86, every Spanish, French and Russian entry is an empty
            // string.
            m_Spanish[16] = "";
            m_French[16] = "";
            m_German[16] = "Neues Gerät programmieren";
            m_Russian[16] = "";

            //Remove Device												17
            m_English[17] = "Remove Device";
            m_Spanish[17] = "";
            m_French[17] = "";
            m_German[17] = "Gerät entfernen";
            m_Russian[17] = "";

            //Rename Location											18
            m_English[18] = "Rename Location";
            m_Spanish[18] = "";
            m_French[18] = "";
            m_German[18] = "Standort umbenennen";
            m_Russian[18] = "";

            //Program Door Opener											19
            m_English[19] = "Program Door Opener";
            m_Spanish[19] = "";
            m_French[19] = "";
            m_German[19] = "Türöffner programmieren";
            m_Russian[19] = "";

            //Location											20
            m_English[20] = "Location";
            m_Spanish[20] = "";
            m_French[20] = "";
            m_German[20] = "Standort";
            m_Russian[20] = "";

            //Door Device											21
            m_English[21] = "Door Device";
            m_Spanish[21] = "";
            m_French[21] = "";
            m_German[21] = "Tür Gerät";
            m_Russian[21] = "";

            //Door Opener											22
            m_English[22] = "Door Opener";
            m_Spanish[22] = "";
            m_French[22] = "";
            m_German[22] = "Türöffner";
            m_Russian[22] = "";

            //Relay #											23
            m_English[23] = "Relay #";
            // Slots 23 and 49 end with a number sign in English, while German uses Nr. instead, so
            // the marker belongs to each translation and is not added by the lookup.
            m_Spanish[23] = "";
            m_French[23] = "";
            m_German[23] = "Relais Nr.";
            m_Russian[23] = "";

            //Sec.											24
            m_English[24] = "Sec.";
            m_Spanish[24] = "";
            m_French[24] = "";
            m_German[24] = "Sek.";
            m_Russian[24] = "";

            //Scan a Tag (or type in Tag number) ........     25
            m_English[25] = "Scan a Tag (or type in Tag number) to see if it already exists in the database and if so who it belongs to.";
            m_Spanish[25] = "";
            m_French[25] = "";
            m_German[25] = "Lesen Sie einen Schlüssel/Transponder ein (oder geben Sie im Schlüssel Nummer), um zu sehen ob dieser bereits in der Datanbank angelegt ist. Wenn dies der Fall ist, wird ihnen angezeigt zu wem der Schlüssel gehört.";
            m_Russian[25] = "";

            //Name											26
            m_English[26] = "Name";
            m_Spanish[26] = "";
            m_French[26] = "";
            m_German[26] = "Name";
            m_Russian[26] = "";

            //Descr	(description)          					27
            m_English[27] = "Description";
            // Slot 27 holds the full word and slot 56 an abbreviated form of it in English and
            // German. They are separate entries, so editing one does not change the other.
            m_Spanish[27] = "";
            m_French[27] = "";
            m_German[27] = "Beschreibung";
            m_Russian[27] = "";

            //Address											28
            m_English[28] = "Address";
            m_Spanish[28] = "";
            m_French[28] = "";
            m_German[28] = "Adresse";
            m_Russian[28] = "";

            //"Not found in database";							29
            m_English[29] = "Not found in database";
            m_Spanish[29] = "";
            m_French[29] = "";
            m_German[29] = "Nicht in der Datenbank gefunden";
            m_Russian[29] = "";

            //Database Login									30
            m_English[30] = "Database Login";
            m_Spanish[30] = "";
            m_French[30] = "";
            m_German[30] = "Datenbank Login";
            m_Russian[30] = "";

            //Username											31
            m_English[31] = "Username";
            m_Spanish[31] = "";
            m_French[31] = "";
            m_German[31] = "Benutzer";
            m_Russian[31] = "";

            //Password											32
            m_English[32] = "Password";
            m_Spanish[32] = "";
            m_French[32] = "";
            m_German[32] = "Passwort";
            m_Russian[32] = "";

            //Server Address									33
            m_English[33] = "Server Address";
            m_Spanish[33] = "";
            m_French[33] = "";
            m_German[33] = "Server-Adresse";
            m_Russian[33] = "";

            //Port												34
            m_English[34] = "Port";
            m_Spanish[34] = "";
            m_French[34] = "";
            m_German[34] = "Anschluss";
            m_Russian[34] = "";

            //Connect to Database								35
            m_English[35] = "Connect to Database";
            m_Spanish[35] = "";
            m_French[35] = "";
            m_German[35] = "Verbinden mit Datenbank";
            m_Russian[35] = "";


            //Residents											36
            m_English[36] = "Residents";
            m_Spanish[36] = "";
            m_French[36] = "";
            m_German[36] = "Bewohner";
            m_Russian[36] = "";

            //Staff												37
            m_English[37] = "Staff/Other";
            m_Spanish[37] = "";
            m_French[37] = "";
            m_German[37] = "Personal/Andere";
            m_Russian[37] = "";

            //Count												38
            m_English[38] = "Count";
            m_Spanish[38] = "";
            m_French[38] = "";
            m_German[38] = "Anzahl";
            m_Russian[38] = "";


            //blank												39
            m_English[39] = "blank";
            // Slot 39 is the visible word for an empty value, not an empty string itself. In
            // English it is the literal text blank, and in German the word leer.
            m_Spanish[39] = "";
            m_French[39] = "";
            m_German[39] = "leer";
            m_Russian[39] = "";

            //Filter Residents									40
            m_English[40] = "Filter Residents";
            m_Spanish[40] = "";
            m_French[40] = "";
            m_German[40] = "Suche Bewohner";
            m_Russian[40] = "";

            //New												41
            m_English[41] = "New";
            m_Spanish[41] = "";
            m_French[41] = "";
            m_German[41] = "Neu";
            m_Russian[41] = "";

            //Add												42
            m_English[42] = "Add";
            m_Spanish[42] = "";
            m_French[42] = "";
            m_German[42] = "Hinzufügen";
            m_Russian[42] = "";

            //Remove											43
            m_English[43] = "Remove";
            m_Spanish[43] = "";
            m_French[43] = "";
            m_German[43] = "Entfernen";
            m_Russian[43] = "";

            //Cancel											44
            m_English[44] = "Cancel";
            m_Spanish[44] = "";
            m_French[44] = "";
            m_German[44] = "Abbrechen";
            m_Russian[44] = "";

            //Residential										45
            m_English[45] = "Residential";
            m_Spanish[45] = "";
            m_French[45] = "";
            // Slots 45 and 46 form a pair of alternatives, residential and commercial, stored as
            // separate indexes so each can be translated on its own.
            m_German[45] = "Privat";
            m_Russian[45] = "";

            //Commercial										46
            m_English[46] = "Commercial";
            m_Spanish[46] = "";
            m_French[46] = "";
            m_German[46] = "Gewerbe";
            m_Russian[46] = "";

            //First Name										47
            m_English[47] = "First Name";
            m_Spanish[47] = "";
            m_French[47] = "";
            m_German[47] = "Vorname";
            m_Russian[47] = "";

            //Last Name											48
            m_English[48] = "Last Name";
            m_Spanish[48] = "";
            m_French[48] = "";
            m_German[48] = "Nachname";
            m_Russian[48] = "";

            //Suite #											49
            m_English[49] = "Suite #";
            m_Spanish[49] = "";
            m_French[49] = "";
            m_German[49] = "Wohnungs-Nr.";
            m_Russian[49] = "";


            //Business Name		                                50
            m_English[50] = "Business Name";
            m_Spanish[50] = "";
            m_French[50] = "";
            m_German[50] = "Name des Unternehmens";
            m_Russian[50] = "";


            //Access Codes		                                51
            m_English[51] = "Access Codes";
            m_Spanish[51] = "";
            m_French[51] = "";
            m_German[51] = "Zugangscodes";
            m_Russian[51] = "";

            //To setup QwickAccess ........					52
            m_English[52] = "To setup QwickAccess Tags click on the program button. Once a Tag is programmed you can give it a description and select the location where that Tag has access to.";
            m_Spanish[52] = "";
            m_French[52] = "";
            m_German[52] = "Zum Einrichten der QwikAccess Schlüssel, drücken Sie auf das Programmier-Feld. Sobald der Schlüssel programmiert ist, kann diesem eine Beschreibung gegeben werden. Des Weiteren können diesem Schlüssel jetzt Zugangsberechtigungen zugewiesen werden.";
            m_Russian[52] = "";


            //Tags																	53
            m_English[53] = "Tags";
            m_Spanish[53] = "";
            m_French[53] = "";
            m_German[53] = "Schlüssel";
            m_Russian[53] = "";

            //Locations tag has access to											54
            m_English[54] = "Locations tag has access to";
            m_Spanish[54] = "";
            m_French[54] = "";
            m_German[54] = "Locations Schlüssel hat zugang zu";
            m_Russian[54] = "";


            //Program New Tag																55
            m_English[55] = "Program New Tag";
            m_Spanish[55] = "";
            m_French[55] = "";
            m_German[55] = "Neuen Schlüssel programmieren";
            m_Russian[55] = "";

            //Descr																			56
            m_English[56] = "Descr";
            m_Spanish[56] = "";
            m_French[56] = "";
            m_German[56] = "Beschr";
            m_Russian[56] = "";

            //Specify dates and times the selected tag will work at this location (optional).	57
            m_English[57] = "Specify dates and times the selected tag will work at this location (optional).";
            m_Spanish[57] = "";
            m_French[57] = "";
            m_German[57] = "Geben Sie für den ausgewählten Schlüssel Datum und Uhrzeit an, in der dieser zugangsberechtigt ist. (Optional).";
            m_Russian[57] = "";

            //Dates																			58
            m_English[58] = "Dates";
            m_Spanish[58] = "";
            m_French[58] = "";
            m_German[58] = "Datum";
            m_Russian[58] = "";

            //Days																			59
            m_English[59] = "Days";
            m_Spanish[59] = "";
            m_French[59] = "";
            m_German[59] = "Tage";
            m_Russian[59] = "";

            //Times																			60
            m_English[60] = "Times";
            m_Spanish[60] = "";
            m_French[60] = "";
            m_German[60] = "Zeiten";
            m_Russian[60] = "";

            //Mon																			61
            m_English[61] = "Mon";
            // Slots 61 to 67 run Monday to Sunday in consecutive order, so adding a day's offset
            // from Monday to 61 picks its abbreviation. For example, Wednesday is 61 + 2 = 63,
            // which gives Mi in German.
            m_Spanish[61] = "";
            m_French[61] = "";
            m_German[61] = "Mo";
            m_Russian[61] = "";

            //Tue																			62
            m_English[62] = "Tue";
            m_Spanish[62] = "";
            m_French[62] = "";
            m_German[62] = "Di";
            m_Russian[62] = "";

            //Wed																			63
            m_English[63] = "Wed";
            m_Spanish[63] = "";
            m_French[63] = "";
            m_German[63] = "Mi";
            m_Russian[63] = "";

            //Thr       																		64
            m_English[64] = "Thr";
            m_Spanish[64] = "";
            m_French[64] = "";
            m_German[64] = "Do"; //Donnerstag
            m_Russian[64] = "";

            //Fri       																		65
            m_English[65] = "Fri";
            m_Spanish[65] = "";
            m_French[65] = "";
            m_German[65] = "Fr";
            m_Russian[65] = "";


            //Sat       																		66
            m_English[66] = "Sat";
            m_Spanish[66] = "";
            m_French[66] = "";
            m_German[66] = "Sa";
            m_Russian[66] = "";


            //Sun     																			67
            m_English[67] = "Sun";
            m_Spanish[67] = "";
            m_French[67] = "";
            m_German[67] = "So";
            m_Russian[67] = "";

            //Check All																			68
            m_English[68] = "Check All";
            m_Spanish[68] = "";
            m_French[68] = "";
            m_German[68] = "Alle Auswählen";
            m_Russian[68] = "";

            //Un-Check All																		69
            m_English[69] = "Un-Check All";
            m_Spanish[69] = "";
            m_French[69] = "";
            m_German[69] = "Alle Entfernen";
            m_Russian[69] = "";



            //Enter the name of the location for this new device.						70
            m_English[70] = "Enter the name of the location for this new device.";
            m_Spanish[70] = "";
            m_French[70] = "";
            m_German[70] = "Geben Sie den Standort für das neue Gerät ein.";
            m_Russian[70] = "";

            //Enter the number of seconds you want the door release to remain active...71 
            m_English[71] = "Enter the number of seconds you want the door release to remain active.";
            m_Spanish[71] = "";
            m_French[71] = "";
            m_German[71] = "Geben Sie die Zeit (Sek.) an, die der Türöffner auslösen soll.";
            m_Russian[71] = "";

            //Enter the relay number to activate on the SM333.						72
            m_English[72] = "Enter the relay number to activate on the SM333.";
            m_Spanish[72] = "";
            m_French[72] = "";
            m_German[72] = "Geben Sie an, welches Relais auf dem SM333 benutzt werden soll.";
            m_Russian[72] = "";

            //Enter the new location name.										73
            m_English[73] = "Enter the new location name.";
            m_Spanish[73] = "";
            m_French[73] = "";
            m_German[73] = "Weisen Sie dem neuen Standort einen Namen zu.";
            m_Russian[73] = "";


            //The location name (code)											74
            m_English[74] = "The location name";
            // Slots 74 and 75 hold sentence fragments with no end punctuation and no surrounding
            // spaces, so whatever text joins them must add its own spacing.
            m_Spanish[74] = "";
            m_French[74] = "";
            m_German[74] = "Der Standort ist";
            m_Russian[74] = "";

            //already exists													75
            m_English[75] = "already exists";
            m_Spanish[75] = "";
            m_French[75] = "";
            m_German[75] = "existiert bereits";
            m_Russian[75] = "";

            //Not connected to PelviRio Hub software							76
            m_English[76] = "Not connected to PelviRio Hub software!";
            m_Spanish[76] = "";
            m_French[76] = "";
            m_German[76] = "Keine Verbindung zur PelviRio Hub Software!";
            m_Russian[76] = "";

            //An SM333 relay can only be set to a maximum of 127 seconds!		77
            m_English[77] = "An SM333 relay can only be set to a maximum of 127 seconds!";
            // The 127-second figure exists only inside the message text of slot 77, in both
            // English and German. If the limit changes, both strings need editing along with any
            // check that enforces it.
            m_Spanish[77] = "";
            m_French[77] = "";
            m_German[77] = "Es können max. 127Sek., an einem SM333, eingestellt werden!";
            m_Russian[77] = "";



            //The new resident you are creating has not been added yet.			78
            m_English[78] = "The new resident you are creating has not been added yet!";
            m_Spanish[78] = "";
            m_French[78] = "";
            m_German[78] = "Der neue Bewohner, den Sie angelegt haben, wurde noch nicht hinzugefügt!";
            m_Russian[78] = "";

            //The QwikAccess Tag 'Start' date must be before or equal to the 'End' date!		79
            m_English[79] = "The QwikAccess Tag 'Start' date must be before or equal to the 'End' date!";
            // Slots 79 and 80 state the same date rule from opposite sides: start not after end,
            // and end not before start. Slots 81 and 82 do the same for times, but there the
            // wording is strict, so equal times do not satisfy it.
            m_Spanish[79] = "";
            m_French[79] = "";
            m_German[79] = "Der Anfangsdatum, des QwikAccess Schlüssels, muss vor oder gleich dem Enddatum sein!";
            m_Russian[79] = "";

            //The QwikAccess Tag 'End' date must after or equal to the 'Start' date!			80
            m_English[80] = "The QwikAccess Tag 'End' date must after or equal to the 'Start' date!";
            m_Spanish[80] = "";
            m_French[80] = "";
            m_German[80] = "Das Enddatum, des QwikAccess Schlüssels, muss nach oder gleich dem Anfangsdatum gewählt sein!";
            m_Russian[80] = "";


            //The QwikAccess Tag 'Start' time must be before the 'End' time!		81	
            m_English[81] = "The QwikAccess Tag 'Start' time must be before then the 'End' time!";
            m_Spanish[81] = "";
            m_French[81] = "";
            m_German[81] = "Bei dem Von/Bis Zeitraum, des QwikAccess Schlüssels, muss die “Von“-Uhrzeit vor der “Bis“-Uhrzeit gewählt sein!";
            m_Russian[81] = "";

            //The QwikAccess Tag 'End' time must be after the 'Start' time!			82
            m_English[82] = "The QwikAccess Tag 'End' time must be after the 'Start' time!";
            m_Spanish[82] = "";
            m_French[82] = "";
            m_German[82] = "Bei dem Von/Bis Zeitraum, des QwikAccess Schlüssels, muss die “Bis“-Uhrzeit nach der “Von“-Uhrzeit gewählt sein!";
            m_Russian[82] = "";

            //Tag Disabled															83
            m_English[83] = "Tag Disabled";
            m_Spanish[83] = "";
            m_French[83] = "";
            m_German[83] = "Schlüssel deaktiviert";
            m_Russian[83] = "";

            //Swipe a tag at one of the...											84
            m_English[84] = "Swipe a Tag at one of the QwikAccess EAM333 devices. This frame will automatically close once a tag address is received.";
            m_Spanish[84] = "";
            m_French[84] = "";
            m_German[84] = "Führen Sie einen RFID Schlüssel an dem QwikAccess ESM-Modul vorbei. Dieses Fenster wird automatisch geschlossen, sobald eine Schlüssel-Adresse empfangen wurde.";
            m_Russian[84] = "";

            //Tag Number
            m_English[85] = "Tag Number";
            // A new phrase goes in the next free slot, 87, and must be assigned in all five
            // arrays. A slot left unassigned in one array returns null for that language.
            m_Spanish[85] = "";
            m_French[85] = "";
            m_German[85] = "Schlüssel Nummer";
            m_Russian[85] = "";

            //Person
            m_English[86] = "Person";
            m_Spanish[86] = "";
            m_French[86] = "";
            m_German[86] = "Person";
            m_Russian[86] = "";



        }

        /// <summary>
        /// Setting defaultLang also makes it the current language, so currentLang returns the new
        /// default until currentLang is set again. Reading defaultLang changes no state.
        /// </summary>
        public string defaultLang
        {
            set
            {
                m_default = value;
                m_current = m_default;
            }
            get
            {
                return m_default;
            }
        }
        /// <summary>
        /// currentLang accepts any string without checking, and one that does not match the four
        /// names makes GetText(int) return English. A null value makes GetText(int) throw
        /// NullReferenceException when Text calls ToUpper.
        /// </summary>
        public string currentLang
        {
            set
            {
                m_current = value;
            }
            get
            {
                return m_current;
            }
        }

        /// <summary>
        /// The current language is read at call time, so a change to currentLang affects every
        /// later call. Example: with currentLang set to "French", GetText(14) returns m_French[14],
        /// which is Rechercher.
        /// </summary>
        public string GetText(int index)
        {
            return Text(index, m_current);
        }

        /// <summary>
        /// This overload ignores both stored language fields, so it can fetch another language's
        /// text without changing currentLang.
        /// </summary>
        public string GetText(int index, string language)
        {
            return Text(index, language);
        }

        /// <summary>
        /// The array is picked by upper-casing the language name and comparing it with SPANISH,
        /// FRENCH, GERMAN and RUSSIAN. Any other name, including English or an empty string,
        /// reaches the default branch and reads m_English.
        /// </summary>
        private string Text(int index, string language)
        {
            // Every switch branch overwrites this initial empty value, so the result is the chosen
            // array's slot, which is null for slots 87 to 99.
            string result = "";
            // ToUpper uses the current culture. A null language throws here before any array is
            // read.
            switch (language.ToUpper())
            {
                case "SPANISH":
                    result = m_Spanish[index];
                    break;
                case "FRENCH":
                    result = m_French[index];
                    break;
                case "GERMAN":
                    result = m_German[index];
                    break;
                case "RUSSIAN":
                    result = m_Russian[index];
                    break;
                // English is both the explicit choice and the fallback, so a misspelled name such
                // as "Deutch" returns English text without any error.
                default:
                    result = m_English[index];
                    break;
            }
            return result;
        }
    }
}
