using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.InMemoryDatabase.Interfaces
{
    /// <summary>The state the whole application shares.</summary>
    public interface IInMemoryDb
    {
        UserContextAppEntity UserContextAppEntity { get; set; }
        TrackerConfigFromServerModel TrackerConfigFromServer { get; set; }
        DeviceContextAppEntity DeviceContextAppEntity { get; set; }
        MaintenanceTaskMarkersAppEntity MaintenanceTaskMarkers { get; }
        TimeSummaryAppEntity TimeSummaryAppEntity { get; set; }

        /// <summary>The break in progress; null while there is none.</summary>
        TimeBreakDetailsAppEntity TimeBreakDetailsAppEntity { get; set; }

        List<DayActivitySummaryModel> DayActivitySummaryModels { get; }

        /// <summary>The tracker events of this run, kept until synced.</summary>
        List<TrackerEventModel> TrackerEvents { get; }

        /// <summary>While on, the user's time is personal and not counted as work.</summary>
        bool IsPersonalMode { get; set; }
        bool IsScreenLocked { get; set; }
        bool IsSystemPowerOnAndUnlockedForFirstTime { get; set; }
        bool TrackingInProgress { get; set; }
        bool IsExitInProgress { get; set; }

        /// <summary>Whether a shift of the work hours covers the given moment, or now when it is null.</summary>
        bool IsThereAnActiveShiftNow(ApplicationDateTimeEntity applicationDateTimeEntity);
    }
}
