namespace AbstractNorlaniaAddIn
{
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
