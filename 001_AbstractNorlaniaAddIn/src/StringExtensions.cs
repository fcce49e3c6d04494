using System;
using System.IO;
using System.Linq;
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

    /// <summary>
    /// Tells a file's kind by its extension, ignoring case.
    /// </summary>
    public static class FileFormatStringExtension
    {
        private static bool HasExtension(string filename, params string[] extensions)
        {
            string extension = Path.GetExtension(filename ?? "").ToLowerInvariant();
            return extensions.Contains(extension);
        }

        public static bool IsTextFile(this string filename)
        {
            return HasExtension(filename, ".txt", ".text", ".csv", ".log");
        }

        public static bool IsWordFile(this string filename)
        {
            return HasExtension(filename, ".doc", ".docx", ".docm", ".dot", ".dotx", ".dotm", ".rtf", ".odt");
        }

        public static bool IsImageFile(this string filename)
        {
            return HasExtension(filename, ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff", ".emf", ".wmf");
        }

        public static bool IsPdfFile(this string filename)
        {
            return HasExtension(filename, ".pdf");
        }

        public static bool IsExcelFile(this string filename)
        {
            return HasExtension(filename, ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx");
        }
    }
}
