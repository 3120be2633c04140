/*
 * Detects user input by polling the system's last-input tick once a second on a background task,
 * and turns each change seen while tracking is in progress into an activity notification. In Usage
 * tracking mode it raises UserActivityDetected with the current UTC time. In other modes it checks
 * the in-memory marker of the last user interaction, and raises ProblemDetectedAtKeyAndMouseHooks
 * when that marker lags by more than 2 seconds. Initialize starts the loop once; Dispose cancels
 * it, clears both events and allows Initialize to start a new loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Enums;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Windows.ActivityComponent
{
    public class WindowsUserLastActiveOnTrackingObservable : IUserLastActiveOnTrackingObservable, IDisposable

    {
        // Holds the last input information
        [StructLayout(LayoutKind.Sequential)]
        struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Last tick seen while tracking, guarded by _lock. It starts at 0, so the first poll
        /// during tracking normally counts as activity.
        /// </summary>
        uint _lastInputTime;
        CancellationTokenSource _cts;
        Task _monitorTask;
        bool _isInitilized;

        readonly ILoggingManager _loggingManager;
        readonly IApplicationDateTimeService _applicationDateTimeService;
        readonly IInMemoryDb _inMemoryDb;

        public event EventHandler<UserActivityEventArgs> UserActivityDetected;
        public event EventHandler ProblemDetectedAtKeyAndMouseHooks;
        readonly object _lock = new object();

        public WindowsUserLastActiveOnTrackingObservable(ILoggingManager loggingManager,
            IApplicationDateTimeService applicationDateTimeService,
            IInMemoryDb inMemoryDb)
        {
            _loggingManager = loggingManager;
            _applicationDateTimeService = applicationDateTimeService;
            _inMemoryDb = inMemoryDb;
        }

        public void Initialize()
        {
            _loggingManager.Enter(nameof(Initialize), nameof(WindowsUserLastActiveOnTrackingObservable));
           

            // A running loop is never started twice. _isInitilized also blocks a restart after the
            // loop ends, until Dispose clears it.
            if (_monitorTask != null && !_monitorTask.IsCompleted)
                return;

            if (!_isInitilized)
            {
                _cts = new CancellationTokenSource();
                _monitorTask = Task.Run(() => MonitorUserActivityAsync(_cts.Token), _cts.Token);
                _isInitilized = true;
            }
            _loggingManager.Exit(nameof(Initialize), nameof(WindowsUserLastActiveOnTrackingObservable));
        }

        private async Task MonitorUserActivityAsync(CancellationToken cancellationToken)
        {
            try
            {
                _loggingManager.Info("Started user activity monitoring...");

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        uint currentInputTime = GetLastInputTime();

                        bool userActiveDetected = false;
                        lock (_lock)
                        {
                            // Only a change in the tick counts, and it is compared for inequality,
                            // so counter wraparound does not matter. While tracking is off the
                            // stored tick is not advanced, so input made then is reported on the
                            // first poll after tracking resumes.
                            if (currentInputTime != _lastInputTime && _inMemoryDb.TrackingInProgress)
                            {
                                _lastInputTime = currentInputTime;
                                userActiveDetected = true;
                            }
                        }

                        if(userActiveDetected)
                        {
                            // Awaited, so the 5-second wait inside the handler also pauses
                            // polling.
                            await OnUserActivityDetected().ConfigureAwait(false);
                        }
                        // Cancelling the token ends this delay with OperationCanceledException,
                        // which breaks the loop.
                        await Task.Delay(1000, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        break; // stop loop when cancellation requested
                    }
                    catch (Exception ex)
                    {
                        // Other errors are logged and the loop keeps polling.
                        _loggingManager.Error($"Error while monitoring user activity: {ex}");
                    }
                }

                _loggingManager.Info("Stopped user activity monitoring.");
            }
            catch (Exception ex)
            {
                _loggingManager.Error($"MonitorUserActivityAsync fatal error: {ex}");
            }
        }

        /// <summary>
        /// Example outside Usage mode: if the span from the marker to now is 3 s, the problem event
        /// fires, polling waits 5 s, and the marker is set to the time after the wait. A null
        /// marker is first set to now, so it cannot trigger the event.
        /// </summary>
        private async Task OnUserActivityDetected()
        {
            try
            {
                var activityDateTime = _applicationDateTimeService.GetCurrentUtcDateTime();
                if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.TrackingBasedOn == TrackingOnEnum.Usage)
                {
                    var eventArgs = new UserActivityEventArgs()
                    {
                        TrackedDateTime = activityDateTime,
                    };
                    UserActivityDetected?.Invoke(this, eventArgs);
                    return;
                }
                if (_inMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem is null)
                {
                    _inMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem = activityDateTime;
                }
                if (_inMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem.GetTimeSpanUntil(activityDateTime) > TimeSpan.FromSeconds(2))
                {
                    this.ProblemDetectedAtKeyAndMouseHooks?.Invoke(this, null);
                    await Task.Delay(TimeSpan.FromSeconds(5));

                    _inMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem = _applicationDateTimeService.GetCurrentUtcDateTime();
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error($"Exception in UserActivityDetected event handler: {ex}");
            }
        }

        private static uint GetLastInputTime()
        {
            // cbSize must be set before the call. dwTime is the tick count of the last input, in
            // milliseconds.
            var lii = new LASTINPUTINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO))
            };
            GetLastInputInfo(ref lii);
            return lii.dwTime;
        }


        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work, so the finalizer's call does nothing. Cancelling
        /// ends the loop's delay, and the wait for the loop is capped at 500 ms.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loggingManager.Enter(nameof(Dispose), nameof(WindowsUserLastActiveOnTrackingObservable));
                try
                {
                    if (_cts != null)
                    {
                        _cts?.Cancel();
                        _monitorTask?.Wait(500);

                        _cts?.Dispose();
                        _cts = null;
                    }

                    _monitorTask = null;
                    _isInitilized = false;

                    // Clears all subscribers of both events.
                    UserActivityDetected = null;
                    ProblemDetectedAtKeyAndMouseHooks = null;

                    _loggingManager.Info("Disposed user activity observable.");
                }
                catch (Exception ex)
                {
                    _loggingManager.Error($"Error during Dispose: {ex}");
                }
                _loggingManager.Exit(nameof(Dispose), nameof(WindowsUserLastActiveOnTrackingObservable));
            }
        }

        ~WindowsUserLastActiveOnTrackingObservable()
        {
            Dispose(false);
        }

        #endregion
    }
}
