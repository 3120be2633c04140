/*
 * Turns the spans recorded for the displayed timesheet day into three display totals, one each for
 * Working, Break and Idle. A span that has a stored length adds that length. A span without one
 * adds the time from its start up to now, so the totals keep growing while the current span is
 * open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Summary page: the day's work, break and idle totals, the open span counted up to now.</summary>
    public class DayActivitySummaryViewModel : BindableBase, IDayActivitySummaryViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private string _totalWorkTime;
        private string _totalBreakTime;
        private string _totalIdleTime;

        public DayActivitySummaryViewModel(IInMemoryDb inMemoryDb, IApplicationDateTimeService applicationDateTimeService)
        {
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
        }

        public string TotalWorkTime { get => _totalWorkTime; set => SetProperty(ref _totalWorkTime, value); }
        public string TotalBreakTime { get => _totalBreakTime; set => SetProperty(ref _totalBreakTime, value); }
        public string TotalIdleTime { get => _totalIdleTime; set => SetProperty(ref _totalIdleTime, value); }

        public Task LoadAsync()
        {
            // Now is read once, so the open span counts up to the same moment in all three totals.
            var now = _applicationDateTimeService.GetCurrentUtcDateTime();
            var day = _inMemoryDb.TimeSummaryAppEntity.DisplayTimeSheetDate;
            // The query runs once into a list, and each status filters that same snapshot.
            var spans = _inMemoryDb.DayActivitySummaryModels.Where(r => r.TimeSheetDate == day).ToList();
            // For example, an open Working span that started at 10:00 adds 1,800,000 ms when now
            // is 10:30. A status with no spans sums to 0, which is formatted as a zero duration.
            string Total(TrackerStatusEnum status) => DurationText.Format(TimeSpan.FromMilliseconds(spans
                .Where(r => r.TrackerStatus == status)
                .Sum(r => r.TimeInMilliseconds ?? (now - r.StartApplicationDateTimeEntity.RunningDateTime).TotalMilliseconds)));

            TotalWorkTime = Total(TrackerStatusEnum.Working);
            TotalBreakTime = Total(TrackerStatusEnum.Break);
            TotalIdleTime = Total(TrackerStatusEnum.Idle);
            // The work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
