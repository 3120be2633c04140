/*
 * Lets Core surface the WPF task tracker window and learn about screen lock and unlock without
 * referencing WPF or SystemEvents. SurfaceWindow resolves the window from the Unity container on
 * each call and asks it to surface. A handler on SystemEvents.SessionSwitch, attached in the
 * constructor, turns session lock and unlock into the ScreenLocked and ScreenUnlocked events.
 */
using System;
using Microsoft.Win32;
using Unity;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker
{
    /// <summary>
    /// Bridges <see cref="ITaskTrackerWindowHost"/> (Core) with the WPF
    /// <see cref="TaskTrackerWindow"/> resolved from Unity. Also forwards
    /// SystemEvents.SessionSwitch so activation/lockscreen detection in Core fires
    /// without Core needing a SystemEvents reference.
    /// </summary>
    public class TaskTrackerWindowHostAdapter : ITaskTrackerWindowHost
    {
        private readonly IUnityContainer _unityContainer;
        private readonly ILoggingManager _loggingManager;

        public event EventHandler ScreenLocked;
        public event EventHandler ScreenUnlocked;

        public TaskTrackerWindowHostAdapter(IUnityContainer unityContainer, ILoggingManager loggingManager)
        {
            _unityContainer = unityContainer;
            _loggingManager = loggingManager;
            // Subscribes at construction, so lock and unlock are reported from the moment the
            // adapter exists.
            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        public void SurfaceWindow()
        {
            Utilities.TryCatch("TaskTrackerWindowHostAdapter.SurfaceWindow", () =>
            {
                // The container decides whether this is a new or an existing window; the adapter
                // keeps no reference to it.
                var window = _unityContainer.Resolve<TaskTrackerWindow>();
                window?.SurfaceWindow();
                return;
            });
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Utilities.TryCatch("TaskTrackerWindowHostAdapter.OnSessionSwitch", () =>
            {
                // Only lock and unlock are mapped; other switch reasons, such as remote connects
                // or logoffs, raise nothing.
                if (e.Reason == SessionSwitchReason.SessionLock)
                {
                    _loggingManager.Info($"[{nameof(TaskTrackerWindowHostAdapter)}] SessionLock detected.");
                    ScreenLocked?.Invoke(this, EventArgs.Empty);
                }
                else if (e.Reason == SessionSwitchReason.SessionUnlock)
                {
                    _loggingManager.Info($"[{nameof(TaskTrackerWindowHostAdapter)}] SessionUnlock detected.");
                    ScreenUnlocked?.Invoke(this, EventArgs.Empty);
                }
            });
        }
    }
}
