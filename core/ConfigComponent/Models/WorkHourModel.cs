using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>One shift of the working week, in the user's local time.</summary>
    public class WorkHourModel
    {
        public DayOfWeek Day { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }
}
