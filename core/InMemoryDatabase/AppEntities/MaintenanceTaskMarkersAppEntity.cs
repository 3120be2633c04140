using System;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    public class MaintenanceTaskMarkersAppEntity
    {
        /// <summary>UTC time of the last keyboard or mouse input seen by the hooks.</summary>
        public DateTime? LastTimeUserInteractionInSystem { get; set; }
    }
}
