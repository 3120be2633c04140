using System;

namespace CydaRel.Tracker.Core.Common
{
    public static class DateTimeExtensions
    {
        /// <summary>The time from this moment until the later one; zero when this moment is unknown.</summary>
        public static TimeSpan GetTimeSpanUntil(this DateTime? from, DateTime to)
        {
            return from.HasValue ? to - from.Value : TimeSpan.Zero;
        }
    }
}
