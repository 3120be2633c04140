/*
 * Asks the user for a reason and a comment when the tracking service reports a broken work-matrix
 * rule, and records the answer. The WorkMatrixRuleBroken handler stores the rule category, clears
 * the previous answers, reloads the reasons for that category from the server configuration and
 * shows the prompt. SubmitCommand checks both answers, pushes one tracker event stamped with the
 * current UTC time, forces a sync, hides the prompt and raises BreakOptionsResetHandler. The
 * stored category is shared by both paths: it filters the reasons and prefixes the event text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.DatabaseComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// When the day breaks a rule of the work hours (a late start, an early finish), asks the
    /// user for a reason and a comment, recorded as a tracker event and synced.
    /// </summary>
    public class WorkTimeMatrixActionViewModel : BindableBase, IWorkTimeMatrixActionViewModel
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IApplicationEventsService _applicationEventsService;
        private readonly IApplicationDateTimeService _applicationDateTimeService;
        private readonly IDatabaseController _databaseController;
        private readonly ITaskWrapper _taskWrapper;

        /// <summary>
        /// Set only by the rule-broken handler, so until the first event it holds the enum's
        /// default value.
        /// </summary>
        private RuleCategoryEnum _ruleCategory;
        private WorkMatrixViolationReasons _selecetdBreakReason;
        private string _comment;
        private string _validationMessage;
        private bool _isVisible;

        /// <summary>
        /// trackingService is not kept in a field; it is used only to subscribe to
        /// WorkMatrixRuleBroken.
        /// </summary>
        public WorkTimeMatrixActionViewModel(IInMemoryDb inMemoryDb,
            ITrackingService trackingService,
            IApplicationEventsService applicationEventsService,
            IApplicationDateTimeService applicationDateTimeService,
            IDatabaseController databaseController,
            ITaskWrapper taskWrapper)
        {
            _inMemoryDb = inMemoryDb;
            _applicationEventsService = applicationEventsService;
            _applicationDateTimeService = applicationDateTimeService;
            _databaseController = databaseController;
            _taskWrapper = taskWrapper;
            SubmitCommand = new RelayCommand(Submit);
            trackingService.WorkMatrixRuleBroken += (s, ruleCategory) =>
            {
                // The category is stored before LoadBreakReasons runs because that method filters
                // by it; the answers and the message are cleared so each new prompt starts empty.
                _ruleCategory = ruleCategory;
                SelecetdBreakReason = null;
                Comment = null;
                ValidationMessage = null;
                LoadBreakReasons();
                IsVisible = true;
            };
        }

        public event EventHandler BreakOptionsResetHandler;

        public ObservableCollection<WorkMatrixViolationReasons> BreakReasonsCollection { get; } = new ObservableCollection<WorkMatrixViolationReasons>();
        public WorkMatrixViolationReasons SelecetdBreakReason { get => _selecetdBreakReason; set => SetProperty(ref _selecetdBreakReason, value); }
        public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
        public string ValidationMessage { get => _validationMessage; set => SetProperty(ref _validationMessage, value); }
        public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
        public ICommand SubmitCommand { get; }

        /// <summary>The company's reasons for the rule that was broken.</summary>
        public void LoadBreakReasons()
        {
            // The filter runs on the calling thread and ToList finishes it there, so only a ready
            // list is handed to the UI thread; no matching reasons leaves the collection empty.
            var reasons = _inMemoryDb.TrackerConfigFromServer.WorkMatrixViolationReasons.Where(r => r.RuleCategoryEnum == _ruleCategory).ToList();
            _taskWrapper.ExecuteFunctionInUiThread(nameof(LoadBreakReasons), () =>
            {
                // The collection is bound by the view, so it is changed only inside the UI-thread
                // call; clearing first drops the reasons of the previous rule.
                BreakReasonsCollection.Clear();
                reasons.ForEach(BreakReasonsCollection.Add);
            });
        }

        public void RefreshCombobox()
        {
            RaisePropertyChanged(nameof(BreakReasonsCollection));
        }

        private void Submit()
        {
            // A comment of only spaces counts as missing; the validation message set here is
            // cleared only by the next rule-broken event.
            if (SelecetdBreakReason == null || string.IsNullOrWhiteSpace(Comment))
            {
                ValidationMessage = "Please choose a reason and write a comment.";
                return;
            }

            // The text is the category, the reason and the trimmed comment; for example, a comment
            // of "  on call  " is stored as "<category>: <reason> - on call".
            _applicationEventsService.PushATrackerEvent($"{_ruleCategory}: {SelecetdBreakReason.Reason} - {Comment.Trim()}", _applicationDateTimeService.GetCurrentUtcDateTime());
            _databaseController.ForceSync(false);
            IsVisible = false;
            // Raised only after a valid submit, once the prompt has been hidden.
            BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
