/*
 * Gives the application a UTC time that changes only when the test calls Advance, and reports
 * server time as set while ignoring any value passed in.
 */
using System;
using CydaRel.Tracker.Core.ConfigComponent.Interfaces;

namespace CydaRel.Tracker.Tests
{
    /// <summary>A clock the test moves by hand.</summary>
    public class TestClock : IApplicationDateTimeService
    {
        public TestClock(DateTime localStart)
        {
            // A local start time is turned into UTC once, here.
            UtcNow = localStart.ToUniversalTime();
        }

        public DateTime UtcNow { get; private set; }
        public bool IsServerTimeSet => true;

        public DateTime GetCurrentUtcDateTime() => UtcNow;

        public void SetServerUtcDateTime(DateTime serverUtcDateTime)
        {
        }

        public void Advance(int minutes) => UtcNow = UtcNow.AddMinutes(minutes);
    }
}
