/*
 * Holds every on-screen message of the program in five languages and returns one by message
 * number. The constructor fills five parallel 56-entry arrays, in which the same index holds the
 * same message in each language. Callers either ask in the current language through GetText(index)
 * or name a language with GetText(index, language). Language names are matched case-insensitively
 * against SPANISH, FRENCH, GERMAN and RUSSIAN, and any other name falls back to English. GetFlag
 * uses the same names to choose a 32x32 flag bitmap from the project resources.
 */
namespace PelviRio
{
    /// <summary>
    /// Each instance builds its own copy of the tables and keeps its own default and current
    /// language, so two instances can show different languages side by side.
    /// </summary>
    class Language
    {
        /// <summary>
        /// Indexed by message number from 0 to 55. All five arrays must keep the same length: a new
        /// message at index 56 needs every array enlarged, or the constructor throws
        /// IndexOutOfRangeException when it assigns it.
        /// </summary>
        string[] m_English = new string[56];
        string[] m_Spanish = new string[56];
        string[] m_French = new string[56];
        string[] m_German = new string[56];
        string[] m_Russian = new string[56];

        /// <summary>
        /// Empty until defaultLang is set. An empty name matches no case in Text, so an instance
        /// that is never configured shows English.
        /// </summary>
        string m_default = "";
        /// <summary>
        /// This is the language GetText(index) uses. It is reset whenever defaultLang is assigned.
        /// </summary>
        string m_current = "";

        /// <summary>
        /// Assigns every index from 0 to 55 in all five arrays, though not in numeric order, so no
        /// lookup in range returns null.
        /// </summary>
        public Language()
        {
            // Index 0 is each language's name written in that language. For example, GetText(0,
            // "german") returns "Deutsch" whatever the current language is.
            m_English[0] = "English";
            m_Spanish[0] = "Español";
            m_French[0] = "Français";
            m_German[0] = "Deutsch";
            m_Russian[0] = "Pусский язык";

            m_English[1] = "Welcome to";
            m_Spanish[1] = "Bienvenidos a";
            m_French[1] = "Bienvenue à";
            m_German[1] = "Willkommen bei";
            m_Russian[1] = "Добро пожаловать в";

            // Index 2 and index 55 read as the two halves of one sentence. In German they give
            // "Berühren Sie den Bildschirm," followed by "um das Inhaltsverzeichnis
            // anzuzeigen...".
            m_English[2] = "Touch Screen to";
            m_Spanish[2] = "Toque la pantalla para";
            m_French[2] = "Touchez l'écran pour";
            m_German[2] = "Berühren Sie den Bildschirm,";
            m_Russian[2] = "Коснитесь экрана,";

            // Assigned out of numeric order, but this is still the last slot of each 56-entry
            // array.
            m_English[55] = "View Directory...";
            m_Spanish[55] = "ver el directorio...";
            m_French[55] = "voir le répertoire...";
            m_German[55] = "um das Inhaltsverzeichnis anzuzeigen...";
            m_Russian[55] = "чтобы войти в деректорию...";

            m_English[3] = "To search directory, please enter Name or Suite.";
            m_Spanish[3] = "Para buscar en el directorio, por favor ingrese el nombre o suite.";
            m_French[3] = "Pour chercher dans le repertoire, entrez le nom ou le no, de la suite.";
            m_German[3] = "Um das Inhaltsverzeichnis zu durchsuchen, geben Sie bitte den Namen oder die Suite ein.";
            m_Russian[3] = "Для поиска в справочнике введите имя или номер.";

            m_English[4] = "Close";
            m_Spanish[4] = "Cerrar";
            m_French[4] = "Fermer";
            m_German[4] = "Schließen";
            m_Russian[4] = "Конец";

            // Prompt for an access code, as against index 3, which asks for a name or suite to
            // search.
            m_English[5] = "Please enter your Tenant Access Code.";
            m_Spanish[5] = "Por favor ingrese el codigo de acceso de su inquilino.";
            m_French[5] = "Entrez votre code d'accès.";
            m_German[5] = "Bitte geben Sie Ihren Hausbewohner-Zugangscode ein.";
            m_Russian[5] = "Пожалуйста, введите код доступа своего жильца.";

            // Index 6 is the wording for several call buttons and index 7 the wording for a single
            // one. Both quote the button label stored at index 11.
            m_English[6] = "To call this Suite touch one of the \"CALL\" buttons below.";
            m_Spanish[6] = "Para llamar a esta suite, presione uno de los botones \"CALL\" inferiores.";
            m_French[6] = "Pour appeler cette suite, appuyer sur un des boutons \"APPEL\" ci-dessous.";
            m_German[6] = "Um diese Suite anzurufen, drücken Sie eine der \"ANRUF\"-Tasten unten.";
            m_Russian[6] = "Чтобы позвонить в этот номер, прикоснитесь к одной из кнопок вызова ниже.";

            m_English[7] = "To call this Suite touch the \"CALL\" button below.";
            m_Spanish[7] = "Para llamar a esta suite, presione el boton \"Call\" inferior.";
            m_French[7] = "Pour appeler cette suite, appuyez sur le bouton \"APPEL\" ci-dessous.";
            m_German[7] = "Um diese Suite anzurufen, drücken Sie die \"ANRUF\"-Taste unten.";
            m_Russian[7] = "Чтобы позвонить в этот номер, прикоснитесь к кнопке вызова ниже.";

            m_English[8] = "Name:";
            m_Spanish[8] = "Nombre:";
            m_French[8] = "Nom:";
            m_German[8] = "Name:";
            m_Russian[8] = "Имя:";

            m_English[9] = "Suite:";
            m_Spanish[9] = "Suite:";
            m_French[9] = "Appartement:";
            m_German[9] = "Wohnung:";
            m_Russian[9] = "Номер:";

            m_English[10] = "Cancel";
            m_Spanish[10] = "Cancelar";
            m_French[10] = "Annuler";
            m_German[10] = "Abbrechen";
            m_Russian[10] = "Отмена";

            // Call button label. The Spanish entry keeps the English word, which matches the
            // "CALL" quoted in the Spanish text at index 6.
            m_English[11] = "CALL";
            m_Spanish[11] = "CALL";
            m_French[11] = "APPEL";
            m_German[11] = "ANRUF";
            m_Russian[11] = "ВЫЗОВ";

            m_English[12] = "This Suite does not have any contact information!!!";
            m_Spanish[12] = "Esta Suite no tiene información de contacto!";
            m_French[12] = "Aucune information de contact n'est associée à cet appartement!";
            m_German[12] = "Für diese Wohnung gibt es keine Kontaktdaten!";
            m_Russian[12] = "Для этого номера отсутствует контактная информация!!!";

            // Plural form of the countdown phrase. Index 36 holds the singular form, "second
            // before call will end", so a count of 1 is paired with index 36 and any other count
            // with this one.
            m_English[13] = "seconds before call will end";
            m_Spanish[13] = "segundos antes de que la llamada finalice";
            m_French[13] = "secondes avant la fin de l'appel";
            m_German[13] = "sekunden bis zum ende des anrufs";
            m_Russian[13] = "секунд до завершения вызова";

            m_English[14] = "Cancel Call";
            m_Spanish[14] = "Cancelar la llamada";
            m_French[14] = "Annuler l'appel";
            m_German[14] = "Anruf Abbrechen";
            m_Russian[14] = "Отменить вызов";

            m_English[15] = "Retry";
            m_Spanish[15] = "Reintentar";
            m_French[15] = "Réessayer";
            m_German[15] = "Neuer Versuch";
            m_Russian[15] = "Повтор";

            m_English[16] = "End Call";
            m_Spanish[16] = "Finalizar la llamada";
            m_French[16] = "Terminer l'appel";
            m_German[16] = "Anruf Beenden";
            m_Russian[16] = "Завершить вызов";

            m_English[17] = "OK";
            m_Spanish[17] = "OK";
            m_French[17] = "OK";
            m_German[17] = "OK";
            m_Russian[17] = "ОК";

            m_English[18] = "Call in Progress";
            m_Spanish[18] = "Llamada en progreso";
            m_French[18] = "Appel en cours";
            m_German[18] = "Anruf wird aufgebaut";
            m_Russian[18] = "Звонок в процессе";

            m_English[19] = "One moment please...";
            m_Spanish[19] = "Un momento por favor...";
            m_French[19] = "Un moment S'il Vous Plaît...";
            m_German[19] = "Einen Moment, bitte...";
            m_Russian[19] = "Пожалуйста, подождите...";

            m_English[20] = "Call Ended";
            m_Spanish[20] = "Llamada finalizada";
            m_French[20] = "Fin de l'appel";
            m_German[20] = "Anruf beendet";
            m_Russian[20] = "Звонок окончен";

            // Index 21 and index 22 follow each other as a door-open message followed by an
            // invitation to enter.
            m_English[21] = "Door is now Unlocked";
            m_Spanish[21] = "La puerta ahora esta desbloqueada";
            m_French[21] = "La porte est maintenant déveroullée";
            m_German[21] = "Die Tür ist nun entriegelt";
            m_Russian[21] = "Дверь открыта";

            m_English[22] = "Please Enter";
            m_Spanish[22] = "Por favor ingrese";
            m_French[22] = "S'il Vous Plaît, Entrez";
            m_German[22] = "Bitte treten Sie ein";
            m_Russian[22] = "Пожалуйста,заходите";

            m_English[23] = "Line is Busy";
            m_Spanish[23] = "La línea está ocupada";
            m_French[23] = "La ligne est occupée";
            m_German[23] = "Leitung ist besetzt";
            m_Russian[23] = "Линия занята";

            m_English[24] = "Dialing Phone Number...";
            m_Spanish[24] = "Digitando numero telefonico...";
            m_French[24] = "Composition du numéro en cours...";
            m_German[24] = "Telefon-Nummer wird angewählt...";
            m_Russian[24] = "Происходит набор данного номера телефона...";

            m_English[25] = "An error occurred when trying to activate the modem!";
            m_Spanish[25] = "Ocurrió un error al intentar activar el módem.";
            m_French[25] = "Échec de l'activation du modem!";
            m_German[25] = "Beim Versuch, das Modem zu aktivieren, ist ein Fehler aufgetreten!";
            m_Russian[25] = "Ошибка при попытке активации модема!";

            m_English[26] = "A phone number does not exist for this button!!!";
            m_Spanish[26] = "No existe un número de teléfono para este botón.";
            m_French[26] = "Aucun numéro de téléphone n'est associé à ce bouton!";
            m_German[26] = "Für diese Schaltfläche gibt es keine Telefonnummer!";
            m_Russian[26] = "Номер телефона не существует для данной кнопки!!!";

            m_English[27] = "Calling suite...";
            m_Spanish[27] = "Llamando a la suite...";
            m_French[27] = "L'appel est acheminé...";
            m_German[27] = "Suite wird angerufen...";
            m_Russian[27] = "Соединение с комнатой...";

            m_English[28] = "Calling Error!";
            m_Spanish[28] = "Error en la llamada.";
            m_French[28] = "Échec de l'appel!";
            m_German[28] = "Fehler beim Anruf!";
            m_Russian[28] = "Ошибка вызова!";

            m_English[29] = "The phone line is currently busy.";
            m_Spanish[29] = "La linea se encuentra en estos momentos ocupada.";
            m_French[29] = "La ligne est présentement occupée.";
            m_German[29] = "Die Leitung ist zurzeit besetzt.";
            m_Russian[29] = "В данный момент телефонная линия занята.";

            m_English[30] = "Your call will be tried again momentarily.";
            m_Spanish[30] = "Se reintentara realizar su llamada en un momento.";
            m_French[30] = "Votre numéro sera recompose momentanément.";
            m_German[30] = "Es wird umgehend noch einmal versucht, Ihre Verbindung herzustellen.";
            m_Russian[30] = "Через секунду будет осуществлён повторный звонок по набранному Вами номеру.";

            m_English[31] = "The phone line is still busy.";
            m_Spanish[31] = "La linea telefonica aun permanence ocupada.";
            m_French[31] = "La ligne est toujours occupée.";
            m_German[31] = "Die Leitung ist immer noch besetzt.";
            m_Russian[31] = "Телефонная линия занята.";

            // Index 32 and index 33 frame a number. In English, 32 + " 15 " + 33 reads "Expected
            // wait time is 15 seconds".
            m_English[32] = "Expected wait time is";
            m_Spanish[32] = "El tiempo de espera estimado es de";
            m_French[32] = "Le temps d'attente est estimé à";
            m_German[32] = "Die voraussichtliche Wartezeit beträgt";
            m_Russian[32] = "Предполагаемое время ожидания";

            m_English[33] = "seconds";
            m_Spanish[33] = "segundos";
            m_French[33] = "secondes";
            m_German[33] = "sekunden";
            m_Russian[33] = "секунд";

            m_English[34] = "No Dialtone!!!";
            m_Spanish[34] = "No hay tono para marcar.";
            m_French[34] = "Pas de tonalité!";
            m_German[34] = "Kein Wählton!";
            m_Russian[34] = "Отсутствует тональный сигнал готовности!!!";

            m_English[35] = "Please Pick Up the Handset to Talk and Listen";
            m_Spanish[35] = "Por favor, levante el handset para hablar y escuchar";
            m_French[35] = "S'il Vous Plaît prenez le récepteur pour communiquer";
            m_German[35] = "Bitte nehmen Sie den Hörer ab um zu sprechen";
            m_Russian[35] = "Пожалуйста, возьмите трубку, чтобы говорить и слушать";

            // Singular counterpart of index 13, identical apart from the noun.
            m_English[36] = "second before call will end";
            m_Spanish[36] = "segundo antes de que la llamada finalice";
            m_French[36] = "seconde avant la fin de l'appel";
            m_German[36] = "sekunde bis zum Ende des Anrufs";
            m_Russian[36] = "секунда до завершения вызова";

            // The product name QwikID is left untranslated in every language here and at indexes
            // 40 and 41.
            m_English[37] = "Hide QwikID Box";
            m_Spanish[37] = "Cierre la casilla QwikID";
            m_French[37] = "Fermer la QwikID Box";
            m_German[37] = "QwikID-Kasten schließen";
            m_Russian[37] = "Закрыть окно QwikID";

            m_English[38] = "Receiving a Phone Call";
            m_Spanish[38] = "Cómo recibir una llamada telefónica";
            m_French[38] = "En cours de réception d'un appel";
            m_German[38] = "Eingehender Anruf";
            m_Russian[38] = "Прием вызова";

            m_English[39] = "Ring";
            m_Spanish[39] = "Timbre";
            m_French[39] = "Sonnerie";
            m_German[39] = "Klingeln";
            m_Russian[39] = "Звонок";

            m_English[40] = "Getting QwikID Info...";
            m_Spanish[40] = "Descargando la información QwikID...";
            m_French[40] = "En cours de récupération des informations QwikID...";
            m_German[40] = "QwikID-Info wird abgerufen...";
            m_Russian[40] = "Получение данных QwikID...";

            m_English[41] = "No QwikID Info";
            m_Spanish[41] = "No hay información QwikID";
            m_French[41] = "Aucune information QwikID";
            m_German[41] = "Keine QwikID-Info";
            m_Russian[41] = "Отсутствуют данные QwikID";

            m_English[42] = "Would you like to return the call to:";
            m_Spanish[42] = "Desea devolver la llamada a:";
            m_French[42] = "Souhaitez-vous rappeler:";
            m_German[42] = "Möchten Sie den Teilnehmer zurückrufen:";
            m_Russian[42] = "Сделать ответный вызов:";

            m_English[43] = "Return Phone Call";
            m_Spanish[43] = "Devolver la llamada";
            m_French[43] = "Rappeler";
            m_German[43] = "Zurückrufen";
            m_Russian[43] = "Ответный вызов";

            m_English[44] = "System Temporarily Unavailable.";
            m_Spanish[44] = "El sistema está temporalmente fuera de servicio.";
            m_French[44] = "Système temporairement indisponible.";
            m_German[44] = "System vorübergehend nicht verfügbar.";
            m_Russian[44] = "Система временно недоступна.";

            m_English[45] = "We apologize for any inconvenience.";
            m_Spanish[45] = "Pedimos disculpas por la molestia.";
            m_French[45] = "Veuillez nous excuser des désagréments causés.";
            m_German[45] = "Wir entschuldigen uns, falls Ihnen Unannehmlichkeiten entstanden sind.";
            m_Russian[45] = "Приносим извинения за неудобства.";

            // Begins in lower case with "then", so it reads as the second part of a sentence
            // rather than as a message on its own.
            m_English[46] = "then click OK to close this window.";
            m_Spanish[46] = "entonces OK del tecleo para cerrar esta ventana.";
            m_French[46] = "puis OK de clic pour fermer cette fenêtre.";
            m_German[46] = "dann Klicken OK, zum dieses Fensters zu schließen.";
            m_Russian[46] = "затем нажмите кнопку OK, чтобы закрыть это окно.";

            // Indexes 47 to 50 are English in the Spanish, French and German tables; only the
            // Russian table holds translated labels.
            m_English[47] = "Residents";
            m_Spanish[47] = "Residents";
            m_French[47] = "Residents";
            m_German[47] = "Residents";
            m_Russian[47] = "Жильцы";

            m_English[48] = "EMERGENCY";
            m_Spanish[48] = "EMERGENCY";
            m_French[48] = "EMERGENCY";
            m_German[48] = "EMERGENCY";
            m_Russian[48] = "Экстренный";

            m_English[49] = "Off Premises";
            m_Spanish[49] = "Off Premises";
            m_French[49] = "Off Premises";
            m_German[49] = "Off Premises";
            m_Russian[49] = "Отсутствует";

            m_English[50] = "Switch Console";
            m_Spanish[50] = "Switch Console";
            m_French[50] = "Switch Console";
            m_German[50] = "Switch Console";
            m_Russian[50] = "Коммутатор";

            m_English[51] = "Reset";
            m_Spanish[51] = "Reajuste";
            m_French[51] = "Remise";
            m_German[51] = "Zurückstellen";
            m_Russian[51] = "Сброс";

            // Quotes the label of the reset button. The Spanish, French and German entries quote
            // the English "Reset", while the Russian entry quotes its own index 51 text, "Сброс".
            m_English[52] = "Touch \"Reset\" to Start Over";
            m_Spanish[52] = "\"Reset\" del tacto a comenzar encima";
            m_French[52] = "\"Reset\" de contact à commencer plus de";
            m_German[52] = "Note \"Reset\", zum rüber zu beginnen";
            m_Russian[52] = "Прикоснитесь к надписи \"Сброс\", чтобы начать заново";

            // Shown after a directory search that finds nothing, alongside index 52's prompt to
            // start over.
            m_English[53] = "No matches found! Please try again.";
            m_Spanish[53] = "¡Ningunos fósforos encontraron! Por favor intento otra vez.";
            m_French[53] = "Aucunes allumettes trouvées ! Svp essai encore.";
            m_German[53] = "Keine Gleichen gefunden! Bitte Versuch wieder.";
            m_Russian[53] = "Соответствия не найдены! Повторите попытку.";

            m_English[54] = "Please follow directions shown.";
            m_Spanish[54] = "Por favor siga las direcciones indicadas.";
            m_French[54] = "S'il Vous Plaît suivre les indications.";
            m_German[54] = "Bitte folgen Sie den Anweisungen.";
            m_Russian[54] = "Пожалуйста, следуйте указанным инструкциям.";
        }

        /// <summary>
        /// Setting the default also makes it the current language, so assigning defaultLang again
        /// returns the display to the default after currentLang was changed.
        /// </summary>
        public string defaultLang
        {
            get { return m_default; }
            set { m_default = value; m_current = m_default; }
        }
        /// <summary>
        /// Changes only the language that GetText(index) uses; defaultLang keeps its value.
        /// </summary>
        public string currentLang
        {
            get { return m_current; }
            set { m_current = value; }
        }

        /// <summary>
        /// Uses the current language. For example, with currentLang "French", GetText(11) returns
        /// "APPEL".
        /// </summary>
        public string GetText(int index)
        {
            return Text(index, m_current);
        }

        /// <summary>
        /// Ignores currentLang and leaves it unchanged, for a single lookup in another language.
        /// </summary>
        public string GetText(int index, string language)
        {
            return Text(index, language);
        }

        /// <summary>
        /// The language must not be null, because ToUpper is called on it directly. The index must
        /// be from 0 to 55, or the array access throws IndexOutOfRangeException.
        /// </summary>
        private string Text(int index, string language)
        {
            string strText = "";

            // Upper-casing makes the match case-insensitive, so "spanish", "Spanish" and "SPANISH"
            // all select the Spanish table.
            switch (language.ToUpper())
            {
                case "SPANISH":
                    strText = m_Spanish[index];
                    break;

                case "FRENCH":
                    strText = m_French[index];
                    break;

                case "GERMAN":
                    strText = m_German[index];
                    break;

                case "RUSSIAN":
                    strText = m_Russian[index];
                    break;

                // Catches "ENGLISH", an empty string and any name not listed. For example,
                // Text(17, "Italian") returns "OK".
                default:
                    strText = m_English[index];
                    break;
            }

            return strText;
        }

        /// <summary>
        /// Accepts the same names as Text and matches them the same way, so the flag shown and the
        /// text shown always agree for a given language name. A null name throws as it does in
        /// Text.
        /// </summary>
        public System.Drawing.Bitmap GetFlag(string language)
        {
            System.Drawing.Bitmap b;

            switch (language.ToUpper())
            {
                case "SPANISH":
                    b = PelviRio.Properties.Resources.spain_flag_32x32;
                    break;

                case "FRENCH":
                    b = PelviRio.Properties.Resources.france_flag_32x32;
                    break;

                case "GERMAN":
                    b = PelviRio.Properties.Resources.germany_flag_32x32;
                    break;

                case "RUSSIAN":
                    b = PelviRio.Properties.Resources.russia_flag_32x32;
                    break;

                default:
                    // The English table and any unrecognised name both get this flag.
                    b = PelviRio.Properties.Resources.usa_flag_32x32;
                    break;
            }

            return b;
        }

    }



}
