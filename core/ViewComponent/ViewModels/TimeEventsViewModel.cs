using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Events page: the day's tracker events.</summary>
    public class TimeEventsViewModel : BindableBase, ITimeEventsViewModel
    {
    }
}
