/*
 * Contract for the tracker screen's view model, which loads page data and runs the break-reason
 * picker. LoadPage takes a TrackerPageEnum, while the other Load methods each name the page they
 * fill. The picker loads reasons and filters them by search text. It holds the selected reason, a
 * typed reason for the "Other" choice, a validation message, and the current questions with an
 * index into them. Three events reset or enable the break options, or switch to the home view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface ITrackingRepresentationViewModel
    {
        event EventHandler BreakOptionsResetHandler;
        event EventHandler SwitchToHomeViewEventHandler;
        event EventHandler BreakOptionsEnableHandler;

        BreakReasonsModel SelecetdBreakReason { get; set; }
        List<BreakOptionResponseModel> LocalBreakOptionResponseModel { get; }
        Guid OthersBreakReasonId { get; }
        bool IsOtherOptionSelected { get; set; }
        string BreakOptionValidationMessage { get; set; }
        string UserTypedReason { get; set; }
        ObservableCollection<BreakQuestion> CurrentBreakQuestions { get; set; }
        int CurrentQuestionIndex { get; set; }
        ObservableCollection<BreakReasonsModel> BreakReasonsCollection { get; }
        bool AreBreakOptionsVisible { get; set; }
        bool AreResumeOptionsVisible { get; }

        void LoadBreakReasons();
        void ApplySearchForBreakOptions(string searchText);
        void LoadTimerDetails();
        void LoadActivityDetails();
        void LoadSummaryDetails();
        void LoadAppSummaryDetails();
        void LoadEventsDetails();
        void LoadSettings();
        void LoadMoreOptions();

        /// <summary>Shows the page and loads its data.</summary>
        void LoadPage(TrackerPageEnum page);
    }
}
