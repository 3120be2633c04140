using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using CydaRel.Tracker.Core;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using Unity;
using Application = System.Windows.Application;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>
    /// The base of the main window: bringing it forward, hiding it, and the status dot on its
    /// taskbar and tray icons (green while tracking, grey otherwise).
    /// </summary>
    public class CydaRelView : Window
    {
        public void BringViewToForeground()
        {
            Visibility = Visibility.Visible;
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            // Topmost for a moment lifts the window over the others without keeping it there.
            Activate();
            Topmost = true;
            Topmost = false;
            Focus();
        }

        public void HideApplicationFromForeground()
        {
            Hide();
        }

        /// <summary>Puts the status dot on the window's own (taskbar) icon.</summary>
        public void StatusIcon()
        {
            using (var baseIcon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ResourceAssembly.Location))
            using (var statusIcon = DrawStatusDot(baseIcon))
            {
                base.Icon = Imaging.CreateBitmapSourceFromHIcon(statusIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>Puts the status dot on the tray icon.</summary>
        public void UpdateTrayDotIcon(NotifyIcon notifyIcon, Icon baseIcon)
        {
            if (notifyIcon == null || baseIcon == null)
            {
                return;
            }

            notifyIcon.Icon = DrawStatusDot(baseIcon);
        }

        private static Icon DrawStatusDot(Icon baseIcon)
        {
            var isTracking = ApplicationUnityConfig.UnityContainer.IsRegistered<IInMemoryDb>()
                             && ApplicationUnityConfig.UnityContainer.Resolve<IInMemoryDb>().TrackingInProgress;

            using (var bitmap = new Bitmap(baseIcon.ToBitmap(), 32, 32))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                using (var brush = new SolidBrush(isTracking ? Color.LimeGreen : Color.Gray))
                {
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    graphics.FillEllipse(brush, 18, 18, 13, 13);
                }

                return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
