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

    public static class AppState
    {
        /// <summary>
        /// When set, nothing more is written to the log.
        /// </summary>
        public static bool AbortLog { get; set; }
    }

    public static class DebugUtil
    {
        private static int lastDebugId;

        /// <summary>
        /// A new number on each call, to tell add-in instances apart in the log.
        /// </summary>
        public static int NextDebugId
        {
            get { return System.Threading.Interlocked.Increment(ref lastDebugId); }
        }
    }
}
