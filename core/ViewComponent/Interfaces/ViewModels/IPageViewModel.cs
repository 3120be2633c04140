using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    /// <summary>A page of the tracker screen, loaded when it is shown.</summary>
    public interface IPageViewModel
    {
        Task LoadAsync();
    }
}
