namespace CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models
{
    /// <summary>A task of the user's list, under a project and an activity.</summary>
    public class TaskItemAppEntity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ProjectId { get; set; }
        public string ActivityId { get; set; }
    }
}
