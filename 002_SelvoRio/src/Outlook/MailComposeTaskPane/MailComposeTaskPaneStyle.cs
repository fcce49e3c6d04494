/*
 * Backs the mail compose task pane style's width with the shared preferences object.
 */
namespace Outlook.MailComposeTaskPane
{
    class MailComposeTaskPaneStyle : AbstractNorlaniaAddIn.CustomTaskPaneStyle
    {

        /// <summary>
        /// Reads and writes use OutlookMailComposeTaskPaneWidth, separate from the other panes'
        /// widths.
        /// </summary>
        public int Width
        {
            get { return AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailComposeTaskPaneWidth; }
            set { AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailComposeTaskPaneWidth = value; }
        }
    }
}
