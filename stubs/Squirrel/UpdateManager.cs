// Stand-in for the Squirrel updater (not served as a package here), written from the callers in
// src/MaintenanceComponent/AutoUpdateService.cs only. A feed is a folder or an http:// address
// holding releases.json: [{ "version": "1.2.0", "packageFile": "app-1.2.0.zip" }], with the zip
// packages beside it. Versions install beside the running one, under its parent folder, as
// app-<version>.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private static string _installedExePath;
        private readonly string _urlOrPath;
        private readonly HttpClient _httpClient = new HttpClient();

        /// <param name="urlOrPath">The release feed: a folder or an http:// address.</param>
        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        /// <summary>The version of the running application.</summary>
        public static Version CurrentVersion => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

        /// <summary>Where versions are installed: the parent of the running application's folder.</summary>
        public static string InstallRoot => Directory.GetParent(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).FullName;

        /// <summary>Installs the newest release of the feed; null when none is newer than this one.</summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            if (string.IsNullOrWhiteSpace(_urlOrPath))
            {
                return null;
            }

            var releases = JsonConvert.DeserializeObject<List<ReleaseEntry>>(await ReadTextAsync("releases.json").ConfigureAwait(false)) ?? new List<ReleaseEntry>();
            var newest = releases.Where(r => Version.Parse(r.Version) > CurrentVersion).OrderByDescending(r => Version.Parse(r.Version)).FirstOrDefault();
            if (newest == null)
            {
                return null;
            }

            var installFolder = Path.Combine(InstallRoot, "app-" + newest.Version);
            var packagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllBytes(packagePath, await ReadBytesAsync(newest.PackageFile).ConfigureAwait(false));
            if (Directory.Exists(installFolder))
            {
                Directory.Delete(installFolder, true);
            }

            ZipFile.ExtractToDirectory(packagePath, installFolder);
            File.Delete(packagePath);
            _installedExePath = Path.Combine(installFolder, Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty));
            return newest;
        }

        /// <summary>Starts the installed version and ends this one.</summary>
        public static void RestartApp()
        {
            if (_installedExePath != null && File.Exists(_installedExePath))
            {
                Process.Start(_installedExePath);
            }

            Environment.Exit(0);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private Task<string> ReadTextAsync(string fileName)
        {
            return IsHttp() ? _httpClient.GetStringAsync(FeedAddress(fileName)) : Task.FromResult(File.ReadAllText(Path.Combine(_urlOrPath, fileName)));
        }

        private Task<byte[]> ReadBytesAsync(string fileName)
        {
            return IsHttp() ? _httpClient.GetByteArrayAsync(FeedAddress(fileName)) : Task.FromResult(File.ReadAllBytes(Path.Combine(_urlOrPath, fileName)));
        }

        private bool IsHttp()
        {
            return _urlOrPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || _urlOrPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private string FeedAddress(string fileName)
        {
            return _urlOrPath.TrimEnd('/') + "/" + fileName;
        }
    }
}
