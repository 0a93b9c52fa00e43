/*
 * Reads the local clock and compares two times by calendar date, ignoring the time of day.
 */
using System;

namespace Gravity.ColorRoad
{
    public static class TimeUtility
    {
        public static DateTime Now()
        {
            return DateTime.Now;
        }

        public static bool IsSameDay(DateTime a, DateTime b)
        {
            return a.Date == b.Date;
        }
    }
}
