using System;
using System.Globalization;

namespace AbstractNorlaniaAddIn
{
    public static class JsonDateStringExtension
    {
        /// <summary>
        /// Reads a date in the format that JsonDateTimeExtensions.ToJsonDate writes.
        /// </summary>
        public static DateTime FromJsonDate(this string jsonDate)
        {
            return DateTime.ParseExact(jsonDate, StringTable.Get(4936), CultureInfo.InvariantCulture);
        }
    }
}
