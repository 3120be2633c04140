using System;
using System.Collections.Generic;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>
    /// One span of the day (work, break, idle or personal time); an open span has no end yet.
    /// It is sent to the server until it is synced as it stands.
    /// </summary>
    public class DayActivitySummaryModel
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid? UserId { get; set; }
        public DateTime? TimeSheetDate { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public TrackerStatusEnum TrackerStatus { get; set; }

        public ApplicationDateTimeEntity StartApplicationDateTimeEntity { get; set; }
        public ApplicationDateTimeEntity EndApplicationDateTimeEntity { get; set; }
        public double? TimeInMilliseconds { get; set; }
        public Guid? BreakReasonId { get; set; }
        public string UserComments { get; set; }

        /// <summary>The answers to the questions of the span's reason.</summary>
        public List<BreakOptionResponseModel> BreakOptionResponses { get; set; }

        /// <summary>The Task Tracker task the work was for, if any.</summary>
        public string TaskId { get; set; }

        [JsonIgnore]
        public bool IsSynced { get; set; }
    }
}
