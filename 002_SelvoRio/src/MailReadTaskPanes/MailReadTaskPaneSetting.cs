/*
 * Maps the mail read task pane's Visible flag onto the shared preference
 * OutlookMailReadTaskPaneVisible, for both reading and writing.
 */
namespace MailReadTaskPanes {
	class MailReadTaskPaneSetting : TaskPaneSetting {
		public bool Visible {
			get {
				return AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailReadTaskPaneVisible;
			}
			set {
				AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailReadTaskPaneVisible = value;
			}
		}
	}
}
