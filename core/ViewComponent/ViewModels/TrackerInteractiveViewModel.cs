namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class TrackerInteractiveViewModel
    {
        /// <summary>True once the Task Tracker window owns the screen.</summary>
        public static bool IsTaskTrackerShellActive { get; set; }
    }
}
