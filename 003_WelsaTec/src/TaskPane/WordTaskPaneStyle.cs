/*
 * A Word task pane style whose Width reads and writes WordTaskPaneWidth on the shared Preferences
 * instance, so the width is stored there.
 */
using AbstractNorlaniaAddIn;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;

namespace WelsaTec.TaskPane
{
    internal class WordTaskPaneStyle : CustomTaskPaneStyle
    {
        #region *********************properties*********************
        public int Width
        {
            get { return Preferences.Instance.WordTaskPaneWidth; }
            set { Preferences.Instance.WordTaskPaneWidth = value; }
        }
        #endregion
    }
}
