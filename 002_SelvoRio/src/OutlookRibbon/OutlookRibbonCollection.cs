namespace OutlookRibbon
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class OutlookRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal OutlookRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }

        internal OutlookRibbonCollection GetInspectorCollection(Microsoft.Office.Interop.Outlook.Inspector inspector)
        {
            return this.GetRibbonContextCollection<OutlookRibbonCollection>(inspector);
        }

        internal OutlookRibbonCollection GetExplorerCollection(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            return this.GetRibbonContextCollection<OutlookRibbonCollection>(explorer);
        }
    }
}
