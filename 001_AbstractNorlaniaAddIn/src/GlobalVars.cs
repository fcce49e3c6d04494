/*
 * Plain string constants with no behaviour; each value equals its name after the prefix, and the
 * two filters alias RibbonConstants ids.
 */
namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Keys and action ids of the default ribbon buttons, and the ribbon ids they show in.
    /// </summary>
    public static class GlobalVars
    {
        /// <summary>
        /// Each ribbon id joins an action id with the window kind, Document or Explorer, as
        /// EditCustomer_Explorer does with EditCustomer.
        /// </summary>
        public const string RibbonId_EditAnalysisWS_Document_GroupShellBar = "EditAnalysisWS_Document_GroupShellBar";
        public const string RibbonId_EditAnalysisWS_Document = "EditAnalysisWS_Document";
        public const string RibbonId_EditAbstractProcess_Document = "EditAbstractProcess_Document";
        public const string RibbonId_EditCustomer_Explorer = "EditCustomer_Explorer";
        public const string RibbonId_EditAnalysisWS_Explorer = "EditAnalysisWS_Explorer";
        public const string RibbonId_EditAbstractProcess_Explorer = "EditAbstractProcess_Explorer";

        public const string ActionId_EditCustomer = "EditCustomer";
        public const string ActionId_EditAnalysisWS = "EditAnalysisWS";
        public const string ActionId_EditAbstractProcess = "EditAbstractProcess";

        /// <summary>
        /// Constant aliases, so a change in RibbonConstants carries over here on rebuild.
        /// </summary>
        public const string RIBBON_FILTER_DOCUMENT_INLINE = RibbonConstants.RIBBON_ID_WORD_DOCUMENT;
        public const string RIBBON_FILTER_EXPLORER = RibbonConstants.RIBBON_ID_OUTLOOK_EXPLORER;
    }
}
