/*
 * Maps the explorer task pane's Visible flag onto the shared preference
 * OutlookExplorerTaskPaneVisible, for both reading and writing.
 */
namespace ExplorerTaskPanes {
	class ExplorerTaskPaneSetting : TaskPaneSetting {
		public bool Visible {
			get {
				return AbstractNorlaniaAddIn.Preferences.Instance.OutlookExplorerTaskPaneVisible;
			}
			set {
				AbstractNorlaniaAddIn.Preferences.Instance.OutlookExplorerTaskPaneVisible = value;
			}
		}
	}
}
