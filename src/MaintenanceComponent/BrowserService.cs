/*
 * Reports the installed Chrome, Firefox and Edge versions as strings, read from Windows registry
 * entries and, for Chrome and Firefox, from the version resource of the executable those entries
 * point to. Each method brackets its work with the logger's Enter and Exit calls. Each one catches
 * any exception, logs it and falls back to the literal "Not found". Edge instead takes its version
 * from the name of an app package key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class BrowserService : IBrowserService
    {
        private readonly ILoggingManager _loggingManager;

        public BrowserService(ILoggingManager loggingManager)
        {
            _loggingManager=loggingManager;
        }

        /// <summary>
        /// Tries two registry sources in turn. The first is the per-user App Paths default value,
        /// whose file's FileVersion is returned. The second is the ChromeHTML open command, whose
        /// executable's ProductVersion is returned. Passing null as the default makes a missing key
        /// or value come back as null, so it falls through to the next source.
        /// </summary>
        public string GetChromeVersion()
        {
            try
            {
                _loggingManager.Enter();
                var registryVersion = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", "", null);
                if (registryVersion != null)
                {
                    var version = FileVersionInfo.GetVersionInfo(registryVersion.ToString()).FileVersion;
                    _loggingManager.Info("Got chrome version - "+version);
                    _loggingManager.Exit();
                    return version;
                }

                var chromePath = Registry.GetValue(@"HKEY_CLASSES_ROOT\ChromeHTML\shell\open\command", null, null) as string;
                if (chromePath != null)
                {
                    // The command quotes the executable, so splitting on quotes puts the path at
                    // index 1. For "C:\x\chrome.exe" -- %1 the parts are an empty string,
                    // C:\x\chrome.exe and " -- %1". An unquoted command yields one part and is
                    // treated as not found.
                    var pathParts = chromePath.Split(new[] { '"' });
                    chromePath=pathParts.Length >= 2 ? pathParts[1] : null;
                    if (chromePath != null && File.Exists(chromePath))
                    {
                        var version=FileVersionInfo.GetVersionInfo(chromePath).ProductVersion;
                        _loggingManager.Info("Got chrome version - "+version);
                        _loggingManager.Exit();
                        return version;
                    }
                }
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex, "GetChromeVersion", "Utilities");
            }
            _loggingManager.Info("chrome version - Not found");
            _loggingManager.Exit();
            return "Not found";
        }

        public string GetFirefoxVersion()
        {
            try
            {
                _loggingManager.Enter();
                // Only the machine-wide App Paths entry is checked, with no second source, so an
                // absent entry goes straight to Not found.
                var registryVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe", "", null);
                if (registryVersion != null)
                {
                    var version = FileVersionInfo.GetVersionInfo(registryVersion.ToString()).FileVersion;
                    _loggingManager.Info("Got firefox version - "+version);
                    _loggingManager.Exit();
                    return version;
                }
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex, "GetFirefoxVersion", "Utilities");
            }
            _loggingManager.Info("firefox version - Not found");
            _loggingManager.Exit();
            return "Not found";
        }

        public string GetEdgeVersion()
        {
            try
            {
                _loggingManager.Enter();
                var version = string.Empty;
                // A missing package key or no matching subkey leaves version empty, and that empty
                // string is returned, not Not found.
                using var packageKey = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Packages");
                if (packageKey != null)
                {
                    foreach (var subkeyName in packageKey.GetSubKeyNames())
                    {
                        if (subkeyName.StartsWith("Microsoft.MicrosoftEdge"))
                        {
                            var match = Regex.Match(subkeyName, @"(Microsoft.MicrosoftEdge_)(?<version>\d+\.\d+\.\d+\.\d+)(_neutral__8wekyb3d8bbwe)");
                            if (match.Success)
                            {
                                version = match.Groups["version"].Value;
                            }
                        }
                    }
                }
                _loggingManager.Info("Got edge version - "+version);
                _loggingManager.Exit();
                return version;
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex, "GetEdgeVersion", "Utilities");
            }
            _loggingManager.Info("edge version - Not found");
            _loggingManager.Exit();
            return "Not found";
        }
    }
}
