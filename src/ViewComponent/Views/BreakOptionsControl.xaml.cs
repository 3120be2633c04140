/*
 * Code-behind for the break-reason picker. It binds to the tracking view model resolved from the
 * Unity container and copies the chosen reason, the typed description and the reason's JSON
 * questions into that view model. At rest, SearchTextBox shows the current reason. Focusing it
 * swaps in the BreakReason combo box with its drop-down open, and text typed into the combo's
 * editable box goes to the view model's search. The view model's BreakOptionsResetHandler event
 * returns the picker to the first reason. The selection and reset handlers run their work on the
 * UI thread through the task wrapper, and most other handlers catch and log exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    public partial class BreakOptionsControl : UserControl, IBreakOptionsControl
    {
        private readonly ITrackingRepresentationViewModel _trackingRepresentationViewModel;
        /// <summary>
        /// The combo box's editable text part, stored by OnApplyTemplate; it stays null if the
        /// template has no PART_EditableTextBox, which is why the reset checks it before use.
        /// </summary>
        private TextBox BreakReasonsTextBox;
        private readonly ITaskWrapper _taskWrapper;
        private ILoggingManager _loggingManager;

        public BreakOptionsControl()
        {
            InitializeComponent();

            _trackingRepresentationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITrackingRepresentationViewModel>();
            _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();

            DataContext = _trackingRepresentationViewModel;

            // The view model raises this event to return the picker to its first reason; see
            // OnResetBreakOptions.
            _trackingRepresentationViewModel.BreakOptionsResetHandler += OnResetBreakOptions;
        }

        /// <summary>
        /// Copies the picked reason into a new BreakReasonsModel, so later edits such as
        /// OnReasonChanged writing Description change the copy and not the item in
        /// BreakReasonsCollection. A null or non-model SelectedItem, as set by TextBox_TextChanged
        /// while searching, fails the type test and changes nothing.
        /// </summary>
        private void OnBreakOptionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("BreakOptions Selection Changed from Breaks", () =>
            {
                if (BreakReason.SelectedItem is BreakReasonsModel value)
                {
                    _trackingRepresentationViewModel.SelecetdBreakReason = new BreakReasonsModel
                    {
                        Id = value.Id,
                        BreakReason = value.BreakReason,
                        Description = value.Description,
                        IsWorking = value.IsWorking,
                        IsProductive = value.IsProductive,
                        QuestionJson = value.QuestionJson
                    };

                    // Answers collected for the previous reason are dropped before the new
                    // reason's state is set.
                    _trackingRepresentationViewModel.LocalBreakOptionResponseModel.Clear();

                    // Only the reason whose Id matches OthersBreakReasonId sets the other-option
                    // flag; any other pick clears it.
                    if (_trackingRepresentationViewModel.SelecetdBreakReason.Id == _trackingRepresentationViewModel.OthersBreakReasonId)
                    {
                        _trackingRepresentationViewModel.IsOtherOptionSelected = true;
                    }
                    else
                    {
                        _trackingRepresentationViewModel.IsOtherOptionSelected = false;
                    }

                    _trackingRepresentationViewModel.BreakOptionValidationMessage = null;

                    // A stored description pre-fills the reason box and the typed reason; without
                    // one, both are cleared so text from the previous reason does not carry over.
                    if (!string.IsNullOrEmpty(_trackingRepresentationViewModel.SelecetdBreakReason.Description))
                    {
                        ReasonTextBox.Text = _trackingRepresentationViewModel.SelecetdBreakReason.Description;
                        _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox.Text;
                    }
                    else
                    {
                        ReasonTextBox.Text = String.Empty;
                        _trackingRepresentationViewModel.UserTypedReason = null;
                    }


                    // Whitespace-only QuestionJson counts as no questions. A JSON null gives an
                    // empty list. Malformed JSON is logged and gives no questions, so none of the
                    // previous reason's stay.
                    if (!string.IsNullOrWhiteSpace(_trackingRepresentationViewModel.SelecetdBreakReason.QuestionJson))
                    {
                        // Convert the JSON string into a list of BreakQuestion objects.
                        try
                        {
                            // Only a successful parse resets CurrentQuestionIndex to 0; the empty
                            // and error paths leave the index as it was.
                            var questions = JsonConvert.DeserializeObject<List<BreakQuestion>>(_trackingRepresentationViewModel.SelecetdBreakReason.QuestionJson);
                            _trackingRepresentationViewModel.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>(questions ?? new List<BreakQuestion>());
                            _trackingRepresentationViewModel.CurrentQuestionIndex = 0;
                        }
                        catch (Exception ex)
                        {
                            _loggingManager.Error("Error at reading the break questions in BreakOptionsControl" + ex.Message + ex, null, null);
                            _trackingRepresentationViewModel.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();
                        }
                    }
                    else
                    {
                        _trackingRepresentationViewModel.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();
                    }
                    _trackingRepresentationViewModel.BreakOptionValidationMessage = null;

                    // After a pick the combo box is collapsed and SearchTextBox shows the chosen
                    // reason's name until it gets focus again.
                    SearchTextBox.Text = _trackingRepresentationViewModel.SelecetdBreakReason.BreakReason;
                    SearchTextBox.Visibility = System.Windows.Visibility.Visible;
                    BreakReason.Visibility = System.Windows.Visibility.Collapsed;
                }

            });
        }

        /// <summary>
        /// Runs when the view model raises BreakOptionsResetHandler. It selects the first reason in
        /// BreakReasonsCollection, or clears the selection when the collection is null or empty. It
        /// then empties the reason box and the combo's search text and restores the collapsed combo
        /// view.
        /// </summary>
        private void OnResetBreakOptions(object sender, EventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("OnResetBreakOptions", () =>
            {
                //reset breakreasons
                if (_trackingRepresentationViewModel.BreakReasonsCollection != null && _trackingRepresentationViewModel.BreakReasonsCollection.Count > 0)
                {

                    BreakReason.SelectedItem = _trackingRepresentationViewModel.BreakReasonsCollection?[0];
                    SearchTextBox.Text = _trackingRepresentationViewModel.BreakReasonsCollection[0].BreakReason;
                }
                else
                {
                    BreakReason.SelectedItem = null;
                    SearchTextBox.Text = null;
                }

                ReasonTextBox.Text = null;

                if (BreakReasonsTextBox != null)
                {
                    BreakReasonsTextBox.Text = null;
                }

                SearchTextBox.Visibility = System.Windows.Visibility.Visible;
                BreakReason.Visibility = System.Windows.Visibility.Collapsed;
                _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
            });
        }

        /// <summary>
        /// Mirrors each edit of the reason box into UserTypedReason and the selected reason's
        /// Description, then clears the validation message and CurrentBreakQuestions, so typing a
        /// reason drops the current reason's questions. If CurrentBreakQuestions is null, the
        /// resulting exception is logged, not thrown.
        /// </summary>
        private void OnReasonChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                _trackingRepresentationViewModel.UserTypedReason = ReasonTextBox.Text;

                if (_trackingRepresentationViewModel.SelecetdBreakReason != null)
                {
                    _trackingRepresentationViewModel.SelecetdBreakReason.Description = ReasonTextBox.Text;
                }
                _trackingRepresentationViewModel.BreakOptionValidationMessage = null;
                _trackingRepresentationViewModel.CurrentBreakQuestions.Clear();
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error at OnReasonChanged in BreakOptionsControl" + ex.Message + ex, null, null);
            }
        }

        /// <summary>
        /// Loads the reasons lazily when the mouse is captured while the collection is empty; a
        /// null collection throws inside the try and is only logged.
        /// </summary>
        private void OnMouseCapturedComboBox(object sender, MouseEventArgs e)
        {
            try
            {
                if (_trackingRepresentationViewModel.BreakReasonsCollection.Count == 0)
                {
                    _loggingManager.Info("Found 0 BreakReasonsCollection,so loading the breakresons", null, null);
                    _trackingRepresentationViewModel.LoadBreakReasons();
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error at OnMouseCapturedComboBox in BreakOptionsControl" + ex.Message + ex, null, null);
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BreakReason.Template.FindName("PART_EditableTextBox", BreakReason) is TextBox editableText)
                {
                    // handledEventsToo makes the handler run even after the text box has marked
                    // the mouse-down handled, so a click on the text still opens the drop-down.
                    editableText.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(textBox_PreviewMouseDown), handledEventsToo: true);
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error at OnComboBoxLoaded in BreakOptionsControl" + ex.Message + ex, null, null);
            }
        }

        /// <summary>
        /// Forces the combo box to build its template, so PART_EditableTextBox can be looked up now
        /// rather than after layout.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                BreakReason.ApplyTemplate();
                if (BreakReason.Template.FindName("PART_EditableTextBox", BreakReason) is TextBox editableText)
                {
                    editableText.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(textBox_PreviewMouseDown), handledEventsToo: true);
                    // Removing before adding keeps a single TextChanged subscription if the
                    // template is applied more than once.
                    editableText.TextChanged -= TextBox_TextChanged;
                    editableText.TextChanged += TextBox_TextChanged;
                    BreakReasonsTextBox = editableText;
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error at OnApplyTemplate in BreakOptionsControl" + ex.Message + ex, null, null);
            }
        }

        private void textBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            BreakReason.IsDropDownOpen = true;
        }

        /// <summary>
        /// Going back only hides the options through the view model flag; the current selection and
        /// texts are kept.
        /// </summary>
        private void OnPreviousClicked(object sender, RoutedEventArgs e)
        {
            _trackingRepresentationViewModel.AreBreakOptionsVisible = false;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Show the ComboBox and hide the TextBox when gaining focus
            SearchTextBox.Visibility = System.Windows.Visibility.Collapsed;
            BreakReason.Visibility = System.Windows.Visibility.Visible;
            BreakReason.IsDropDownOpen = true;
            // Clearing the editable text raises TextChanged when it held text, so
            // TextBox_TextChanged clears the selection and reruns the view model's search with
            // empty text.
            BreakReasonsTextBox.Text = null;
            // Focus moves into the combo's text part, so typing goes straight to the search.
            BreakReasonsTextBox.Focus();
        }

        /// <summary>
        /// Each keystroke in the editable part first clears SelectedItem, so a typed search never
        /// stays tied to an earlier pick. It then hands the whole text to
        /// ApplySearchForBreakOptions.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textBox = sender as TextBox;
                BreakReason.SelectedItem = null;
                if (textBox != null)
                {
                    var searchText = textBox.Text;
                    _trackingRepresentationViewModel.ApplySearchForBreakOptions(searchText);
                }
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error at TextBox_TextChanged in BreakOptionsControl" + ex.Message + ex, null, null);
            }
        }
    }
}
