/*
 * Extension methods that classify a file name by its extension; each public check passes a fixed
 * list of dotted, lower-case extensions to one shared helper.
 */
using System.IO;
using System.Linq;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Tells a file's kind by its extension, ignoring case.
    /// </summary>
    public static class FileFormatStringExtension
    {
        private static bool HasExtension(string filename, params string[] extensions)
        {
            // A null name becomes empty, and Path.GetExtension keeps the dot, so "Report.DOCX"
            // gives ".docx"; a name with no extension matches no list.
            string extension = Path.GetExtension(filename ?? "").ToLowerInvariant();
            return extensions.Contains(extension);
        }

        public static bool IsTextFile(this string filename)
        {
            return HasExtension(filename, ".txt", ".text", ".csv", ".log");
        }

        public static bool IsWordFile(this string filename)
        {
            // Rich text and OpenDocument text also count as Word files.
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
