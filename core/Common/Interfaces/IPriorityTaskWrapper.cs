using System;

namespace CydaRel.Tracker.Core.Common.Interfaces
{
    /// <summary>UI work that must not wait behind idle-priority work.</summary>
    public interface IPriorityTaskWrapper
    {
        void ExecuteFunctionInUiThreadNow(string description, Action action);
    }
}
