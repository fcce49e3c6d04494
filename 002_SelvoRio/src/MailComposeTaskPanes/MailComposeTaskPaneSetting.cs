/*
 * Maps the mail compose task pane's Visible flag onto the shared preference
 * OutlookMailComposeTaskPaneVisible, for both reading and writing.
 */
namespace MailComposeTaskPanes {
	class MailComposeTaskPaneSetting : TaskPaneSetting {
		public bool Visible {
			get {
				return AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailComposeTaskPaneVisible;
			}
			set {
				AbstractNorlaniaAddIn.Preferences.Instance.OutlookMailComposeTaskPaneVisible = value;
			}
		}
	}
}
