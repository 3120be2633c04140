using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>Asks for the employee code the company requires.</summary>
    public class EmployeeCodeViewModel : BindableBase, IEmployeeCodeViewModel
    {
    }
}
