/*
 * Gives the Settings page a read-only list of the work hours from the server configuration. The
 * list starts empty so bindings have a value before loading, and LoadAsync copies the configured
 * hours synchronously and returns a completed task, so awaiting it never switches threads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Settings page: the company's work hours.</summary>
    public class WorkingHoursViewModel : BindableBase, IWorkingHoursViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private IReadOnlyList<WorkHourModel> _workHours = new List<WorkHourModel>();

        public WorkingHoursViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
        }

        public IReadOnlyList<WorkHourModel> WorkHours { get => _workHours; set => SetProperty(ref _workHours, value); }

        public Task LoadAsync()
        {
            // ToList copies the configured hours, so later changes to the configuration's list
            // appear only after the next LoadAsync.
            WorkHours = _inMemoryDb.TrackerConfigFromServer.WorkHours.ToList();
            return Task.CompletedTask;
        }
    }
}
