/*
 * Code-behind for the BreakReason combo box, where a work-matrix violation reason is chosen. A
 * chosen item is copied into the view model, and its Description prefills Comment. The first item
 * of BreakReasonsCollection is selected on load, after the template is applied, when the drop-down
 * closes with nothing selected, and when the view model raises BreakOptionsResetHandler. Most
 * selection work goes through the task wrapper's UI-thread helper, and reasons load lazily the
 * first time the mouse is captured.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class WorkTimeMatrixControl : UserControl
    {
        private readonly IWorkTimeMatrixActionViewModel _workMatrixActionViewModel;
        private readonly ITaskWrapper _taskWrapper;
        private ILoggingManager _loggingManager;

        public WorkTimeMatrixControl()
        {
            InitializeComponent();
            // InitializeComponent runs first so BreakReason exists before any handler or
            // subscription can touch it.
            _workMatrixActionViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IWorkTimeMatrixActionViewModel>();
            _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();                   
            DataContext = _workMatrixActionViewModel;
            // Lets the view model ask the control to reset the combo box. The handler marshals
            // through the task wrapper instead of assuming it is on the caller's thread.
            _workMatrixActionViewModel.BreakOptionsResetHandler += OnResetBreakOptions;
        }

        #region BreakOptions Actions

        private void OnBreakOptionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("WorkMatrixOption Selection Changed", () =>
            {
                // The as-cast yields null for items that are not WorkMatrixViolationReasons, and
                // in that case nothing is changed.
                var selectedOption = BreakReason.SelectedItem as Core.ActivityComponent.Models.WorkMatrixViolationReasons;
                if (selectedOption != null)
                {
                    // Builds a new instance field by field, so SelecetdBreakReason is a separate
                    // object from the item held in the collection.
                    _workMatrixActionViewModel.SelecetdBreakReason = new Core.ActivityComponent.Models.WorkMatrixViolationReasons()
                    {
                        Id = selectedOption?.Id,
                        Reason = selectedOption.Reason,
                        Description = selectedOption.Description,
                        RuleCategoryEnum = selectedOption?.RuleCategoryEnum
                    };

                    // Prefills Comment from the description. For example, Description "Meeting"
                    // sets Comment to "Meeting", while "" or null sets it to null.
                    _workMatrixActionViewModel.Comment = !string.IsNullOrEmpty(_workMatrixActionViewModel.SelecetdBreakReason.Description) ? _workMatrixActionViewModel.SelecetdBreakReason.Description : null;
                    // A newly chosen reason clears any earlier validation message.
                    _workMatrixActionViewModel.ValidationMessage = null;                    
                }               
            });
        }
        private void OnMouseCapturedComboBox(object sender, MouseEventArgs e)
        {
            try
            {
                // Reasons are loaded only when the collection is empty, but the combo box is
                // refreshed on every capture. A null collection throws here and ends in the catch.
                if (_workMatrixActionViewModel.BreakReasonsCollection.Count == 0)
                {
                    _workMatrixActionViewModel.LoadBreakReasons();
                }

                _workMatrixActionViewModel.RefreshCombobox();
            }
            catch (Exception ex)
            {
                // Logs both the message and the full ToString text, which includes the stack
                // trace.
                _loggingManager.Error("Error at OnMouseCapturedComboBox in WorkTimeMatrixControl" + ex.Message + ex.ToString());
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            // Forces the template to build so the combo box can take a selection when the initial
            // reset runs.
            BreakReason.ApplyTemplate();
            OnResetBreakOptionsInitialLoad();
        }
        private void OnResetBreakOptions(object sender,EventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("OnReset WorkMatrixOptions",() =>
            {
                // A null or empty collection leaves the current selection and comment untouched.
                if (_workMatrixActionViewModel.BreakReasonsCollection != null && _workMatrixActionViewModel.BreakReasonsCollection.Count > 0)
                {
                    BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?[0];
                    _workMatrixActionViewModel.Comment = null;
                    _workMatrixActionViewModel.ValidationMessage = null;
                }
            });
        }

        /// <summary>
        /// Same as OnResetBreakOptions, except that ValidationMessage is left as it is on initial
        /// load.
        /// </summary>
        private void OnResetBreakOptionsInitialLoad()
        {
            _taskWrapper.ExecuteFunctionInUiThread("Reset WorkMatrixOptions Initial Load", () =>
            {
                if (_workMatrixActionViewModel.BreakReasonsCollection != null && _workMatrixActionViewModel.BreakReasonsCollection.Count > 0)
                {
                    BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?[0];
                    _workMatrixActionViewModel.Comment = null;
                }
            });
        }
        #endregion BreakOptions Actions

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            BreakReason.ApplyTemplate();
            // FirstOrDefault gives null for an empty collection, and ?. gives null for a missing
            // one; either way the selection is cleared.
            _taskWrapper.ExecuteFunctionInUiThread(string.Empty, () =>
            {
                BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?.FirstOrDefault();
            });
        }       

        private void BreakReason_DropDownClosed(object sender, EventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread(string.Empty, () =>
            {
                // Closing the drop-down with nothing selected falls back to the first reason and
                // clears Comment.
                if (BreakReason.SelectedItem == null)
                {
                    BreakReason.SelectedItem = _workMatrixActionViewModel.BreakReasonsCollection?.FirstOrDefault();
                    _workMatrixActionViewModel.Comment = null;
                }
            });
        }
    }
}
