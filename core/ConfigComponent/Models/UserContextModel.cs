using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>The user the configuration was given for.</summary>
    public class UserContextModel
    {
        public Guid UserId { get; set; }
        public Guid CompanyId { get; set; }
    }
}
