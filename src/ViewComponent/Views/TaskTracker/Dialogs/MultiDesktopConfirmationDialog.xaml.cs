using System.Windows;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Dialogs
{
    /// <summary>
    /// Confirmation shown when tracking is already running on another
    /// desktop. DialogResult is true when the user chooses Continue.
    /// </summary>
    public partial class MultiDesktopConfirmationDialog : Window
    {
        public MultiDesktopConfirmationDialog(string otherDeviceName)
        {
            InitializeComponent();

            // A blank or null name falls back to a generic phrase, so the message is always
            // complete.
            var deviceName = string.IsNullOrWhiteSpace(otherDeviceName)
                ? "another desktop"
                : otherDeviceName;

            MessageText.Text =
                $"You're already using Task Tracker on \"{deviceName}\".";
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // This is the only path that sets DialogResult to true. Closing the window any other
            // way leaves ShowDialog returning false.
            DialogResult = true;
            Close();
        }
    }
}
