namespace AbstractNorlaniaAddIn
{
    public delegate void WebContextChanged(WebContext webContext);

    public delegate bool RibbonVisibleFunc(object window);

    public delegate bool RibbonEnabledFunc(object window);

    public delegate bool RibbonPressedFunc(object window);

    public delegate void RibbonButtonAction(object window);

    public delegate void RibbonCheckboxAction(object window, bool pressed);

    /// <summary>
    /// Builds the ribbon of one Office application.
    /// </summary>
    public interface IRibbonFactory
    {
        Ribbon Create();
    }

    /// <summary>
    /// The width of one kind of task pane, kept in the preferences.
    /// </summary>
    public interface CustomTaskPaneStyle
    {
        int Width { get; set; }
    }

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

    /// <summary>
    /// Keys and action ids of the default ribbon buttons, and the ribbon ids they show in.
    /// </summary>
    public static class GlobalVars
    {
        public const string RibbonId_EditAnalysisWS_Document_GroupShellBar = "EditAnalysisWS_Document_GroupShellBar";
        public const string RibbonId_EditAnalysisWS_Document = "EditAnalysisWS_Document";
        public const string RibbonId_EditAbstractProcess_Document = "EditAbstractProcess_Document";
        public const string RibbonId_EditCustomer_Explorer = "EditCustomer_Explorer";
        public const string RibbonId_EditAnalysisWS_Explorer = "EditAnalysisWS_Explorer";
        public const string RibbonId_EditAbstractProcess_Explorer = "EditAbstractProcess_Explorer";

        public const string ActionId_EditCustomer = "EditCustomer";
        public const string ActionId_EditAnalysisWS = "EditAnalysisWS";
        public const string ActionId_EditAbstractProcess = "EditAbstractProcess";

        public const string RIBBON_FILTER_DOCUMENT_INLINE = RibbonConstants.RIBBON_ID_WORD_DOCUMENT;
        public const string RIBBON_FILTER_EXPLORER = RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER;
    }

    public static class Cons
    {
        public const string cPATHSYM = "\\";
        public const string cEQ = "=";
    }
}
