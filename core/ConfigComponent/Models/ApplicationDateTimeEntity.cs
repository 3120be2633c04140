using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>A moment: its UTC time, and the local calendar date it falls on.</summary>
    public class ApplicationDateTimeEntity
    {
        public DateTime RunningDate { get; set; }
        public DateTime RunningDateTime { get; set; }

        public static ApplicationDateTimeEntity FromUtc(DateTime utcDateTime)
        {
            var utc = DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc);
            return new ApplicationDateTimeEntity { RunningDateTime = utc, RunningDate = utc.ToLocalTime().Date };
        }
    }
}
