/*
 * Backs the mail read task pane style's width with the shared preferences object.
 */
namespace Outlook.MailReadTaskPane
{
    class MailReadTaskPaneStyle : AbstractNorlaniaAddIn.CustomTaskPaneStyle
    {

        /// <summary>
        /// Passes values through without checks, so any int reaches OutlookMailReadTaskPaneWidth.
        /// </summary>
        public int Width
        {
            get { return AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailReadTaskPaneWidth; }
            set { AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailReadTaskPaneWidth = value; }
        }
    }
}
