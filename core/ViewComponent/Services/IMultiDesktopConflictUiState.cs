using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ViewComponent.Services
{
    /// <summary>The question shown when the timer runs on another desktop as this one starts.</summary>
    public interface IMultiDesktopConflictUiState
    {
        string OtherDeviceName { get; }
        bool IsVisible { get; }

        /// <summary>Shows the question and waits for the answer: true takes the timer to this desktop.</summary>
        Task<bool> AskAsync(string otherDeviceName);

        /// <summary>The user's answer: true takes the timer to this desktop.</summary>
        void Complete(bool continueOnThisDesktop);
    }
}
