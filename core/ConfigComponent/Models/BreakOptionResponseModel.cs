namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>An answer given to a break question, kept until the break is recorded.</summary>
    public class BreakOptionResponseModel
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
