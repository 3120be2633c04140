using System.Collections.Generic;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>The company's tracker configuration as the server gives it.</summary>
    public class TrackerConfigFromServerModel
    {
        public TrackerSettingsModel TrackerSettings { get; set; } = new TrackerSettingsModel();
        public TypeOfTrackingEnum TypeOfTracking { get; set; }
        public InteractiveModeSettingsModel InteractiveModeSettings { get; set; } = new InteractiveModeSettingsModel();
        public List<WorkHourModel> WorkHours { get; set; } = new List<WorkHourModel>();

        /// <summary>Set once the configuration has come from the server for a logged-in user.</summary>
        public UserContextModel UserContext { get; set; }

        public bool CanMarkIdleAsWorking { get; set; }
        public List<BreakReasonsModel> BreakOptions { get; set; } = new List<BreakReasonsModel>();
    }
}
