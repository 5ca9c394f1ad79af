using System;

namespace CommunicationLibrary.Communication.Utils
{
    public static class TimeFunctions
    {
        /// <summary>
        /// Base for both conversions despite the method names: 0 seconds maps to 2000-01-01 00:00
        /// UTC, and 86400 to the next day.
        /// </summary>
        public static readonly DateTime M2Epoch = new DateTime(2000, 01, 01, 0, 0, 0, DateTimeKind.Utc);
        public static DateTime FromSecondsSinceUnixEpoch(uint seconds)
        {
            return M2Epoch + TimeSpan.FromSeconds(seconds);
        }

        public static uint ToSecondsSinceUnixEpoch(DateTime time)
        {
            // The cast drops fractional seconds.
            return (uint)time.Subtract(M2Epoch).TotalSeconds;
        }
    }
}
