using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The mobile-app store popups; one close serves both.</summary>
    public class PlayStoreViewModel : IPlayStoreViewModel
    {
        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;

        public PlayStoreViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        public void ClosePlayStoreOptionCommandHandler()
        {
            _trackerInteractiveViewModel.IsPlayStorePopupVisible = false;
            _trackerInteractiveViewModel.IsAppStorePopupVisible = false;
        }
    }
}
