namespace AbstractNorlaniaAddIn
{
    public static class RibbonFactory
    {
        /// <summary>
        /// The flags of the default ribbon buttons: a document button opens a new document, an
        /// explorer button starts a new mail.
        /// </summary>
        public enum ButtonFlags
        {
            RIBBONOUTPUT__DEFAULT_ONLY_TRUST_CENTERED = RibbonDTO.FLAG_NEW_DOCUMENT,
            RIBBONOUTPUT__EXPLORER = RibbonDTO.FLAG_COMPOSE_NEW_MAIL
        }
    }
}
