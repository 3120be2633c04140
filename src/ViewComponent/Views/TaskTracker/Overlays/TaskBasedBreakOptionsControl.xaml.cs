/*
 * Drives the break-reason overlay: the reason list, the free-text reason box and the questions
 * attached to the chosen reason, all held on the tracking view model resolved from the Unity
 * container. Each time the control becomes visible, it clears the previous entry, reselects the
 * first reason and loads reasons if the list is empty. Choosing a reason stores a copy of it on
 * the view model, sets the Other flag, fills the text box from its description and parses its
 * QuestionJson into the current question list. Typing writes into the view model and into that
 * copy, not into the listed item.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Overlays
{
    public partial class TaskBasedBreakOptionsControl : UserControl, IBreakOptionsControl
    {
        /// <summary>
        /// Also set as the DataContext, so the XAML bindings and this code-behind read and write
        /// the same view model instance.
        /// </summary>
        private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;

        public TaskBasedBreakOptionsControl()
        {
            InitializeComponent();

            _trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            DataContext = _trackingRepresentationViewModel;

            IsVisibleChanged += (_, __) =>
            {
                // Only becoming visible acts; hiding leaves the entered values in place until the
                // next visit clears them.
                if (IsVisible)
                {
                    // Clear reason input fields on each fresh visit.
                    ResetOverlayState();
                    // Reset runs first and can only reselect when the combo box already has items;
                    // on a first visit the list may still be empty, so this call loads it, binds
                    // it and selects the first reason.
                    LoadReasonsIfEmpty();
                }
            };
        }

        /// <summary>
        /// Returns the overlay to a blank entry (empty text, no validation message, no selected
        /// reason, Other off) and then reselects the first reason so its data is rebuilt; any
        /// exception is swallowed.
        /// </summary>
        private void ResetOverlayState()
        {
            try
            {
                if (_trackingRepresentationViewModel == null) return;

                // The text box is cleared before the view model fields because setting Text raises
                // OnReasonChanged, which writes the empty text back into UserTypedReason; the null
                // assignments that follow overwrite it.
                if (ReasonTextBox != null)
                {
                    ReasonTextBox.Text = string.Empty;
                }

                _trackingRepresentationViewModel.UserTypedReason = null;
                _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
                _trackingRepresentationViewModel.SelecetdBreakReason = null;
                _trackingRepresentationViewModel.IsOtherOptionSelected = false;

                // With no items, nothing is reselected and SelecetdBreakReason stays null.
                if (BreakReason != null && BreakReason.Items.Count > 0)
                {
                    // Clearing first makes selecting index 0 raise SelectionChanged even when it
                    // was already selected; that builds a fresh selected copy and question list
                    // for the first reason.
                    BreakReason.SelectedIndex = -1;
                    BreakReason.SelectedIndex = 0;
                }
            }
            catch
            {
                // No-op: reset is best effort.
            }
        }

        /// <summary>
        /// Called on each visit, when the combo box loads and when it captures the mouse, so a list
        /// that was empty earlier is loaded as late as the moment it is opened; errors are
        /// swallowed and leave the list as it was.
        /// </summary>
        private void LoadReasonsIfEmpty()
        {
            try
            {
                if (_trackingRepresentationViewModel == null) return;

                // If the ViewModel has no reasons yet, load them now.
                var collection = _trackingRepresentationViewModel.BreakReasonsCollection;
                if (collection == null || collection.Count == 0)
                {
                    _trackingRepresentationViewModel.LoadBreakReasons();
                }

                // Bind ItemsSource explicitly and ensure first item is selected.
                if (BreakReason != null)
                {
                    // Read again after LoadBreakReasons so the combo box gets whatever collection
                    // the view model holds after loading.
                    BreakReason.ItemsSource = _trackingRepresentationViewModel.BreakReasonsCollection;

                    // Selects only when nothing is selected, so a reason the user already picked
                    // survives a later mouse capture.
                    if (BreakReason.Items.Count > 0 && BreakReason.SelectedIndex < 0)
                    {
                        BreakReason.SelectedIndex = 0;
                    }
                }
            }
            catch
            {
                // No-op: no reason to crash UI for empty list.
            }
        }

        private void OnPreviousClicked(
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] object sender,
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] RoutedEventArgs e)
        {
            if (_trackingRepresentationViewModel != null)
            {
                // Only clears the visibility flag; the entered values stay until the next visit
                // resets them.
                _trackingRepresentationViewModel.AreBreakOptionsVisible = false;
            }
        }

        private void OnComboBoxLoaded(
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] object sender,
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] RoutedEventArgs e)
        {
            LoadReasonsIfEmpty();
        }

        private void OnMouseCapturedComboBox(
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] object sender,
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] MouseEventArgs e)
        {
            LoadReasonsIfEmpty();
        }

        private void OnBreakOptionsSelectionChanged(
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] object sender,
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] SelectionChangedEventArgs e)
        {
            // A null or non-BreakReasonsModel selection, such as the SelectedIndex -1 step in
            // ResetOverlayState, is skipped by the type check below.
            if (_trackingRepresentationViewModel == null) return;

            if (BreakReason?.SelectedItem is CydaRel.Tracker.Core.ConfigComponent.Models.BreakReasonsModel selectedReason)
            {
                // Work on a copy of the selected reason.
                _trackingRepresentationViewModel.SelecetdBreakReason = new CydaRel.Tracker.Core.ConfigComponent.Models.BreakReasonsModel
                {
                    Id = selectedReason.Id,
                    BreakReason = selectedReason.BreakReason,
                    Description = selectedReason.Description,
                    IsWorking = selectedReason.IsWorking,
                    IsProductive = selectedReason.IsProductive,
                    QuestionJson = selectedReason.QuestionJson
                };

                // Clears the previous reason's validation message and answers so they do not carry
                // over to the new reason.
                _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
                _trackingRepresentationViewModel.LocalBreakOptionResponseModel?.Clear();
                // True only when the picked reason's Id equals OthersBreakReasonId.
                _trackingRepresentationViewModel.IsOtherOptionSelected =
                    _trackingRepresentationViewModel.SelecetdBreakReason.Id == _trackingRepresentationViewModel.OthersBreakReasonId;

                // A reason with a description prefills the box and UserTypedReason; one without
                // leaves the box empty and sets UserTypedReason to null, overriding the empty
                // string OnReasonChanged stores when Text is set.
                if (!string.IsNullOrEmpty(selectedReason.Description))
                {
                    ReasonTextBox.Text = selectedReason.Description;
                    _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox.Text;
                }
                else
                {
                    ReasonTextBox.Text = string.Empty;
                    _trackingRepresentationViewModel.UserTypedReason = null;
                }

                // QuestionJson holds the questions for this reason.
                if (!string.IsNullOrWhiteSpace(selectedReason.QuestionJson))
                {
                    try
                    {
                        // The JSON must be an array of BreakQuestion objects; a literal null gives
                        // a null root and so an empty list, and malformed JSON is caught below and
                        // also gives an empty list.
                        var root = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<CydaRel.Tracker.Core.ConfigComponent.Models.BreakQuestion>>(selectedReason.QuestionJson);
                        _trackingRepresentationViewModel.CurrentBreakQuestions =
                            new System.Collections.ObjectModel.ObservableCollection<CydaRel.Tracker.Core.ConfigComponent.Models.BreakQuestion>(
                                root ?? new System.Collections.Generic.List<CydaRel.Tracker.Core.ConfigComponent.Models.BreakQuestion>());
                        // On a successful parse the questions restart at the first one.
                        _trackingRepresentationViewModel.CurrentQuestionIndex = 0;
                    }
                    catch
                    {
                        _trackingRepresentationViewModel.CurrentBreakQuestions =
                            new System.Collections.ObjectModel.ObservableCollection<CydaRel.Tracker.Core.ConfigComponent.Models.BreakQuestion>();
                    }
                }
                else
                {
                    // Null, empty or whitespace QuestionJson gives an empty question list.
                    _trackingRepresentationViewModel.CurrentBreakQuestions =
                        new System.Collections.ObjectModel.ObservableCollection<CydaRel.Tracker.Core.ConfigComponent.Models.BreakQuestion>();
                }
            }
        }

        /// <summary>
        /// Runs both for typing and for Text set in code; the text goes to UserTypedReason and to
        /// the copied reason's Description, so the listed item keeps its own description.
        /// </summary>
        private void OnReasonChanged(
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] object sender,
            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "XAML binding")] TextChangedEventArgs e)
        {
            if (_trackingRepresentationViewModel == null) return;

            _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox?.Text;
            if (_trackingRepresentationViewModel.SelecetdBreakReason != null)
            {
                _trackingRepresentationViewModel.SelecetdBreakReason.Description = ReasonTextBox?.Text;
            }

            // Clear validation error when user starts typing.
            _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
        }
    }
}
