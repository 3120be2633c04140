/*
 * Builds the Events page's list. LoadAsync takes the in-memory day activity records whose
 * timesheet date equals the displayed date, orders them by the running time of their start entity,
 * and assigns the result through Records so that bound views are notified. The work runs
 * synchronously, and the returned task is already complete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Events page: the day's spans in the order they began.</summary>
    public class TimeEventsViewModel : BindableBase, ITimeEventsViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private IReadOnlyList<DayActivitySummaryModel> _records = new List<DayActivitySummaryModel>();

        public TimeEventsViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public IReadOnlyList<DayActivitySummaryModel> Records { get => _records; set => SetProperty(ref _records, value); }

        public Task LoadAsync()
        {
            var day = _inMemoryDb.TimeSummaryAppEntity.DisplayTimeSheetDate;
            // ToList takes a snapshot, so records added to the in-memory collection later appear
            // only after LoadAsync runs again.
            Records = _inMemoryDb.DayActivitySummaryModels
                .Where(r => r.TimeSheetDate == day)
                .OrderBy(r => r.StartApplicationDateTimeEntity.RunningDateTime)
                .ToList();
            return Task.CompletedTask;
        }
    }
}
