using System;
using System.Windows;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker
{
    /// <summary>The Task Tracker shell window.</summary>
    public class TaskTrackerWindow : Window
    {
        public void SurfaceWindow()
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
