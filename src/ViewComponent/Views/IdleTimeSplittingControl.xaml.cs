/*
 * Code-behind for the idle-time confirmation screen, where an idle period can be split into parts
 * and each part is given a break reason and a description. It keeps two pairs of time-of-day
 * values: an actual pair, as loaded from a log entry or last committed, and an edited pair,
 * changed through combo selections or through text edits that the view model raises as events.
 * After each change the edited pair is formatted as hh:mm and written back into the view model and
 * the combos, and whether a split can be created is worked out again. The break-reason combo
 * doubles as a search box: a separate text box shows the chosen reason and swaps visibility with
 * the combo, and typing in the combo's template text box filters reasons through the view model.
 * Work triggered by view model events runs on the UI thread through the task wrapper.
 */
namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CydaRel.Tracker.Core;
    using CydaRel.Tracker.Core.Common;
    using CydaRel.Tracker.Core.Common.Interfaces;
    using CydaRel.Tracker.Core.ConfigComponent.Models;
    using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;
    using CydaRel.Tracker.Core.DatabaseComponent.Models;
    using CydaRel.Tracker.Core.InMemoryDatabase;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
    using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
    using CydaRel.Tracker.Core.ViewComponent.ViewModels;
    using Unity;

    /// <summary>
    /// Interaction logic for IdleTimeSplittingControl.xaml
    /// </summary>
    public partial class IdleTimeSplittingControl : UserControl, IIdleTimeSplittingControl
    {
        /// <summary>
        /// Serves as the DataContext, and its events drive most of this control's updates.
        /// </summary>
        private readonly IIdleTimeConfirmationViewModel _idleTimeConfirmationViewModel;

        /// <summary>
        /// Used to run handler bodies on the UI thread, because view model events may be raised
        /// elsewhere.
        /// </summary>
        private readonly ITaskWrapper _taskWrapper;

        /// <summary>
        /// Supplies the server configuration: the interactive-mode settings used for focusing, and
        /// the break options used to find an entry's saved reason.
        /// </summary>
        private readonly InMemoryDb _inMemoryDb;

        private readonly ILoggingManager _loggingManager;

        /// <summary>
        /// The combo's editable template text box, captured in OnApplyTemplate. It stays null until
        /// the template is applied, yet TextBox_GotFocus uses it without a check.
        /// </summary>
        private TextBox BreakReasonsTextBox;

        /// <summary>
        /// The edited start, as a time of day, which the user changes through the combos.
        /// </summary>
        private TimeSpan _idleStartTime = TimeSpan.Zero;

        private TimeSpan _idleEndTime = TimeSpan.Zero;

        /// <summary>
        /// The baseline start from the log entry or from the last completed split. Edited values
        /// are compared with it to decide whether a split can be created.
        /// </summary>
        private TimeSpan _actualIdleStartTime = TimeSpan.Zero;

        private TimeSpan _actualIdleEndTime = TimeSpan.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdleTimeSplittingControl"/>
        /// class.
        /// </summary>
        public IdleTimeSplittingControl()
        {
            this.InitializeComponent();
            this._idleTimeConfirmationViewModel = ApplicationUnityConfig.UnityContainer.Resolve<IIdleTimeConfirmationViewModel>();
            this.DataContext = this._idleTimeConfirmationViewModel;
            // The handlers run when the view model raises these events.
            this._idleTimeConfirmationViewModel.IdleConfirmationCompletedHandler += this.OnIdleTimeConfirmed;
            this._idleTimeConfirmationViewModel.IdleConfirmationAsWorkingHandler += this.OnIdleConfirmationAsWorkingEventHandler;
            this._idleTimeConfirmationViewModel.IdleSplitComboTextChangeEventHandler += this.OnIdleSplitComboTextChangeEventHandler;
            this._idleTimeConfirmationViewModel.CurrentIdleSplitCompletedHandler += this.SetActualIdleTimingsHandler;
            this._taskWrapper = ApplicationUnityConfig.UnityContainer.Resolve<ITaskWrapper>();
            this._inMemoryDb = ApplicationUnityConfig.UnityContainer.Resolve<InMemoryDb>();
            this._loggingManager = ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();
            // When AbilityToSelectBreakReasons changes, the raising thread blocks for 50 ms and
            // then hooks the combo's text box again so that a click opens the drop-down.
            this._idleTimeConfirmationViewModel.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "AbilityToSelectBreakReasons")
                {
                    System.Threading.Thread.Sleep(50);
                    this.RefreshBreakReasonComboBoxHandler();
                }
            };

            // At construction all four times are zero, so both combos show "00:00" and
            // IsCreateSplitEnabled simply follows IsIdleActivitySplitsListVisible.
            this.UpdateTimeTextBox();
        }

        /// <summary>
        /// After a split completes, the edited times become the new baseline and the combo items
        /// are rebuilt for that range. With the two pairs equal, only the visible splits list can
        /// keep splitting enabled.
        /// </summary>
        private void SetActualIdleTimingsHandler(object sender, EventArgs e)
        {
            this._actualIdleStartTime = this._idleStartTime;
            this._actualIdleEndTime = this._idleEndTime;
            this._idleTimeConfirmationViewModel.SetFromAndToTimesComboItems(this._actualIdleStartTime, this._actualIdleEndTime);
            this.UpdateTimeTextBox();
        }

        /// <summary>
        /// Handles typed edits. The seconds and milliseconds of the actual time are added back so
        /// that an unchanged hh:mm compares equal. For example, an actual start of 10:15:42.300
        /// with a value of 10:15:00 gives 10:15:42.300, which counts as no change.
        /// </summary>
        private void OnIdleSplitComboTextChangeEventHandler(object sender, ComboTextChangeEventArgs e)
        {
            if (e.PropartyName == "EditedIdleStart")
            {
                this._idleStartTime = e.PropartyValue.Add(TimeSpan.FromSeconds(this._actualIdleStartTime.Seconds));
                this._idleStartTime = this._idleStartTime.Add(TimeSpan.FromMilliseconds(this._actualIdleStartTime.Milliseconds));
            }

            if (e.PropartyName == "EditedIdleEnd")
            {
                this._idleEndTime = e.PropartyValue.Add(TimeSpan.FromSeconds(this._actualIdleEndTime.Seconds));
                this._idleEndTime = this._idleEndTime.Add(TimeSpan.FromMilliseconds(this._actualIdleEndTime.Milliseconds));
            }

            // For example, with the list hidden and the end unchanged, moving the start from
            // 10:15:42.300 to 10:20:42.300 enables splitting, and moving it back disables it.
            this._idleTimeConfirmationViewModel.IsCreateSplitEnabled =
                this._idleTimeConfirmationViewModel.IsIdleActivitySplitsListVisible
                || this._idleStartTime != this._actualIdleStartTime
                || this._idleEndTime != this._actualIdleEndTime;

            // The flag is set to false on every call, whatever the times are.
            this.EnableDisableSplitAddAndPrimarySubmit();
        }

        /// <summary>
        /// On the UI thread, focus goes to the reason combo or to the description box, and then the
        /// event's log activity is loaded as the period to split if splitting is allowed.
        /// </summary>
        private void OnIdleConfirmationAsWorkingEventHandler(object sender, IdleLogEventArgs e)
        {
            this._taskWrapper.ExecuteFunctionInUiThread(
                "Focusing Idle time splitting confirmation text box",
                () =>
                {
                    // The comparison with true means a null setting is treated like false, and the
                    // description box gets focus.
                    if (this._inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToSelectIdleReasons == true)
                    {
                        this.BreakReason.Focus();
                    }
                    else
                    {
                        this.CompleteWorkingTimeDescription.Focus();
                    }

                    if (this._idleTimeConfirmationViewModel.AbilityToSplitAwayTime)
                    {
                        this.InitilaizeSplitTimings(e.IdleLogActivity);
                    }
                });
        }

        /// <summary>
        /// Does nothing unless splitting away time is allowed. When it is, the description is
        /// cleared and the first reason is preselected, or the selection is cleared if reason
        /// selection is off or the list is null or empty.
        /// </summary>
        private void OnIdleTimeConfirmed(object sender, EventArgs e)
        {
            if (this._idleTimeConfirmationViewModel.AbilityToSplitAwayTime)
            {
                this._taskWrapper.ExecuteFunctionInUiThread(
                "OnIdleTimeSplittingConfirmed",
                () =>
                {
                    this.CompleteWorkingTimeDescription.Text = string.Empty;
                    var breakReasons = this._idleTimeConfirmationViewModel.BreakReasonsCollection;

                    this.BreakReason.SelectedItem = this._idleTimeConfirmationViewModel.AbilityToSelectBreakReasons && breakReasons != null && breakReasons.Count > 0 ? breakReasons[0] : null;
                });
            }
        }

        /// <summary>
        /// Mirrors the description text into the view model on every change, programmatic changes
        /// included.
        /// </summary>
        private void OnDescriptionChanged(object sender, TextChangedEventArgs e)
        {
            this._idleTimeConfirmationViewModel.WorkDescription = this.CompleteWorkingTimeDescription.Text;
        }

        /// <summary>
        /// A selection that is null or not a ComboTimeSpansModel is ignored. Otherwise the model's
        /// full Timespan, seconds included, replaces the edited start and the display is refreshed.
        /// </summary>
        private void OnIdleStartTimeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = this.IdleStartTimeSpanComboBox.SelectedItem as ComboTimeSpansModel;

            if (model != null)
            {
                this._idleStartTime = model.Timespan;
                this.UpdateTimeTextBox();
                this.EnableDisableSplitAddAndPrimarySubmit();
            }
        }

        /// <summary>
        /// Works like the start handler, but for the edited end.
        /// </summary>
        private void OnIdleEndTimeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = this.IdleEndtTimeSpanComboBox.SelectedItem as ComboTimeSpansModel;

            if (model != null)
            {
                this._idleEndTime = model.Timespan;
                this.UpdateTimeTextBox();
                this.EnableDisableSplitAddAndPrimarySubmit();
            }
        }

        /// <summary>
        /// A null selection, such as the one TextBox_TextChanged sets, is ignored. Otherwise the
        /// view model gets a separate copy of the reason, so changes made through
        /// SelectedBreakReason do not alter the combo's list item.
        /// </summary>
        private void OnBreakOptionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this._taskWrapper.ExecuteFunctionInUiThread(
                "IdleSplitOptions Selection Changed",
                () =>
                {
                    var breakOption = this.BreakReason.SelectedItem as BreakReasonsModel;

                    if (breakOption != null)
                    {
                        var breakOptionCopy = new BreakReasonsModel()
                        {
                            Id = breakOption.Id,
                            BreakReason = breakOption.BreakReason,
                            Description = breakOption.Description,
                            IsWorking = breakOption.IsWorking,
                            IsProductive = breakOption.IsProductive,
                        };

                        this._idleTimeConfirmationViewModel.SelectedBreakReason = breakOptionCopy;

                        // The "Other" flag is set only when the id matches the view model's
                        // OthersBreakReasonId.
                        if (breakOptionCopy.Id == this._idleTimeConfirmationViewModel.OthersBreakReasonId)
                        {
                            this._idleTimeConfirmationViewModel.IsOtherOptionSelected = true;
                        }
                        else
                        {
                            this._idleTimeConfirmationViewModel.IsOtherOptionSelected = false;
                        }

                        // A reason with a preset description overwrites whatever the user typed,
                        // and a reason without one clears the box and sets WorkDescription to
                        // null.
                        if (!string.IsNullOrEmpty(breakOptionCopy.Description))
                        {
                            this._idleTimeConfirmationViewModel.WorkDescription = breakOptionCopy.Description;
                            this.CompleteWorkingTimeDescription.Text = this._idleTimeConfirmationViewModel.WorkDescription;
                        }
                        else
                        {
                            this._idleTimeConfirmationViewModel.WorkDescription = null;
                            this.CompleteWorkingTimeDescription.Text = string.Empty;
                        }

                        // After a pick, the combo is hidden behind the search text box, which
                        // shows the reason's name.
                        this.SearchTextBox.Text = breakOptionCopy.BreakReason;
                        this.SearchTextBox.Visibility = Visibility.Visible;
                        this.BreakReason.Visibility = Visibility.Hidden;
                    }
                });
        }

        private void RefreshBreakReasonComboBoxHandler()
        {
            try
            {
                // If no template is applied yet, the Template access throws, and the catch only
                // logs.
                var breakReasonsCombotextBox = this.BreakReason.Template.FindName("PART_EditableTextBox", this.BreakReason) as TextBox;

                if (breakReasonsCombotextBox != null)
                {
                    // Passing true makes the handler run even for clicks the text box has already
                    // marked handled. Each call adds one more handler.
                    breakReasonsCombotextBox.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(this.textBox_PreviewMouseDown), true);
                }
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.RefreshBreakReasonComboBoxHandler), "IdleTimeSplittingControl");
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same hookup as RefreshBreakReasonComboBoxHandler, run when the combo loads.
                var breakReasonsCombotextBox = this.BreakReason.Template.FindName("PART_EditableTextBox", this.BreakReason) as TextBox;

                if (breakReasonsCombotextBox != null)
                {
                    breakReasonsCombotextBox.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(this.textBox_PreviewMouseDown), true);
                }
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.OnComboBoxLoaded), "IdleTimeSplittingControl");
            }
        }

        /// <summary>
        /// Forces the combo's template to apply so that PART_EditableTextBox exists, then hooks its
        /// click and text-change handling and keeps it for TextBox_GotFocus.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                this.BreakReason.ApplyTemplate();

                //// Get the editable text box in the combo box
                if (this.BreakReason.Template.FindName("PART_EditableTextBox", this.BreakReason) is TextBox breakReasonsCombotextBox)
                {
                    // Hook the preview mouse event so I can show the drop down if user click on the text box
                    breakReasonsCombotextBox.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(this.textBox_PreviewMouseDown), true);

                    // Removing before adding keeps a single TextChanged subscription if the
                    // template is applied again.
                    breakReasonsCombotextBox.TextChanged -= this.TextBox_TextChanged;
                    breakReasonsCombotextBox.TextChanged += this.TextBox_TextChanged;

                    this.BreakReasonsTextBox = breakReasonsCombotextBox;
                }
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.OnApplyTemplate), "IdleTimeSplittingControl");
            }
        }

        /// <summary>
        /// A click anywhere in the combo's text box opens the reason list.
        /// </summary>
        private void textBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.BreakReason.IsDropDownOpen = true;
        }

        private void OnMouseCapturedComboBox(object sender, MouseEventArgs e)
        {
            try
            {
                // Loads reasons lazily on mouse capture, only when the full collection is empty. A
                // null collection throws here, and the catch only logs.
                if (this._idleTimeConfirmationViewModel.AllBreakReasonsCollection.Count == 0)
                {
                    this._loggingManager.Info("Found 0 BreakReasonsCollection,so loading the Idle split reasons");
                    this._idleTimeConfirmationViewModel.LoadBreakReasons();
                }
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.OnMouseCapturedComboBox), "IdleTimeSplittingControl");
            }
        }

        private void SplitWithSelectedTimings_Click(object sender, RoutedEventArgs e)
        {
            // Packs both the edited pair and the actual pair, so the view model can compare the
            // user's range with the original.
            this._taskWrapper.ExecuteFunctionInUiThread(
               "IdleSplitOptions Selection Changed",
               () =>
               {
                   var idleSplitInputs = new IdleSplitInputModel()
                   {
                       IdleStartTime = this._idleStartTime,
                       IdleEndTime = this._idleEndTime,
                       ActualIdleStartTime =
                    this._actualIdleStartTime,
                       ActualIdleEndTime = this._actualIdleEndTime,
                   };
                   this._idleTimeConfirmationViewModel.SplitWithSelectedTimings(idleSplitInputs);
               });
        }

        /// <summary>
        /// Writes the edited times back to the view model and the combos as hh:mm. Seconds are
        /// dropped, so 09:05:30 shows as "09:05", and the enable rule is applied again.
        /// </summary>
        private void UpdateTimeTextBox()
        {
            try
            {
                // With the invariant culture the separator is always ":", whatever the user's
                // locale.
                var editedIdleStart = this._idleStartTime.ToString(@"hh\:mm", System.Globalization.CultureInfo.InvariantCulture);
                this._idleTimeConfirmationViewModel.EditedIdleStart = editedIdleStart;

                this.IdleStartTimeSpanComboBox.Text = editedIdleStart;

                var editedIdleEnd = this._idleEndTime.ToString(@"hh\:mm", System.Globalization.CultureInfo.InvariantCulture);
                this._idleTimeConfirmationViewModel.EditedIdleEnd = editedIdleEnd;

                this.IdleEndtTimeSpanComboBox.Text = editedIdleEnd;

                this._idleTimeConfirmationViewModel.IsCreateSplitEnabled =
                    this._idleTimeConfirmationViewModel.IsIdleActivitySplitsListVisible
                    || this._idleStartTime != this._actualIdleStartTime
                    || this._idleEndTime != this._actualIdleEndTime;
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.UpdateTimeTextBox), "IdleTimeSplittingControl");
            }
        }

        private void EnableDisableSplitAddAndPrimarySubmit()
        {
            this._idleTimeConfirmationViewModel.DisableSplitAddAndPrimarySubmitDisabled = false;
        }

        private void IdleSplit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any other selected item (such as the grid's new-item row) gives null, like no
            // selection, and loads nothing.
            var selectedLogEntity = this.IdleSplitsDataGrid.SelectedItem as ActivityLogAppEntity;
            // A null value still refreshes the time display, using the previous times.
            this.InitilaizeSplitTimings(selectedLogEntity);
        }

        /// <summary>
        /// Loads an entry as the period to split. The edited and actual pairs start out equal, the
        /// reason and description are reset to defaults, and the entry's saved reason and comments
        /// are then applied over those defaults.
        /// </summary>
        private void InitilaizeSplitTimings(ActivityLogAppEntity logEntity)
        {
            try
            {
                if (logEntity != null)
                {
                    this._loggingManager.Info($"Initializing SplitTimings in split screen => {logEntity}");
                    // The stored time is converted to local time and only the time of day is kept.
                    // For example, 14:30 UTC in a UTC+05:30 zone becomes 20:00.
                    this._idleStartTime = logEntity.ApplicationStartTime.ToLocalTime().TimeOfDay;
                    this._actualIdleStartTime = this._idleStartTime;

                    this._idleEndTime = logEntity.ApplicationEndTime.ToLocalTime().TimeOfDay;
                    this._actualIdleEndTime = this._idleEndTime;

                    this._idleTimeConfirmationViewModel.SelectedBreakReason = null;
                    this._idleTimeConfirmationViewModel.WorkDescription = null;
                    this.CompleteWorkingTimeDescription.Text = string.Empty;
                    var breakReasons = this._idleTimeConfirmationViewModel.BreakReasonsCollection;
                    // The default is the first reason only when reason selection is on and the
                    // list is non-empty; otherwise it is null.
                    var firstReasonOrNull = this._idleTimeConfirmationViewModel.AbilityToSelectBreakReasons && breakReasons != null && breakReasons.Count > 0 ? breakReasons[0] : null;

                    this.BreakReason.SelectedItem = firstReasonOrNull;
                    this.SearchTextBox.Text = firstReasonOrNull?.BreakReason;
                    // The combo items are rebuilt around the entry's own start and end before the
                    // saved values are applied.
                    this._idleTimeConfirmationViewModel.SetFromAndToTimesComboItems(this._actualIdleStartTime, this._actualIdleEndTime);

                    // The entry's saved reason takes precedence over the default first reason. If
                    // the server config has no matching id, the combo and the view model keep the
                    // default.
                    var savedBreakReason = this._inMemoryDb.TrackerConfigFromServer.BreakOptions.Find(x => x.Id == logEntity.BreakReasonId);
                    if (savedBreakReason != null)
                    {
                        this._idleTimeConfirmationViewModel.SelectedBreakReason = savedBreakReason;
                        this.BreakReason.SelectedItem = savedBreakReason;
                        this.SearchTextBox.Text = savedBreakReason.BreakReason;
                    }

                    // The entry's saved comments, applied after the reason so that its preset
                    // description does not overwrite them, replace the description. If they are
                    // null, the box stays as the reason left it.
                    if (logEntity.UserComments != null)
                    {
                        this._idleTimeConfirmationViewModel.WorkDescription = logEntity.UserComments;
                        this.CompleteWorkingTimeDescription.Text = logEntity.UserComments;
                    }

                    // The search text box is shown even when no reason is set, in which case it
                    // stays empty.
                    this.SearchTextBox.Visibility = Visibility.Visible;
                    this.BreakReason.Visibility = Visibility.Hidden;
                }

                this.UpdateTimeTextBox();
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.InitilaizeSplitTimings), "IdleTimeSplittingControl");
            }
        }

        /// <summary>
        /// Swaps the search text box for the open combo and clears the combo's text. The cleared
        /// text raises TextChanged, which resets the selection and searches with empty text.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.SearchTextBox.Visibility = Visibility.Hidden;
            this.BreakReason.Visibility = Visibility.Visible;
            this.BreakReason.IsDropDownOpen = true;
            this.BreakReasonsTextBox.Text = null;
            this.BreakReasonsTextBox.Focus();
        }

        /// <summary>
        /// Each keystroke clears the current selection and then filters the reason list through the
        /// view model with the typed text. BeginChange and EndChange group the edits into one
        /// change block.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var searchedtextBox = sender as TextBox;
                searchedtextBox.BeginChange();
                this.BreakReason.SelectedItem = null;

                if (searchedtextBox != null)
                {
                    var searchText = searchedtextBox.Text;
                    this._idleTimeConfirmationViewModel.ApplySearchForBreakOptions(searchText);
                }

                searchedtextBox.EndChange();
            }
            catch (Exception exception)
            {
                this._loggingManager.Error(exception, nameof(this.TextBox_TextChanged), "IdleTimeSplittingControl");
            }
        }
    }
}
