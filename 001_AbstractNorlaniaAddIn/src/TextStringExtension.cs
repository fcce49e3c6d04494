using System;
using System.Text;
using System.Text.RegularExpressions;

namespace AbstractNorlaniaAddIn
{
    public static class TextStringExtension
    {
        private static readonly Regex lineBreaks = new Regex("\r\n|\r|\n");

        /// <summary>
        /// Turns every line break of the page's text, "\r\n", "\r" or "\n", into one
        /// Environment.NewLine.
        /// </summary>
        public static string ConvertCRLFToNewLines(this string text)
        {
            return text == null ? null : lineBreaks.Replace(text, Environment.NewLine);
        }

        /// <summary>
        /// The UTF-8 bytes of the text as Base64.
        /// </summary>
        public static string ToBase64(this string text)
        {
            return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The text that ToBase64 encoded, or null when the text is not Base64.
        /// </summary>
        public static string FromBase64(this string base64)
        {
            if (base64 == null)
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
