using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Summary page: the day's work, break and idle totals.</summary>
    public class DayActivitySummaryViewModel : BindableBase, IDayActivitySummaryViewModel
    {
    }
}
