/*
 * Declares what the side menu gives its view: whether the tracking-data rows and the help and
 * log-out menus show, and one method for each menu row. Property changes are announced through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker
{
    public interface ITaskTrackerSideMenuViewModel : INotifyPropertyChanged
    {
        bool IsTrackingDataNavVisible { get; }
        bool IsHelpMenuVisible { get; set; }
        bool IsLogoutMenuVisible { get; set; }

        void TimerSelectedCommandHandler();
        void DashboardSelectedCommandHandler();
        void NavigateToMyDashboard();
        void EditTimeSelectedCommandHandler();
        void NavigateToEditTime();
        void LoadActivityDetails();
        void LoadSummaryDetails();
        void LoadAppSummary();
        void LoadWorkingHours();
        void BreakSelectedCommandHandler();
        void LoadMoreOptions();
    }
}
