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
            return DateTime.ParseExact(jsonDate, OFO5O0eE1YyalbQTTc.T0s3NmCR6ehBKL4gTB.KHNbkHXq5h(4936), CultureInfo.InvariantCulture);
        }
    }
}
