using System;
using System.Security.Principal;
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Windows.Common
{
    public static class LocalRegistryEditorPathHelper
    {
        /// <summary>
        /// The path of the user's own hive under HKEY_USERS: the user's SID, then the relative
        /// path. Throws when the SID cannot be had; callers then fall back to HKEY_CURRENT_USER.
        /// </summary>
        public static string GetLocalRegistryPath(string registryPath, ILoggingManager loggingManager)
        {
            var userSid = WindowsIdentity.GetCurrent().User?.Value;
            if (string.IsNullOrWhiteSpace(userSid))
            {
                throw new InvalidOperationException("The current user's SID is not available.");
            }

            loggingManager.Info($"Local registry path under the user's SID {userSid}");
            return userSid + @"\" + registryPath;
        }
    }
}
