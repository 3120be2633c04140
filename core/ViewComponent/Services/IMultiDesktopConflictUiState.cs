namespace CydaRel.Tracker.Core.ViewComponent.Services
{
    /// <summary>The question shown when the timer runs on another desktop at start.</summary>
    public interface IMultiDesktopConflictUiState
    {
        string OtherDeviceName { get; }

        /// <summary>The user's answer: true takes the timer to this desktop.</summary>
        void Complete(bool continueOnThisDesktop);
    }
}
