using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>One span of the day (work, break or idle); an open span has no end yet.</summary>
    public class DayActivitySummaryModel
    {
        public Guid? UserId { get; set; }
        public DateTime? TimeSheetDate { get; set; }
        public TrackerStatusEnum TrackerStatus { get; set; }
        public ApplicationDateTimeEntity StartApplicationDateTimeEntity { get; set; }
        public ApplicationDateTimeEntity EndApplicationDateTimeEntity { get; set; }
        public double? TimeInMilliseconds { get; set; }
    }
}
