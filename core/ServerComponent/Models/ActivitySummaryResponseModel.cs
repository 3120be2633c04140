using System.Collections.Generic;

namespace CydaRel.Tracker.Core.ServerComponent.Models
{
    /// <summary>The server's summary of a day's synced records: one group per kind of time, with its spans.</summary>
    public class ActivitySummaryResponseModel
    {
        public string Name { get; set; }
        public double TotalMilliseconds { get; set; }
        public List<ActivitySummaryResponseModel> Details { get; set; } = new List<ActivitySummaryResponseModel>();
    }
}
