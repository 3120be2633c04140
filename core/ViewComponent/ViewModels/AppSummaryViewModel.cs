/*
 * Loads the server's activity summary for the displayed timesheet day and turns it into nested
 * display rows for the Apps page. LoadAsync asks the server for that day, maps each group through
 * Row, which recurses into Details, and replaces Rows as a whole. On a failure the previous rows
 * stay, and Message gets text from ServerMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ServerComponent;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The Apps page: the server's summary of the synced day, one expandable row per kind of time.</summary>
    public class AppSummaryViewModel : BindableBase, IAppSummaryViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// Starts empty, so the page shows no rows before the first load.
        /// </summary>
        private IReadOnlyList<AppSummaryDetailsDisplayModel> _rows = new List<AppSummaryDetailsDisplayModel>();
        private string _message;

        public AppSummaryViewModel(IInMemoryDb inMemoryDb, ITrackerServerClient trackerServerClient, ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _trackerServerClient = trackerServerClient;
            _loggingManager = loggingManager;
        }

        public IReadOnlyList<AppSummaryDetailsDisplayModel> Rows { get => _rows; set => SetProperty(ref _rows, value); }
        public string Message { get => _message; set => SetProperty(ref _message, value); }

        public async Task LoadAsync()
        {
            try
            {
                // When no timesheet day has been chosen, today's date is used.
                var day = _inMemoryDb.TimeSummaryAppEntity.DisplayTimeSheetDate ?? DateTime.Today;
                // Because of ConfigureAwait(false), the Rows and Message setters after this await
                // may run off the calling thread.
                var summary = await _trackerServerClient.GetActivitySummaryAsync(day).ConfigureAwait(false);
                Rows = summary.Select(Row).ToList();
                // A success clears any message left by an earlier failure.
                Message = null;
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(LoadAsync), nameof(AppSummaryViewModel));
                // For example, a ServerException shows the server's own text, while a timeout or a
                // network error shows the unreachable message.
                Message = ServerMessages.For(exception);
            }
        }

        /// <summary>
        /// For example, 5400000 ms becomes a 1 h 30 min span before DurationText formats it. A
        /// group with no details gets IslevelTwoVisible false and an empty Details list.
        /// </summary>
        private static AppSummaryDetailsDisplayModel Row(ActivitySummaryResponseModel summary)
        {
            return new AppSummaryDetailsDisplayModel
            {
                Name = summary.Name,
                Duration = DurationText.Format(TimeSpan.FromMilliseconds(summary.TotalMilliseconds)),
                IslevelTwoVisible = summary.Details.Count > 0,
                Details = summary.Details.Select(Row).ToList()
            };
        }
    }
}
