using System;

namespace CydaRel.Tracker.Core.DatabaseComponent.Models
{
    /// <summary>One piece of an idle span: the chosen times and the span's real bounds.</summary>
    public class IdleSplitInputModel
    {
        public TimeSpan IdleStartTime { get; set; }
        public TimeSpan IdleEndTime { get; set; }
        public TimeSpan ActualIdleStartTime { get; set; }
        public TimeSpan ActualIdleEndTime { get; set; }
    }
}
