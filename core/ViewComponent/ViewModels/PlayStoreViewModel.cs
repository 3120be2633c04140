/*
 * Backs the store popups. One method opens the Play Store link and one the App Store link from the
 * server configuration, each through the shell. The close method hides both popups on the shared
 * interactive view model.
 */
using System.Diagnostics;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The mobile-app store popups: each opens the store link the company's configuration gives; one close serves both.</summary>
    public class PlayStoreViewModel : IPlayStoreViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly IInMemoryDb _inMemoryDb;

        public PlayStoreViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel, IInMemoryDb inMemoryDb)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _inMemoryDb = inMemoryDb;
        }

        public void OpenPlayStore()
        {
            Open(_inMemoryDb.TrackerConfigFromServer.PlayStoreUrl);
        }

        public void OpenAppStore()
        {
            Open(_inMemoryDb.TrackerConfigFromServer.AppStoreUrl);
        }

        public void ClosePlayStoreOptionCommandHandler()
        {
            // Both flags are cleared whichever popup is open, so one close command serves both.
            _trackerInteractiveViewModel.IsPlayStorePopupVisible = false;
            _trackerInteractiveViewModel.IsAppStorePopupVisible = false;
        }

        private static void Open(string url)
        {
            // UseShellExecute makes the system open the URL with its default handler; the action
            // is passed to Utilities.TryCatch with a label naming the URL.
            Utilities.TryCatch("Opening the store " + url, () => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }));
        }
    }
}
