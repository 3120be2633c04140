using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    /// <summary>
    /// Measures inactivity from the last input while tracking: the half-idle warning, then the
    /// idle prompt over an idle span from the last input; the break reminder after continuous
    /// work; and, where the company asks for it, the power action after its inactivity.
    /// </summary>
    public class ActivityMonitorService : IActivityMonitorService
    {
        /// <summary>How long before the power action the machine is kept awake.</summary>
        public static readonly TimeSpan PowerActionCountdown = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(5);

        #region Fields

        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly ITrackingService _trackingService;
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly IIdleTimeConfirmationViewModel _idleTimeConfirmationViewModel;
        private readonly IUserNotificationViewModel _userNotificationViewModel;
        private readonly IPowerActionService _powerActionService;
        private readonly ILoggingManager _loggingManager;

        private Timer _timer;

        /// <summary>The idle span whose user has not come back yet.</summary>
        private DayActivitySummaryModel _idleSpan;

        private DateTime _lastReminderUtc = DateTime.MinValue;

        /// <summary>The last input the power action stood down for; the next input re-arms it.</summary>
        private DateTime? _powerActionStoodDownForInput;

        #endregion

        public ActivityMonitorService(IInMemoryDb inMemoryDb,
            IApplicationDateTimeService applicationDateTimeService,
            ITrackingService trackingService,
            ITrackerInteractiveViewModel trackerInteractiveViewModel,
            IIdleTimeConfirmationViewModel idleTimeConfirmationViewModel,
            IUserNotificationViewModel userNotificationViewModel,
            IPowerActionService powerActionService,
            ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _applicationDateTimeService = applicationDateTimeService;
            _trackingService = trackingService;
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _idleTimeConfirmationViewModel = idleTimeConfirmationViewModel;
            _userNotificationViewModel = userNotificationViewModel;
            _powerActionService = powerActionService;
            _loggingManager = loggingManager;
        }

        public void Initialize()
        {
            _timer = new Timer(_ => Utilities.TryCatch(nameof(ActivityMonitorService), () => Tick().Wait()), null, TickInterval, TickInterval);
        }

        public async Task Tick()
        {
            var lastInput = _inMemoryDb.MaintenanceTaskMarkers.LastTimeUserInteractionInSystem;
            if (!_inMemoryDb.TrackingInProgress || lastInput == null)
            {
                return;
            }

            var now = _applicationDateTimeService.GetCurrentUtcDateTime();
            var inactivity = lastInput.GetTimeSpanUntil(now);
            await WatchIdle(lastInput.Value, inactivity).ConfigureAwait(false);
            RemindOfBreak(now);
            WatchPowerAction(lastInput.Value, inactivity);
        }

        #region Idle

        private async Task WatchIdle(DateTime lastInput, TimeSpan inactivity)
        {
            // Back after an idle span: it ends at the first input, work goes on, the prompt stays.
            if (_idleSpan != null)
            {
                if (lastInput > _idleSpan.StartApplicationDateTimeEntity.RunningDateTime)
                {
                    await _trackingService.EndIdleAsync(lastInput).ConfigureAwait(false);
                    _idleSpan = null;
                }

                return;
            }

            var idleTime = IdleTime();
            if (idleTime == null || _inMemoryDb.IsPersonalMode || _trackerInteractiveViewModel.IsIdleFullConfirmationVisible)
            {
                return;
            }

            if (inactivity >= idleTime)
            {
                _idleSpan = await _trackingService.BeginIdleAsync(lastInput).ConfigureAwait(false);
                if (_idleSpan != null)
                {
                    _loggingManager.Info($"Idle since {lastInput:O}: asking the user.");
                    _idleTimeConfirmationViewModel.ShowIdlePrompt(_idleSpan);
                }
            }
            else
            {
                // The warning shows from the half-idle point; input before the prompt takes it away.
                _trackerInteractiveViewModel.IsHalfIdleTimeVisible = inactivity >= HalfIdleTime(idleTime.Value);
            }
        }

        /// <summary>The company's idle time, else the user context's; none when neither is set.</summary>
        private TimeSpan? IdleTime()
        {
            var minutes = _inMemoryDb.TrackerConfigFromServer.TrackerSettings.IdleTimeInMin ?? _inMemoryDb.UserContextAppEntity.IdleTimeAlertInMin;
            return minutes > 0 ? TimeSpan.FromMinutes(minutes.Value) : (TimeSpan?)null;
        }

        private TimeSpan HalfIdleTime(TimeSpan idleTime)
        {
            var minutes = _inMemoryDb.TrackerConfigFromServer.TrackerSettings.HalfIdleTimeInMin;
            return minutes > 0 ? TimeSpan.FromMinutes(minutes.Value) : TimeSpan.FromTicks(idleTime.Ticks / 2);
        }

        #endregion

        /// <summary>After the chosen length of continuous work, and again after each further one.</summary>
        private void RemindOfBreak(DateTime now)
        {
            var index = _inMemoryDb.UserContextAppEntity.BreakReminderSelectedIndex ?? 0;
            var minutes = index > 0 && index < AppConstants.BreakReminderIntervalsInMin.Length ? AppConstants.BreakReminderIntervalsInMin[index] : 0;
            var work = _inMemoryDb.DayActivitySummaryModels.LastOrDefault(r => r.EndApplicationDateTimeEntity == null && r.TrackerStatus == TrackerStatusEnum.Working);
            if (minutes == 0 || work == null)
            {
                return;
            }

            var since = work.StartApplicationDateTimeEntity.RunningDateTime > _lastReminderUtc ? work.StartApplicationDateTimeEntity.RunningDateTime : _lastReminderUtc;
            if (now - since >= TimeSpan.FromMinutes(minutes))
            {
                _lastReminderUtc = now;
                _userNotificationViewModel.Show($"You have been working for {minutes} minutes. Time for a short break?");
            }
        }

        /// <summary>
        /// Keeps the machine awake through the countdown, then runs the action once, only from the
        /// sole active session; it then stands down until the next input, whatever the result.
        /// </summary>
        private void WatchPowerAction(DateTime lastInput, TimeSpan inactivity)
        {
            var settings = _inMemoryDb.TrackerConfigFromServer.TrackerSettings;
            if (settings.InactivityPowerAction == null || settings.InactivityPowerActionAfterMin <= 0 || _powerActionStoodDownForInput == lastInput)
            {
                return;
            }

            var remaining = TimeSpan.FromMinutes(settings.InactivityPowerActionAfterMin) - inactivity;
            if (remaining > PowerActionCountdown)
            {
                return;
            }

            if (!_powerActionService.IsSoleActiveConsoleSession())
            {
                _loggingManager.Info("Power action: another session is active; standing down until the next input.");
                _powerActionStoodDownForInput = lastInput;
                return;
            }

            if (remaining > TimeSpan.Zero)
            {
                _powerActionService.PulseCountdownKeepAlive();
                return;
            }

            var result = _powerActionService.TryPerform(settings.InactivityPowerAction.Value);
            _loggingManager.Info($"Power action {settings.InactivityPowerAction}: {(result.IsSuccess ? "done" : "failed, " + result.FailureReason + " " + result.NativeErrorCode)}; standing down until the next input.");
            _powerActionStoodDownForInput = lastInput;
        }
    }
}
