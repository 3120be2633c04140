/*
 * Drives the tracker screen's controls. LoadPage tells the shared interactive view model which
 * page to show and, for pages that have a data view model in the page map, loads their data on a
 * new thread. Commands pause for fixed spans, finish the day, or resume, choosing Task Tracker
 * resume or plain tracking start when the command runs. A long break either pauses at once or
 * opens the break options, where StartBreak checks the reason, the typed description and the
 * required answers before pausing with them. Tracking-state changes in the database are re-raised
 * as this view model's properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>
    /// The tracker screen: its tabs and pages, the pause and resume options and the break
    /// options.
    /// </summary>
    public class TrackingRepresentationViewModel : BindableBase, ITrackingRepresentationViewModel
    {
        #region Fields

        private readonly ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private readonly ITrackingService _trackingService;
        private readonly IInMemoryDb _inMemoryDb;
        private readonly ITaskWrapper _taskWrapper;
        /// <summary>
        /// Timer and MoreOptions have no entry, so LoadPage only switches to those pages and loads
        /// nothing.
        /// </summary>
        private readonly Dictionary<TrackerPageEnum, IPageViewModel> _pages;

        private BreakReasonsModel _selecetdBreakReason;
        private bool _isOtherOptionSelected;
        private string _breakOptionValidationMessage;
        private string _userTypedReason;
        private ObservableCollection<BreakQuestion> _currentBreakQuestions = new ObservableCollection<BreakQuestion>();
        private int _currentQuestionIndex;
        private bool _areBreakOptionsVisible;

        #endregion

        public TrackingRepresentationViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel,
            ITrackingService trackingService,
            ITaskTrackerService taskTrackerService,
            IInMemoryDb inMemoryDb,
            ITaskWrapper taskWrapper,
            IDayActivitySummaryViewModel dayActivitySummaryViewModel,
            IAppSummaryViewModel appSummaryViewModel,
            ITimeEventsViewModel timeEventsViewModel,
            IWorkingHoursViewModel workingHoursViewModel,
            IMyActivityViewModel myActivityViewModel)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
            _trackingService = trackingService;
            _inMemoryDb = inMemoryDb;
            _taskWrapper = taskWrapper;
            _pages = new Dictionary<TrackerPageEnum, IPageViewModel>
            {
                [TrackerPageEnum.Summary] = dayActivitySummaryViewModel,
                [TrackerPageEnum.AppSummary] = appSummaryViewModel,
                [TrackerPageEnum.Events] = timeEventsViewModel,
                [TrackerPageEnum.Settings] = workingHoursViewModel,
                [TrackerPageEnum.Activity] = myActivityViewModel
            };

            // The quick pauses pass a length of 15 or 30 minutes, while LongBreak and StartBreak
            // pass null as the length.
            Resume15Command = new RelayCommand(() => _trackingService.PauseAsync(TimeSpan.FromMinutes(15)));
            Resume30Command = new RelayCommand(() => _trackingService.PauseAsync(TimeSpan.FromMinutes(30)));
            LongBreakCommand = new RelayCommand(LongBreak);
            StartBreakCommand = new RelayCommand(StartBreak);
            FinishCommand = new RelayCommand(() => _trackingService.FinishDayAsync());
            // The mode is checked each time the command runs, not when it is built, so a later
            // switch into or out of Task Tracker mode takes effect. The discard drops the returned
            // task.
            ResumeCommand = new RelayCommand(() => _ = taskTrackerService.IsTaskTrackerModeOn ? taskTrackerService.ResumeAsync() : _trackingService.StartTrackingAsync());

            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
                // Both announced properties read only TrackingInProgress, so that is the one
                // change forwarded.
                if (e.PropertyName == nameof(IInMemoryDb.TrackingInProgress))
                {
                    RaisePropertyChanged(nameof(IsTrackingInProgress));
                    RaisePropertyChanged(nameof(AreResumeOptionsVisible));
                }
            };
        }

        public event EventHandler BreakOptionsResetHandler;
        public event EventHandler SwitchToHomeViewEventHandler;
        public event EventHandler BreakOptionsEnableHandler;

        #region Pages

        public void LoadTimerDetails()
        {
            LoadPage(TrackerPageEnum.Timer);
        }

        public void LoadActivityDetails()
        {
            LoadPage(TrackerPageEnum.Activity);
        }

        public void LoadSummaryDetails()
        {
            LoadPage(TrackerPageEnum.Summary);
        }

        public void LoadAppSummaryDetails()
        {
            LoadPage(TrackerPageEnum.AppSummary);
        }

        public void LoadEventsDetails()
        {
            LoadPage(TrackerPageEnum.Events);
        }

        public void LoadSettings()
        {
            LoadPage(TrackerPageEnum.Settings);
        }

        public void LoadMoreOptions()
        {
            LoadPage(TrackerPageEnum.MoreOptions);
        }

        /// <summary>Shows the page and loads its data.</summary>
        public void LoadPage(TrackerPageEnum page)
        {
            // The page is switched first, so the view changes at once while its data loads
            // elsewhere.
            _trackerInteractiveViewModel.ShowPage(page);
            if (_pages.TryGetValue(page, out var pageViewModel))
            {
                // The load runs on a new thread, so switching pages does not wait for the data.
                _taskWrapper.ExecuteAsyncFunctionInNewThread("Loading the " + page + " page", pageViewModel.LoadAsync);
            }
        }

        #endregion

        #region Pause, resume and break options

        public ICommand Resume15Command { get; }
        public ICommand Resume30Command { get; }
        public ICommand LongBreakCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand ResumeCommand { get; }
        public ICommand StartBreakCommand { get; }

        public bool IsTrackingInProgress => _inMemoryDb.TrackingInProgress;

        /// <summary>While not working, the day can be resumed (or started).</summary>
        public bool AreResumeOptionsVisible => !_inMemoryDb.TrackingInProgress;
        public bool AreBreakOptionsVisible { get => _areBreakOptionsVisible; set => SetProperty(ref _areBreakOptionsVisible, value); }
        public ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public BreakReasonsModel SelecetdBreakReason { get => _selecetdBreakReason; set => SetProperty(ref _selecetdBreakReason, value); }
        public List<BreakOptionResponseModel> LocalBreakOptionResponseModel { get; } = new List<BreakOptionResponseModel>();
        public Guid OthersBreakReasonId => _inMemoryDb.TrackerConfigFromServer.OthersBreakReasonId;
        public bool IsOtherOptionSelected { get => _isOtherOptionSelected; set => SetProperty(ref _isOtherOptionSelected, value); }
        public string BreakOptionValidationMessage { get => _breakOptionValidationMessage; set => SetProperty(ref _breakOptionValidationMessage, value); }
        public string UserTypedReason { get => _userTypedReason; set => SetProperty(ref _userTypedReason, value); }
        public ObservableCollection<BreakQuestion> CurrentBreakQuestions { get => _currentBreakQuestions; set => SetProperty(ref _currentBreakQuestions, value); }
        public int CurrentQuestionIndex { get => _currentQuestionIndex; set => SetProperty(ref _currentQuestionIndex, value); }

        public void LoadBreakReasons()
        {
            ApplySearchForBreakOptions(null);
        }

        /// <summary>Offers the company's break reasons whose name holds the text; empty text offers them all.</summary>
        public void ApplySearchForBreakOptions(string searchText)
        {
            // Matching is a case-insensitive substring test, so searching "lun" keeps a reason
            // named "Lunch". A null search text also keeps every reason.
            var breakOptions = _inMemoryDb.TrackerConfigFromServer.BreakOptions
                .Where(b => string.IsNullOrEmpty(searchText) || b.BreakReason.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
            // Only the collection update is sent to the UI thread; the filtering above runs on the
            // calling thread.
            _taskWrapper.ExecuteFunctionInUiThread(nameof(ApplySearchForBreakOptions), () =>
            {
                BreakReasonsCollection.Clear();
                breakOptions.ForEach(BreakReasonsCollection.Add);
            });
        }

        /// <summary>A long break is taken for a reason where the company asks for one; else at once.</summary>
        private void LongBreak()
        {
            // Without permission to select reasons, the pause starts immediately with no length
            // and no reason.
            if (!_inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToSelectBreakReasons)
            {
                _trackingService.PauseAsync(null);
                return;
            }

            LoadBreakReasons();
            AreBreakOptionsVisible = true;
            // Listeners get the enable event before the reset event; when the options close,
            // StartBreak raises only the reset event.
            BreakOptionsEnableHandler?.Invoke(this, EventArgs.Empty);
            BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Starts the break for the chosen reason, once its text and questions are given.</summary>
        private void StartBreak()
        {
            // Cleared first, so it is non-null at the check below only if one of these checks
            // fails. The checks stop at the first failure, so a missing reason hides any
            // description or question problems.
            BreakOptionValidationMessage = null;
            // The typed text is validated only when Other is selected; otherwise description stays
            // null and the IsValid check is skipped.
            var description = IsOtherOptionSelected ? ValidateBreakDescription(UserTypedReason) : null;
            if (SelecetdBreakReason == null)
            {
                BreakOptionValidationMessage = "Please choose a reason.";
            }
            else if (description?.IsValid == false)
            {
                BreakOptionValidationMessage = description.Message;
            }
            else if (CurrentBreakQuestions.Any(q => q.IsRequired && string.IsNullOrWhiteSpace(q.Answer)))
            {
                BreakOptionValidationMessage = "Please answer the reason's questions.";
            }

            if (BreakOptionValidationMessage != null)
            {
                return;
            }

            // Refilled on every break with a question and answer pair for each current question,
            // optional ones included. ToList passes the service a separate list, so clearing this
            // one later leaves the passed data unchanged.
            LocalBreakOptionResponseModel.Clear();
            LocalBreakOptionResponseModel.AddRange(CurrentBreakQuestions.Select(q => new BreakOptionResponseModel { Question = q.Question, Answer = q.Answer }));
            _trackingService.PauseAsync(null, SelecetdBreakReason, UserTypedReason, LocalBreakOptionResponseModel.ToList());
            // Once the pause starts, the options close, listeners reset them, and the view returns
            // to Home.
            AreBreakOptionsVisible = false;
            BreakOptionsResetHandler?.Invoke(this, EventArgs.Empty);
            SwitchToHomeViewEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A description the user types for a break or a task: 3 to 500 characters, not only blanks.</summary>
        public static BreakDescriptionValidationResult ValidateBreakDescription(string description)
        {
            // Length is counted after trimming, and null counts as zero. For example, "  ab  "
            // trims to 2 characters and fails, while exactly 500 characters pass and 501 fail.
            var length = description?.Trim().Length ?? 0;
            if (length < 3)
            {
                return new BreakDescriptionValidationResult { IsValid = false, Message = "Please describe it in at least 3 characters." };
            }

            return length > 500
                ? new BreakDescriptionValidationResult { IsValid = false, Message = "Please keep the description under 500 characters." }
                : new BreakDescriptionValidationResult { IsValid = true };
        }

        #endregion
    }
}
