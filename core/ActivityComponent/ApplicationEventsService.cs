using System;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    public class ApplicationEventsService : IApplicationEventsService
    {
        public void PushATrackerEvent(string eventMessage, DateTime eventUtcDateTime)
        {
            throw new NotImplementedException("issue 5");
        }
    }
}
