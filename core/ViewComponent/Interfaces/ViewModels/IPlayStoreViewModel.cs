namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IPlayStoreViewModel
    {
        void ClosePlayStoreOptionCommandHandler();

        /// <summary>Opens the store link the company's configuration gives.</summary>
        void OpenPlayStore();

        void OpenAppStore();
    }
}
