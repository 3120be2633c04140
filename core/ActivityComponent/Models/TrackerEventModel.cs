using System;
using Newtonsoft.Json;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>Something that happened to the tracker, synced with the day's records.</summary>
    public class TrackerEventModel
    {
        public string EventMessage { get; set; }
        public DateTime EventUtcDateTime { get; set; }

        [JsonIgnore]
        public bool IsSynced { get; set; }
    }
}
