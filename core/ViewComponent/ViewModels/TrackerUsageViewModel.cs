/*
 * Exposes the in-memory database's personal-mode flag to the usage view. It re-raises the
 * database's change notification for that flag under this view model's own property name, so
 * bindings refresh.
 */
using System.ComponentModel;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The usage representation of the timer page: its personal-mode toggle follows the tracker.</summary>
    public class TrackerUsageViewModel : BindableBase, ITrackerUsageViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;

        public TrackerUsageViewModel(IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(IInMemoryDb.IsPersonalMode))
                {
                    // Every other database property change is ignored here.
                    RaisePropertyChanged(nameof(IsPersonalMode));
                }
            };
        }

        public bool IsPersonalMode => _inMemoryDb.IsPersonalMode;
    }
}
