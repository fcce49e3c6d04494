/*
 * Formats dates for JSON with an invariant-culture pattern and treats two sentinel values as
 * empty: the default DateTime and 4501-01-01.
 */
using System;
using System.Globalization;

namespace AbstractNorlaniaAddIn
{
    public static class JsonDateTimeExtensions
    {
        public static readonly DateTime EMPTY_DATE = new DateTime(1, 1, 1, 0, 0, 0);
        /// <summary>
        /// The second sentinel that IsEmpty accepts alongside the default DateTime.
        /// </summary>
        public static readonly DateTime EMPTY_COM_DATE = new DateTime(4501, 1, 1, 0, 0, 0);

        public static string ToJsonDate(this DateTime dt)
        {
            return dt.ToString(StringTable.Get(4936), CultureInfo.InvariantCulture);
        }

        public static bool IsEmpty(this DateTime dt)
        {
            return dt.Equals(EMPTY_DATE) || dt.Equals(EMPTY_COM_DATE);
        }
    }
}
