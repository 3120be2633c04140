using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.ServerComponent.Models
{
    /// <summary>The company's configuration with the server's clock; after a company choice, the user context too.</summary>
    public class TrackerConfigResponseModel
    {
        public UserContextAppEntity UserContext { get; set; }
        public TrackerConfigFromServerModel TrackerConfig { get; set; }
        public DateTime ServerUtcNow { get; set; }
    }
}
