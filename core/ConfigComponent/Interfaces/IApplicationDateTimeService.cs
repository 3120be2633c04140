using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Interfaces
{
    public interface IApplicationDateTimeService
    {
        /// <summary>True once the server's time is known; until then the machine's clock is used.</summary>
        bool IsServerTimeSet { get; }

        DateTime GetCurrentUtcDateTime();

        /// <summary>Takes the server's UTC time; later readings keep the offset from the machine's clock.</summary>
        void SetServerUtcDateTime(DateTime serverUtcDateTime);
    }
}
