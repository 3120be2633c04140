using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The usage representation of the timer page and its personal-mode toggle.</summary>
    public class TrackerUsageViewModel : BindableBase, ITrackerUsageViewModel
    {
    }
}
