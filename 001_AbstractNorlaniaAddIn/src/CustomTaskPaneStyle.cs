namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// The width of one kind of task pane, kept in the preferences.
    /// </summary>
    public interface CustomTaskPaneStyle
    {
        int Width { get; set; }
    }
}
