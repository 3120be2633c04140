/*
 * Listens for the idle warning or the idle prompt turning on in the interactive view model, and
 * for the screen being unlocked. In each case it brings the Task Tracker window forward, but only
 * if Task Tracker mode is on and a warning or prompt is up at that moment.
 */
using System.ComponentModel;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>
    /// In Task Tracker mode the classic window stays hidden: the idle warning and prompt show in
    /// the Task Tracker window, which comes forward for them and again on unlock while one is up.
    /// </summary>
    public class TaskTrackerIdleCoordinator : ITaskTrackerIdleCoordinator
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITaskTrackerService _taskTrackerService;
        private readonly ITaskTrackerWindowHost _taskTrackerWindowHost;

        public TaskTrackerIdleCoordinator(ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITaskTrackerService taskTrackerService,
            ITaskTrackerWindowHost taskTrackerWindowHost)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _taskTrackerService = taskTrackerService;
            _taskTrackerWindowHost = taskTrackerWindowHost;
        }

        public void Initialize()
        {
            ((INotifyPropertyChanged)_trackerInteractiveViewModel).PropertyChanged += (s, e) =>
            {
                // Reacts only to a flag turning on; a flag turning off raises the same event but
                // does not surface the window.
                if ((e.PropertyName == nameof(ITrackerInteractiveViewModel.IsHalfIdleTimeVisible) && _trackerInteractiveViewModel.IsHalfIdleTimeVisible)
                    || (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsIdleFullConfirmationVisible) && _trackerInteractiveViewModel.IsIdleFullConfirmationVisible))
                {
                    SurfaceForIdle();
                }
            };
            // The unlock event carries no flag values, so SurfaceForIdle reads them itself.
            _taskTrackerWindowHost.ScreenUnlocked += (s, e) => SurfaceForIdle();
        }

        private void SurfaceForIdle()
        {
            // Checked when called, so an unlock with nothing idle-related showing, or outside Task
            // Tracker mode, does nothing.
            if (_taskTrackerService.IsTaskTrackerModeOn
                && (_trackerInteractiveViewModel.IsHalfIdleTimeVisible || _trackerInteractiveViewModel.IsIdleFullConfirmationVisible))
            {
                _taskTrackerWindowHost.SurfaceWindow();
            }
        }
    }
}
