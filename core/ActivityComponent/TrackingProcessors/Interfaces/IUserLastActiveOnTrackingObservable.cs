using System;

namespace CydaRel.Tracker.Core.ActivityComponent.TrackingProcessors.Interfaces
{
    public interface IUserLastActiveOnTrackingObservable : IDisposable
    {
        /// <summary>Raised, in usage-based tracking, on the user's input while tracking is on.</summary>
        event EventHandler<UserActivityEventArgs> UserActivityDetected;

        /// <summary>Raised when input arrives that the keyboard and mouse hooks did not record.</summary>
        event EventHandler ProblemDetectedAtKeyAndMouseHooks;

        void Initialize();
    }
}
