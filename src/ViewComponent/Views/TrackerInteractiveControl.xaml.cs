/*
 * Hosts the tracker's main window, binds it to a view model resolved from the Unity container, and
 * turns the view model's property changes into window behaviour. Those changes cover login,
 * staying on top, the full idle confirmation and the half-idle overlay. A static list of open
 * instances lets a blocking idle screen close duplicates. When the server settings select
 * TaskTracker mode, the window stays hidden and out of the taskbar except while the login screen
 * shows. Otherwise it lives either in the tray or in the taskbar, depending on
 * ShowAgentInTrayIcon. Initialize must run before the handlers, since it resolves the services
 * they use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker;
using CydaRel.Tracker.Core.ActivityComponent.TaskTracker.Events;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using IConfigManager = CydaRel.Tracker.Core.Common.ConfigManager.IConfigManager;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// Interaction logic for TrackerInteractiveControl.xaml
    /// </summary>
    public partial class TrackerInteractiveControl : CydaRelView, ITrackerInteractiveControl, IDisposable
    {
        private ITrackerInteractiveViewModel _trackerInteractiveViewModel;
        private ITaskWrapper _taskWrapper;
        /// <summary>
        /// State to go back to when IsWindowShouldBeDisplayedOnTop turns off in taskbar mode. It is
        /// swapped with the current WindowState rather than simply restored.
        /// </summary>
        private WindowState _previousWindowState;
        private IInMemoryDb _inMemoryDb;
        private ILoggingManager _loggingManager;
        private IDayActivitySummaryService _dayActivitySummaryService;
        private IApplicationDateTimeService _applicationDateTimeService;
        /// <summary>
        /// Static, so all instances share one tray icon. CreateTrayIcon disposes any existing icon
        /// before replacing it. A null value means no tray icon exists, and several methods branch
        /// on that.
        /// </summary>
        private static NotifyIcon _notifyIcon;
        private IConfigManager _configManager;

        /// <summary>
        /// Nullable so that the first IsLoginViewVisible notification is always handled: null
        /// equals neither true nor false.
        /// </summary>
        private bool? _lastLoginViewVisibleHandled;

        /// <summary>
        /// Last half-idle value acted on. Because it starts false, a first notification of false
        /// does nothing.
        /// </summary>
        private bool _currentHalfIdleValue;
        /// <summary>
        /// Last full idle confirmation value acted on. It starts false, like the half-idle field.
        /// </summary>
        private bool _currentIdleConfimValue { get; set; }

        /// <summary>
        /// Set by the first Initialize call; later calls take the lighter refresh path.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Every TrackerInteractiveControl that is constructed and not yet closed (static list, shared
        /// across all instances). Used by <see cref="CloseOtherInstances"/> to close duplicates.
        /// Instances are removed in the constructor's Closed handler.
        /// </summary>
        private static readonly List<TrackerInteractiveControl> ActiveInstances =
            new List<TrackerInteractiveControl>();

        /// <summary>First TrackerInteractiveControl that is still open.</summary>
        public static TrackerInteractiveControl CurrentInstance =>
            ActiveInstances.FirstOrDefault();

        /// <summary>
        /// Set by CreateTrayIcon and reused for the tray dot icon and the placeholder window's
        /// icon. The placeholder is never created while this is null.
        /// </summary>
        public Icon appIcon;
        public bool IsPersonalMode { get; set; }
        /// <summary>
        /// White windows that cover every non-primary screen while the full-screen overlay is on.
        /// They are closed and cleared each time the overlay is toggled.
        /// </summary>
        private readonly List<Window> _secondaryOverlays = new List<Window>();

        /// <summary>Unique id for this specific TrackerInteractiveControl instance.</summary>
        public Guid InstanceId { get; } = Guid.NewGuid();

        public TrackerInteractiveControl()
        {
            // The instance joins ActiveInstances as soon as it is constructed, before Initialize.
            InitializeComponent();
            ActiveInstances.Add(this);
            Closed += (s, e) =>
            {
                // Leaving the list here lets CurrentInstance move on to the next open window. The
                // placeholder window is a separate top-level window, so it is closed together with
                // this one.
                ActiveInstances.Remove(this);
                Utilities.TryCatch("Closing Placeholder", () =>
                {
                    _taskManagerPlaceholderWindow?.Close();
                });
            };
        }

        /// <summary>Closes every TrackerInteractiveControl whose InstanceId is not <paramref name="keepInstanceId"/>.</summary>
        public static void CloseOtherInstances(Guid keepInstanceId)
        {
            try
            {
                // Snapshot first because the Closed handler removes items.
                foreach (var inst in ActiveInstances.ToList())
                {
                    // Instances are matched by Guid. If none has keepInstanceId, every open
                    // instance is closed.
                    if (inst.InstanceId != keepInstanceId)
                    {
                        // Uses the closing instance's own logger, which is still null if that
                        // instance was never initialized; hence the null-conditional call.
                        inst._loggingManager?.Info($"Closing duplicate TrackerInteractiveControl {inst.InstanceId}");
                        inst.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                // The logger is resolved fresh here, because the failing instance may have none.
                Core.ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>()
                    ?.Error($"CloseOtherInstances() - TrackerInteractiveControl for {keepInstanceId}" + exception.Message);
            }
        }

        // =====================
        // INITIALIZE
        // =====================
        public void Initialize()
        {
            if (_isInitialized)
            {
                // Refresh path: services are not resolved again, so it relies on the first call
                // having set them. The handler is detached and reattached so it stays subscribed
                // exactly once.
                _loggingManager?.Info($"TrackerInteractiveControl re-initialize refresh (InstanceId={InstanceId})");

                ((INotifyPropertyChanged) _trackerInteractiveViewModel).PropertyChanged -= OnViewModelPropertyChanged;
                ((INotifyPropertyChanged) _trackerInteractiveViewModel).PropertyChanged += OnViewModelPropertyChanged;

                // Apply settings-driven tray-vs-taskbar choice, mirroring first-init behavior.
                ShowInTaskbar = true;

                // Same tray-or-taskbar choice as the first call. ShowInTaskbar is reset to true
                // first and only cleared for the tray. In TaskTracker mode neither a tray icon nor
                // a status icon is made here.
                if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.ShowAgentInTrayIcon
                    && !IsTaskTrackerWindowSuppressed())
                {
                    ShowInTaskbar = false;
                    _taskWrapper.ExecuteFunctionInUiThread("Creating tray icon", CreateTrayIcon);
                }
                else if (!IsTaskTrackerWindowSuppressed())
                {
                    CydaRelStatusIcon();
                }

                // Re-assert TaskTracker mode suppression.
                _taskWrapper.ExecuteFunctionInUiThread("Re-assert TT suppression", () =>
                {
                    // Queued on the UI thread after the tray choice, so the suppression sees the
                    // final icon and taskbar state and can undo them in TaskTracker mode.
                    EnforceLegacyWindowSuppression("Initialize:re-init");
                });

                _loggingManager?.Info($"TrackerInteractiveControl re-initialize refresh done (InstanceId={InstanceId})");
                return;
            }

            // The flag is set before any service is resolved, so a second call goes to the refresh
            // path even if this one stopped partway.
            _isInitialized = true;

            // Defensive single-registration.
            Loaded -= OnLoaded;
            // OnLoaded gives the window its fixed shell size once it is loaded.
            Loaded += OnLoaded;

            // Whenever the window becomes visible, enforce TaskTracker mode suppression.
            IsVisibleChanged += (s, e) =>
            {
                // Runs on every visibility change, shown or hidden, so the placeholder follows the
                // main window. The anonymous handler cannot be detached; the _isInitialized guard
                // keeps it to one registration.
                UpdateTaskManagerPlaceholderVisibility();

                if (IsVisible)
                {
                    // Hides the window again straight away in TaskTracker mode, unless the login
                    // screen is showing.
                    EnforceLegacyWindowSuppression("IsVisibleChanged");
                }
            };

            // Resolved here, so the logging calls that run earlier in this method and elsewhere
            // use ?. for the case where Initialize has not run yet.
            _loggingManager =
                Core.ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>();

            _loggingManager.Info($"TrackerInteractiveControl Initialize hit.. (Instance Id=> {InstanceId})");

            _trackerInteractiveViewModel =
                Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<ITrackerInteractiveViewModel>();

            // The XAML bindings resolve against this view model.
            DataContext = _trackerInteractiveViewModel;

            // Starts at Normal, so the first on-top swap in taskbar mode has a defined state to go
            // back to.
            _previousWindowState = WindowState.Normal;

            ((INotifyPropertyChanged) _trackerInteractiveViewModel)
                .PropertyChanged -= OnViewModelPropertyChanged;

            ((INotifyPropertyChanged) _trackerInteractiveViewModel)
                .PropertyChanged += OnViewModelPropertyChanged;

            // The task wrapper puts work onto the UI thread for the tray, visibility and
            // foreground changes below.
            _taskWrapper =
                Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<ITaskWrapper>();

            _inMemoryDb =
                Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<IInMemoryDb>();

            _dayActivitySummaryService =
                Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<IDayActivitySummaryService>();

            _applicationDateTimeService =
                Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<IApplicationDateTimeService>();

            _configManager =
                Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<IConfigManager>();

            // The same tray-or-taskbar decision as the refresh path. CydaRelStatusIcon only queues
            // StatusIcon on the UI thread.
            ShowInTaskbar = true;
            if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.ShowAgentInTrayIcon
                && !IsTaskTrackerWindowSuppressed())
            {
                ShowInTaskbar = false;
                // The tray icon is created through the wrapper, which marshals to the UI thread.
                _taskWrapper.ExecuteFunctionInUiThread("Creating tray icon", CreateTrayIcon);
            }
            else if (!IsTaskTrackerWindowSuppressed())
            {
                CydaRelStatusIcon();
            }

            // TaskTracker mode: keep this window alive but hidden.
            _taskWrapper.ExecuteFunctionInUiThread("Hide TT window in TaskTracker mode", () =>
            {
                // Queued after the tray decision, so it can remove a tray icon or taskbar entry
                // that TaskTracker mode does not allow.
                EnforceLegacyWindowSuppression("Initialize");
            });

            // React to Task Tracker mode changes while running.
            try
            {
                // The live mode-change subscription is optional: a failure to resolve the service
                // is swallowed, and the window then only re-evaluates on Initialize and visibility
                // events.
                var taskTrackerService = Core.ApplicationUnityConfig.UnityContainer
                    .Resolve<ITaskTrackerService>();

                if (taskTrackerService != null)
                {
                    taskTrackerService.ModeChanged -= OnTaskTrackerModeChanged;
                    // Detach then attach keeps a single subscription even if this code is reached
                    // more than once.
                    taskTrackerService.ModeChanged += OnTaskTrackerModeChanged;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-evaluates this window whenever the Task Tracker mode changes while the app is
        /// running. Runs on the UI thread.
        /// </summary>
        private void OnTaskTrackerModeChanged(object sender, TaskModeChangedEventArgs e)
        {
            try
            {
                // All window changes are marshalled to the UI thread. Exceptions thrown while
                // queueing are logged below.
                _taskWrapper?.ExecuteFunctionInUiThread("TT mode changed → re-evaluate visibility", () =>
                {
                    if (IsTaskTrackerWindowSuppressed())
                    {
                        EnforceLegacyWindowSuppression("ModeChanged");

                        // The login screen must stay reachable whatever the mode.
                        if (IsLoginScreenTakingOver())
                        {
                            // The login screen is forced forward even though the mode hides the
                            // window otherwise.
                            BringToForeground(true);
                        }
                        return;
                    }

                    // A null anywhere along the settings chain counts as taskbar mode, because
                    // only an explicit true selects the tray.
                    var traditionalAgent = _inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.ShowAgentInTrayIcon == true;
                    ShowInTaskbar = !traditionalAgent;

                    if (traditionalAgent)
                    {
                        // The icon is made only when none exists, since the field is shared by all
                        // instances.
                        if (_notifyIcon == null)
                        {
                            CreateTrayIcon();
                        }
                        // In tray mode the window hides and is reached through the tray icon.
                        Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Visibility = Visibility.Visible;
                        if (WindowState == WindowState.Minimized)
                        {
                            // Restored from minimized before Activate, so leaving TaskTracker mode
                            // in taskbar mode brings a usable window back.
                            WindowState = WindowState.Normal;
                        }
                        Activate();
                    }
                });
            }
            catch (Exception exception)
            {
                _loggingManager?.Error(exception, nameof(OnTaskTrackerModeChanged), nameof(TrackerInteractiveControl));
            }
        }

        /// <summary>
        /// Keeps this window and its tray icon hidden while TaskTracker mode is active. While the
        /// login screen is shown, the window stays in the taskbar and the tray icon is created
        /// if enabled, so the user can still log in. Runs on the UI thread.
        /// </summary>
        private void EnforceLegacyWindowSuppression(string reason)
        {
            try
            {
                // Does nothing outside TaskTracker mode, so it can be called freely from
                // Initialize, IsVisibleChanged and the login handlers.
                if (!IsTaskTrackerWindowSuppressed())
                {
                    return;
                }

                if (IsLoginScreenTakingOver())
                {
                    // While the login screen shows, the window keeps its taskbar entry and, if the
                    // setting allows, gains a tray icon so login stays reachable. It is not hidden
                    // in this branch.
                    ShowInTaskbar = true;
                    if (_inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.ShowAgentInTrayIcon == true
                        && _notifyIcon == null)
                    {
                        _loggingManager?.Info("Legacy tray icon created for the login screen (TaskTracker mode, logged out — Task Tracker's own icon is hidden).");
                        CreateTrayIcon();
                    }
                    return;
                }

                if (_notifyIcon != null)
                {
                    // Outside login, the tray icon is removed, the taskbar entry dropped and the
                    // window hidden, in that order.
                    DisposeTrayIcon();
                }
                ShowInTaskbar = false;

                // Logs and hides only when the state actually changes, so repeated calls from
                // visibility events do not flood the log. The reason text appears only in the log
                // message.
                if (Visibility != Visibility.Hidden)
                {
                    _loggingManager?.Info("Legacy Time Tracker window suppressed — TaskTracker owns the surface (reason=" + reason + ").");
                    Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exception)
            {
                _loggingManager?.Error(exception, nameof(EnforceLegacyWindowSuppression), nameof(TrackerInteractiveControl));
            }
        }

        /// <summary>True when the settings turn TaskTracker mode on.</summary>
        private bool IsTaskTrackerWindowSuppressed()
        {
            try
            {
                var settings = _inMemoryDb?.TrackerConfigFromServer?.TrackerSettings;
                if (settings == null)
                {
                    // Missing settings, a mode other than 1, 2 or 3, or any exception all count as
                    // TaskTracker mode being off.
                    return false;
                }

                var mode = settings.TaskTrackerMode;
                return mode == 1 || mode == 2 || mode == 3;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>True while the login screen is visible.</summary>
        private bool IsLoginScreenTakingOver()
        {
            try
            {
                // A null view model or an exception counts as the login screen not being shown.
                return _trackerInteractiveViewModel?.IsLoginViewVisible == true;
            }
            catch
            {
                return false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Manual sizing keeps the explicit Width and Height from being overridden by content
            // sizing. They come to 560 + 44 = 604 wide and 600 + 44 = 644 high.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.Width = ShellWidth + WindowChrome;
            this.Height = ShellHeight + WindowChrome;
        }

        private (double ScaleX, double ScaleY) GetDpiScaleSafely()
        {
            try
            {
                // M11 and M22 of TransformToDevice are device pixels per DIP. At 144 DPI they are
                // 1.5, at 96 DPI they are 1.0. There is no PresentationSource before the window
                // has a handle, and then this branch is skipped.
                var source = PresentationSource.FromVisual(this);
                if (source?.CompositionTarget != null)
                {
                    return (
                        source.CompositionTarget.TransformToDevice.M11,
                        source.CompositionTarget.TransformToDevice.M22
                    );
                }
            }
            catch (Exception e)
            {
                _loggingManager?.Error("Error at GetDpiScaleSafely: " + e.Message);
            }

            try
            {
                // Second choice: the desktop's DPI divided by the WPF base of 96, so 120 DPI gives
                // 1.25. If that also fails, the scale is (1, 1).
                using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (
                        g.DpiX / 96.0,
                        g.DpiY / 96.0
                    );
                }
            }
            catch
            {
                return (1, 1);
            }
        }

        /// <summary>
        /// The shell's size and the shadow margin around it; OnLoaded, the centering fallback and
        /// the overlay restore size the window from them.
        /// </summary>
        const double ShellWidth = 560;
        const double ShellHeight = 600;
        const double ShadowMargin = 22;
        /// <summary>
        /// Must stay twice ShadowMargin, because the window is sized to the shell plus the margin
        /// on both sides.
        /// </summary>
        const double WindowChrome = 44; // 22*2 shadow

        public void CenterViewOnPrimaryScreen(bool blockScreen)
        {
            // Blocking layout removes the shadow margin so the borders fill the full-screen
            // window. Position is left to ToggleFullScreenOverlay.
            if (blockScreen)
            {
                if (MainBorder != null)
                {
                    MainBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                    MainBorder.VerticalAlignment = VerticalAlignment.Stretch;
                    MainBorder.Margin = new Thickness(0);
                }
                InnerBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                InnerBorder.VerticalAlignment = VerticalAlignment.Stretch;
                InnerBorder.Margin = new Thickness(0);
                return;
            }

            if (MainBorder != null)
            {
                MainBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                MainBorder.VerticalAlignment = VerticalAlignment.Stretch;
                // Normal layout leaves a 22-unit margin around the main border for the shadow,
                // which WindowChrome accounts for.
                MainBorder.Margin = new Thickness(ShadowMargin);
            }
            InnerBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            InnerBorder.VerticalAlignment = VerticalAlignment.Stretch;
            InnerBorder.Margin = new Thickness(0);
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Force layout to calculate actual dimensions
                UpdateLayout();
                // Queued at Loaded priority so layout has run and ActualWidth and ActualHeight are
                // set. SystemParameters gives the primary screen in DIPs.
                var screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                var screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

                // If layout has not produced a size yet, the shell size 604 × 644 is used instead.
                double windowWidth = this.ActualWidth > 0 ? this.ActualWidth : ShellWidth + WindowChrome;
                double windowHeight = this.ActualHeight > 0 ? this.ActualHeight : ShellHeight + WindowChrome;

                // Calculate centered position
                double x = (screenWidth - windowWidth) / 2;
                // For example, a 1920 × 1080 screen with a 604 × 644 window gives x = (1920 - 604)
                // / 2 = 658 and y = (1080 - 644) / 2 = 218.
                double y = (screenHeight - windowHeight) / 2;

                // Ensure we don't go off screen
                if (x < 0) x = 0;
                // A window larger than the screen is pinned to the top-left corner rather than
                // given a negative position.
                if (y < 0) y = 0;

                Left = x;
                Top = y;
            }), DispatcherPriority.Loaded);
        }

        public void ToggleFullScreenOverlay(bool enableFullScreen)
        {
            if (enableFullScreen)
            {
                var screen = System.Windows.Forms.Screen.PrimaryScreen;

                // 1️⃣ Reset state
                this.WindowState = WindowState.Normal;
                // The window is set to Normal first so that the Left, Top, Width and Height set
                // below apply to the window on screen rather than to its restore bounds.
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.SizeToContent = SizeToContent.Manual;
                this.Topmost = true;

                // 2️⃣ DPI-safe scaling
                var dpi = GetDpiScaleSafely();
                // Screen.Bounds is in physical pixels while WPF positions are in DIPs, so the
                // bounds are divided by this scale. For example, 3840 × 2160 at a scale of 2.0
                // gives 1920 × 1080.
                double scaleX = dpi.ScaleX;
                double scaleY = dpi.ScaleY;

                // A scale of zero or less is replaced by 1, so the divisions below never divide by
                // zero or flip the sign.
                if (scaleX <= 0) scaleX = 1;
                if (scaleY <= 0) scaleY = 1;

                // 3️⃣ Move and size window to cover the primary screen.
                this.Left = screen.Bounds.Left / scaleX;
                // The window's own scale is used to convert the primary screen's bounds.
                this.Top = screen.Bounds.Top / scaleY;
                this.Width = screen.Bounds.Width / scaleX;
                this.Height = screen.Bounds.Height / scaleY;
                this.Background = System.Windows.Media.Brushes.White;
                if (MainBorder != null)
                {
                    MainBorder.Background = System.Windows.Media.Brushes.White;
                    MainBorder.CornerRadius = new CornerRadius(0);
                }

                // 4️⃣ Create overlays for all other screens.
                try
                {
                    // Old overlays are closed before new ones are made, so enabling twice does not
                    // stack windows.
                    foreach (var overlay in _secondaryOverlays) { overlay.Close(); }
                    _secondaryOverlays.Clear();

                    // The primary screen is excluded by its device name. Every other screen gets a
                    // topmost, empty white window converted with the same scale.
                    foreach (var other in System.Windows.Forms.Screen.AllScreens
                        .Where(s => s.DeviceName != screen.DeviceName))
                    {
                        var b = other.Bounds;
                        double ol = b.Left / scaleX;
                        double ot = b.Top / scaleY;
                        double ow = b.Width / scaleX;
                        double oh = b.Height / scaleY;

                        var overlay = new Window
                        {
                            WindowStyle = WindowStyle.None,
                            ResizeMode = ResizeMode.NoResize,
                            Topmost = true,
                            Background = System.Windows.Media.Brushes.White,
                            Left = ol,
                            Top = ot,
                            Width = ow,
                            Height = oh
                        };
                        overlay.Show();
                        _secondaryOverlays.Add(overlay);
                    }
                }
                catch (Exception ex)
                {
                    // If an overlay cannot be created, the error is logged and the primary screen
                    // keeps its full-screen layout.
                    _loggingManager?.Error("Error creating secondary overlays: " + ex.Message);
                }
            }
            else
            {

                // Restores the normal look. FindResource throws if TcBgCanvas is missing, and that
                // exception is not caught here.
                this.Background = System.Windows.Media.Brushes.Transparent;
                if (MainBorder != null)
                {
                    MainBorder.Background = (Brush)FindResource("TcBgCanvas");
                    MainBorder.CornerRadius = new CornerRadius(10);
                }

                // The overlays on the other screens are closed when blocking ends.
                foreach (var overlay in _secondaryOverlays) { overlay.Close(); }
                _secondaryOverlays.Clear();

                this.Topmost = false;
                this.SizeToContent = System.Windows.SizeToContent.Manual;
                // Back to the fixed shell size of 604 × 644 before centering.
                this.Width = ShellWidth + WindowChrome;
                this.Height = ShellHeight + WindowChrome;
                this.WindowStyle = WindowStyle.None;

                // EnsureHandle creates the window handle if there is none yet, so
                // Screen.FromHandle always has a handle to use.
                var source = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
                var current = System.Windows.Forms.Screen.FromHandle(source);

                // Centered on the screen that holds the window. For bounds (0, 0, 1920, 1080) and
                // width 604, Left = 0 + (1920 - 604) / 2 = 658.
                this.Left = current.Bounds.Left + (current.Bounds.Width - this.Width) / 2;
                this.Top = current.Bounds.Top + (current.Bounds.Height - this.Height) / 2;
            }
        }

        /// <summary>
        /// Tray icon loaded from the application's .ico resource, then the EXE icon, with
        /// System.Drawing.SystemIcons.Application as the final fallback.
        /// </summary>
        private static Icon LoadBrandTrayIcon()
        {
            try
            {
                // First choice is the packed .ico resource. A null result or an exception falls
                // through to the next source.
                var iconResource = Application.GetResourceStream(
                    new Uri("pack://application:,,,/ViewComponent/Resources/Images/Icons/cydarel.ico", UriKind.Absolute));
                if (iconResource != null)
                {
                    using (iconResource.Stream)
                    {
                        return new Icon(iconResource.Stream);
                    }
                }
            }
            catch
            {
                // fall through to the app EXE icon, then the generic system icon
            }

            try
            {
                // Second choice is the icon associated with the application's assembly file. If
                // that fails, the stock system application icon is used.
                return System.Drawing.Icon.ExtractAssociatedIcon(Application.ResourceAssembly.Location);
            }
            catch
            {
                return SystemIcons.Application;
            }
        }

        private void CreateTrayIcon()
        {
            try
            {
                // appIcon is set before the old icon is disposed, so it holds the new image even
                // if a later step fails.
                appIcon = LoadBrandTrayIcon();

                // The shared static field is replaced; the icon it held is removed first, so only
                // one shows.
                DisposeTrayIcon();
                // The static field now points at this instance's icon, and its menu handlers are
                // bound to this instance.
                _notifyIcon = new NotifyIcon()
                {
                    Icon = appIcon ?? SystemIcons.Application,
                    Visible = true,
                    Text = _configManager.ProductModuleName,
                    ContextMenuStrip = new ContextMenuStrip(),
                };

                // Open and a left click both go through the non-forced BringToForeground, which
                // does nothing in TaskTracker mode unless the login screen shows.
                _notifyIcon.ContextMenuStrip.Items.Add("Open", null, Show_Click);
                _notifyIcon.ContextMenuStrip.Items.Add("Quit", null, Exit_ClickAsync);
                _notifyIcon.MouseClick += NotifyIcon_MouseClick;

                UpdateTrayDotIcon(_notifyIcon, appIcon);
                // Creating the tray icon can require the placeholder window, which needs appIcon
                // to be set first.
                UpdateTaskManagerPlaceholderVisibility();
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, "CreateTrayIcon #ti#");
            }
        }

        private void Show_Click(object sender, EventArgs e)
        {
            // Tray events are raised by Windows Forms, so the request is marshalled to the WPF UI
            // thread.
            _taskWrapper.ExecuteFunctionInUiThread("Clicked Show From Tray Icon", BringToForeground);
        }

        private void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the left button opens the window; the right button is left to the context menu.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                _taskWrapper.ExecuteFunctionInUiThread("Left click to open the tracker from Tray Icon", BringToForeground);
            }
        }

        private void Exit_ClickAsync(object sender, EventArgs e)
        {
            // The icon is disposed first so it leaves the tray right away, before the sync runs.
            _notifyIcon.Dispose();
            // Quit ends the application like the other exits, once the sync is done.
            _inMemoryDb.IsExitInProgress = true;
            // The async lambda is handed to Utilities.TryCatch; this handler does not wait for the
            // sync to finish.
            Utilities.TryCatch("Tray Icon Exit", async () =>
            {
                await _dayActivitySummaryService
                    .CrashSync($"User Closed from System Tray")
                    .ConfigureAwait(false);
            });
        }

        // =====================
        // DISPOSE TRAY ICON
        // =====================
        public void DisposeTrayIcon()
        {
            try
            {
                if (_notifyIcon != null)
                {
                    // Visible is cleared before Dispose so the icon leaves the notification area.
                    // Setting the field to null tells the other checks that no icon exists.
                    _notifyIcon.Visible = false;
                    _notifyIcon.Dispose();
                    _notifyIcon = null;
                }
            }
            catch (Exception exception)
            {
                _loggingManager.Error("Error at DisposeTrayIcon", exception);
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each property name is checked separately, so one notification can only match the
            // branch for its own name.
            if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsLoginViewVisible))
            {
                var nowLoginVisible = _trackerInteractiveViewModel.IsLoginViewVisible;
                // Acts only on edges: repeated notifications with the same value are ignored.
                if (_lastLoginViewVisibleHandled == nowLoginVisible)
                {
                    return;
                }

                _lastLoginViewVisibleHandled = nowLoginVisible;

                // nowLoginVisible is captured before queueing, so the UI-thread work uses the
                // value seen at notification time.
                _taskWrapper.ExecuteFunctionInUiThread(
                    "Login view visibility changed",
                    () =>
                    {
                        // While the login form is on screen keep the window surfaced; once login
                        // hides it, the TaskTracker mode suppression applies again. Only acts on edges.
                        if (nowLoginVisible)
                        {
                            // With the login screen visible, the suppression keeps the taskbar
                            // entry and the tray icon; forceShow then brings the window forward in
                            // any mode.
                            EnforceLegacyWindowSuppression("LoginStarted");
                            BringToForeground(forceShow: true);
                        }
                        else if (IsTaskTrackerWindowSuppressed())
                        {
                            EnforceLegacyWindowSuppression("LoginEnded");
                        }
                    });
            }

            if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsWindowShouldBeDisplayedOnTop))
            {
                // Tray mode shows or hides the window. Taskbar mode changes WindowState instead.
                _taskWrapper.ExecuteFunctionInUiThread("Maximizing window because window should be on top", () =>
                {
                    if (IsTaskTrackerWindowSuppressed())
                    {
                        // In TaskTracker mode the window is only shown for the login screen.
                        Visibility = IsLoginScreenTakingOver()
                            ? Visibility.Visible
                            : Visibility.Hidden;
                    }
                    else if (_trackerInteractiveViewModel.IsWindowShouldBeDisplayedOnTop)
                    {
                        if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.ShowAgentInTrayIcon)
                        {
                            Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // For example, if the window is Minimized when on-top turns on,
                            // previous becomes Minimized and the state becomes Normal.
                            _previousWindowState = WindowState;
                            WindowState = WindowState.Normal;
                        }
                    }
                    else
                    {
                        if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.ShowAgentInTrayIcon)
                        {
                            Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            // The states are swapped, not just restored. Continuing the example,
                            // the state goes back to Minimized and previous becomes Normal.
                            var temp = _previousWindowState;
                            _previousWindowState = WindowState;
                            WindowState = temp;
                        }
                    }
                });
            }

            if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsIdleFullConfirmationVisible))
            {
                // Edge check. The field is updated below right after queueing, and the queued work
                // re-reads the view model when it runs.
                if (_currentIdleConfimValue != _trackerInteractiveViewModel.IsIdleFullConfirmationVisible)
                {
                    _taskWrapper.ExecuteFunctionInUiThread("Maximizing window because window should be on top", () =>
                    {
                        var idleFullVisible = _trackerInteractiveViewModel.IsIdleFullConfirmationVisible;

                        if (idleFullVisible)
                        {
                            // In TaskTracker mode the window stays hidden.
                            if (IsTaskTrackerWindowSuppressed())
                            {
                                Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                BringToForeground(forceShow: true);
                            }
                        }
                        else if (IsTaskTrackerWindowSuppressed())
                        {
                            Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            BringToForeground();
                        }

                        // Blocking screens: other instances are closed first so only this one
                        // covers the displays. The full-screen layout, with its overlays on the
                        // other screens, is skipped when TaskTracker mode keeps the window hidden.
                        if (idleFullVisible && _inMemoryDb.TrackerConfigFromServer.TrackerSettings.BlockScreensOnIdle)
                        {
                            // CloseOtherInstances runs even in TaskTracker mode.
                            CloseOtherInstances(InstanceId);
                            if (!IsTaskTrackerWindowSuppressed())
                            {
                                ToggleFullScreenOverlay(true);
                                CenterViewOnPrimaryScreen(true);
                            }
                        }
                        else
                        {
                            // Also runs when the confirmation shows without BlockScreensOnIdle.
                            // The window returns to its 604 × 644 shell on its current screen,
                            // then is re-centered on the primary screen after layout.
                            ToggleFullScreenOverlay(false);
                            CenterViewOnPrimaryScreen(false);
                        }
                    });

                    _currentIdleConfimValue = _trackerInteractiveViewModel.IsIdleFullConfirmationVisible;
                }
            }

            if (e.PropertyName == nameof(ITrackerInteractiveViewModel.IsHalfIdleTimeVisible))
            {
                // Captured once, so the queued work and the stored edge value agree.
                var halfIdleNowVisible = _trackerInteractiveViewModel.IsHalfIdleTimeVisible;

                if (_currentHalfIdleValue != halfIdleNowVisible)
                {
                    _taskWrapper.ExecuteFunctionInUiThread("Surfacing window for half-idle overlay", () =>
                    {
                        if (halfIdleNowVisible)
                        {
                            // In TaskTracker mode keep the window hidden.
                            if (IsTaskTrackerWindowSuppressed())
                            {
                                // In TaskTracker mode the window stays hidden even while the
                                // half-idle overlay is up.
                                Visibility = Visibility.Hidden;
                                return;
                            }

                            // Bring the window forward so the half-idle overlay can be seen and dismissed.
                            BringToForeground(forceShow: true);
                        }
                        else if (IsTaskTrackerWindowSuppressed() && !_trackerInteractiveViewModel.IsIdleFullConfirmationVisible)
                        {
                            // When half-idle ends in TaskTracker mode, the window is hidden again
                            // unless the full idle confirmation is still showing.
                            Visibility = Visibility.Hidden;
                        }
                    });

                    _currentHalfIdleValue = halfIdleNowVisible;
                }
            }
        }

        public void BringToForeground()
        {
            // The public overload never forces, so tray and menu callers respect TaskTracker mode.
            BringToForeground(false);
        }

        /// <summary>
        /// Brings the tracker forward. <paramref name="forceShow"/> bypasses TaskTracker mode
        /// suppression, which is also bypassed while the login screen is shown.
        /// </summary>
        private void BringToForeground(bool forceShow)
        {
            // Returns early only when all three hold: not forced, TaskTracker mode on, and no
            // login screen.
            if (!forceShow && IsTaskTrackerWindowSuppressed() && !IsLoginScreenTakingOver())
            {
                _loggingManager?.Info("BringToForeground suppressed — TaskTrackerMode is active.");
                return;
            }

            var forceText = forceShow ? " (forceShow)" : string.Empty;
            _loggingManager?.Info($"Bringing the application to foreground.{forceText}");
            // If Initialize has not run, _taskWrapper is null and nothing is queued.
            _taskWrapper?.ExecuteFunctionInUiThread(null, BringViewToForeground);
        }

        public void CydaRelStatusIcon()
        {
            // Queues StatusIcon on the UI thread; the ?. skips it before Initialize.
            _taskWrapper?.ExecuteFunctionInUiThread(null, StatusIcon);
        }

        public void TrayIconStatus()
        {
            // Passes the shared icon and appIcon as they are; the icon is null when no tray icon
            // exists.
            UpdateTrayDotIcon(_notifyIcon, appIcon);
        }

        private void TrackerInteractiveControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch(null, () =>
            {
                // DragMove throws unless the left button is down, so the button state is checked
                // first.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Dragging is blocked only while the full idle confirmation shows with
                    // BlockScreensOnIdle on, which keeps the blocking window in place.
                    if (!_trackerInteractiveViewModel.IsIdleFullConfirmationVisible
                       || !_inMemoryDb.TrackerConfigFromServer.TrackerSettings.BlockScreensOnIdle)
                    {
                        Core.ApplicationUnityConfig
                            .UnityContainer.Resolve<ILoggingManager>()
                            .Info("User dragging the window.");
                        DragMove();
                    }
                }
            });
        }

        /// <summary>
        /// An async void handler returns at its first await and never sets e.Cancel, so the window
        /// closes without waiting for CrashSync.
        /// </summary>
        private async void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                _loggingManager.Info($"OnWindowClosing- Window getting closed....");
                // The exit flag is raised before the sync starts.
                _inMemoryDb.IsExitInProgress = true;
                // ConfigureAwait(false) lets what follows, including the error log, run off the UI
                // thread.
                await _dayActivitySummaryService.CrashSync($"User Closed from Task Bar").ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error($"Error while window getting closed....", exception);
            }
        }

        private async void OnExitFromCydaRel(object sender, RoutedEventArgs e)
        {
            try
            {
                _loggingManager.Info($"OnWindowClosing- User Requested Exit link....");
                _inMemoryDb.IsExitInProgress = true;
                // The exit link uses ExitSync, while closing the window uses CrashSync. Both raise
                // the exit flag first.
                await _dayActivitySummaryService.ExitSync("User Closed from Exit Link").ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error($"Error while window getting closed....", exception);
            }
        }

        public void Dispose()
        {
            Utilities.TryCatch("Interactive view getting disposed...", () =>
            {
                // Detaching stops view-model changes from reaching a disposed view.
                if (_trackerInteractiveViewModel != null)
                {
                    ((INotifyPropertyChanged) _trackerInteractiveViewModel).PropertyChanged -= OnViewModelPropertyChanged;
                }

                // Dispose hides the window but does not close it. Tray mode hides it by setting
                // Visibility, taskbar mode by calling Hide, both on the UI thread.
                if (_inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.ShowAgentInTrayIcon == true)
                {
                    _taskWrapper.ExecuteFunctionInUiThread("Hiding the window from dispose", () =>
                    {
                        Visibility = Visibility.Hidden;
                    });
                }
                else
                {
                    _taskWrapper.ExecuteFunctionInUiThread("Hiding the window from dispose", Hide);
                }
            });
        }

        private void OnPlayStoreClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Play store clicked...", () =>
            {
                // The popup opens only when the notification view model exists and is not visible;
                // the property pattern fails on null.
                if (_trackerInteractiveViewModel != null)
                {
                    var userNotificationViewModel = Core.ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();

                    // if popup not visible then visible it
                    if (userNotificationViewModel is { IsVisible: false })
                    {
                        _trackerInteractiveViewModel.IsPlayStorePopupVisible = true;
                    }
                }
            });
        }

        private void OnMinimizeClicked(object sender, MouseButtonEventArgs e)
        {
            // Marking the click as handled stops it from bubbling to the window's MouseDown, which
            // would otherwise start a DragMove.
            e.Handled = true;

            // The window only hides to the tray when the setting is on and an icon exists.
            // Otherwise it minimizes into the taskbar.
            if (_inMemoryDb.TrackerConfigFromServer.TrackerSettings.ShowAgentInTrayIcon && _notifyIcon != null)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                ShowInTaskbar = true;
                // Recorded as the previous state, which the on-top swap in
                // OnViewModelPropertyChanged later uses.
                _previousWindowState = WindowState.Minimized;
                WindowState = WindowState.Minimized;
            }
        }

        private void OnCloseTroubleshootMessagePopUp(object sender, MouseButtonEventArgs e)
        {
            _trackerInteractiveViewModel.IsSyncMessagePopupOpened = false;
            _trackerInteractiveViewModel.IsNotStartedAlertMessagePopUpOpend = false;
            // Both popup flags are cleared before RefreshVisibilities recomputes what the view
            // shows.
            _trackerInteractiveViewModel.RefreshVisibilities();
        }

        private void NavigateToMyDashBoard(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            Utilities.TryCatch("Navigating to dashboard...", () =>
            {
                // The view model builds the URL, which is then launched through Process.Start;
                // exceptions go through Utilities.TryCatch.
                System.Diagnostics.Process.Start(new ProcessStartInfo(_trackerInteractiveViewModel.SetDashboardUrl()));
            });
        }

        private void NavigateToEditTime(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            Utilities.TryCatch("Navigating to edit time...", () =>
            {
                // Same launch path as the dashboard link, with the edit-time URL.
                System.Diagnostics.Process.Start(new ProcessStartInfo(_trackerInteractiveViewModel.SetEditTimeUrl()));
            });
        }

        private void OnSwitchView(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("Switch view checked", () =>
            {
                // Switching view needs a user context; without one, the click is logged and
                // ignored.
                if (_inMemoryDb.UserContextAppEntity == null)
                {
                    _loggingManager.Error($"User Context App Entity is null. So, ignoring.");
                    return;
                }

                _trackerInteractiveViewModel.SwitchToOtherRepresentation();
            });
        }

        private void OnLogoutClicked(object sender, RoutedEventArgs e)
        {
            // Logout is handled entirely by the view model.
            _trackerInteractiveViewModel.LogoutCommandHandler();
        }

        private void OnAppStoreClicked(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("On Play store clicked...", () =>
            {
                if (_trackerInteractiveViewModel != null)
                {
                    var userNotificationViewModel = Core.ApplicationUnityConfig.UnityContainer.Resolve<IUserNotificationViewModel>();

                    // if popup not visible then visible it
                    if (userNotificationViewModel is { IsVisible: false })
                    {
                        // Same gate as the Play Store handler, but it sets the App Store popup
                        // flag.
                        _trackerInteractiveViewModel.IsAppStorePopupVisible = true;
                    }
                }
            });
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
            Utilities.TryCatch("On Window Activated...", () =>
            {
                // Views refresh on every activation, but only once server time has been set. The
                // refresh is called without awaiting.
                if (_applicationDateTimeService.IsServerTimeSet)
                {
                    _dayActivitySummaryService.RefreshViewsAsync();
                }
            });
        }

        private void TryToTroubleShootSyncProblem(object sender, MouseButtonEventArgs e)
        {
            Utilities.TryCatch("Try to Troubleshoot sync problem", () =>
            {
                // Runs on the calling UI thread inside Utilities.TryCatch.
                _trackerInteractiveViewModel.TryToTroubleShootSyncProblem();
            });
        }

        private void TryToTroubleShootNotStartedProblem(object sender, MouseButtonEventArgs e)
        {
            // Unlike the sync troubleshooting, this one runs on a new thread through the task
            // wrapper, not on the UI thread.
            _taskWrapper.ExecuteFunctionInNewThread("TryToTroubleShootNotStartedProblem", () =>
            {
                _trackerInteractiveViewModel.TryToTroubleShootNotWorkStartingProblem();
            });
        }

        /// <summary>
        /// A 1 × 1 transparent window parked far off-screen, carrying the app icon and product
        /// title. It is shown while tray mode keeps the main window from being visible, and closed
        /// in the constructor's Closed handler.
        /// </summary>
        private System.Windows.Window _taskManagerPlaceholderWindow;

        private void UpdateTaskManagerPlaceholderVisibility()
        {
            Utilities.TryCatch("UpdateTaskManagerIcon", () =>
            {
                // Called from IsVisibleChanged and CreateTrayIcon. It shows the placeholder only
                // in tray mode while the main window is not visible, and hides it in every other
                // case.
                if (_inMemoryDb?.TrackerConfigFromServer?.TrackerSettings?.ShowAgentInTrayIcon == true &&
                    this.Visibility != Visibility.Visible)
                {
                    // Create once
                    if (_taskManagerPlaceholderWindow == null && appIcon != null)
                    {
                        // Created at most once per instance, and only after appIcon exists.
                        // ShowActivated false keeps focus where it is when the placeholder is
                        // shown.
                        _taskManagerPlaceholderWindow = new System.Windows.Window
                        {
                            Width = 1,
                            Height = 1,
                            Left = -10000,
                            Top = -10000,
                            WindowStyle = WindowStyle.None,
                            ShowInTaskbar = false,
                            ShowActivated = false,
                            ResizeMode = ResizeMode.NoResize,
                            AllowsTransparency = true,
                            Background = System.Windows.Media.Brushes.Transparent,
                            Title = _configManager?.ProductModuleName ?? "CydaRel"
                        };

                        // Turns the Windows Forms icon handle into a WPF image source for the
                        // window icon.
                        _taskManagerPlaceholderWindow.Icon =
                            System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                appIcon.Handle,
                                System.Windows.Int32Rect.Empty,
                                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }

                    if (_taskManagerPlaceholderWindow != null &&
                        _taskManagerPlaceholderWindow.Visibility != Visibility.Visible)
                    {
                        // Show is called only when the placeholder is not already visible.
                        _taskManagerPlaceholderWindow.Show();
                    }
                }
                else
                {
                    if (_taskManagerPlaceholderWindow != null &&
                        _taskManagerPlaceholderWindow.Visibility == Visibility.Visible)
                    {
                        _taskManagerPlaceholderWindow.Hide();
                    }
                }
            });
        }
    }
}
