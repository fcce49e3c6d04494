namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// The access token that a trigger document or mail hands to the portal.
    /// </summary>
    public class AddInAuthToken
    {
        public string RawToken { get; private set; }

        /// <summary>
        /// Keeps the token; false when there is none.
        /// </summary>
        public bool Parse(string raw)
        {
            RawToken = raw;
            return !string.IsNullOrWhiteSpace(raw);
        }
    }
}
