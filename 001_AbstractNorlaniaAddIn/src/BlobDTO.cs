using System;
using System.Web.Script.Serialization;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// zur Aufbewahrung des Datenblobs
    /// </summary>
    public class BlobDTO
    {
        /// <summary>
        /// Both properties share one field. JSON only sees content, as Base64, because
        /// contentAsByteArray is excluded by ScriptIgnore.
        /// </summary>
        private String m_filename;
        private byte[] m_contentAsByteArray;
        private Boolean m_asIcon;
        private Boolean m_preserveMailSignature;

        public String filename { get { return m_filename; } set { m_filename = value; } }

        /// <summary>
        /// read/write der Inhalt als Bytearray.
        /// Zugriff via Javascript solle nur über "blob.content" erfolgen <p>
        /// schreibe base64-String als byte[]
        /// </summary>
        [ScriptIgnore]
        public byte[] contentAsByteArray
        {
            get
            {
                return m_contentAsByteArray;
            }
            set
            {
                m_contentAsByteArray = value;
            }
        }

        /// <summary>
        /// read/write der Inhalt als base64-String.
        /// schreiben != null --> mache byte[]<p>
        /// schreiben == null --> setze content = null<p>
        /// lesen != null --> mache String<p>
        /// lesen == null --> Rückgabe "null"<p>
        /// </summary>
        public string content
        {
            get
            {
                // A null array gives null, and an empty array gives "".
                return contentAsByteArray != null ? System.Convert.ToBase64String(contentAsByteArray) : null;
            }
            set
            {
                // Both null and "" store null, so an empty array does not round-trip. Invalid
                // Base64 throws FormatException.
                contentAsByteArray = string.IsNullOrEmpty(value) ? null : Convert.FromBase64String(value);
            }
        }

        public Boolean asIcon { get { return m_asIcon; } set { m_asIcon = value; } }
        public Boolean preserveMailSignature { get { return m_preserveMailSignature; } set { m_preserveMailSignature = value; } }
    }
}
