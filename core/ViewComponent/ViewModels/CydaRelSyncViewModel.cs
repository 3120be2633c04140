using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The sync status and subscription notices.</summary>
    public class CydaRelSyncViewModel : BindableBase, ICydaRelSyncViewModel
    {
    }
}
