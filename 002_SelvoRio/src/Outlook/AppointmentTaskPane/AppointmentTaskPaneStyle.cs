/*
 * Backs the appointment task pane style's width with the shared preferences object.
 */
namespace Outlook.AppointmentTaskPane
{
    class AppointmentTaskPaneStyle : AbstractNorlaniaAddIn.CustomTaskPaneStyle
    {

        /// <summary>
        /// No local field: each read or write goes straight through Preferences.Instance.
        /// </summary>
        public int Width
        {
            get { return AbstractNorlaniaAddIn.Preferences.Instance.OutlookAppointmentTaskPaneWidth; }
            set { AbstractNorlaniaAddIn.Preferences.Instance.OutlookAppointmentTaskPaneWidth = value; }
        }
    }
}
