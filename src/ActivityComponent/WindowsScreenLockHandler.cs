/*
 * Keeps the shared in-memory store's screen-lock state in step with Windows session events. After
 * initialize subscribes, a lock sets the locked flag; an unlock clears it and sets the
 * powered-on-and-unlocked flag. Each change is logged, and events are ignored while capture is
 * suppressed.
 */
using Microsoft.Win32;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Windows.ActivityComponent
{
    public class WindowsScreenLockHandler : IScreenLockHandler
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ILoggingManager _loggingManager;
        public WindowsScreenLockHandler(IInMemoryDb inMemoryDb, ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _loggingManager = loggingManager;
        }
        /// <summary>
        /// Call once: each extra call adds another handler, so every event would be handled again.
        /// </summary>
        public void initialize()
        {
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

        }
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Suppressed events are dropped, not queued, so the flags keep their old values.
            if (TaskTrackerCaptureGate.IsTtCaptureSuppressed(_inMemoryDb)) return;

            // Other reasons, such as logon or remote connect, leave both flags unchanged.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                _inMemoryDb.IsScreenLocked = true;
                _loggingManager.Info($"System Locked now from windows event=> {_inMemoryDb.IsScreenLocked}");
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                // Only ever set to true here, never cleared.
                _inMemoryDb.IsSystemPowerOnAndUnlockedForFirstTime = true;
                _loggingManager.Info($"Marking the system shutdown as false as system is turned on and unlocked{_inMemoryDb.IsSystemPowerOnAndUnlockedForFirstTime}");
                _inMemoryDb.IsScreenLocked = false;
                _loggingManager.Info($"System UnLocked now from windows event=> {_inMemoryDb.IsScreenLocked}");
            }
        }
    }
}
