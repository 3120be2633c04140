/*
 * Keeps a fixed offset between the server's clock and this machine's clock, and adds it to every
 * reading.
 */
using System;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;

namespace CydaRel.Tracker.Core.ConfigComponent
{
    public class ApplicationDateTimeService : IApplicationDateTimeService
    {
        private TimeSpan _serverOffset = TimeSpan.Zero;

        public bool IsServerTimeSet { get; private set; }

        public DateTime GetCurrentUtcDateTime()
        {
            return DateTime.UtcNow + _serverOffset;
        }

        public void SetServerUtcDateTime(DateTime serverUtcDateTime)
        {
            // If the server says 12:00:05 when the machine reads 12:00:00, the offset is +5 s, and
            // later readings add 5 s.
            _serverOffset = serverUtcDateTime - DateTime.UtcNow;
            IsServerTimeSet = true;
        }
    }
}
