using System;

namespace CydaRel.Tracker.Core.DatabaseComponent.Models
{
    /// <summary>A time offered in the split from/to lists.</summary>
    public class ComboTimeSpansModel
    {
        public TimeSpan Timespan { get; set; }
        public string DisplayText { get; set; }
    }
}
