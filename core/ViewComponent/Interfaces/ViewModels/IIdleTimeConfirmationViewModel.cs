/*
 * Contract for the idle prompt's view model, which the view binds to through
 * INotifyPropertyChanged. ShowIdlePrompt opens the prompt for a newly opened idle span. Break
 * reasons are loaded and filtered by search text, and they are kept as a full list beside working
 * and non-working groups. Splitting sets the from and to time lists, then splits by an
 * IdleSplitInputModel. Four events report when the prompt finishes, when a split finishes, when
 * idle time is kept as working, and when a split time box changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.DatabaseComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IIdleTimeConfirmationViewModel : INotifyPropertyChanged
    {
        event EventHandler IdleConfirmationCompletedHandler;
        event EventHandler<IdleLogEventArgs> IdleConfirmationAsWorkingHandler;
        /// <summary>
        /// Carries the name of the time box that changed and its new TimeSpan.
        /// </summary>
        event EventHandler<ComboTextChangeEventArgs> IdleSplitComboTextChangeEventHandler;
        event EventHandler CurrentIdleSplitCompletedHandler;

        bool AbilityToSelectBreakReasons { get; }
        bool AbilityToSplitAwayTime { get; }
        ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; }
        ObservableCollection<BreakReasonsModel> WorkingTypeBreakReasonsCollection { get; }
        ObservableCollection<BreakReasonsModel> NonWorkingTypeBreakReasonsCollection { get; }
        ObservableCollection<BreakReasonsModel> AllBreakReasonsCollection { get; }
        string WorkDescription { get; set; }
        string CompleteWorkingValidationMessage { get; set; }
        BreakReasonsModel SelectedBreakReason { get; set; }
        List<BreakOptionResponseModel> LocalBreakOptionResponseModel { get; }
        bool IsOtherOptionSelected { get; set; }
        Guid OthersBreakReasonId { get; }
        ObservableCollection<BreakQuestion> CurrentBreakQuestions { get; set; }
        int CurrentQuestionIndex { get; set; }
        bool IsUserClickedYes { get; }
        bool IsCreateSplitEnabled { get; set; }
        bool IsIdleActivitySplitsListVisible { get; }
        bool DisableSplitAddAndPrimarySubmitDisabled { get; set; }
        string EditedIdleStart { get; set; }
        string EditedIdleEnd { get; set; }

        /// <summary>Shows the prompt for the idle span that has just opened.</summary>
        void ShowIdlePrompt(DayActivitySummaryModel idleSpan);

        void LoadBreakReasons();
        void ApplySearchForBreakOptions(string searchText);
        void SetFromAndToTimesComboItems(TimeSpan fromTime, TimeSpan toTime);
        void SplitWithSelectedTimings(IdleSplitInputModel idleSplitInputModel);
    }
}
