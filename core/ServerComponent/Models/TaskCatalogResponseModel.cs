using System.Collections.Generic;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Models
{
    /// <summary>The company's projects and activities, to make tasks of.</summary>
    public class TaskCatalogResponseModel
    {
        public List<ProjectAppEntity> Projects { get; set; } = new List<ProjectAppEntity>();
        public List<ActivityTypeAppEntity> Activities { get; set; } = new List<ActivityTypeAppEntity>();
    }
}
