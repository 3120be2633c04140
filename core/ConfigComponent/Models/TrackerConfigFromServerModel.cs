using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.Models;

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

        /// <summary>The break reason that takes the user's own text.</summary>
        public Guid OthersBreakReasonId { get; set; }

        /// <summary>The reasons a user may give for breaking a work-time rule.</summary>
        public List<WorkMatrixViolationReasons> WorkMatrixViolationReasons { get; set; } = new List<WorkMatrixViolationReasons>();

        /// <summary>The company's subscription has ended: nothing is tracked until it is renewed.</summary>
        public bool IsSubscriptionEnded { get; set; }

        public string PlayStoreUrl { get; set; }
        public string AppStoreUrl { get; set; }
    }
}
