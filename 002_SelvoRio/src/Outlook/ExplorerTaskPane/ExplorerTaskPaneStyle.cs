/*
 * Backs the explorer task pane style's width with the shared preferences object.
 */
namespace Outlook.ExplorerTaskPane
{
    class ExplorerTaskPaneStyle : AbstractNorlaniaAddIn.CustomTaskPaneStyle
    {

        /// <summary>
        /// Other instances of this style see any width set here, since none is stored locally.
        /// </summary>
        public int Width
        {
            get { return AbstractNorlaniaAddIn.Preferences.Instance.OutlookExplorerTaskPaneWidth; }
            set { AbstractNorlaniaAddIn.Preferences.Instance.OutlookExplorerTaskPaneWidth = value; }
        }
    }
}
