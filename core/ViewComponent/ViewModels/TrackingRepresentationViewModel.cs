using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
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

            Resume15Command = new RelayCommand(() => _trackingService.PauseAsync(TimeSpan.FromMinutes(15)));
            Resume30Command = new RelayCommand(() => _trackingService.PauseAsync(TimeSpan.FromMinutes(30)));
            LongBreakCommand = new RelayCommand(() => _trackingService.PauseAsync(null));
            FinishCommand = new RelayCommand(() => _trackingService.FinishDayAsync());
            ResumeCommand = new RelayCommand(() => _trackingService.StartTrackingAsync());

            ((INotifyPropertyChanged)_inMemoryDb).PropertyChanged += (s, e) =>
            {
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
            _trackerInteractiveViewModel.ShowPage(page);
            if (_pages.TryGetValue(page, out var pageViewModel))
            {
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

        public bool IsTrackingInProgress => _inMemoryDb.TrackingInProgress;

        /// <summary>While not working, the day can be resumed (or started).</summary>
        public bool AreResumeOptionsVisible => !_inMemoryDb.TrackingInProgress;
        public bool AreBreakOptionsVisible { get => _areBreakOptionsVisible; set => SetProperty(ref _areBreakOptionsVisible, value); }
        public ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public BreakReasonsModel SelecetdBreakReason { get => _selecetdBreakReason; set => SetProperty(ref _selecetdBreakReason, value); }
        public List<BreakOptionResponseModel> LocalBreakOptionResponseModel { get; } = new List<BreakOptionResponseModel>();
        public Guid OthersBreakReasonId { get; private set; }
        public bool IsOtherOptionSelected { get => _isOtherOptionSelected; set => SetProperty(ref _isOtherOptionSelected, value); }
        public string BreakOptionValidationMessage { get => _breakOptionValidationMessage; set => SetProperty(ref _breakOptionValidationMessage, value); }
        public string UserTypedReason { get => _userTypedReason; set => SetProperty(ref _userTypedReason, value); }
        public ObservableCollection<BreakQuestion> CurrentBreakQuestions { get => _currentBreakQuestions; set => SetProperty(ref _currentBreakQuestions, value); }
        public int CurrentQuestionIndex { get => _currentQuestionIndex; set => SetProperty(ref _currentQuestionIndex, value); }

        public void LoadBreakReasons()
        {
            throw new NotImplementedException("issue 6");
        }

        public void ApplySearchForBreakOptions(string searchText)
        {
            throw new NotImplementedException("issue 6");
        }

        public static BreakDescriptionValidationResult ValidateBreakDescription(string description)
        {
            throw new NotImplementedException("issue 6");
        }

        #endregion
    }
}
