/*
 * Time helpers: converting milliseconds to seconds with a chosen rounding, and reading the current
 * Unix time in milliseconds.
 */
using System;

namespace LansaVan.Core.External.Tools
{
    static class Time
    {
        /// <summary>
        /// None truncates toward zero, so it differs from Down only for negatives. -1500 gives -1
        /// with None and Up and -2 with Down, while 1500 gives 1, 2 and 1 for None, Up and Down.
        /// </summary>
        public static long MillisecondsToSeconds(long milliseconds, ERoundingType roundingType)
        {
            switch (roundingType)
            {
                case ERoundingType.None:
                    return milliseconds / 1000;
                case ERoundingType.Up:
                    return (long) Math.Ceiling(milliseconds / 1000d);
                case ERoundingType.Down :
                    return (long) Math.Floor(milliseconds / 1000d);
                default:
                    throw new ArgumentOutOfRangeException(nameof(roundingType), roundingType, null);
            }
        }
        
        public static long GetTimestampInMilliseconds()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }
}
