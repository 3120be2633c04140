using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The My Activity page.</summary>
    public class MyActivityViewModel : BindableBase, IMyActivityViewModel
    {
    }
}
