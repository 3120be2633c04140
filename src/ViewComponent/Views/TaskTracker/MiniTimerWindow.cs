/*
 * Shows a small timer window whose bar and buttons raise events for the owner to act on, and keeps
 * its screen position in a text file between runs. On load it restores the saved position, or
 * falls back to the bottom centre of the work area. Every later move writes the position back to
 * the file. A press on the bar starts a window drag, and counts as a click only if the cursor
 * barely moved. Closing only hides the window until AllowRealClose has been called.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;
using CydaRel.Tracker.Core.ViewComponent.ViewModels.TaskTracker;
using Forms = System.Windows.Forms;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.TaskTracker
{
    /// <summary>
    /// Mini timer window with Pause, Resume, and Close buttons.
    /// Position is persisted to LocalApplicationData so it returns to the user's
    /// chosen spot on next launch.
    /// </summary>
    public partial class MiniTimerWindow : Window
    {
        /// <summary>
        /// The file holds one line, "left,top", written and parsed with the invariant culture so a
        /// comma decimal separator cannot break the split.
        /// </summary>
        private static readonly string PositionFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CydaRel",
            "mini-timer-position.txt");

        public ITaskTrackerViewModel TaskVm { get; }
        public ITrackingRepresentationViewModel TrackingVm { get; }

        public MiniTimerWindow(ITaskTrackerViewModel taskVm, ITrackingRepresentationViewModel trackingVm)
        {
            TaskVm = taskVm ?? throw new ArgumentNullException(nameof(taskVm));
            TrackingVm = trackingVm ?? throw new ArgumentNullException(nameof(trackingVm));

            InitializeComponent();

            // Restoring or anchoring needs the window's final Width and Height, so it waits for
            // Loaded rather than running in the constructor.
            Loaded += OnLoaded;
            LocationChanged += OnLocationChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!TryRestoreSavedPosition())
                AnchorBottomCenterOfWorkingArea();
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            // Ignores moves raised before the window has loaded, so positions set during
            // initialization are not written to the file.
            if (!IsLoaded) return;
            TrySavePosition();
        }

        public event EventHandler BarClicked;
        public event EventHandler PauseRequested;
        public event EventHandler ResumeRequested;
        public event EventHandler Dismissed;

        private void OnPauseClicked(object sender, RoutedEventArgs e)
            => PauseRequested?.Invoke(this, EventArgs.Empty);

        private void OnResumeClicked(object sender, RoutedEventArgs e)
            => ResumeRequested?.Invoke(this, EventArgs.Empty);

        private void OnDragRegionMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;

            // Presses on a button are left to the button, because DragMove would capture the mouse
            // and stop the button's click.
            if (IsClickOnButton(e.OriginalSource as DependencyObject))
                return;

            Point start;
            // The start point is taken in screen coordinates so it can be compared with
            // Forms.Cursor.Position after the drag; NaN marks a failed conversion and skips click
            // detection.
            try { start = this.PointToScreen(e.GetPosition(this)); } catch { start = new Point(double.NaN, double.NaN); }

            // DragMove returns only when the mouse button is released, so the code after it sees
            // the drop point.
            try { DragMove(); } catch { }

            try
            {
                if (double.IsNaN(start.X)) return;
                var end = Forms.Cursor.Position;
                var dx = Math.Abs(end.X - start.X);
                var dy = Math.Abs(end.Y - start.Y);
                // A drag shorter than 4 pixels on both axes is treated as a click, e.g. start
                // (100,200) and end (102,203) gives dx 2, dy 3 and raises BarClicked, while an end
                // of (110,200) gives dx 10 and does not.
                if (dx < 4 && dy < 4)
                    BarClicked?.Invoke(this, EventArgs.Empty);
            }
            catch { }
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            Dismissed?.Invoke(this, EventArgs.Empty);
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Unless AllowRealClose was called first, Close is turned into Hide so the same
            // instance can be shown again.
            if (!_allowRealClose)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }

        private bool _allowRealClose;
        public void AllowRealClose() => _allowRealClose = true;

        private void AnchorBottomCenterOfWorkingArea()
        {
            try
            {
                var work = SystemParameters.WorkArea;
                // Centres horizontally and sits 24 units above the bottom of the work area, e.g. a
                // 1920x1040 work area at origin with a 300x60 window gives Left 810, Top 956.
                Left = work.Left + (work.Width - Width) / 2.0;
                Top = work.Top + work.Height - Height - 24;
            }
            catch { }
        }

        private bool TryRestoreSavedPosition()
        {
            try
            {
                if (!File.Exists(PositionFilePath)) return false;
                var raw = File.ReadAllText(PositionFilePath).Split(',');
                // Any content other than exactly two comma-separated numbers returns false so the
                // caller anchors the window instead.
                if (raw.Length != 2) return false;
                if (!double.TryParse(raw[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var l)) return false;
                if (!double.TryParse(raw[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var t)) return false;

                // A saved spot that no longer falls on a monitor, for example after a display was
                // removed, is discarded rather than placing the window off screen.
                if (!IsPointOnAVisibleScreen(l, t))
                    return false;

                Left = l;
                Top = t;
                return true;
            }
            catch { return false; }
        }

        private void TrySavePosition()
        {
            try
            {
                var dir = Path.GetDirectoryName(PositionFilePath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // Keeps at most two decimals, e.g. Left 810.456 and Top 956 are written as
                // "810.46,956".
                var line = string.Format(CultureInfo.InvariantCulture, "{0:0.##},{1:0.##}", Left, Top);
                File.WriteAllText(PositionFilePath, line);
            }
            catch { }
        }

        private static bool IsClickOnButton(DependencyObject source)
        {
            var node = source;
            while (node != null)
            {
                if (node is System.Windows.Controls.Button)
                    return true;

                // Visual-tree parents are used for visuals; other nodes, such as content elements,
                // have no visual parent, so the logical tree is climbed instead.
                if (node is System.Windows.Media.Visual || node is System.Windows.Media.Media3D.Visual3D)
                    node = VisualTreeHelper.GetParent(node);
                else
                    node = LogicalTreeHelper.GetParent(node);
            }
            return false;
        }

        private static bool IsPointOnAVisibleScreen(double left, double top)
        {
            try
            {
                foreach (var s in Forms.Screen.AllScreens)
                {
                    var wa = s.WorkingArea;
                    // Each monitor's working area is shifted 50 units up and left, e.g. for a 0 to
                    // 1920 wide area a left edge from -50 to 1870 is accepted, so a window
                    // slightly off the top-left edge still counts and one whose corner sits in the
                    // last 50 units does not.
                    if (left >= wa.Left - 50 && left <= wa.Right - 50 &&
                        top >= wa.Top - 50 && top <= wa.Bottom - 50)
                        return true;
                }
            }
            catch { }
            return false;
        }
    }
}
