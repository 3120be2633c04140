using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;

namespace CydaRel.Tracker.Windows.ViewComponent.Views.SilentStubs
{
    /// <summary>
    /// پیاده‌سازی خالی برای حالت سایلنت که UI ویندوزی ساخت نمی‌شود.
    /// </summary>
    public class SilentTrackerInteractiveControl : ITrackerInteractiveControl, IDisposable
    {
        public void Initialize() { }
        public void BringToForeground() { }
        public void HideApplicationFromForeground() { }
        public void Dispose() { }
        public void DisposeTrayIcon() { }
        public void CydaRelStatusIcon() { }
        public void TrayIconStatus() { }
    }
}
