using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.Common;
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

        private BreakReasonsModel _selecetdBreakReason;
        private bool _isOtherOptionSelected;
        private string _breakOptionValidationMessage;
        private string _userTypedReason;
        private ObservableCollection<BreakQuestion> _currentBreakQuestions = new ObservableCollection<BreakQuestion>();
        private int _currentQuestionIndex;
        private bool _areBreakOptionsVisible;
        private bool _areResumeOptionsVisible;

        #endregion

        public TrackingRepresentationViewModel(ITrackerInteractiveViewModel trackerInteractiveViewModel)
        {
            _trackerInteractiveViewModel = trackerInteractiveViewModel;
        }

        public event EventHandler BreakOptionsResetHandler;
        public event EventHandler SwitchToHomeViewEventHandler;
        public event EventHandler BreakOptionsEnableHandler;

        #region Pages

        public void LoadTimerDetails()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.Timer);
        }

        public void LoadActivityDetails()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.Activity);
        }

        public void LoadSummaryDetails()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.Summary);
        }

        public void LoadAppSummaryDetails()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.AppSummary);
        }

        public void LoadEventsDetails()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.Events);
        }

        public void LoadSettings()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.Settings);
        }

        public void LoadMoreOptions()
        {
            _trackerInteractiveViewModel.ShowPage(TrackerPageEnum.MoreOptions);
        }

        #endregion

        #region Pause, resume and break options

        public bool AreResumeOptionsVisible { get => _areResumeOptionsVisible; set => SetProperty(ref _areResumeOptionsVisible, value); }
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
