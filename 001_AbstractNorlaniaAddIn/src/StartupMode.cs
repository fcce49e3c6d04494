namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// The log level chosen for the next start; Default logs warnings and errors.
    /// </summary>
    public enum StartupMode
    {
        Default,
        Trace,
        Debug,
        Info
    }
}
