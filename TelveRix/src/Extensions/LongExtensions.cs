using System;

namespace TelveRix.Extensions
{
    public static class LongExtensions
    {
        /// <summary>
        /// Milliseconds since the Unix epoch, as a UTC DateTime.
        /// </summary>
        public static DateTime FromUnixTimeMs(this long me)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(me).UtcDateTime;
        }
    }
}
