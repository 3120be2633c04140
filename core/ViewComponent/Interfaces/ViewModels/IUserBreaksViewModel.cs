/*
 * Breaks page view model with only IPageViewModel's LoadAsync as its member.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IUserBreaksViewModel : IPageViewModel
    {
    }
}
