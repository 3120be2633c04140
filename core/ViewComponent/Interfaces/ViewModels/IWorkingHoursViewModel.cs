/*
 * Working-hours page view model; it adds nothing beyond LoadAsync.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IWorkingHoursViewModel : IPageViewModel
    {
    }
}
