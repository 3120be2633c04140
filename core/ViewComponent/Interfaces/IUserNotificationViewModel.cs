/*
 * Contract for a notification that is shown with a message and reports whether it is visible.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces
{
    public interface IUserNotificationViewModel
    {
        bool IsVisible { get; }

        void Show(string message);
    }
}
