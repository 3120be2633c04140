/*
 * The Apps page's view model, loaded through LoadAsync from IPageViewModel.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IAppSummaryViewModel : IPageViewModel
    {
    }
}
