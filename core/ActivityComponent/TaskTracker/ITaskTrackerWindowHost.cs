using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    /// <summary>The Windows side of the Task Tracker window: bringing it forward and the screen lock.</summary>
    public interface ITaskTrackerWindowHost
    {
        event EventHandler ScreenLocked;
        event EventHandler ScreenUnlocked;

        void SurfaceWindow();
    }
}
