// Stand-in for the Squirrel updater (not served as a package here), written from the callers in
// src/MaintenanceComponent/AutoUpdateService.cs only. It replaces only the members that caller uses.
using System;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;

        /// <param name="urlOrPath">The release feed: a folder or an http:// address.</param>
        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        /// <summary>Installs the newest release of the feed; null when none is newer than this one.</summary>
        public Task<ReleaseEntry> UpdateApp()
        {
            throw new NotImplementedException("issue 8");
        }

        /// <summary>Starts the installed version and ends this one.</summary>
        public static void RestartApp()
        {
            throw new NotImplementedException("issue 8");
        }

        public void Dispose()
        {
        }
    }
}
