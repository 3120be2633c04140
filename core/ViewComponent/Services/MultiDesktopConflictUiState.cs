/*
 * Turns the user's click on the two-desktop question into the task the asker awaits. AskAsync
 * makes a fresh TaskCompletionSource, sets the bound name, shows the question and returns the
 * task. Complete hides the question and sets the result. A second AskAsync before Complete
 * replaces the source, so the earlier task is left waiting.
 */
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.ViewComponent.Services
{
    public class MultiDesktopConflictUiState : BindableBase, IMultiDesktopConflictUiState
    {
        private string _otherDeviceName;
        private bool _isVisible;
        private TaskCompletionSource<bool> _answer;

        public string OtherDeviceName { get => _otherDeviceName; private set => SetProperty(ref _otherDeviceName, value); }
        public bool IsVisible { get => _isVisible; private set => SetProperty(ref _isVisible, value); }

        public Task<bool> AskAsync(string otherDeviceName)
        {
            _answer = new TaskCompletionSource<bool>();
            OtherDeviceName = otherDeviceName;
            IsVisible = true;
            return _answer.Task;
        }

        /// <summary>The first answer counts; a second click changes nothing.</summary>
        public void Complete(bool continueOnThisDesktop)
        {
            IsVisible = false;
            // With no AskAsync made yet, _answer is null and Complete only hides the question.
            _answer?.TrySetResult(continueOnThisDesktop);
        }
    }
}
