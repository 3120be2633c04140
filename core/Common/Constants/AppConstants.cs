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

        public static class TimerConstants
        {
            /// <summary>Pause between two automatic update checks.</summary>
            public static readonly TimeSpan VersionUpdateTimerSeconds = TimeSpan.FromSeconds(3600);
        }
    }
}
