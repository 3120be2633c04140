namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    using System.Windows.Controls;
    using CydaRel.Tracker.Core;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
    using Unity;

    /// <summary>
    /// Interaction logic for ReadonlyDataDisplayControl.xaml
    /// </summary>
    public partial class ReadonlyDisplayControl : UserControl, IReadonlyDisplayControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadonlyDisplayControl"/> class.
        /// </summary>
        public ReadonlyDisplayControl()
        {
            this.InitializeComponent();
            // This view only displays bound values. Whether it shares a view model with other
            // views depends on the container registration.
            this.DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
        }
    }
}
