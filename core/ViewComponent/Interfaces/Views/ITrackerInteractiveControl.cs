/*
 * Its members initialise the window, bring it forward or hide it, and dispose of or update the
 * tray icon.
 */
namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Views
{
    /// <summary>The main window, or its silent-build stand-in.</summary>
    public interface ITrackerInteractiveControl
    {
        void Initialize();
        void BringToForeground();
        void HideApplicationFromForeground();
        void DisposeTrayIcon();
        void CydaRelStatusIcon();
        void TrayIconStatus();
    }
}
