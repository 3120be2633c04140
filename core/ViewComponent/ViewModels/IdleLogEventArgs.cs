/*
 * Carries the one activity log that stands for the whole idle span.
 */
using System;
using CydaRel.Tracker.Core.DatabaseComponent.DbEntities;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class IdleLogEventArgs : EventArgs
    {
        public ActivityLogAppEntity IdleLogActivity { get; set; }
    }
}
