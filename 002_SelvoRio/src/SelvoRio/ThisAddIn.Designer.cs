namespace SelvoRio
{
    using OfficeGlobals;

    /// <summary>
    /// The designer part of the add-in: what VSTO hands it and the ribbon it builds.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        internal Microsoft.Office.Interop.Outlook.Application Application;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        private AbstractNorlaniaAddIn.Ribbon ribbon;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider)
        {
            Globals.SetFactory(factory);
        }
    }
}
