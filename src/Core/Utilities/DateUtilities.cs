/*
 * Converts dates to and from strings and Unix epoch milliseconds; one-argument overloads supply
 * MobileApp.DateFormat as the format.
 */
using System;

namespace quanerel.Core.Utilities
{
    public static class DateUtilities
    {
        public static DateTime ToDate(string date)
        {
            return (ToDate (date, MobileApp.DateFormat));
        }
        public static DateTime ToDate(this string date, string dateFormat)
        {
            // Throws FormatException unless the text matches the format exactly; a null provider
            // means the current culture.
            return (DateTime.ParseExact (date, dateFormat, null));
        }
        public static string ToString(DateTime date)
        {
            return (ToString (date, MobileApp.DateFormat));
        }
        public static string ToString(DateTime date, string dateFormat)
        {
            return (date.ToString (dateFormat));
        }
        public static DateTime EpochToDate(long milliseconds)
        {
            var epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Result has Kind Utc; for example, 1000 gives one second past the epoch.
            return (epoch.AddMilliseconds (milliseconds));
        }
        public static Int64 DateToEpoch(this DateTime date)
        {
            var epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Unspecified kinds count as local time; fractional milliseconds are rounded.
            return (Convert.ToInt64 ((date.ToUniversalTime () - epoch).TotalMilliseconds));
        }
    }
}
