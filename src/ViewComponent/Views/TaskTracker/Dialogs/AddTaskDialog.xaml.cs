using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Models;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Dialogs
{
    /// <summary>
    /// Dialog that allows users to create a new task by selecting
    /// a project and an activity type.
    /// </summary>
    public partial class AddTaskDialog : Window
    {
        private readonly AddTaskDialogViewModel _vm;
        /// <summary>
        /// This is resolved in OnDialogLoaded. If resolution throws, it stays null and the dialog
        /// never hides for idle overlays.
        /// </summary>
        private CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels.ITrackerInteractiveViewModel _trackerVm;

        private System.ComponentModel.ICollectionView _projectsView;
        private System.ComponentModel.ICollectionView _activitiesView;

        // View-side filter text. Only the collection views are filtered; the
        // VM lists and SelectedProject / SelectedActivity are left alone.
        private string _projectFilter = string.Empty;
        private string _activityFilter = string.Empty;

        // Guards the text-changed handlers from acting on text changes that we
        // ourselves caused (e.g. clearing a selection or restoring typed text).
        private bool _suppressFilterEvents;

        /// <summary>
        /// True only while this dialog hid itself because of an idle overlay. The restore path
        /// shows the window only when this is set, so a window hidden for any other reason is never
        /// reshown by this logic.
        /// </summary>
        private bool _hiddenForIdle;

        /// <summary>Shared app logger — for diagnosing idle overlay transitions.</summary>
        private CydaRel.Tracker.Core.Common.ILoggingManager _log;

        // Diagnostic: only log on overlay-state TRANSITIONS (plus ~2s liveness
        // heartbeat while held), never on every PropertyChanged.
        private bool _lastOverlayUp;
        /// <summary>
        /// False until the first log line, so the first observation is always logged as a
        /// transition.
        /// </summary>
        private bool _overlayStateSeen;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first heartbeat check while hidden passes
        /// immediately.
        /// </summary>
        private DateTime _lastHiddenHeartbeatUtc;

        // Set of ComboBoxes whose text we've already auto-selected.
        // Prevents re-selecting on every dropdown open (which would replace
        // what the user typed).
        private readonly HashSet<ComboBox> _selectAllDoneFor = new HashSet<ComboBox>();

        // The empty-list popup listeners, kept so OnClosed can remove them from the descriptors'
        // static table, which would otherwise keep this dialog alive.
        private EventHandler _projectEmptyPopupHandler;
        private EventHandler _activityEmptyPopupHandler;

        public AddTaskDialog()
        {
            InitializeComponent();

            // The view model comes from the container, and the constructor subscribes to its
            // Created and Cancelled events. OnClosed removes those subscriptions again.
            _vm = ApplicationUnityConfig.UnityContainer.Resolve<AddTaskDialogViewModel>();
            DataContext = _vm;

            _vm.Created += OnCreated;
            _vm.Cancelled += OnCancelled;

            // The type-to-filter hooks, the collection views and the template lookups need the
            // visual tree and ItemsSource to be in place, so the setup waits for Loaded instead of
            // running in the constructor.
            Loaded += OnDialogLoaded;
        }

        /// <summary>
        /// Task created by the dialog. Null if dialog was cancelled.
        /// </summary>
        public TaskItemAppEntity CreatedTask { get; private set; }

        /// <summary>
        /// Pre-select a project in the dialog.
        /// </summary>
        public void PreselectProject(string projectId)
        {
            _vm.PreselectProject(projectId);
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            // The filter predicates have to exist before any TextChanged handler calls Refresh on
            // the views.
            EnsureViews();

            // Type-to-filter: TextChanged on the inner PART_EditableTextBox
            // bubbles, so attach with AddHandler on the combo.
            ProjectCombo.AddHandler(TextBoxBase.TextChangedEvent,
                new TextChangedEventHandler(OnProjectTextChanged));
            ActivityCombo.AddHandler(TextBoxBase.TextChangedEvent,
                new TextChangedEventHandler(OnActivityTextChanged));

            // Only a project change needs housekeeping, because it resets the activity filter and
            // the activity text.
            ProjectCombo.SelectionChanged += OnProjectSelectionChanged;

            // Give every mouse-click on the display area the same semantics as
            // the arrow button: OPEN the dropdown, don't close it. Then
            // highlight any preselected text on open.
            EnableClickToOpen(ProjectCombo);
            EnableClickToOpen(ActivityCombo);
            EnableTypeToReplace(ProjectCombo);
            EnableTypeToReplace(ActivityCombo);

            // Keep the empty-list popup visible while the dropdown is open and
            // the combobox is empty.
            var dropdownOpenDescriptor = DependencyPropertyDescriptor.FromProperty(ComboBox.IsDropDownOpenProperty, typeof(ComboBox));
            var hasItemsDescriptor     = DependencyPropertyDescriptor.FromProperty(ItemsControl.HasItemsProperty, typeof(ComboBox));

            // Both triggers are needed. Typing can filter the list down to zero while the dropdown
            // is open, and the dropdown can also open on a list that is already empty.
            _projectEmptyPopupHandler  = (_, __) => UpdateEmptyPopup(ProjectCombo,  ProjectEmptyPopup);
            _activityEmptyPopupHandler = (_, __) => UpdateEmptyPopup(ActivityCombo, ActivityEmptyPopup);
            dropdownOpenDescriptor.AddValueChanged(ProjectCombo,  _projectEmptyPopupHandler);
            hasItemsDescriptor.AddValueChanged    (ProjectCombo,  _projectEmptyPopupHandler);
            dropdownOpenDescriptor.AddValueChanged(ActivityCombo, _activityEmptyPopupHandler);
            hasItemsDescriptor.AddValueChanged    (ActivityCombo, _activityEmptyPopupHandler);

            // Input priority lets the focus call run after the loaded-time layout and combo setup,
            // so NameBox ends up with focus.
            Dispatcher.BeginInvoke(new Action(() => NameBox?.Focus()),
                System.Windows.Threading.DispatcherPriority.Input);

            // Hide while an idle overlay is up, and follow the overlay from then on.
            try
            {
                _log = ApplicationUnityConfig.UnityContainer.Resolve<CydaRel.Tracker.Core.Common.ILoggingManager>();
                _trackerVm = ApplicationUnityConfig.UnityContainer.Resolve<CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels.ITrackerInteractiveViewModel>();
                // The dialog only follows later overlay changes if the view model raises
                // PropertyChanged. Without that, the overlay is checked only once, here.
                if (_trackerVm is INotifyPropertyChanged npc)
                    npc.PropertyChanged += OnTrackerVmPropertyChanged;
                // The check runs after subscribing, so an overlay that appears between subscribing
                // and checking is still caught by the handler.
                if (IsAnyIdleOverlayVisible())
                {
                    _hiddenForIdle = true;
                    Hide();
                }
            }
            catch { /* non-fatal */ }
        }

        private bool IsAnyIdleOverlayVisible()
        {
            return _trackerVm != null &&
                   (_trackerVm.IsHalfIdleTimeVisible || _trackerVm.IsIdleFullConfirmationVisible);
        }

        /// <summary>
        /// Log an observation of the idle overlay flags — but only on a state
        /// TRANSITION, plus a ~2s heartbeat while the dialog is held hidden.
        /// </summary>
        private void LogIdleState(bool overlayUp, string propertyName)
        {
            if (_log == null)
                return;

            // Example: overlayUp goes true → true → false. The first call logs as the first
            // observation and the third as a state change. The second call logs only if hidden and
            // 2s have passed since the last heartbeat.
            var transition = !_overlayStateSeen || overlayUp != _lastOverlayUp;
            var heartbeat  = _hiddenForIdle && DateTime.UtcNow - _lastHiddenHeartbeatUtc >= TimeSpan.FromSeconds(2);
            if (!transition && !heartbeat)
                return;

            _overlayStateSeen = true;
            _lastOverlayUp = overlayUp;
            if (heartbeat)
                _lastHiddenHeartbeatUtc = DateTime.UtcNow;

            _log.Info($"[AddTaskDialog] {(transition ? "TRANSITION" : "heartbeat")} overlayUp={overlayUp} half={_trackerVm?.IsHalfIdleTimeVisible} full={_trackerVm?.IsIdleFullConfirmationVisible} hiddenForIdle={_hiddenForIdle} isVisible={IsVisible} prop={propertyName}");
        }

        private void OnTrackerVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Respond to both the half and the full idle overlay showing and hiding.
            if (e.PropertyName != "IsHalfIdleTimeVisible" &&
                e.PropertyName != "IsIdleFullConfirmationVisible")
                return;

            // The visibility flags are re-read when the dispatched call runs, not taken from the
            // event. Window calls such as Hide and Show then run on the dispatcher thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var overlayUp = IsAnyIdleOverlayVisible();
                LogIdleState(overlayUp, e?.PropertyName);

                if (overlayUp)
                {
                    // If the window is already hidden by something else, _hiddenForIdle stays
                    // false, so the overlay closing will not show it.
                    if (IsVisible)
                    {
                        _hiddenForIdle = true;
                        Hide();
                        _log?.Info("[AddTaskDialog] HID for idle.");
                    }
                }
                else if (_hiddenForIdle)
                {
                    _hiddenForIdle = false;
                    Show();
                    Activate();
                    _log?.Info("[AddTaskDialog] RESTORED after idle. isVisible=" + IsVisible);
                }
            }));
        }

        /// <summary>
        /// Open the dropdown when the user clicks anywhere on the display
        /// area (as opposed to the small toggle button on the right). This
        /// makes the whole field feel like one big edit box.
        /// </summary>
        private void EnableClickToOpen(System.Windows.Controls.ComboBox combo)
        {
            // handledEventsToo is set so the handler still runs when the inner text box has
            // already marked the mouse event handled.
            combo.AddHandler(
                System.Windows.UIElement.PreviewMouseLeftButtonDownEvent,
                new System.Windows.Input.MouseButtonEventHandler((s, e) =>
                {
                    // Once the dropdown is open, clicks are left alone, so a click on the text
                    // area does not toggle it closed.
                    if (combo.IsDropDownOpen) return;

                    // The arrow button keeps its own toggle. Setting IsDropDownOpen here first
                    // would let the button's click close the dropdown again.
                    if (IsWithinToggleButton(e.OriginalSource as System.Windows.DependencyObject))
                        return;

                    combo.IsDropDownOpen = true;
                }),
                handledEventsToo: true);
        }

        /// <summary>
        /// On the first dropdown open, focus the editable text box and select
        /// all of its text, so that typing replaces the current value.
        /// </summary>
        private void EnableTypeToReplace(ComboBox combo)
        {
            combo.DropDownOpened += (s, e) =>
    {
        // ↓ already done for this combo? skip.
        if (_selectAllDoneFor.Contains(combo)) return;

        // If the template has no editable text box, the combo is not marked as done, so the next
        // open tries again.
        TextBox tb = combo.Template?.FindName("PART_EditableTextBox", combo) as TextBox;
        if (tb == null) return;

        // Mark as done so later opens don't blow away what the user typed.
        _selectAllDoneFor.Add(combo);

        Dispatcher.BeginInvoke(new Action(() =>
        {
            try { tb.Focus(); tb.SelectAll(); }
            catch { }
        }), System.Windows.Threading.DispatcherPriority.Input);
    };
        }

        private static bool IsWithinToggleButton(System.Windows.DependencyObject d)
        {
            while (d != null)
            {
                if (d is System.Windows.Controls.Primitives.ToggleButton) return true;
                // Non-visual elements have no visual parent, so the walk falls back to the logical
                // parent to reach the ToggleButton.
                d = System.Windows.Media.VisualTreeHelper.GetParent(d)
                    ?? (d as System.Windows.FrameworkElement)?.Parent;
            }
            return false;
        }

        /// <summary>
        /// Pull the user's typed text from the TextChanged event. The event
        /// fires on the inner EditableTextBox; e.OriginalSource is the TextBox
        /// the user just typed into. We prefer that over combo.Text so we get
        /// the *new* text, not the old committed value.
        /// </summary>
        private static string GetTypedText(TextChangedEventArgs e, ComboBox combo)
        {
            if (e.OriginalSource is TextBox tb)
                return tb.Text ?? string.Empty;
            return combo?.Text ?? string.Empty;
        }

        /// <summary>
        /// Show the "no records" popup while the dropdown is open and the
        /// combo has no items.
        /// </summary>
        private static void UpdateEmptyPopup(ComboBox combo, Popup popup)
        {
            if (combo == null || popup == null) return;
            popup.IsOpen = combo.IsDropDownOpen && !combo.HasItems;
        }

        private void EnsureViews()
        {
            // Type-to-filter filters the VIEW only: a CollectionView Filter
            // predicate checks item-name-contains(filterText), and the
            // underlying lists on the VM stay populated.

            if (_projectsView == null)
            {
                // The default view is shared by every control bound to the same collection with
                // its default view, so this filter applies to all of them.
                _projectsView = CollectionViewSource.GetDefaultView(ProjectCombo.ItemsSource);
                if (_projectsView != null)
                {
                    // The predicate reads _projectFilter each time it runs. Changing the field has
                    // no effect until Refresh is called.
                    _projectsView.Filter = o =>
                    {
                        if (string.IsNullOrWhiteSpace(_projectFilter)) return true;
                        var p = o as ProjectAppEntity;
                        return p?.Name != null &&
                               p.Name.IndexOf(_projectFilter, StringComparison.OrdinalIgnoreCase) >= 0;
                    };
                }
            }

            if (_activitiesView == null)
            {
                _activitiesView = CollectionViewSource.GetDefaultView(ActivityCombo.ItemsSource);
                if (_activitiesView != null)
                {
                    _activitiesView.Filter = o =>
                    {
                        if (string.IsNullOrWhiteSpace(_activityFilter)) return true;
                        var a = o as ActivityTypeAppEntity;
                        return a?.Name != null &&
                               a.Name.IndexOf(_activityFilter, StringComparison.OrdinalIgnoreCase) >= 0;
                    };
                }
            }
        }

        /// <summary>
        /// Force the editable TextBox's text (and caret) back to <paramref name="typed"/>
        /// when refreshing the view has changed it.
        /// </summary>
        private void ForceTypedTextBack(TextChangedEventArgs e, string typed, int caret)
        {
            if (!(e.OriginalSource is TextBox inner)) return;
            if (inner.Text == typed) return; // no work needed

            // The previous value is restored rather than reset to false, so a suppression already
            // in force from an outer caller survives this call.
            bool prev = _suppressFilterEvents;
            _suppressFilterEvents = true;
            try
            {
                inner.Text = typed;
                // The clamp keeps the caret in range if the restored text is shorter than the
                // saved index.
                inner.CaretIndex = Math.Min(caret, typed.Length);
            }
            finally
            {
                _suppressFilterEvents = prev;
            }
        }

        /// <summary>Capture caret before we change anything else, so the
        /// post-refresh sync lands the caret where the user actually was.</summary>
        private static int GetCaretIndex(TextChangedEventArgs e)
        {
            if (e.OriginalSource is TextBox tb) return tb.CaretIndex;
            return 0;
        }

        /// <summary>
        /// Whenever the user types into the editable area, open the dropdown
        /// so the filtered list appears as they start typing.
        ///
        /// We also re-apply the caret to preserve the new text's insertion point.
        /// </summary>
        private void OpenDropDownForTyping(ComboBox combo, TextChangedEventArgs e, string typed, int caret)
        {
            if (combo == null) return;
            if (string.IsNullOrEmpty(typed)) return;
            if (combo.IsDropDownOpen) return;

            // Don't let the open trigger "select all" over the typed text.
            _selectAllDoneFor.Add(combo);
            combo.IsDropDownOpen = true;

            if (e.OriginalSource is TextBox inner)
            {
                inner.SelectionLength = 0;
                inner.CaretIndex = Math.Min(caret, inner.Text?.Length ?? 0);
            }
        }

        private void OnProjectTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressFilterEvents) return;

            EnsureViews();

            // Read the user-typed text straight off the edited TextBox.
            var typed = GetTypedText(e, ProjectCombo);

            // Selecting an item restores the full text; just clear the filter.
            if (_vm.SelectedProject != null && string.Equals(typed, _vm.SelectedProject.Name, StringComparison.Ordinal))
            {
                if (_projectFilter.Length != 0)
                {
                    _projectFilter = string.Empty;
                    _projectsView?.Refresh();
                }
                return;
            }

            // The caret is captured before the selection is cleared and the view refreshed,
            // because either step can rewrite the box text.
            var caret = GetCaretIndex(e);

            // A user keystroke means they want to change the value — discard
            // any existing selection now.
            if (_vm.SelectedProject != null)
            {
                // Clearing the selection rewrites the combo text through the binding. Suppression
                // keeps that rewrite from re-entering this handler.
                _suppressFilterEvents = true;
                try { _vm.SelectedProject = null; }
                finally { _suppressFilterEvents = false; }
            }

            _projectFilter = typed;
            _projectsView?.Refresh();
            // Refreshing the view or clearing the selection can replace the text box contents, so
            // the user's text is written back before the dropdown opens.
            ForceTypedTextBack(e, typed, caret);
            OpenDropDownForTyping(ProjectCombo, e, typed, caret);
        }

        private void OnActivityTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressFilterEvents) return;

            EnsureViews();
            var typed = GetTypedText(e, ActivityCombo);

            if (_vm.SelectedActivity != null && string.Equals(typed, _vm.SelectedActivity.Name, StringComparison.Ordinal))
            {
                if (_activityFilter.Length != 0)
                {
                    _activityFilter = string.Empty;
                    _activitiesView?.Refresh();
                }
                return;
            }
            var caret = GetCaretIndex(e);
            // This step does the same as the project handler: it clears the activity selection
            // under suppression so the rewritten text does not re-enter.
            if (_vm.SelectedActivity != null)
            {
                _suppressFilterEvents = true;
                try { _vm.SelectedActivity = null; }
                finally { _suppressFilterEvents = false; }
            }

            _activityFilter = typed;
            _activitiesView?.Refresh();
            ForceTypedTextBack(e, typed, caret);
            OpenDropDownForTyping(ActivityCombo, e, typed, caret);
        }

        /// <summary>
        /// When the project changes, clear the activity filter and sync the
        /// activity text with the selected activity.
        /// </summary>
        private void OnProjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Suppress the text-changed handlers while we're doing our own housekeeping.
            var prevSuppress = _suppressFilterEvents;
            // Setting ActivityCombo.Text below would raise TextChanged, and that would otherwise
            // be treated as user typing.
            _suppressFilterEvents = true;
            try
            {
                EnsureViews();
                _activityFilter = string.Empty;
                _activitiesView?.Refresh();

                // Don't leave the stale filter text in the editable TextBox.
                ActivityCombo.Text = _vm.SelectedActivity?.Name ?? string.Empty;
            }
            finally
            {
                _suppressFilterEvents = prevSuppress;
            }
        }

        private void OnCreated(object sender, TaskItemAppEntity task)
        {
            // CreatedTask is set before closing, so a caller reading it after the dialog closes
            // sees the task. It stays null on every other close path.
            CreatedTask = task;
            Close();
        }

        private void OnCancelled(object sender, EventArgs e)
        {
            Close();
        }

        private void OnDragRegionMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is pressed, so it is both guarded here
                // and wrapped in the try.
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                    DragMove();
            }
            catch { }
        }

        private void OnDialogCloseClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribe so the view models don't keep this window alive.
            _vm.Created -= OnCreated;
            _vm.Cancelled -= OnCancelled;
            // The tracker view model's handler is removed here to match the subscription made in
            // OnDialogLoaded.
            if (_trackerVm is INotifyPropertyChanged npc)
                npc.PropertyChanged -= OnTrackerVmPropertyChanged;
            // The empty-list popup listeners go too, once OnDialogLoaded has added them.
            if (_projectEmptyPopupHandler != null)
            {
                foreach (var property in new[] { ComboBox.IsDropDownOpenProperty, ItemsControl.HasItemsProperty })
                {
                    var descriptor = DependencyPropertyDescriptor.FromProperty(property, typeof(ComboBox));
                    descriptor.RemoveValueChanged(ProjectCombo, _projectEmptyPopupHandler);
                    descriptor.RemoveValueChanged(ActivityCombo, _activityEmptyPopupHandler);
                }
            }
            base.OnClosed(e);
        }
    }
}
