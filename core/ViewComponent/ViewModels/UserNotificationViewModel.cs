using System.Windows.Input;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>A notice to the user, such as the break reminder; while it shows, the store popups stay closed.</summary>
    public class UserNotificationViewModel : BindableBase, IUserNotificationViewModel
    {
        private bool _isVisible;
        private string _message;

        public UserNotificationViewModel()
        {
            DismissCommand = new RelayCommand(() => IsVisible = false);
        }

        public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
        public string Message { get => _message; set => SetProperty(ref _message, value); }
        public ICommand DismissCommand { get; }

        public void Show(string message)
        {
            Message = message;
            IsVisible = true;
        }
    }
}
