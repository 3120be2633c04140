/*
 * Code-behind for a WPF side navigation menu. It resolves its view model from the Unity container,
 * uses it as the DataContext, and forwards navigation clicks to it. A set of boolean flags records
 * which entry is selected. Each click handler clears every flag and restyles every entry through
 * ResetAllSideBarMenuStyles, then marks its own entry; hover handlers read the flags to choose
 * between hover and selected looks. The control can also collapse into an icon-only rail, and it
 * raises events so the hosting window can react to Exit and to collapse changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using CydaRel.Tracker.Core.Common;
using Unity;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker.Shell
{
    /// <summary>
    /// Interaction logic for TaskTrackerSideMenuControl.xaml
    /// </summary>
    public partial class TaskTrackerSideMenuControl
    {
        #region Properties

        /// <summary>
        /// Resolved once in the constructor and used both as the DataContext and as the target of
        /// every navigation call, so bindings and code-behind share one instance.
        /// </summary>
        private readonly ITaskTrackerSideMenuViewModel _sideMenuViewModel;

        /// <summary>
        /// Selection flag for the Tasks/Timer entry. It starts true because the constructor paints
        /// that entry as selected, and the two must agree for hover and leave to keep the selected
        /// look. Every click handler that sets a flag first runs ResetAllSideBarMenuStyles, so at
        /// most one of these flags is true after such a handler finishes.
        /// </summary>
        private bool taskClicked = true;

        /// <summary>
        /// Selection flag for the My Activity entry; set only by OnMyActivityClicked and cleared by
        /// ResetAllSideBarMenuStyles.
        /// </summary>
        private bool myActivityClicked;

        /// <summary>
        /// Selection flag for the Summary entry; set only by OnSummaryClicked.
        /// </summary>
        private bool summaryClicked;

        /// <summary>
        /// Selection flag for the app summary entry; set only by OnAppSummaryClicked.
        /// </summary>
        private bool appsClicked;

        /// <summary>
        /// Selection flag for the Hours entry; set only by OnHoursClicked.
        /// </summary>
        private bool hoursClicked;

        /// <summary>
        /// Selection flag for the Break entry; set only by OnBreakClicked. Dashboard and Edit Time
        /// have no flag, so their hover handlers never show a selected look.
        /// </summary>
        private bool breakClicked;

        /// <summary>
        /// Selection flag for the More entry; set only by OnMoreClicked.
        /// </summary>
        private bool moreClicked;

        /// <summary>
        /// Rail state flipped by OnCollapseToggleClicked. It starts false, so the first toggle
        /// collapses the menu.
        /// </summary>
        private bool _isCollapsed;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first, because the named elements used below are only
        /// assigned by it. The view model must be resolved before it becomes the DataContext and
        /// before the PropertyChanged subscription.
        /// </summary>
        public TaskTrackerSideMenuControl()
        {
            InitializeComponent();
            // Resolution goes through the static container on ApplicationUnityConfig, so
            // ITaskTrackerSideMenuViewModel must already be registered when this control is
            // constructed.
            _sideMenuViewModel = ApplicationUnityConfig.UnityContainer.Resolve<ITaskTrackerSideMenuViewModel>();
            DataContext = _sideMenuViewModel;
            // Applies the same three selected-look resources that OnTasksOptionClicked applies.
            // This puts the startup visuals in line with taskClicked starting as true.
            TimerBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
            TimerText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
            TimerImage.Source = (ImageSource)FindResource("TaskWhiteTimerImage");

            // Only changes to IsTrackingDataNavVisible matter here; every other property name
            // returns at once.
            _sideMenuViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(ITaskTrackerSideMenuViewModel.IsTrackingDataNavVisible)) return;
                // The check and restyle are queued on this control's dispatcher, so they touch UI
                // elements on the UI thread. They read the property's value when the queued action
                // runs, not when the event was raised.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Example: My Activity is selected (taskClicked false) and the view model sets
                    // IsTrackingDataNavVisible to false; the highlight then moves back to Tasks.
                    // If the rows became visible, or Tasks is already selected, nothing changes.
                    // Only the visuals move; TimerSelectedCommandHandler is not called on this
                    // path.
                    if (_sideMenuViewModel.IsTrackingDataNavVisible || taskClicked) return;
                    Utilities.TryCatch("Reselect Tasks after nav rows hidden", () =>
                    {
                        // The reset clears every flag, so taskClicked has to be set after it; in
                        // the reverse order the reset would turn it back to false.
                        ResetAllSideBarMenuStyles();
                        taskClicked = true;
                        TimerBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                        TimerText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                        TimerImage.Source = (ImageSource)FindResource("TaskWhiteTimerImage");
                    });
                }));
            };
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised by OnExitClicked with EventArgs.Empty. The control takes no exit action itself;
        /// the subscriber decides what Exit means.
        /// </summary>
        public event EventHandler ExitClicked;

        /// <summary>
        /// Raised at the end of every toggle with the new state, true meaning collapsed, after all
        /// layout changes have been applied.
        /// </summary>
        public event EventHandler<bool> CollapseToggled;

        #endregion Events

        #region Public Methods
        /// <summary>
        /// Lets the host toggle the rail through the same path as the button, so _isCollapsed, the
        /// visuals and the CollapseToggled event stay in step. Two calls in a row return to the
        /// starting layout.
        /// </summary>
        public void ToggleCollapse()
        {
            // e is unused in the handler body
            OnCollapseToggleClicked(this, null);
        }

        /// <summary>
        /// Read-only view of the rail state; only the toggle path changes it.
        /// </summary>
        public bool IsCollapsed { get { return _isCollapsed; } }

        /// <summary>
        /// Flips the state first, and every step below reads the new value. Elements behind a null
        /// check are adjusted only when present; the unguarded ones, such as TimerText,
        /// BigTimerLegacy and WorkingBadge, are dereferenced directly.
        /// </summary>
        private void OnCollapseToggleClicked(object sender, RoutedEventArgs e)
        {
            _isCollapsed = !_isCollapsed;

            // Only nav text labels get hidden; every icon stays visible so the
            // rail keeps a vertical icon column. The user card's name panel is
            // collapsed separately below.
            var labelVisibility = _isCollapsed ? Visibility.Collapsed : Visibility.Visible;
            // Collapsed removes each label from layout rather than just hiding it, so the labels
            // take no width and the rail can shrink to the icon column.
            TimerText.Visibility = labelVisibility;
            MyActivityText.Visibility = labelVisibility;
            SummaryText.Visibility = labelVisibility;
            HourText.Visibility = labelVisibility;
            BreakText.Visibility = labelVisibility;
            AppSummaryText.Visibility = labelVisibility;
            DashboardText.Visibility = labelVisibility;
            EditTimeText.Visibility = labelVisibility;
            MoreText.Visibility = labelVisibility;
            if (ExitText != null) ExitText.Visibility = labelVisibility;

            // When collapsed, the name panel goes with the labels, leaving only the avatar part of
            // the user card.
            if (UserCardNamePanel != null) UserCardNamePanel.Visibility = labelVisibility;
            // Center the avatar-only card in the narrow rail when collapsed; restore
            // the stretched card with right padding when expanded.
            if (UserCardBorder != null)
            {
                // Thickness is left, top, right, bottom. Collapsed uses (0,8,0,6), dropping the
                // side padding so centering is exact; expanded uses (4,8,8,6). Top and bottom stay
                // 8 and 6 in both states, so the card does not shift vertically.
                if (_isCollapsed)
                {
                    UserCardBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    UserCardBorder.Margin = new Thickness(0, 8, 0, 6);
                }
                else
                {
                    UserCardBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                    UserCardBorder.Margin = new Thickness(4, 8, 8, 6);
                }
            }

            // Same centering for the Exit button.
            if (ExitBorder != null)
            {
                // Exit keeps top 4 and bottom 12 in both states; only the 10 px left inset and the
                // alignment change between left-aligned and centered.
                if (_isCollapsed)
                {
                    ExitBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    ExitBorder.Margin = new Thickness(0, 4, 0, 12);
                }
                else
                {
                    ExitBorder.HorizontalAlignment = HorizontalAlignment.Left;
                    ExitBorder.Margin = new Thickness(10, 4, 0, 12);
                }
            }

            // The timer font goes from 18 to 11 and its top margin from 8 to 4 when collapsed; the
            // else branch restores exactly those values. Any change to one branch needs the
            // matching change in the other.
            if (_isCollapsed)
            {
                // Collapsed: keep the timer visible but smaller and higher up,
                // hide the status badges, and shrink the play/pause buttons.
                BigTimerLegacy.Visibility = Visibility.Visible;
                BigTimerLegacy.FontSize = 11;
                BigTimerLegacy.Margin = new Thickness(0, 4, 0, 0);
                // Setting Visibility here creates a local value, which in WPF outranks styles and
                // triggers. That is why the expand branch clears the value instead of writing
                // Visible back.
                WorkingBadge.Visibility = Visibility.Collapsed;

                // The mode-3 timer gets the same 11 pt font and 4 px top margin as the legacy
                // timer, so either variant fits the rail.
                if (BigTimerMode3 != null)
                {
                    BigTimerMode3.FontSize = 11;
                    BigTimerMode3.Margin = new Thickness(0, 4, 0, 0);
                }
                if (StatusBadgeMode3 != null)
                {
                    // Also a local value, cleared again in the expand branch at
                    // StatusBadgeMode3.ClearValue.
                    StatusBadgeMode3.Visibility = Visibility.Collapsed;
                }

                // Both play/pause variants are scaled so whichever one is visible
                // fits the narrow rail.
                ScaleTransform collapsed = new ScaleTransform(0.7, 0.7);
                // One ScaleTransform instance is shared by both grids. A LayoutTransform is
                // applied before layout, unlike a RenderTransform, so the scaled grid really takes
                // less space: a grid 40 px wide occupies 28 px.
                if (PlayPauseLegacyGrid != null) PlayPauseLegacyGrid.LayoutTransform = collapsed;
                if (PlayPauseMode3Grid != null) PlayPauseMode3Grid.LayoutTransform = collapsed;

                // Both logo images are hidden while the rail is collapsed.
                if (LogoWordmark != null) LogoWordmark.Visibility = Visibility.Collapsed;
                if (LogoFavicon != null) LogoFavicon.Visibility = Visibility.Collapsed;

                // Center all nav icons in the collapsed rail (no text).
                ApplyIconAlignment(HorizontalAlignment.Center, new Thickness(0));
            }
            else
            {
                BigTimerLegacy.Visibility = Visibility.Visible;
                BigTimerLegacy.FontSize = 18;
                BigTimerLegacy.Margin = new Thickness(0, 8, 0, 0);
                // Gives the badge back whatever visibility its style or bindings produce, which
                // may itself be Collapsed.
                WorkingBadge.ClearValue(UIElement.VisibilityProperty); // drop the local value set when collapsed

                if (BigTimerMode3 != null)
                {
                    BigTimerMode3.FontSize = 18;
                    BigTimerMode3.Margin = new Thickness(0, 8, 0, 0);
                }
                if (StatusBadgeMode3 != null)
                {
                    StatusBadgeMode3.ClearValue(UIElement.VisibilityProperty);
                }
                // Transform.Identity removes the 0.7 scale, so both play/pause grids measure at
                // full size again.
                if (PlayPauseLegacyGrid != null) PlayPauseLegacyGrid.LayoutTransform = Transform.Identity;
                if (PlayPauseMode3Grid != null) PlayPauseMode3Grid.LayoutTransform = Transform.Identity;

                // Expanded shows the wordmark; the favicon is set Collapsed in both branches.
                if (LogoWordmark != null) LogoWordmark.Visibility = Visibility.Visible;
                if (LogoFavicon != null) LogoFavicon.Visibility = Visibility.Collapsed;

                // Restore the left-aligned icon + label layout (12 px left pad).
                ApplyIconAlignment(HorizontalAlignment.Left, new Thickness(12, 0, 0, 0));
            }

            // The chevron is turned 180 degrees when collapsed and 0 when expanded. A new
            // RotateTransform is assigned on each toggle rather than changing the angle of an
            // existing one.
            if (CollapseToggleChevron != null)
                CollapseToggleChevron.RenderTransform = new RotateTransform(_isCollapsed ? 180 : 0);
            // The tooltip names what the next click will do, so it reads the opposite of the
            // current state.
            if (CollapseToggleButton != null)
                CollapseToggleButton.ToolTip = _isCollapsed ? "Expand menu" : "Collapse menu";

            // This is a no-op when nothing is subscribed. It is the last step, so subscribers see
            // the finished layout.
            CollapseToggled?.Invoke(this, _isCollapsed);
        }

        /// <summary>
        /// Sets the alignment and margin on the nine nav icons, then walks up each icon's visual
        /// tree, giving every StackPanel it meets the same alignment. The walk stops at the first
        /// Border. Callers pass Center with zero margin for the rail, or Left with a 12 px left
        /// margin for the full menu.
        /// </summary>
        private void ApplyIconAlignment(HorizontalAlignment alignment, Thickness margin)
        {
            foreach (var image in new[] { TimerImage, MyActivityImage, SummaryImage, HourImage,
                                          BreakImage, AppSummaryImage, DashboardImage,
                                          EditTimeImage, MoreImage })
            {
                // A missing image is skipped, so its ancestors are not realigned either.
                if (image == null) continue;
                image.HorizontalAlignment = alignment;
                image.Margin = margin;

                // Apply the same alignment to the StackPanels wrapping the icon,
                // stopping at the Border wrapper.
                DependencyObject parent = VisualTreeHelper.GetParent(image);
                // The Border ends the loop only after its own type checks, so it is never
                // realigned and nothing above it is touched. If an icon has no Border ancestor,
                // the walk continues to the root and realigns every StackPanel on the way.
                while (parent != null)
                {
                    if (parent is StackPanel sp) sp.HorizontalAlignment = alignment;
                    if (parent is Border) break;
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Order: close any open help or logout menu, clear all selections, mark Tasks, notify the
        /// view model, then paint the selected look. The view model here is notified before the
        /// restyle, unlike most other entries, which restyle first.
        /// </summary>
        private void OnTasksOptionClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Timer Option selected", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                ResetAllSideBarMenuStyles();
                taskClicked = true;
                _sideMenuViewModel.TimerSelectedCommandHandler();
                TimerBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                TimerText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                TimerImage.Source = (ImageSource)FindResource("TaskWhiteTimerImage");
            });
        }

        /// <summary>
        /// When not selected, hover uses TimerWhiteColorImage, a different resource from the
        /// selected TaskWhiteTimerImage. When selected, it re-applies the selected look so hovering
        /// never weakens the highlight.
        /// </summary>
        private void OnTasksMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Task Hovered", () =>
            {
                if (!taskClicked)
                {
                    TimerBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    TimerText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    TimerImage.Source = (ImageSource)FindResource("TimerWhiteColorImage");
                }
                else
                {
                    TimerBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    TimerText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    TimerImage.Source = (ImageSource)FindResource("TaskWhiteTimerImage");
                }
            });
        }

        /// <summary>
        /// Unselected returns to the same base resources ResetAllSideBarMenuStyles applies, so a
        /// left entry and a reset entry look the same.
        /// </summary>
        private void OnTasksMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Task UnHovered", () =>
            {
                if (!taskClicked)
                {
                    TimerBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    TimerText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    TimerImage.Source = (ImageSource)FindResource("TaskTimerBlackColorImage");
                }
                else
                {
                    TimerBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    TimerText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    TimerImage.Source = (ImageSource)FindResource("TaskWhiteTimerImage");
                }
            });
        }

        /// <summary>
        /// This does not call ResetAllSideBarMenuStyles or set a flag, so the selection highlight
        /// stays on the previously selected entry. The two view model calls run in the order shown.
        /// </summary>
        private void OnDashboardClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Dashboard Option selected", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                _sideMenuViewModel.DashboardSelectedCommandHandler();
                _sideMenuViewModel.NavigateToMyDashboard();
            });
        }

        /// <summary>
        /// There is no selection check here because Dashboard has no flag; hover always applies the
        /// hover look.
        /// </summary>
        private void OnDashboardMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Dashboard Hovered", () =>
            {
                DashboardBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                DashboardText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                DashboardImage.Source = (ImageSource)FindResource("TaskWhiteDashboardImage");
            });
        }

        /// <summary>
        /// Restores the same base border, brush and image that ResetAllSideBarMenuStyles uses for
        /// Dashboard.
        /// </summary>
        private void OnDashboardMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Dashboard UnHovered", () =>
            {
                DashboardBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                DashboardText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                DashboardImage.Source = (ImageSource)FindResource("TaskDashboardBlackColorImage");
            });
        }

        /// <summary>
        /// Follows the Dashboard pattern: it closes open menus and makes two view model calls,
        /// leaving the selection highlight and flags unchanged.
        /// </summary>
        private void OnEditTimeClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Edit Time Option selected", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                _sideMenuViewModel.EditTimeSelectedCommandHandler();
                _sideMenuViewModel.NavigateToEditTime();
            });
        }

        /// <summary>
        /// Edit Time has no selection flag either, so hover is unconditional.
        /// </summary>
        private void OnEditTimeMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On EditTime Hovered", () =>
            {
                EditTimeBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                EditTimeText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                EditTimeImage.Source = (ImageSource)FindResource("TaskWhiteEditTimeImage");
            });
        }

        /// <summary>
        /// Restores the Edit Time base look used by the reset.
        /// </summary>
        private void OnEditTimeMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On EditTime UnHovered", () =>
            {
                EditTimeBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                EditTimeText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                EditTimeImage.Source = (ImageSource)FindResource("TaskEditTimeBlackColorImage");
            });
        }

        /// <summary>
        /// The highlight is applied before LoadActivityDetails runs.
        /// </summary>
        private void OnMyActivityClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On MyActivity Clicked", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                ResetAllSideBarMenuStyles();
                myActivityClicked = true;
                MyActivityBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                MyActivityText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                MyActivityImage.Source = (ImageSource)FindResource("TaskWhiteActivityImage");
                _sideMenuViewModel.LoadActivityDetails();
            });
        }

        /// <summary>
        /// Both branches use the same text brush and white image; only the border style tells
        /// hovered and selected apart.
        /// </summary>
        private void OnMyActivityMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On MyActivity Hovered", () =>
            {
                if (!myActivityClicked)
                {
                    MyActivityBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    MyActivityText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    MyActivityImage.Source = (ImageSource)FindResource("TaskWhiteActivityImage");
                }
                else
                {
                    MyActivityBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    MyActivityText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    MyActivityImage.Source = (ImageSource)FindResource("TaskWhiteActivityImage");
                }
            });
        }

        /// <summary>
        /// The unselected state goes back to TaskActivityGreenColorImage, the same image the reset
        /// assigns to this entry.
        /// </summary>
        private void OnMyActivityMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On MyActivity UnHovered", () =>
            {
                if (!myActivityClicked)
                {
                    MyActivityBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    MyActivityText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    MyActivityImage.Source = (ImageSource)FindResource("TaskActivityGreenColorImage");
                }
                else
                {
                    MyActivityBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    MyActivityText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    MyActivityImage.Source = (ImageSource)FindResource("TaskWhiteActivityImage");
                }
            });
        }

        /// <summary>
        /// Uses the same sequence as My Activity: close menus, reset, mark Summary, highlight, then
        /// LoadSummaryDetails.
        /// </summary>
        private void OnSummaryClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Summary Clicked", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                ResetAllSideBarMenuStyles();
                summaryClicked = true;
                SummaryBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                SummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                SummaryImage.Source = (ImageSource)FindResource("TaskWhiteSummaryImage");
                _sideMenuViewModel.LoadSummaryDetails();
            });
        }

        /// <summary>
        /// As with the other flagged entries, the branches differ only in border style.
        /// </summary>
        private void OnSummaryMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Summary Hovered", () =>
            {
                if (!summaryClicked)
                {
                    SummaryBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    SummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    SummaryImage.Source = (ImageSource)FindResource("TaskWhiteSummaryImage");
                }
                else
                {
                    SummaryBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    SummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    SummaryImage.Source = (ImageSource)FindResource("TaskWhiteSummaryImage");
                }
            });
        }

        /// <summary>
        /// The unselected state returns to TaskSummaryGreenColorImage, matching the reset.
        /// </summary>
        private void OnSummaryMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Summary UnHovered", () =>
            {
                if (!summaryClicked)
                {
                    SummaryBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    SummaryText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    SummaryImage.Source = (ImageSource)FindResource("TaskSummaryGreenColorImage");
                }
                else
                {
                    SummaryBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    SummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    SummaryImage.Source = (ImageSource)FindResource("TaskWhiteSummaryImage");
                }
            });
        }

        /// <summary>
        /// The highlight comes first, then LoadAppSummary on the view model.
        /// </summary>
        private void OnAppSummaryClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Apps Clicked", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                ResetAllSideBarMenuStyles();
                appsClicked = true;
                AppSummaryBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                AppSummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                AppSummaryImage.Source = (ImageSource)FindResource("TaskWhiteAppSummaryImage");
                _sideMenuViewModel.LoadAppSummary();
            });
        }

        /// <summary>
        /// The branches differ only in border style.
        /// </summary>
        private void OnAppSummaryMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On AppSummary Hovered", () =>
            {
                if (!appsClicked)
                {
                    AppSummaryBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    AppSummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    AppSummaryImage.Source = (ImageSource)FindResource("TaskWhiteAppSummaryImage");
                }
                else
                {
                    AppSummaryBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    AppSummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    AppSummaryImage.Source = (ImageSource)FindResource("TaskWhiteAppSummaryImage");
                }
            });
        }

        /// <summary>
        /// The unselected state returns to TaskAppSummaryGreenColorImage, matching the reset.
        /// </summary>
        private void OnAppSummaryMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On AppSummary UnHovered", () =>
            {
                if (!appsClicked)
                {
                    AppSummaryBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    AppSummaryText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    AppSummaryImage.Source = (ImageSource)FindResource("TaskAppSummaryGreenColorImage");
                }
                else
                {
                    AppSummaryBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    AppSummaryText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    AppSummaryImage.Source = (ImageSource)FindResource("TaskWhiteAppSummaryImage");
                }
            });
        }

        /// <summary>
        /// The highlight comes first, then LoadWorkingHours.
        /// </summary>
        private void OnHoursClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Hours Clicked", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                ResetAllSideBarMenuStyles();
                hoursClicked = true;
                HourBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                HourText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                HourImage.Source = (ImageSource)FindResource("TaskWhiteHourImage");
                _sideMenuViewModel.LoadWorkingHours();
            });
        }

        /// <summary>
        /// The branches differ only in border style.
        /// </summary>
        private void OnHoursMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Hours Hovered", () =>
            {
                if (!hoursClicked)
                {
                    HourBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    HourText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    HourImage.Source = (ImageSource)FindResource("TaskWhiteHourImage");
                }
                else
                {
                    HourBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    HourText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    HourImage.Source = (ImageSource)FindResource("TaskWhiteHourImage");
                }
            });
        }

        /// <summary>
        /// The unselected state returns to TaskHourBlackColorImage, matching the reset.
        /// </summary>
        private void OnHoursMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Hours UnHovered", () =>
            {
                if (!hoursClicked)
                {
                    HourBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    HourText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    HourImage.Source = (ImageSource)FindResource("TaskHourBlackColorImage");
                }
                else
                {
                    HourBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    HourText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    HourImage.Source = (ImageSource)FindResource("TaskWhiteHourImage");
                }
            });
        }

        /// <summary>
        /// Unlike the other flagged entries, BreakSelectedCommandHandler runs before
        /// ResetAllSideBarMenuStyles. The view model is therefore called while the previous
        /// selection flag is still set.
        /// </summary>
        private void OnBreakClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Break Option selected", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                _sideMenuViewModel.BreakSelectedCommandHandler();
                ResetAllSideBarMenuStyles();
                breakClicked = true;
                BreaksBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                BreakText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                BreakImage.Source = (ImageSource)FindResource("TaskWhiteBreakImage");
            });
        }

        /// <summary>
        /// The branches differ only in border style; BreaksBorder is the border for this entry.
        /// </summary>
        private void OnBreakMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Break Hovered", () =>
            {
                if (!breakClicked)
                {
                    BreaksBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    BreakText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    BreakImage.Source = (ImageSource)FindResource("TaskWhiteBreakImage");
                }
                else
                {
                    BreaksBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    BreakText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    BreakImage.Source = (ImageSource)FindResource("TaskWhiteBreakImage");
                }
            });
        }

        /// <summary>
        /// The unselected state returns to TaskBreakBlackColorImage, matching the reset.
        /// </summary>
        private void OnBreakMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On Break UnHovered", () =>
            {
                if (!breakClicked)
                {
                    BreaksBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    BreakText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    BreakImage.Source = (ImageSource)FindResource("TaskBreakBlackColorImage");
                }
                else
                {
                    BreaksBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    BreakText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    BreakImage.Source = (ImageSource)FindResource("TaskWhiteBreakImage");
                }
            });
        }

        /// <summary>
        /// The highlight comes first, then LoadMoreOptions.
        /// </summary>
        private void OnMoreClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On More Clicked", () =>
            {
                CloseHelpAndLogoutMenusIfOpened();
                ResetAllSideBarMenuStyles();
                moreClicked = true;
                MoreBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                MoreText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                MoreImage.Source = (ImageSource)FindResource("TaskWhiteHelpImage");
                _sideMenuViewModel.LoadMoreOptions();
            });
        }

        /// <summary>
        /// The branches differ only in border style.
        /// </summary>
        private void OnMoreMouseEnter(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On More Hovered", () =>
            {
                if (!moreClicked)
                {
                    MoreBorder.Style = (Style)FindResource("SideBarMenuBorderHoverStyle");
                    MoreText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    MoreImage.Source = (ImageSource)FindResource("TaskWhiteHelpImage");
                }
                else
                {
                    MoreBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    MoreText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    MoreImage.Source = (ImageSource)FindResource("TaskWhiteHelpImage");
                }
            });
        }

        /// <summary>
        /// The unselected state returns to TaskHelpBlackColorImage, matching the reset.
        /// </summary>
        private void OnMoreMouseLeave(object sender, MouseEventArgs e)
        {
            Utilities.TryCatch("On More UnHovered", () =>
            {
                if (!moreClicked)
                {
                    MoreBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                    MoreText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                    MoreImage.Source = (ImageSource)FindResource("TaskHelpBlackColorImage");
                }
                else
                {
                    MoreBorder.Style = (Style)FindResource("SideBarMenuBorderSelectedStyle");
                    MoreText.Foreground = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
                    MoreImage.Source = (ImageSource)FindResource("TaskWhiteHelpImage");
                }
            });
        }

        /// <summary>
        /// Only raises ExitClicked; no menus are closed and no styles change here.
        /// </summary>
        private void OnExitClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Exit Option selected", () =>
            {
                ExitClicked?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Hides the help menu by clearing IsHelpMenuVisible on the view model; it is reached only
        /// through CloseHelpAndLogoutMenusIfOpened.
        /// </summary>
        private void CloseHelpMenu()
        {
            _sideMenuViewModel.IsHelpMenuVisible = false;
        }

        /// <summary>
        /// Hides the logout menu by clearing IsLogoutMenuVisible, wrapped in Utilities.TryCatch
        /// under its own label.
        /// </summary>
        private void CloseLogoutMenu()
        {
            Utilities.TryCatch("Close logout menu", () =>
            {
                _sideMenuViewModel.IsLogoutMenuVisible = false;
            });
        }

        /// <summary>
        /// Every navigation click handler calls this first, so an open help or logout menu closes
        /// before navigation. Each property is written only when it is currently true, so closed
        /// menus see no write.
        /// </summary>
        private void CloseHelpAndLogoutMenusIfOpened()
        {
            if (_sideMenuViewModel.IsHelpMenuVisible) CloseHelpMenu();

            if (_sideMenuViewModel.IsLogoutMenuVisible) CloseLogoutMenu();
        }

        /// <summary>
        /// Clears all seven selection flags and returns all nine entries, including Dashboard and
        /// Edit Time, to their base border, text brush and image. Callers set their own flag
        /// afterwards; the reset alone leaves nothing selected.
        /// </summary>
        private void ResetAllSideBarMenuStyles()
        {
            Utilities.TryCatch("Reset all sidebar menu Option selected", () =>
            {
                taskClicked = false;
                myActivityClicked = false;
                summaryClicked = false;
                appsClicked = false;
                hoursClicked = false;
                breakClicked = false;
                moreClicked = false;
                // Styles and images go through FindResource, which searches this control's
                // resource tree before the application resources and throws when a key is missing.
                TimerBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                DashboardBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                EditTimeBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                BreaksBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                MyActivityBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                SummaryBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                AppSummaryBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                HourBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                MoreBorder.Style = (Style)FindResource("SideBarMenuBorderStyle");
                // Text brushes are read directly from Application.Current.Resources, so only
                // application-level keys are used for them.
                TimerText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                DashboardText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                EditTimeText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                BreakText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                MyActivityText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                SummaryText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                AppSummaryText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                HourText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                MoreText.Foreground = (Brush)Application.Current.Resources["SideBarMenuTextBlockForegroundColor"];
                // These image keys match each entry's unselected mouse-leave branch. A reset entry
                // therefore looks exactly like an unhovered, unselected one.
                TimerImage.Source = (ImageSource)FindResource("TaskTimerBlackColorImage");
                DashboardImage.Source = (ImageSource)FindResource("TaskDashboardBlackColorImage");
                EditTimeImage.Source = (ImageSource)FindResource("TaskEditTimeBlackColorImage");
                BreakImage.Source = (ImageSource)FindResource("TaskBreakBlackColorImage");
                MyActivityImage.Source = (ImageSource)FindResource("TaskActivityGreenColorImage");
                SummaryImage.Source = (ImageSource)FindResource("TaskSummaryGreenColorImage");
                AppSummaryImage.Source = (ImageSource)FindResource("TaskAppSummaryGreenColorImage");
                HourImage.Source = (ImageSource)FindResource("TaskHourBlackColorImage");
                MoreImage.Source = (ImageSource)FindResource("TaskHelpBlackColorImage");
            });
        }
        #endregion Private Methods
    }
}
