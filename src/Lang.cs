/*
 * Holds the interface text for three languages as string tables indexed by the integer keys
 * declared below, and serves text from whichever table is selected. init must run first. It fills
 * the shared static list Languages with English, French and Spanish tables in that order, so their
 * positions 0, 1 and 2 are the values setLanguage accepts. get reads one key from the selected
 * table, and getNames collects each table's NAME entry in list order. All of this state is static
 * and shared by every caller.
 */
using System;
using System.Collections.Generic;

namespace V8_Timeout
{
    class Lang
    {
        /// <summary>
        /// Each key is a slot index into every language table, so keys must stay distinct and below
        /// 1024, the table length. A key that a language leaves unset reads back as null.
        /// </summary>
        public static int NAME = 0;
        public static int MENU_FILE = 1;
        public static int MENU_EXIT = 2;
        public static int MENU_LANGUAGE = 3;
        public static int AUTOMATIC = 4;
        public static int IDENTIFICATION = 5;
        public static int PHONE1 = 6;
        public static int PHONE2 = 7;
        public static int CONFIGURATION = 8;
        public static int READ = 9;
        public static int WRITE = 10;
        public static int CLEAR = 11;
        public static int ERROR_NO_PORT = 12;
        public static int ERROR = 13;
        public static int ERROR_NO_TRANSPONDER = 14;
        public static int ERROR_BAD_APPLICATION = 15;
        public static int ERROR_NO_READER = 16;
        public static int FOUND_IN_MEMORY = 17;
        public static int BAD_VALUE = 18;
        public static int SUCCESS = 19;
        public static int PRELOAD = 20;
        public static int CONFIRMATION = 21;
        public static int READY_TO_WRITE = 22;
        public static int WRITE_PHONES = 23;
        public static int BT_OFF = 24;
        public static int BT_OK = 25;
        public static int BT_PAIRING_ERROR = 26;
        public static int BT_ALREADY_PAIRED = 27;
        public static int APP_UPDATING = 28;
        public static int APP_UPDATED = 29;
        public static int APP_UPDATE_ERROR = 30;

        /// <summary>
        /// Position in Languages of the active table. It starts at 0, so English is served until
        /// setLanguage picks another table.
        /// </summary>
        static int selected = 0;
        /// <summary>
        /// One 1024-slot table per language, in the order init adds them, so a table's position is
        /// its language number.
        /// </summary>
        static List<string[]> Languages = new List<string[]>();

        /// <summary>
        /// Builds and appends the three tables without clearing Languages, so English, French and
        /// Spanish stay at positions 0, 1 and 2 even if it runs again. Until it has run once, get
        /// throws because the list is empty, and getNames returns an empty array.
        /// </summary>
        public static void init()
        {

            // Slots beyond the thirty-one keys set here, 0 to 30, stay null.
            string[] lang = new string[1024];
            lang[NAME] = "English";
            lang[MENU_FILE] = "File";
            lang[MENU_EXIT] = "Exit";
            lang[MENU_LANGUAGE] = "Language";
            lang[AUTOMATIC] = "Automatic";
            lang[IDENTIFICATION] = "Identification";
            lang[PHONE1] = "Phone 1";
            lang[PHONE2] = "Phone 2";
            lang[CONFIGURATION] = "Configuration";
            lang[READ] = "Read";
            lang[WRITE] = "Write";
            lang[CLEAR] = "Clear";
            lang[ERROR_NO_PORT] = "Error, no serial port found. Please connect RT100v8 and turn it on ...";
            lang[ERROR] = "Error";
            lang[ERROR_NO_TRANSPONDER] = "No transponder found";
            lang[ERROR_BAD_APPLICATION] = "Bad application loaded in reader";
            lang[ERROR_NO_READER] = "No reader found";
            lang[FOUND_IN_MEMORY] = "found a transponder in reader memory";
            lang[BAD_VALUE] = "Bad value";
            lang[SUCCESS] = "Success";
            lang[PRELOAD] = "No transponder found. Do you want to load data in reader memory ?";
            lang[CONFIRMATION] = "Confirmation";
            lang[READY_TO_WRITE] = "Reader is ready to write, you can disconnect it from the computer";
            lang[WRITE_PHONES] = "Write Phones 1 + 2";
            lang[BT_OFF] = "No bluetooth module found";
            lang[BT_OK] = "Device successfully paired !";
            lang[BT_PAIRING_ERROR] = "Pairing error";
            lang[BT_ALREADY_PAIRED] = "This device is already paired";
            lang[APP_UPDATING] = "Updating RT100-V8 reader ...";
            lang[APP_UPDATED] = "Reader has been updated, please scan a transponder again";
            lang[APP_UPDATE_ERROR] = "Failed to update";
            // First table added, so it becomes language 0, the default and the fallback for
            // out-of-range choices.
            Languages.Add(lang);

            lang = new string[1024];
            lang[NAME] = "Français";
            lang[MENU_FILE] = "Fichier";
            lang[MENU_EXIT] = "Quitter";
            lang[MENU_LANGUAGE] = "Langue";
            lang[AUTOMATIC] = "Automatique";
            lang[IDENTIFICATION] = "Identification";
            lang[PHONE1] = "Téléphone 1";
            lang[PHONE2] = "Téléphone 2";
            lang[CONFIGURATION] = "Configuration";
            lang[READ] = "Lire";
            lang[WRITE] = "Ecrire";
            lang[CLEAR] = "Effacer";
            lang[ERROR_NO_PORT] = "Erreur, aucun port série détecté. Connecter un RT100v8, puis le mettre en marche ...";
            lang[ERROR] = "Erreur";
            lang[ERROR_NO_TRANSPONDER] = "Aucune puce trouvée";
            lang[ERROR_BAD_APPLICATION] = "Mauvaise application chargée dans le lecteur";
            lang[ERROR_NO_READER] = "Aucun lecteur détecté";
            lang[FOUND_IN_MEMORY] = "Puce trouvée dans la mémoire du lecteur";
            lang[BAD_VALUE] = "Mauvaise valeur";
            lang[SUCCESS] = "Succès";
            lang[PRELOAD] = "Aucune puce trouvée. Voulez vous charger les données dans la mémoire du lecteur ?";
            lang[CONFIRMATION] = "Confirmation";
            lang[READY_TO_WRITE] = "Le lecteur est prêt pour écrire, vous pouvez le déconnecter si besoin";
            lang[WRITE_PHONES] = "Ecrire Téléphones 1 + 2";
            lang[BT_OFF] = "Aucun module bluetooth trouvé";
            lang[BT_OK] = "Périphérique ajouté avec succès !";
            lang[BT_PAIRING_ERROR] = "Appairage impossible";
            lang[BT_ALREADY_PAIRED] = "Ce périphérique est déjà appairé";
            lang[APP_UPDATING] = "Mise à jour du lecteur RT100-V8 ...";
            lang[APP_UPDATED] = "Le lecteur a été mis à jour, merci de scanner à nouveau";
            lang[APP_UPDATE_ERROR] = "Echec de la mise à jour";
            // Second table, language 1.
            Languages.Add(lang);

            lang = new string[1024];
            lang[NAME] = "Español";
            lang[MENU_FILE] = "Archivo";
            lang[MENU_EXIT] = "Salir";
            lang[MENU_LANGUAGE] = "Lengua";
            lang[AUTOMATIC] = "Automático";
            lang[IDENTIFICATION] = "Identificación";
            lang[PHONE1] = "Teléfono 1";
            lang[PHONE2] = "Teléfono 2";
            lang[CONFIGURATION] = "Configuración";
            lang[READ] = "Leer";
            lang[WRITE] = "Escribir";
            lang[CLEAR] = "Borrar";
            lang[ERROR_NO_PORT] = "Error, ningun puerto serie detectado." +
                 "Conectar el lector RT100v8 y luego encenderlo.";
            lang[ERROR] = "Error";
            lang[ERROR_NO_TRANSPONDER] = "Ningun chip encontrado";
            lang[ERROR_BAD_APPLICATION] = "Mala aplicacion cargada en el lector";
            lang[ERROR_NO_READER] = "Ningun lectore encontrado";
            lang[FOUND_IN_MEMORY] = "Chip encontrado en la memoria del lector";
            lang[BAD_VALUE] = "Valor incorrecto";
            lang[SUCCESS] = "Excito";
            lang[PRELOAD] = "Ningun chip encontrado." +
                "Quiere usted cargar los datos en la memoria del lector ?";
            lang[CONFIRMATION] = "Confirmar";
            lang[READY_TO_WRITE] = "El lector esta listo para escribir," +
                "usted puede desconectarlo si lo desea";
            lang[WRITE_PHONES] = "Escribir Teléfonos 1 + 2";
            lang[BT_OFF] = "Ningún módulo bluetooth encontró";
            lang[BT_OK] = "Dispositivo emparejado con éxito";
            lang[BT_PAIRING_ERROR] = "Emparejamiento error";
            lang[BT_ALREADY_PAIRED] = "Este dispositivo ya está emparejado";
            lang[APP_UPDATING] = "Actualización del RT100-V8 lector ...";
            lang[APP_UPDATED] = "Lector ha sido actualizado";
            lang[APP_UPDATE_ERROR] = "Error al actualizar";
            // Third table, language 2. setLanguage maps any higher index back to 0.
            Languages.Add(lang);

        }

        /// <summary>
        /// Any index outside 1 to Count-1 falls back to 0 instead of failing. With three tables,
        /// setLanguage(2) selects Spanish, while setLanguage(3) or setLanguage(-1) selects English;
        /// index 0 also reaches 0 through the else branch.
        /// </summary>
        public static void setLanguage(int index)
        {
            if (index > 0 && index < Languages.Count)
            {
                selected = index;
            }
            else
            {
                selected = 0;
            }
        }

        /// <summary>
        /// Looks up the key in the selected table; with French selected, get(SUCCESS) returns
        /// "Succès". A key from 31 to 1023 returns null, and a negative key or one of 1024 or more
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static String get(int index)
        {
            return Languages[selected][index];
        }

        /// <summary>
        /// Position i of the result matches language i, so it is the value to pass to setLanguage
        /// for that name.
        /// </summary>
        public static string[] getNames()
        {
            string[] result = new String[Languages.Count];
            for (int i = 0; i < Languages.Count; i++)
            {
                result[i] = Languages[i][NAME];
            }
            return result;
        }
    }
}
