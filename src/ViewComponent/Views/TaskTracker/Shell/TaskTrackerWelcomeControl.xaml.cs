/*
 * Code-behind for the welcome panel. Once InitializeComponent has built the XAML, its DataContext
 * is set to the welcome view model resolved from the Unity container.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Microsoft.VisualBasic;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Shell
{
	/// <summary>
	/// Interaction logic for TaskTrackerWelcomeControl.xaml
	/// </summary>
	public partial class TaskTrackerWelcomeControl : UserControl
	{
		public TaskTrackerWelcomeControl()
		{
			InitializeComponent();
			DataContext = ApplicationUnityConfig.UnityContainer.Resolve<IWelcomeControlViewModel>();
		}
	}
}
