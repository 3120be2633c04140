/*
 * Keeps the hybrid-work view model and the server in step in both directions. LoadHybridWorkMode
 * fetches the mode on a background task and writes it into the view model. Any later SelectedMode
 * change raised by the view model is sent back to the server on another background task. The
 * _isLoading flag keeps the server's own value from being sent back as if the user had chosen it.
 */
using System;
using System.ComponentModel;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    /// <summary>Loads today's work place from the server into the view model, and sends the user's choice.</summary>
    public class HybridWorkService : IHybridWorkService
    {
        private readonly HybridWorkViewModel _hybridWorkViewModel;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// True only while a load is writing SelectedMode; OnModeChosen checks it before saving.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Subscribes to the view model at construction, so a choice is saved even if no load has
        /// run.
        /// </summary>
        public HybridWorkService(HybridWorkViewModel hybridWorkViewModel, ITrackerServerClient trackerServerClient,
            ITaskWrapper taskWrapper, ILoggingManager loggingManager)
        {
            _hybridWorkViewModel = hybridWorkViewModel;
            _trackerServerClient = trackerServerClient;
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            ((INotifyPropertyChanged)_hybridWorkViewModel).PropertyChanged += OnModeChosen;
        }

        public void LoadHybridWorkMode()
        {
            _taskWrapper.ExecuteAsyncFunctionInNewThread(nameof(LoadHybridWorkMode), async () =>
            {
                _isLoading = true;
                try
                {
                    // If the view model raises PropertyChanged during this assignment, _isLoading
                    // is still true and OnModeChosen skips the save.
                    _hybridWorkViewModel.SelectedMode = await _trackerServerClient.GetHybridWorkModeAsync().ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    _loggingManager.Error(exception, nameof(LoadHybridWorkMode), nameof(HybridWorkService));
                }
                finally
                {
                    _isLoading = false;
                }
            });
        }

        private void OnModeChosen(object sender, PropertyChangedEventArgs e)
        {
            if (_isLoading || e.PropertyName != nameof(HybridWorkViewModel.SelectedMode))
            {
                return;
            }

            var mode = _hybridWorkViewModel.SelectedMode;
            // The mode is copied to a local before queuing, so a later change cannot alter what
            // this save sends.
            _taskWrapper.ExecuteAsyncFunctionInNewThread("Saving the work place", () => _trackerServerClient.SaveHybridWorkModeAsync(mode));
        }
    }
}
