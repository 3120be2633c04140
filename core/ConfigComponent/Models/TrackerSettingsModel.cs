using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public class TrackerSettingsModel
    {
        public TrackingOnEnum TrackingBasedOn { get; set; }
        public bool ShowAgentInTrayIcon { get; set; }
        public bool BlockScreensOnIdle { get; set; }
        public bool IsAutoUpdateEnable { get; set; }

        /// <summary>1, 2 or 3 turns the Task Tracker on; any other value leaves the classic window.</summary>
        public int TaskTrackerMode { get; set; }

        /// <summary>The company needs each user's employee code before tracking.</summary>
        public bool IsEmployeeCodeRequired { get; set; }

        /// <summary>Minutes without input before the idle prompt; without it, the user context's IdleTimeAlertInMin.</summary>
        public int? IdleTimeInMin { get; set; }

        /// <summary>Minutes without input before the half-idle warning; without it, half the idle time.</summary>
        public int? HalfIdleTimeInMin { get; set; }

        /// <summary>What the machine does after InactivityPowerActionAfterMin without input; none when null.</summary>
        public InactivityPowerActionEnum? InactivityPowerAction { get; set; }

        public int InactivityPowerActionAfterMin { get; set; }
    }
}
