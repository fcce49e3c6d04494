namespace WelsaTec
{
    /// <summary>
    /// The add-in and its factory, as VSTO hands them to the rest of the add-in.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Word.Factory Factory { get; set; }
    }
}
