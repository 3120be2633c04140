/*
 * Code-behind for the splash view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for SplashControl.xaml
    /// </summary>
    public partial class SplashControl : ISplashControl
    {
        public SplashControl()
        {
            InitializeComponent();
        }
    }
}
