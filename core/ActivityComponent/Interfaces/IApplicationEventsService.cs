using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface IApplicationEventsService
    {
        /// <summary>Records a tracker event, synced to the server with the day's records.</summary>
        void PushATrackerEvent(string eventMessage, DateTime eventUtcDateTime);
    }
}
