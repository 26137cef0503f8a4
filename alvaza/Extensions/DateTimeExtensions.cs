using System;

namespace alvaza.Extensions
{
    public static class DateTimeExtensions
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Time since the Unix epoch, in milliseconds or else seconds. The date is taken to UTC
        /// first, so a Local and a Utc value of the same instant give the same number.
        /// </summary>
        public static long ToUnixtime(this DateTime date, bool milliseconds)
        {
            var elapsed = date.ToUniversalTime() - Epoch;
            return milliseconds ? (long)elapsed.TotalMilliseconds : (long)elapsed.TotalSeconds;
        }
    }
}
