namespace AbstractNorlaniaAddIn
{
    public class RibbonConstants
    {
        // muß im Office-Command-Set und in der xml-Datei am gleichen Knoten 'customTabs' identisch sein 
        // und darf (wegen Kompatibilitätsgründen) nicht geändert werden.
        public const string NORLANIA_RIBBON_TAB = "customTabNorlania";     

        /// <summary>
        /// These must match, character for character, the ribbon IDs the Office hosts pass to the
        /// add-in, or the host window goes unrecognised.
        /// </summary>
        public const string RIBBON_ID_WORD_DOCUMENT = "Microsoft.Word.Document";
        public const string RIBBON_ID_OUTLOOK_EXPLORER = "Microsoft.Outlook.Explorer";
        public const  string RIBBON_ID_OUTLOOK_MAIL_READ = "Microsoft.Outlook.Mail.Read";
        public const string RIBBON_ID_OUTLOOK_MAIL_COMPOSE = "Microsoft.Outlook.Mail.Compose";
        public const  string RIBBON_ID_OUTLOOK_APPOINTMENT = "Microsoft.Outlook.Appointment";
        public const string RIBBON_ID_ONENOTE_APPLICATION = "Microsoft.OneNote";
    }
}
