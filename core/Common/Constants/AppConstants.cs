using System;

namespace CydaRel.Tracker.Core.Common.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Part of the module and exe name of the silent build. Callers lower-case only the other
        /// side of the match, so this stays lower case.
        /// </summary>
        public const string SilentInstallerFileName = "svcvtt";

        /// <summary>The break reminder's choices, in minutes of continuous work; 0 is off.</summary>
        public static readonly int[] BreakReminderIntervalsInMin = { 0, 30, 60, 90, 120 };

        public static class TimerConstants
        {
            /// <summary>Pause between two automatic update checks.</summary>
            public static readonly TimeSpan VersionUpdateTimerSeconds = TimeSpan.FromSeconds(3600);
        }
    }
}
