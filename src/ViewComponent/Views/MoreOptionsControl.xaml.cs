/*
 * Code-behind that binds the more-options view to the tracker interactive view model from the
 * Unity container. Whenever the break reminder selection changes, it moves keyboard focus to the
 * element named MoreOptionsControlName.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for MoreOptionsControl.xaml
    /// </summary>
    public partial class MoreOptionsControl : UserControl, IMoreOptionsControl
    {
        #region Constructor

        public MoreOptionsControl()
        {
            InitializeComponent();
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackerInteractiveViewModel>();
        }

        #endregion Constructor

        #region Mouse Events

        private void OnBreakReminderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs on each selection change, so focus leaves the combo box after every pick.
            MoreOptionsControlName.Focus();
        }
        #endregion Mouse Events
    }
}
