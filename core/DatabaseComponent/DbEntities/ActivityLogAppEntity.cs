using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    /// <summary>A recorded span of the day, with the reason and comment the user gave for it.</summary>
    public class ActivityLogAppEntity
    {
        public DateTime ApplicationStartTime { get; set; }
        public DateTime ApplicationEndTime { get; set; }
        public string UserComments { get; set; }
        public Guid? BreakReasonId { get; set; }
        public List<BreakOptionResponseModel> BreakOptionResponses { get; set; }

        /// <summary>The span in local time, and its comment.</summary>
        public override string ToString()
        {
            return $"{ApplicationStartTime.ToLocalTime():HH:mm} - {ApplicationEndTime.ToLocalTime():HH:mm} {UserComments}";
        }
    }
}
