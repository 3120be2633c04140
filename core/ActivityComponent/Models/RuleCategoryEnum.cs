namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    /// <summary>Which work-time rule a violation reason answers for.</summary>
    public enum RuleCategoryEnum
    {
        LateStart,
        EarlyFinish
    }
}
