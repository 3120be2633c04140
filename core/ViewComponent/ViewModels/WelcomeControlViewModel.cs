/*
 * Exposes the signed-in user's first name, whether tracking is running and the day's time summary,
 * each read from the in-memory database on every get with nothing cached; any change the database
 * reports is passed on so the header re-reads all of them.
 */
using System.ComponentModel;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Task Tracker's welcome header: the user, how the day stands and when it began.</summary>
    public class WelcomeControlViewModel : BindableBase, IWelcomeControlViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;

        public WelcomeControlViewModel(IInMemoryDb inMemoryDb)
        {
            // The database must also implement INotifyPropertyChanged, or the cast that follows
            // throws; each of its changes is re-raised with an empty property name, which WPF
            // bindings take as every property having changed.
            _inMemoryDb = inMemoryDb;
            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) => RaisePropertyChanged(string.Empty);
        }

        public string FirstName => _inMemoryDb.UserContextAppEntity.FirstName;
        public bool IsTrackingInProgress => _inMemoryDb.TrackingInProgress;
        public TimeSummaryAppEntity TimeSummary => _inMemoryDb.TimeSummaryAppEntity;
    }
}
