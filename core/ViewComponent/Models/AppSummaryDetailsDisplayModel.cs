namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>A row of the application summary; level two holds its detail rows.</summary>
    public class AppSummaryDetailsDisplayModel
    {
        public bool IslevelTwoVisible { get; set; }
    }
}
