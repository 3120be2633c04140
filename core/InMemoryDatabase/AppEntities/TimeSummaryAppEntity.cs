/*
 * Holds the working day's start and finish moments and the timesheet date to show. Each of the
 * three properties is backed by a field and written through SetProperty, so a new value goes
 * through the BindableBase change path rather than a plain assignment. Every property starts null
 * until set.
 */
using System;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>The working day: when it started, when it finished and the timesheet date shown.</summary>
    public class TimeSummaryAppEntity : BindableBase
    {
        private ApplicationDateTimeEntity _startDateTimeEntity;
        private ApplicationDateTimeEntity _finishDateTimeEntity;
        private DateTime? _displayTimeSheetDate;

        public ApplicationDateTimeEntity StartDateTimeEntity { get => _startDateTimeEntity; set => SetProperty(ref _startDateTimeEntity, value); }
        public ApplicationDateTimeEntity FinishDateTimeEntity { get => _finishDateTimeEntity; set => SetProperty(ref _finishDateTimeEntity, value); }
        public DateTime? DisplayTimeSheetDate { get => _displayTimeSheetDate; set => SetProperty(ref _displayTimeSheetDate, value); }
    }
}
