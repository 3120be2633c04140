/*
 * Code-behind for a notification control whose bindings come from a notification view model
 * resolved from the Unity container. It keeps no state of its own, and whenever the break-reminder
 * selection changes it moves focus to the element named UserNotificationControlName in its markup.
 */
namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    using System.Windows.Controls;
    using CydaRel.Tracker.Core;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
    using Unity;

    /// <summary>
    /// Interaction logic for UserNotificationControl.xaml.
    /// </summary>
    public partial class UserNotificationControl : UserControl, IUserNotificationControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserNotificationControl"/> class.
        /// </summary>
        public UserNotificationControl()
        {
            this.InitializeComponent();
            this.DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();
        }

        private void OnBreakReminderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UserNotificationControlName.Focus();
        }
    }
}
