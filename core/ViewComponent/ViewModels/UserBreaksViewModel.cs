/*
 * Fills the Breaks page from the in-memory day activity records. LoadAsync keeps the records that
 * have break status and fall on the displayed timesheet date, and sets Breaks, which raises change
 * notification. The work runs synchronously, and the returned task is already complete.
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
    /// <summary>The Task Tracker's Breaks page: the day's breaks.</summary>
    public class UserBreaksViewModel : BindableBase, IUserBreaksViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private IReadOnlyList<DayActivitySummaryModel> _breaks = new List<DayActivitySummaryModel>();

        public UserBreaksViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public IReadOnlyList<DayActivitySummaryModel> Breaks { get => _breaks; set => SetProperty(ref _breaks, value); }

        public Task LoadAsync()
        {
            var day = _inMemoryDb.TimeSummaryAppEntity.DisplayTimeSheetDate;
            // The records keep their stored order, unlike the Events page, which sorts by start
            // time.
            Breaks = _inMemoryDb.DayActivitySummaryModels.Where(r => r.TrackerStatus == TrackerStatusEnum.Break && r.TimeSheetDate == day).ToList();
            return Task.CompletedTask;
        }
    }
}
