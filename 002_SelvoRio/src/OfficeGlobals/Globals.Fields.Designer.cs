namespace OfficeGlobals {
    /// <summary>
    /// The fields behind Globals' accessors.
    /// </summary>
    internal sealed partial class Globals {
        private static global::SelvoRio.ThisAddIn thisAddIn;

        private static global::Microsoft.Office.Tools.Outlook.Factory factory;

        private static global::OutlookRibbon.OutlookRibbonCollection ribbonHost;

        private static global::OfficeGlobals.FormRegionCollection formRegionHost;
    }
}
