/*
 * Empty marker interface for the user notification control.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views
{
    public interface IUserNotificationControl
    {
    }
}
