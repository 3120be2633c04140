/*
 * Carries a Task Tracker mode change as the old and new mode numbers.
 */
using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events
{
    public class TaskModeChangedEventArgs : EventArgs
    {
        public int OldMode { get; set; }
        public int NewMode { get; set; }
    }
}
