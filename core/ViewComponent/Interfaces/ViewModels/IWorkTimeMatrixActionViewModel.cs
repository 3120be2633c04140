/*
 * Contract for picking a WorkMatrixViolationReasons entry, with a comment and a validation
 * message. The reasons load into a collection that RefreshCombobox refreshes from, and
 * BreakOptionsResetHandler signals a reset.
 */
using System;
using System.Collections.ObjectModel;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels
{
    public interface IWorkTimeMatrixActionViewModel
    {
        event EventHandler BreakOptionsResetHandler;

        ObservableCollection<WorkMatrixViolationReasons> BreakReasonsCollection { get; }
        WorkMatrixViolationReasons SelecetdBreakReason { get; set; }
        string Comment { get; set; }
        string ValidationMessage { get; set; }

        void LoadBreakReasons();
        void RefreshCombobox();
    }
}
