/*
 * Text helpers that put the application title into text, apply that to a control's Text, and hash
 * strings with SHA-256 into a string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace AbstractNorlaniaAddIn
{
    public static class TextUtil
    {
        public static string Filter(string text)
        {
            if (text == null)
            {
                return text;
            }
            // Every occurrence of the table string is replaced by RegistryUtil.AppTitle.
            return text.Replace(StringTable.Get(4986), RegistryUtil.AppTitle);
        }

        public static void Apply(Control control)
        {
            if (control.Text == null)
            {
                return;
            }
            control.Text = Filter(control.Text);
        }

        public static string SHA256Hash(string s)
        {
            // Null and empty input give an empty string, not the hash of the empty string.
            if (String.IsNullOrEmpty(s))
            {
                return "";
            }
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] data = sha256.ComputeHash(Encoding.UTF8.GetBytes(s));
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    // Each of the 32 digest bytes is appended using a format string from the
                    // table.
                    sb.Append(data[i].ToString(StringTable.Get(1956)));
                }

                return sb.ToString();
            }
        }
    }
}
