/*
 * Converts between DateTime and the fixed compact text form "yyyyMMddTHH:mm:ss", supplies the
 * current time and date in UTC, and adds an extension that normalises values to UTC.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace ZenvaFen
{
    public static class DatesAndTimes
    {
        private static string _dateformat = "yyyyMMddTHH:mm:ss";

        public static DateTime Now { get { return DateTime.Now.ToUniversalTime(); } }

        public static DateTime Today { get { return DateTime.UtcNow.Date; } }

        public static string DatetoBasicISOFormat(DateTime date) => date.ToString(_dateformat);

        public static DateTime BasicISOtoDateFormat(string dateString)
        {
            DateTime dateTime;
            // A null provider means the current culture is used; if the string does not match the
            // format, dateTime stays DateTime.MinValue and that is returned.
            DateTime.TryParseExact(dateString, _dateformat, null, DateTimeStyles.None, out dateTime);
            return dateTime;
        }

        /// <summary>
        /// A stored date as UTC: local times are converted, unspecified ones are taken as UTC.
        /// </summary>
        public static DateTime ToDate(this DateTime value)
        {
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

    }
}
