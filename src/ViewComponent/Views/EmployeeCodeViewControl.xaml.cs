/*
 * Builds a user control bound to the employee-code view model, which it resolves from the
 * application's Unity container and sets as its DataContext during construction.
 */
using System.Windows.Controls;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class EmployeeCodeViewControl : UserControl, IEmployeeCodeViewControl
    {
        private readonly IEmployeeCodeViewModel _employeeCodeViewModel;
        private readonly IInMemoryDb _inMemoryDb;

        public EmployeeCodeViewControl()
        {
            InitializeComponent();

            // Resolved after InitializeComponent, so the bindings declared in XAML pick up the
            // view model once DataContext is set.
            _employeeCodeViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IEmployeeCodeViewModel>();
            
            DataContext = _employeeCodeViewModel;
        }
    }
}
