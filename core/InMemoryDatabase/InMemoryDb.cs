/*
 * Keeps the application's shared state in one object: user context, server configuration, device
 * details, day summary, the current break, activity records, tracker events and on/off flags. The
 * markers and both lists are created once and change only in place. IsThereAnActiveShiftNow checks
 * a moment against TrackerConfigFromServer.WorkHours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.InMemoryDatabase
{
    /// <summary>
    /// The shared state. Every entity starts non-null (but the break in progress), because the
    /// views read them without checks.
    /// </summary>
    public class InMemoryDb : BindableBase, IInMemoryDb
    {
        #region Fields

        private UserContextAppEntity _userContextAppEntity = new UserContextAppEntity();
        private TrackerConfigFromServerModel _trackerConfigFromServer = new TrackerConfigFromServerModel();
        private DeviceContextAppEntity _deviceContextAppEntity = new DeviceContextAppEntity();
        private TimeSummaryAppEntity _timeSummaryAppEntity = new TimeSummaryAppEntity();
        /// <summary>
        /// Unlike the fields above it has no initializer, so readers must check it for null.
        /// </summary>
        private TimeBreakDetailsAppEntity _timeBreakDetailsAppEntity;
        private bool _isScreenLocked;
        private bool _trackingInProgress;
        private bool _isPersonalMode;

        #endregion

        #region Properties

        public UserContextAppEntity UserContextAppEntity { get => _userContextAppEntity; set => SetProperty(ref _userContextAppEntity, value); }
        public TrackerConfigFromServerModel TrackerConfigFromServer { get => _trackerConfigFromServer; set => SetProperty(ref _trackerConfigFromServer, value); }
        public DeviceContextAppEntity DeviceContextAppEntity { get => _deviceContextAppEntity; set => SetProperty(ref _deviceContextAppEntity, value); }
        /// <summary>
        /// Get-only and created once, like the two lists below, so the instance is never swapped
        /// and every holder of a reference sees the same object.
        /// </summary>
        public MaintenanceTaskMarkersAppEntity MaintenanceTaskMarkers { get; } = new MaintenanceTaskMarkersAppEntity();
        public TimeSummaryAppEntity TimeSummaryAppEntity { get => _timeSummaryAppEntity; set => SetProperty(ref _timeSummaryAppEntity, value); }
        public TimeBreakDetailsAppEntity TimeBreakDetailsAppEntity { get => _timeBreakDetailsAppEntity; set => SetProperty(ref _timeBreakDetailsAppEntity, value); }
        public List<DayActivitySummaryModel> DayActivitySummaryModels { get; } = new List<DayActivitySummaryModel>();
        public List<TrackerEventModel> TrackerEvents { get; } = new List<TrackerEventModel>();
        public bool IsPersonalMode { get => _isPersonalMode; set => SetProperty(ref _isPersonalMode, value); }
        public bool IsScreenLocked { get => _isScreenLocked; set => SetProperty(ref _isScreenLocked, value); }
        /// <summary>
        /// This flag and IsExitInProgress are plain auto-properties and do not pass through
        /// SetProperty.
        /// </summary>
        public bool IsSystemPowerOnAndUnlockedForFirstTime { get; set; }
        public bool TrackingInProgress { get => _trackingInProgress; set => SetProperty(ref _trackingInProgress, value); }
        public bool IsExitInProgress { get; set; }

        #endregion

        /// <summary>
        /// Whether a shift of the work hours covers the moment (now when none is given), in local
        /// time; a shift that ends before it starts runs past midnight into the next day.
        /// </summary>
        public bool IsThereAnActiveShiftNow(ApplicationDateTimeEntity applicationDateTimeEntity)
        {
            // A null entity means now; otherwise the stored moment is converted with ToLocalTime
            // so it compares with shift times in local time.
            var moment = applicationDateTimeEntity?.RunningDateTime.ToLocalTime() ?? DateTime.Now;
            // Needed for overnight shifts, whose early-morning part belongs to the previous day's
            // shift.
            var yesterday = moment.AddDays(-1).DayOfWeek;
            // Start is inclusive, end exclusive. E.g. a Monday shift 22:00 to 06:00 has EndTime
            // below StartTime, so Monday 23:00 matches the first clause and Tuesday 03:00 the
            // second (yesterday is Monday, 03:00 < 06:00). Equal start and end also take the
            // overnight branch and cover a full 24 hours. Empty work hours give false.
            return TrackerConfigFromServer.WorkHours.Any(shift => shift.EndTime > shift.StartTime
                ? shift.Day == moment.DayOfWeek && moment.TimeOfDay >= shift.StartTime && moment.TimeOfDay < shift.EndTime
                : (shift.Day == moment.DayOfWeek && moment.TimeOfDay >= shift.StartTime) || (shift.Day == yesterday && moment.TimeOfDay < shift.EndTime));
        }
    }
}
