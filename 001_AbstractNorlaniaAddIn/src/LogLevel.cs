namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// From the most verbose to the most severe; Log writes a message whose level is at least
    /// the chosen one.
    /// </summary>
    public enum LogLevel
    {
        TRACE,
        DEBUG,
        INFO,
        WARNING,
        ERROR
    }
}
