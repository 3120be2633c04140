/*
 * Fills the My Activity page from the in-memory database. LoadAsync copies the time summary and
 * the tracking flag, then keeps the break rows whose timesheet date equals the summary's displayed
 * date. All the work is synchronous, and the returned task is already complete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The My Activity page: how the day stands, when it began and its breaks.</summary>
    public class MyActivityViewModel : BindableBase, IMyActivityViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private TimeSummaryAppEntity _timeSummary;
        private bool _isTrackingInProgress;
        /// <summary>
        /// Starts as an empty list, so the view has something to bind to before the first load.
        /// </summary>
        private IReadOnlyList<DayActivitySummaryModel> _breaks = new List<DayActivitySummaryModel>();

        public MyActivityViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public TimeSummaryAppEntity TimeSummary { get => _timeSummary; set => SetProperty(ref _timeSummary, value); }
        public bool IsTrackingInProgress { get => _isTrackingInProgress; set => SetProperty(ref _isTrackingInProgress, value); }
        public IReadOnlyList<DayActivitySummaryModel> Breaks { get => _breaks; set => SetProperty(ref _breaks, value); }

        public Task LoadAsync()
        {
            TimeSummary = _inMemoryDb.TimeSummaryAppEntity;
            IsTrackingInProgress = _inMemoryDb.TrackingInProgress;
            // The filter uses the TimeSummary just set above. ToList takes a snapshot, so later
            // changes to the database appear only after the next load.
            Breaks = _inMemoryDb.DayActivitySummaryModels
                .Where(r => r.TrackerStatus == TrackerStatusEnum.Break && r.TimeSheetDate == TimeSummary.DisplayTimeSheetDate)
                .ToList();
            return Task.CompletedTask;
        }
    }
}
