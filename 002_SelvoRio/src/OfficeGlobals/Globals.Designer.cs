namespace OfficeGlobals {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    internal sealed partial class Globals {
        
        private Globals() {
        }
        
        internal static global::SelvoRio.ThisAddIn ThisAddIn
        {
            get
            {
                return global::OfficeGlobals.Globals.thisAddIn;
            }
            set
            {
                if ((global::OfficeGlobals.Globals.thisAddIn == null))
                {
                    global::OfficeGlobals.Globals.thisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static global::Microsoft.Office.Tools.Outlook.Factory GetFactory() {
            return global::OfficeGlobals.Globals.factory;
        }
        
        internal static void SetFactory(global::Microsoft.Office.Tools.Outlook.Factory p) {
            if ((global::OfficeGlobals.Globals.factory == null)) {
                global::OfficeGlobals.Globals.factory = p;
            }
            else {
                throw new System.NotSupportedException();
            }
        }
        
        internal static global::OutlookRibbon.OutlookRibbonCollection GetRibbon() {
            if ((global::OfficeGlobals.Globals.ribbonHost == null)) {
                global::OfficeGlobals.Globals.ribbonHost = new global::OutlookRibbon.OutlookRibbonCollection(global::OfficeGlobals.Globals.factory.GetRibbonFactory());
            }
            return global::OfficeGlobals.Globals.ribbonHost;
        }
        
        internal static global::OfficeGlobals.FormRegionCollection GetFormRegionHost() {
            if ((global::OfficeGlobals.Globals.formRegionHost == null)) {
                global::OfficeGlobals.Globals.formRegionHost = new global::OfficeGlobals.FormRegionCollection(ThisAddIn.GetFormRegions());
            }
            return global::OfficeGlobals.Globals.formRegionHost;
        }
    }
}
