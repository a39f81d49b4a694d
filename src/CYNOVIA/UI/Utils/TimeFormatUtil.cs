/*
 * Formats a TimeSpan as its two largest units and drops the rest: 1 day 3 h 20 m gives 1d 03h, and
 * 5 m 7 s gives 5m 07s. A zero or negative span gives an empty string.
 */
using System;

namespace CYNOVIA.UI.Utils
{
    public static class TimeFormatUtil
    {
        public static string FormatTime(TimeSpan timeSpan)
        {
            if (timeSpan.TotalSeconds > 0.0)
            {
                if (timeSpan.Days > 0)
                {
                    return string.Format("{0}d {1:D2}h", timeSpan.Days, timeSpan.Hours);
                }

                if (timeSpan.Hours > 0)
                {
                    return string.Format("{0}h {1:D2}m", timeSpan.Hours, timeSpan.Minutes);
                }

                if (timeSpan.Minutes > 0)
                {
                    return string.Format("{0}m {1:D2}s", timeSpan.Minutes, timeSpan.Seconds);
                }

                // A positive span under one second, such as 0.4 s, still shows 00s.
                return string.Format("{0:D2}s", timeSpan.Seconds);
            }

            return string.Empty;
        }
    }
}
