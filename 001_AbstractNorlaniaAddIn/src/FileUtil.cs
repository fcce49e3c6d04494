using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Diese Klasse enthält Utilityfunktionen für Dateien und Tempfiles.
    /// </summary>
    public sealed class FileUtil
    {
        /// <summary>
        /// Holds both the file paths and their per-call folders, in the order NewTempFile adds
        /// them. DeleteTempFiles empties the list.
        /// </summary>
        private static readonly List<string> tempFiles = new List<string>();

        /// <summary>
        /// Bracketed counters like " (2)" or "[3]" are removed wherever they occur. Underscore
        /// counters like "_4" are removed only at the end.
        /// </summary>
        private static Regex fileNameNumberSuffix = new Regex(@"(\s*[\(\[]\d+[\)\]])|(_+\d+)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Slashes, backslashes and colons are replaced by the DEFAULT_FILENAME text, not dropped.
        /// For example, "a/b" becomes "aUNNAMED_FILEb".
        /// </summary>
        private static Regex invalidCharsPattern = new Regex(@"[/\\:]");
        /// <summary>
        /// Control characters are also replaced by the DEFAULT_FILENAME text.
        /// </summary>
        private static Regex unicodeControlChars = new Regex("[\x00-\x1F\x7F-\x9F]");
        private static Regex trailingDotsOrWhiteSpaces = new Regex(@"((^\.+)|(\.+$)|(^\s+)|(\s+$))");
        private static string DEFAULT_FILENAME = "UNNAMED_FILE";

        /// <summary>
        /// Privater Konstruktor, um eine Instanzenbildung zu verhindern
        /// </summary>
        private FileUtil() { }

        /// <summary>
        /// gibt das Installationsverzeichnis zurück <p>
        /// Z.B.: 
        /// "{LocalAppData}\DALDEDOR-NORLANIA\NORLANIA Audia\"
        /// </summary>
        public static string NorlaniaAddInFolder
        {
            get
            {
                // Ends with a separator, so a file name can be appended directly.
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    + Path.DirectorySeparatorChar +  @"DALDEDOR-NORLANIA\NORLANIA Audia"
                    + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// gibt den absolute Pfad zu einer neu erzeugten Tempfile zurück. Das heißt, es gibt
        /// kein List<string oder 0-ByteFile mehr, welches den Dateinamen reserviert. Der Aufrufer ist somit
        /// dafür verantwortlich die Datei zu löschen.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="content">wird dieser Parameter gesetzt, dann wird dessen Inhalt in die Datei geschrieben</param>
        /// <returns></returns>
        public static String NewTempFile(String filename, byte[] content = null, bool autoDelete = true)
        {
            // Each call gets its own GUID folder, so several calls can use the same file name
            // without colliding.
            String tmpPath = Path.GetTempPath() + Guid.NewGuid().ToString();
            DirectoryInfo dirInfo = new DirectoryInfo(tmpPath);
            dirInfo.Create();

            // Limits the name so that the folder plus the name stays within 255 characters. For
            // example, a 60-character tmpPath allows a name of at most 192 characters.
            string absFileName = Path.Combine(tmpPath, ValidateFileName(filename, 255 - tmpPath.Length - 3));

            // With autoDelete false, nothing is registered, and the caller must delete both the
            // file and its folder.
            if (autoDelete)
            {
                tempFiles.Add(absFileName);
                tempFiles.Add(tmpPath);
            }

            // write the content in the file
            if (content != null)
            {
                // Without content, only the folder exists and the file itself is not created.
                using (FileStream fs = new FileInfo(absFileName).Create())
                {
                    fs.Write(content, 0, content.Length);
                }
            }
            return absFileName;
        }
        /// <summary>
        /// Bereinigt den gegebenen Dateinamen, indem er auf max. 255 Zeichen verkürzt wird (di,
        /// maximale Dateinamenlänge in Windows) und alle Sonderzeichen entfernt werden. </br>
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string ValidateFileName(String filename, int maxLength)
        {
            String newFilename;

            // Null input returns the default name instead of throwing.
            if (filename == null)
            {
                return DEFAULT_FILENAME;
            }

            newFilename = filename;
                        
            // Trimming comes after the replacements, so the emptiness check below sees the final
            // text.
            newFilename = fileNameNumberSuffix.Replace(newFilename, "");
            newFilename = invalidCharsPattern.Replace(newFilename, DEFAULT_FILENAME);
            newFilename = unicodeControlChars.Replace(newFilename, DEFAULT_FILENAME);
            newFilename = trailingDotsOrWhiteSpaces.Replace(newFilename, "");
            // A name such as "..." or "   " trims down to nothing and falls back to the default.
            if (newFilename.Length == 0)
            {
                return DEFAULT_FILENAME;
            }

            // Pfad kürzen
            if (newFilename.Length > maxLength)
            {
                // Keeps the extension when shortening. For example, with maxLength 10,
                // "abcdefghijkl.txt" becomes "abcdef.txt".
                int p = newFilename.LastIndexOf('.');
                string extension = p > 0 ? newFilename.Substring(p) : "";
                // A "extension" longer than 32 characters is dropped, and the name is simply cut.
                if (extension.Length > 32)
                {
                    extension = "";
                }
                newFilename = newFilename.Substring(0, maxLength - extension.Length) + extension;
            }
            return newFilename;
        }


        /* Nachfolgende Methode soll die Tempdateien nur löschen, die Dateien die von dieser Addin erstellt worden sind
         * */
        public static void DeleteTempFiles()
        {
            // Iterates over a copy, because DeleteTempFile removes entries from tempFiles during
            // the loop.
            foreach (String file in new List<string>(tempFiles))
            {
                DeleteTempFile(file);
            }
            // Also clears entries whose deletion failed, so they are not retried later.
            tempFiles.Clear();
        }

        /// <summary>
        /// All errors are swallowed. The path leaves the list only after Delete succeeded. A path
        /// that is a folder, such as a per-call temp folder, is deleted as a folder. The folder
        /// delete is not recursive, so it fails unless the folder is empty.
        /// </summary>
        public static void DeleteTempFile(string path, bool includeFolder=false)
        {
            try
            {
                var fileInfo = new FileInfo(path);
                var dirInfo  = fileInfo.Directory;

                if (Directory.Exists(path))
                    Directory.Delete(path);
                else
                    fileInfo.Delete();
                tempFiles.Remove(path);

                // versuchen auch das Verzeichnis zu löschen. Darin dürfte nur noch diese Datei
                // drin sein.
                if (includeFolder)
                {
                    dirInfo.Delete();
                }
            }
            catch (Exception)
            {                
            }
        }


        /// <summary>
        /// Diese Funktion verschiebt Dateien aus dem IE-Cache in einen Ordner, in dem die Datei auch geändert werden kann.
        /// Vor dem Aufruf ist zu prüfen, ob die Datei in dem Ordner liegt.
        /// </summary>
        /// <param name="path">Pfad und Dateiname, der verschoben werdenm soll</param>
        /// <param name="writable">soll die Datei über das Dateisystem beschreibbar sein ?</param>
        /// <returns>neue Path der Datei</returns>
        public static string MoveInternetCacheToTemp(String path, Boolean writable)
        {
            string InternetCache = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            string newTemp = System.IO.Path.GetTempPath();

            // Paths outside the cache stay in place, and only the attribute step applies to them.
            if (path.StartsWith(InternetCache))
            {
                // Keeps the relative subpath below the cache; its subfolders are made under the
                // temp folder.
                String newPath = newTemp + path.Substring(InternetCache.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(newPath));

                // workaround: frühere Dateien werden nicht gelöscht, so dass neue Dateien nicht umbenannt werden können
                if (System.IO.File.Exists(newPath))
                    System.IO.File.Delete(newPath);

                System.IO.File.Move(path, newPath);

                path = newPath;
            }

            // Attribut des Files auf 'beschreibbar setzen'
            if (writable)
            {
                System.IO.FileAttributes attrib = System.IO.File.GetAttributes(path);
                // Clears only ReadOnly and keeps all other attributes.
                if ((attrib & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attrib = attrib & ~FileAttributes.ReadOnly;
                    System.IO.File.SetAttributes(path, attrib);
                }
            }

            return path;
        }

    }
}
