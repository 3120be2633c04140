/*
 * Turns a click on the half-idle warning into user input. The handler stamps the shared in-memory
 * db's last-interaction marker with the application clock's UTC time, then hides the warning
 * through a flag on the tracker view model.
 */
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The warning shown half-way to the idle prompt.</summary>
    public class HalfIdleTimeViewModel : IHalfIdleTimeViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;

        public HalfIdleTimeViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel, IInMemoryDb inMemoryDb,
            IApplicationDateTimeService applicationDateTimeService)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
        }

        /// <summary>A click on the warning counts as input: the warning closes and the idle count starts again.</summary>
        public void HandleWindowClickedToProveAsWorking()
        {
            // The marker holds a UTC time, so the application clock's UTC reading is stored here,
            // as it is for input seen by the hooks.
            _inMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem = _applicationDateTimeService.GetCurrentUtcDateTime();
            // The warning's visibility lives on the tracker view model, not on this one.
            _trackerInteractiveViewModel.IsHalfIdleTimeVisible = false;
        }
    }
}
