/*
 * Formats DateTime values as text after an optional time zone conversion. Without other settings
 * it uses "yyyy-MM-dd HH:mm:ss" with the invariant culture.
 */
using System;
using System.Globalization;

namespace Infragistics.ReportPlus.DataLayer.Engine.Util
{
    public class NativeSqlBaseDateTimeFormatter
    {
        private const string DefaultFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly string format;
        private readonly IFormatProvider formatProvider;
        private readonly TimeZoneInfo timeZone;

        public NativeSqlBaseDateTimeFormatter(string format, IFormatProvider formatProvider, TimeZoneInfo timeZone)
        {
            this.format = format ?? DefaultFormat;
            this.formatProvider = formatProvider ?? CultureInfo.InvariantCulture;
            this.timeZone = timeZone;
        }

        public string FormatDateTime(DateTime value)
        {
            // With no zone the value is formatted as given. TimeZoneInfo.ConvertTime treats a
            // value of Unspecified kind as local time before converting it.
            DateTime converted = timeZone == null ? value : TimeZoneInfo.ConvertTime(value, timeZone);
            return converted.ToString(format, formatProvider);
        }
    }
}
