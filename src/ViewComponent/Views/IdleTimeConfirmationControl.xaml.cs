/*
 * Backs the idle-time confirmation view, where the user picks a break reason from a searchable
 * combo box or describes the work done while idle. It binds to a view model taken from the Unity
 * container and reacts to two of its events: one for completion and one for marking idle time as
 * working. The combo box and the description box push selections, text and parsed break questions
 * back into that view model. A search text box and the combo box swap visibility: choosing a
 * reason shows its name in the search box, and a got-focus handler reopens the combo for typing,
 * and that typing filters the options. Several paths attach a mouse-down handler to the combo's
 * editable text box so that any click there opens the drop-down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Models;
using CydaRel.Tracker.Core.InMemoryDatabase;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using CydaRel.Tracker.Core.ViewComponent.ViewModels;
using Unity;
using IIdleTimeConfirmationViewModel =
    CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels.IIdleTimeConfirmationViewModel;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for IdleTimeConfirmationControl.xaml
    /// </summary>

    public partial class IdleTimeConfirmationControl : IIdleTimeConfirmationControl
    {
        private readonly IIdleTimeConfirmationViewModel _idleTimeConfirmationViewModel;
        private readonly ITaskWrapper _taskWrapper;
        private readonly InMemoryDb _inMemoryDb;
        /// <summary>
        /// Holds the editable text box inside the BreakReason combo's template. OnApplyTemplate
        /// captures it, and TextBox_GotFocus clears and focuses it, so it must have been found
        /// there first.
        /// </summary>
        private TextBox BreakReasonsTextBox;
        private ILoggingManager _loggingManager;
        public IdleTimeConfirmationControl()
        {
            InitializeComponent();

            _idleTimeConfirmationViewModel =
                ApplicationUnityConfig.UnityContainer
                    .Resolve<IIdleTimeConfirmationViewModel>();
            DataContext = _idleTimeConfirmationViewModel;
            // Completion resets the form, and marking the idle time as working moves keyboard
            // focus.
            _idleTimeConfirmationViewModel.IdleConfirmationCompletedHandler += OnIdleTimeConfirmed;
            _idleTimeConfirmationViewModel.IdleConfirmationAsWorkingHandler += OnIdleConfirmationAsWorkingEventHandler;

            _taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            _inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<InMemoryDb>();
            _loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();

            // When the view model's AbilityToSelectBreakReasons changes, this waits 50 ms on the
            // raising thread and then attaches the click-to-open handler to the combo's editable
            // text box again.
            _idleTimeConfirmationViewModel.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(_idleTimeConfirmationViewModel.AbilityToSelectBreakReasons))
                {
                    Thread.Sleep(50);
                    RefreshBreakReasonComboBoxHandler();
                }
            };
        }

        private void OnIdleConfirmationAsWorkingEventHandler(object sender, IdleLogEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("Focusing Idle time confirmation text box", () =>
            {
                // The choice of focus target reads the server configuration in the in-memory
                // database, not the view model's own AbilityToSelectBreakReasons property.
                if (_inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToSelectBreakReasons)
                    BreakReason.Focus();
                else CompleteWorkingTimeDescription.Focus();
            });
        }

        private void OnIdleTimeConfirmed(object sender, EventArgs e) =>
            _taskWrapper.ExecuteFunctionInUiThread(nameof(OnIdleTimeConfirmed), () =>
            {
                CompleteWorkingTimeDescription.Text = string.Empty;
                var breakReasonsCollection = _idleTimeConfirmationViewModel.BreakReasonsCollection;
                // The first reason is preselected only when reasons are selectable and the list is
                // non-empty. For example, a list of three with the ability on selects item 0,
                // while a null or empty list clears the selection.
                BreakReason.SelectedItem = _idleTimeConfirmationViewModel.AbilityToSelectBreakReasons &&
                                           breakReasonsCollection != null && breakReasonsCollection.Count > 0
                    ? breakReasonsCollection[0]
                    : null;
            });

        private void OnDescriptionChanged(object sender, TextChangedEventArgs e)
        {
            _idleTimeConfirmationViewModel.WorkDescription = CompleteWorkingTimeDescription.Text;
            // Whitespace-only text is still copied to WorkDescription, but any existing validation
            // message stays in place.
            if (!string.IsNullOrWhiteSpace(CompleteWorkingTimeDescription.Text))
                _idleTimeConfirmationViewModel.CompleteWorkingValidationMessage = null;
        }

        private void OnBreakOptionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _taskWrapper.ExecuteFunctionInUiThread("IdleOptions Selection Changed", () =>
            {
                // A null or non-model item ends the handler early. So when the selection is
                // cleared elsewhere, as TextBox_TextChanged does, the previously chosen reason
                // stays in the view model.
                if (
                    ((ComboBox)sender).SelectedItem is not
                        BreakReasonsModel selectedBreakReason) return;
                // A fresh copy is stored, so the view model's SelectedBreakReason is a separate
                // instance from the item in the combo's list.
                _idleTimeConfirmationViewModel.SelectedBreakReason = new BreakReasonsModel()
                {
                    Id = selectedBreakReason.Id,
                    BreakReason = selectedBreakReason.BreakReason,
                    Description = selectedBreakReason.Description,
                    IsWorking = selectedBreakReason.IsWorking,
                    IsProductive = selectedBreakReason.IsProductive,
                    QuestionJson = selectedBreakReason.QuestionJson
                };
                _idleTimeConfirmationViewModel.CompleteWorkingValidationMessage = null;
                // Switching reasons empties LocalBreakOptionResponseModel before the new reason's
                // questions are loaded.
                _idleTimeConfirmationViewModel.LocalBreakOptionResponseModel.Clear();
                // The other-reason mode is detected by Id alone. For example, Id 7 against an
                // OthersBreakReasonId of 7 sets it true.
                _idleTimeConfirmationViewModel.IsOtherOptionSelected =
                    _idleTimeConfirmationViewModel.SelectedBreakReason.Id ==
                    _idleTimeConfirmationViewModel.OthersBreakReasonId;
                // A reason with a description prefills the work description in both the view model
                // and the text box; otherwise both are cleared.
                if (!string.IsNullOrEmpty(_idleTimeConfirmationViewModel.SelectedBreakReason.Description))
                {
                    _idleTimeConfirmationViewModel.WorkDescription =
                        _idleTimeConfirmationViewModel.SelectedBreakReason.Description;
                    CompleteWorkingTimeDescription.Text = _idleTimeConfirmationViewModel.WorkDescription;
                }
                else
                {
                    _idleTimeConfirmationViewModel.WorkDescription = null;
                    CompleteWorkingTimeDescription.Text = string.Empty;
                }

                // Only a successful parse resets CurrentQuestionIndex to 0, while a blank
                // QuestionJson just installs an empty question list.
                if (!string.IsNullOrWhiteSpace(_idleTimeConfirmationViewModel.SelectedBreakReason.QuestionJson))
                    //parse the break option question;
                    try
                    {
                        // A JSON "null" yields an empty question list. If parsing throws, the
                        // questions stay as setting SelectedBreakReason left them: the view model
                        // reads them from the configuration and logs the same error.
                        var breakQuestions =
                            JsonConvert.DeserializeObject<List<BreakQuestion>>(_idleTimeConfirmationViewModel
                                .SelectedBreakReason.QuestionJson);
                        _idleTimeConfirmationViewModel.CurrentBreakQuestions =
                            new ObservableCollection<BreakQuestion>(breakQuestions ?? new List<BreakQuestion>());
                        _idleTimeConfirmationViewModel.CurrentQuestionIndex = 0;
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                else
                    _idleTimeConfirmationViewModel.CurrentBreakQuestions = new ObservableCollection<BreakQuestion>();

                // Shows the chosen reason's name in the search box and hides the combo.
                // TextBox_GotFocus reverses this swap.
                SearchTextBox.Text = _idleTimeConfirmationViewModel.SelectedBreakReason.BreakReason;
                SearchTextBox.Visibility = Visibility.Visible;
                BreakReason.Visibility = Visibility.Hidden;
            });
        }

        private void RefreshBreakReasonComboBoxHandler()
        {
            try
            {
                // PART_EditableTextBox is found only when the combo's template supplies it.
                // Because handledEventsToo is true, the mouse-down handler still runs after the
                // text box marks the event handled.
                if (BreakReason.Template.FindName("PART_EditableTextBox", BreakReason) is TextBox textBox)
                    textBox.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(textBox_PreviewMouseDown), true);
                // Handle mouse click to open dropdown
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown to whatever raised PropertyChanged.
                _loggingManager.Error(e, nameof(RefreshBreakReasonComboBoxHandler), nameof(IdleTimeConfirmationControl));
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does the same attachment as RefreshBreakReasonComboBoxHandler, this time when
                // the combo loads.
                if (BreakReason.Template.FindName("PART_EditableTextBox", BreakReason) is TextBox textBox)
                    textBox.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(textBox_PreviewMouseDown), true);
                // Handle mouse click to open dropdown
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(OnComboBoxLoaded), nameof(IdleTimeConfirmationControl));
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                // Forcing the combo's template to build first lets FindName locate the editable
                // text box even before the combo has been laid out.
                BreakReason.ApplyTemplate();
                // When the editable text box is found, it gets the click-to-open handler and a
                // single TextChanged subscription from this method, because the handler is removed
                // before it is added. It is then kept in BreakReasonsTextBox for TextBox_GotFocus.
                if (BreakReason.Template.FindName("PART_EditableTextBox", BreakReason) is TextBox textBox)
                {
                    // Add a preview mouse down event handler
                    textBox.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(textBox_PreviewMouseDown), true);
                    // Handle mouse click to open dropdown
                    textBox.TextChanged -= TextBox_TextChanged;
                    textBox.TextChanged += TextBox_TextChanged;
                    BreakReasonsTextBox = textBox;
                }
            }
            catch (Exception e)
            {
                _loggingManager.Error(e, nameof(OnApplyTemplate), nameof(IdleTimeConfirmationControl));
            }
        }

        /// <summary>
        /// Any mouse-down in the editable area opens the drop-down, including mouse-downs that
        /// other handlers have already marked handled.
        /// </summary>
        private void textBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Open the combobox dropdown when the mouse is clicked on the combobox
            BreakReason.IsDropDownOpen = true;
        }


        private void OnMouseCapturedComboBox(object sender, MouseEventArgs e)
        {
            try
            {
                // Picks the list the combo draws from. With CanMarkIdleAsWorking on,
                // IsUserClickedYes chooses between working and non-working reasons; with it off,
                // all reasons are used. For example, on and not clicked yes gives
                // NonWorkingTypeBreakReasonsCollection.
                var breakReasonsCollection = _inMemoryDb.TrackerConfigFromServer.CanMarkIdleAsWorking
                    ? _idleTimeConfirmationViewModel.IsUserClickedYes
                        ? _idleTimeConfirmationViewModel.WorkingTypeBreakReasonsCollection
                        : _idleTimeConfirmationViewModel.NonWorkingTypeBreakReasonsCollection
                    : _idleTimeConfirmationViewModel.AllBreakReasonsCollection;
                // An empty chosen list triggers LoadBreakReasons, while a null one throws on Count
                // and is only logged.
                if (breakReasonsCollection.Count == 0)
                {
                    _loggingManager.Info("Found 0 BreakReasonsCollection,so loading the Idle reasons");
                    _idleTimeConfirmationViewModel.LoadBreakReasons();
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(OnMouseCapturedComboBox), nameof(IdleTimeConfirmationControl));
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SearchTextBox.Visibility = Visibility.Hidden;
            BreakReason.Visibility = Visibility.Visible;
            BreakReason.IsDropDownOpen = true;
            // If the editable box held text, clearing it raises TextChanged, so
            // TextBox_TextChanged clears the selection and runs an empty search.
            BreakReasonsTextBox.Text = null;
            BreakReasonsTextBox.Focus(); // Move focus to the textbox
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var senderAsTextBox = sender as TextBox;
                senderAsTextBox.BeginChange();
                // Any typing clears the combo selection before the view model filters the options
                // by the current text.
                BreakReason.SelectedItem = null;
                if (senderAsTextBox is { } textBox)
                {
                    var currentText = textBox.Text;
                    _idleTimeConfirmationViewModel.ApplySearchForBreakOptions(currentText);
                }
                senderAsTextBox.EndChange();
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(TextBox_TextChanged), nameof(IdleTimeConfirmationControl));
            }
        }
    }
}
