using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Settings page: the work hours and shifts.</summary>
    public class WorkingHoursViewModel : BindableBase, IWorkingHoursViewModel
    {
    }
}
