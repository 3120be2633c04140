using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>"Were you working?": the idle prompt, its reasons and the split of an idle span.</summary>
    public class IdleTimeConfirmationViewModel : BindableBase, IIdleTimeConfirmationViewModel
    {
        #region Fields

        private bool _abilityToSelectBreakReasons;
        private bool _abilityToSplitAwayTime;
        private string _workDescription;
        private string _completeWorkingValidationMessage;
        private BreakReasonsModel _selectedBreakReason;
        private bool _isOtherOptionSelected;
        private ObservableCollection<BreakQuestion> _currentBreakQuestions = new ObservableCollection<BreakQuestion>();
        private int _currentQuestionIndex;
        private bool _isUserClickedYes;
        private bool _isCreateSplitEnabled;
        private bool _isIdleActivitySplitsListVisible;
        private bool _disableSplitAddAndPrimarySubmitDisabled;
        private string _editedIdleStart;
        private string _editedIdleEnd;

        #endregion

        public event EventHandler IdleConfirmationCompletedHandler;
        public event EventHandler<IdleLogEventArgs> IdleConfirmationAsWorkingHandler;
        public event EventHandler<ComboTextChangeEventArgs> IdleSplitComboTextChangeEventHandler;
        public event EventHandler CurrentIdleSplitCompletedHandler;

        #region Properties

        public bool AbilityToSelectBreakReasons { get => _abilityToSelectBreakReasons; set => SetProperty(ref _abilityToSelectBreakReasons, value); }
        public bool AbilityToSplitAwayTime { get => _abilityToSplitAwayTime; set => SetProperty(ref _abilityToSplitAwayTime, value); }
        public ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public ObservableCollection<BreakReasonsModel> WorkingTypeBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public ObservableCollection<BreakReasonsModel> NonWorkingTypeBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public ObservableCollection<BreakReasonsModel> AllBreakReasonsCollection { get; } = new ObservableCollection<BreakReasonsModel>();
        public string WorkDescription { get => _workDescription; set => SetProperty(ref _workDescription, value); }
        public string CompleteWorkingValidationMessage { get => _completeWorkingValidationMessage; set => SetProperty(ref _completeWorkingValidationMessage, value); }
        public BreakReasonsModel SelectedBreakReason { get => _selectedBreakReason; set => SetProperty(ref _selectedBreakReason, value); }
        public List<BreakOptionResponseModel> LocalBreakOptionResponseModel { get; } = new List<BreakOptionResponseModel>();
        public bool IsOtherOptionSelected { get => _isOtherOptionSelected; set => SetProperty(ref _isOtherOptionSelected, value); }
        public Guid OthersBreakReasonId { get; private set; }
        public ObservableCollection<BreakQuestion> CurrentBreakQuestions { get => _currentBreakQuestions; set => SetProperty(ref _currentBreakQuestions, value); }
        public int CurrentQuestionIndex { get => _currentQuestionIndex; set => SetProperty(ref _currentQuestionIndex, value); }
        public bool IsUserClickedYes { get => _isUserClickedYes; set => SetProperty(ref _isUserClickedYes, value); }
        public bool IsCreateSplitEnabled { get => _isCreateSplitEnabled; set => SetProperty(ref _isCreateSplitEnabled, value); }
        public bool IsIdleActivitySplitsListVisible { get => _isIdleActivitySplitsListVisible; set => SetProperty(ref _isIdleActivitySplitsListVisible, value); }
        public bool DisableSplitAddAndPrimarySubmitDisabled { get => _disableSplitAddAndPrimarySubmitDisabled; set => SetProperty(ref _disableSplitAddAndPrimarySubmitDisabled, value); }
        public string EditedIdleStart { get => _editedIdleStart; set => SetProperty(ref _editedIdleStart, value); }
        public string EditedIdleEnd { get => _editedIdleEnd; set => SetProperty(ref _editedIdleEnd, value); }

        #endregion

        public void LoadBreakReasons()
        {
            throw new NotImplementedException("issue 6");
        }

        public void ApplySearchForBreakOptions(string searchText)
        {
            throw new NotImplementedException("issue 6");
        }

        public void SetFromAndToTimesComboItems(TimeSpan fromTime, TimeSpan toTime)
        {
            throw new NotImplementedException("issue 6");
        }

        public void SplitWithSelectedTimings(IdleSplitInputModel idleSplitInputModel)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
