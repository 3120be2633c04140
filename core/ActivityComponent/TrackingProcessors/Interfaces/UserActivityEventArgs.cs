/*
 * Carries the time of detected user input to event handlers.
 */
using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces
{
    public class UserActivityEventArgs : EventArgs
    {
        public DateTime TrackedDateTime { get; set; }
    }
}
