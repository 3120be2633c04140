using System;

namespace CydaRel.Tracker.Core.Common
{
    public static class DurationText
    {
        /// <summary>Hours (not wrapped at a day), minutes and seconds: "26:30:00".</summary>
        public static string Format(TimeSpan duration)
        {
            return $"{(int)duration.TotalHours:D2}:{duration.Minutes:D2}:{duration.Seconds:D2}";
        }
    }
}
