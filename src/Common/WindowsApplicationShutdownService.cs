/*
 * Queues WPF shutdown on the dispatcher, so any thread may call it; with no current Application it
 * does nothing.
 */
using System;
using System.Windows;
using CydaRel.Tracker.Core.ApplicationComponent;

namespace CydaRel.Tracker.Windows.Common
{
    public class WindowsApplicationShutdownService : IApplicationShutdownService
    {
        public void ShutDown()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }
    }
}
