/*
 * Maps the appointment task pane's Visible flag onto the shared preference
 * OutlookAppointmentTaskPaneVisible, for both reading and writing.
 */
namespace AppointmentTaskPanes {
	class AppointmentTaskPaneSetting : TaskPaneSetting {
		public bool Visible {
			get {
				return AbstractNorlaniaAddIn.Preferences.Instance.OutlookAppointmentTaskPaneVisible;
			}
			set {
				AbstractNorlaniaAddIn.Preferences.Instance.OutlookAppointmentTaskPaneVisible = value;
			}
		}
	}
}
