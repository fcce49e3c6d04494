namespace AbstractNorlaniaAddIn
{
    public static class AppState
    {
        /// <summary>
        /// When set, nothing more is written to the log.
        /// </summary>
        public static bool AbortLog { get; set; }
    }
}
