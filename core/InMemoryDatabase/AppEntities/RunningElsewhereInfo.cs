using System;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>The device that took over the running timer, kept as JSON in the user context.</summary>
    public class RunningElsewhereInfo
    {
        public string NewDeviceName { get; set; }
        public DateTime TakenOverUtc { get; set; }
    }
}
