/*
 * Contract for the main window's view model. It holds which TrackerScreenEnum screen and which
 * TrackerPageEnum tab are showing, flags for each popup and alert, and commands for logout,
 * switching between personal and working mode, and sync or start troubleshooting. ShowScreen and
 * ShowPage change the screen and the tab, and RefreshVisibilities recomputes the visibility flags.
 * SwitchViewHandler is raised to listeners when the view should switch.
 */
using System;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    /// <summary>The main window's view model; its implementation raises PropertyChanged.</summary>
    public interface ITrackerInteractiveViewModel
    {
        event EventHandler SwitchViewHandler;

        bool IsLoginViewVisible { get; }
        bool IsTrackerViewVisible { get; }
        bool IsWindowShouldBeDisplayedOnTop { get; set; }
        bool IsIdleFullConfirmationVisible { get; set; }
        bool IsHalfIdleTimeVisible { get; set; }
        bool IsInternetAlertVisible { get; set; }
        bool IsPlayStorePopupVisible { get; set; }
        bool IsAppStorePopupVisible { get; set; }
        bool IsSyncMessagePopupOpened { get; set; }
        bool IsNotStartedAlertMessagePopUpOpend { get; set; }

        TrackerPageEnum CurrentPage { get; }

        void ShowScreen(TrackerScreenEnum screen);
        void ShowPage(TrackerPageEnum page);
        void RefreshVisibilities();
        string SetDashboardUrl();
        string SetEditTimeUrl();
        void SwitchToOtherRepresentation();
        void LogoutCommandHandler();
        void TryToTroubleShootSyncProblem();
        void TryToTroubleShootNotWorkStartingProblem();
        void SwitchIntoPersonalMode();
        void SwithIntoWorkingModeFromPersonalMode();
    }
}
