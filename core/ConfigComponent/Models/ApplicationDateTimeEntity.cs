using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>A moment in the user's time: the date it counts for and the time itself.</summary>
    public class ApplicationDateTimeEntity
    {
        public DateTime RunningDate { get; set; }
        public DateTime RunningDateTime { get; set; }
    }
}
