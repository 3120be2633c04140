using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Apps page: time per application.</summary>
    public class AppSummaryViewModel : BindableBase, IAppSummaryViewModel
    {
    }
}
