using System;
using System.Collections.Generic;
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
        private TimeBreakDetailsAppEntity _timeBreakDetailsAppEntity;
        private bool _isScreenLocked;
        private bool _trackingInProgress;

        #endregion

        #region Properties

        public UserContextAppEntity UserContextAppEntity { get => _userContextAppEntity; set => SetProperty(ref _userContextAppEntity, value); }
        public TrackerConfigFromServerModel TrackerConfigFromServer { get => _trackerConfigFromServer; set => SetProperty(ref _trackerConfigFromServer, value); }
        public DeviceContextAppEntity DeviceContextAppEntity { get => _deviceContextAppEntity; set => SetProperty(ref _deviceContextAppEntity, value); }
        public MaintenanceTaskMarkersAppEntity MaintenanceTaskMarkers { get; } = new MaintenanceTaskMarkersAppEntity();
        public TimeSummaryAppEntity TimeSummaryAppEntity { get => _timeSummaryAppEntity; set => SetProperty(ref _timeSummaryAppEntity, value); }
        public TimeBreakDetailsAppEntity TimeBreakDetailsAppEntity { get => _timeBreakDetailsAppEntity; set => SetProperty(ref _timeBreakDetailsAppEntity, value); }
        public List<DayActivitySummaryModel> DayActivitySummaryModels { get; } = new List<DayActivitySummaryModel>();
        public bool IsScreenLocked { get => _isScreenLocked; set => SetProperty(ref _isScreenLocked, value); }
        public bool IsSystemPowerOnAndUnlockedForFirstTime { get; set; }
        public bool TrackingInProgress { get => _trackingInProgress; set => SetProperty(ref _trackingInProgress, value); }
        public bool IsExitInProgress { get; set; }

        #endregion

        public bool IsThereAnActiveShiftNow(ApplicationDateTimeEntity applicationDateTimeEntity)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
