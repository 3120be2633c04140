/*
 * Adds tracker events to the in-memory database's shared event list. It locks that list, so events
 * pushed from different threads are added one at a time.
 */
using System;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;

namespace CydaRel.Tracker.Core.ActivityComponent
{
    public class ApplicationEventsService : IApplicationEventsService
    {
        private readonly IInMemoryDb _inMemoryDb;

        public ApplicationEventsService(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        /// <summary>Keeps the event until the next sync sends it.</summary>
        public void PushATrackerEvent(string eventMessage, DateTime eventUtcDateTime)
        {
            // Locks on the list object itself, so this only excludes code that locks the same
            // list.
            lock (_inMemoryDb.TrackerEvents)
            {
                _inMemoryDb.TrackerEvents.Add(new TrackerEventModel { EventMessage = eventMessage, EventUtcDateTime = eventUtcDateTime });
            }
        }
    }
}
