namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>The pages behind the tracker screen's tabs.</summary>
    public enum TrackerPageEnum
    {
        Timer,
        Activity,
        Summary,
        AppSummary,
        Events,
        Settings,
        MoreOptions,
        Breaks
    }
}
