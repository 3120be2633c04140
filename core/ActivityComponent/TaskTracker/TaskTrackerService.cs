using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.ServerComponent.Ett;

namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker
{
    public class TaskTrackerService : ITaskTrackerService
    {
        public event EventHandler<TaskModeChangedEventArgs> ModeChanged;

        public void Initialize()
        {
            throw new NotImplementedException("issue 7");
        }

        public Task RequestTakeBackAsync()
        {
            throw new NotImplementedException("issue 7");
        }

        public void InitializeMultiDesktop(IEttTimerHubClient hubClient)
        {
            throw new NotImplementedException("issue 7");
        }

        public Task CheckConflictAtStartupAsync()
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
