// Stands in for the maker's LL.Common library (not served by any registry): own code written from NorroRa's callers.
namespace LL.Common.Utilities
{
    using System;
    using System.Globalization;

    public static class Timestamp
    {
        public static string GetCurrentUnixTimestampSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        }

        public static DateTime GetDateTimeFromUnixTimestamp(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        public static DateTime GetDateTimeFromUnixTimestamp(string seconds)
        {
            return GetDateTimeFromUnixTimestamp(long.Parse(seconds, CultureInfo.InvariantCulture));
        }
    }
}
