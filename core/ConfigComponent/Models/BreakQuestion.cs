namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>A follow-up question of a break reason and the user's answer.</summary>
    public class BreakQuestion
    {
        public string Question { get; set; }
        public bool IsRequired { get; set; }
        public string Answer { get; set; }
    }
}
