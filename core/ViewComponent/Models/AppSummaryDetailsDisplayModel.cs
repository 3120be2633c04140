using System.Collections.Generic;

namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>A row of the application summary; a row with level two expands into its detail rows.</summary>
    public class AppSummaryDetailsDisplayModel
    {
        public string Name { get; set; }
        public string Duration { get; set; }
        public bool IslevelTwoVisible { get; set; }
        public List<AppSummaryDetailsDisplayModel> Details { get; set; } = new List<AppSummaryDetailsDisplayModel>();
    }
}
