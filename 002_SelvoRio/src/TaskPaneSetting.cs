/// <summary>
/// Whether the sidebar shows in one kind of Outlook window, kept in the preferences.
/// </summary>
interface TaskPaneSetting {
	bool Visible { get; set; }
}
