/*
 * Code-behind for the break/resume options panel. After the XAML is built, its DataContext becomes
 * the tracking representation view model resolved from the Unity container.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Shell
{
	/// <summary>
	/// Interaction logic for BreakResumeOptionsControl.xaml
	/// </summary>
	public partial class BreakResumeOptionsControl : UserControl
	{
		public BreakResumeOptionsControl()
		{
			InitializeComponent();
            // ابتدا DataContext ست می‌شود
            DataContext = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();

		}
	}
}
