namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    using System.Windows.Controls;
    using CydaRel.Tracker.Core;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
    using Unity;

    /// <summary>
    /// Interaction logic for SubscriptionEnded.xaml.
    /// </summary>
    public partial class SubscriptionEnded : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionEnded"/> class.
        /// </summary>
        public SubscriptionEnded()
        {
            this.InitializeComponent();
            // The notice has no code of its own. All its content comes from bindings to this sync
            // view model.
            this.DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ICydaRelSyncViewModel>();
        }
    }
}
