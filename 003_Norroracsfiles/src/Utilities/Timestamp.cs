using System;

namespace NorroRa.Utilities
{
    /// <summary>
    /// Converts between DateTime and Unix timestamps (whole seconds since 1970-01-01 00:00:00 UTC).
    /// The DateTime values given back are UTC (Kind Utc); callers convert with ToLocalTime() for display.
    /// </summary>
    public static class Timestamp
    {
        public static long GetCurrentUnixTimestampSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Returns the UTC DateTime of a Unix timestamp in seconds.
        /// </summary>
        public static DateTime GetDateTimeFromUnixTimestamp(long unixTimestampSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimestampSeconds).UtcDateTime;
        }

        /// <summary>
        /// Returns the Unix timestamp in seconds of a DateTime.
        /// A Local DateTime is converted to UTC first; an Unspecified one is taken as UTC,
        /// as the application keeps its DateTimes in UTC.
        /// </summary>
        public static long GetUnixTimestampSecondsFromDateTime(DateTime dateTime)
        {
            DateTime utcDateTime;
            if (dateTime.Kind == DateTimeKind.Local)
            {
                utcDateTime = dateTime.ToUniversalTime();
            }
            else
            {
                utcDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            return new DateTimeOffset(utcDateTime).ToUnixTimeSeconds();
        }
    }
}
