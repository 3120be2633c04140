/*
 * Collects facts about the machine and the running program from the executing assembly, WMI
 * queries on Win32_OperatingSystem, the registry, DNS and the network interfaces.
 * PrintDetailedDeviceInformation chains three helpers that append to one shared StringBuilder,
 * then logs the whole text as one entry. Each helper catches its own exception and appends the
 * message, so one failing source does not stop the rest of the report. The public getters return a
 * fallback such as Unknown, an empty string or null when their source fails.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class DeviceDetailsService : IDeviceDetailsService
    {
        private readonly ILoggingManager _loggingManager;

        public DeviceDetailsService(ILoggingManager loggingManager)
        {
            _loggingManager=loggingManager;
        }

        /// <summary>
        /// The helpers run in a fixed order, so operating system lines come before the processor
        /// name. Exit is logged in finally even when logging the report throws.
        /// </summary>
        public void PrintDetailedDeviceInformation()
        {
            try
            {
                _loggingManager.Enter();
                var stringBuilder = new StringBuilder();
                // Unlike the other two helpers, this one logs the file version as its own entry
                // and adds text to the builder only when it throws.
                GetFileVersion(stringBuilder);
                GetOperatingSystemInfo(stringBuilder);
                GetProcessorInfo(stringBuilder);
                _loggingManager.Info(stringBuilder.ToString());
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex);
            }
            finally
            {
                _loggingManager.Exit();
            }
        }

        private void GetFileVersion(StringBuilder stringBuilder)
        {
            try
            {
                _loggingManager.Enter();
                var exeFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                _loggingManager.Info("Got File Version: " + exeFileVersion);
            }
            catch(Exception ex)
            {
                stringBuilder.AppendLine(ex.Message);
            }
            finally
            {
                _loggingManager.Exit();
            }
        }

        private void GetOperatingSystemInfo(StringBuilder stringBuilder)
        {
            try
            {
                _loggingManager.Enter();
                stringBuilder.AppendLine("Displaying operating system info....\n");
                stringBuilder.AppendLine("Host name : " + Dns.GetHostName());
                stringBuilder.AppendLine("User name : " + Environment.UserName);
                // The query can return more than one object, and each appends its own lines.
                // Properties that come back null are left out rather than printed empty.
                using var mOS = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
                using var managementObjects = mOS.Get();
                foreach (var managementBase in managementObjects)
                {
                    if (managementBase["Caption"] != null)
                        stringBuilder.AppendLine("Operating System Name  :  " + managementBase["Caption"]);
                    if (managementBase["OSArchitecture"] != null)
                        stringBuilder.AppendLine("Operating System Architecture  :  " + managementBase["OSArchitecture"]);
                    if (managementBase["CSDVersion"] != null)
                        stringBuilder.AppendLine("Operating System Service Pack   :  " + managementBase["CSDVersion"]);
                }
            }
            catch(Exception ex)
            {
                stringBuilder.AppendLine(ex.Message);
            }
            finally
            {
                _loggingManager.Exit();
            }
        }

        public string GetTrackerVersion()
        {
            try
            {
                _loggingManager.Enter();
                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                _loggingManager.Info("Got tracker version - "+version);
                return version;
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex, "GetTrackerVersion", "Utilities");
            }
            finally
            {
                _loggingManager.Exit();
            }
            return null;
        }

        public string GetPlatform()
        {
            return "Windows";
        }

        public string GetOsName()
        {
            try
            {
                _loggingManager.Enter();
                using var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
                using var managementObjects = searcher.Get();
                // Only the first Caption is used; an empty result set gives null and therefore
                // Unknown.
                var result = managementObjects
                    .Cast<ManagementObject>()
                    .Select(x => x.GetPropertyValue("Caption"))
                    .FirstOrDefault();
                return result != null ? result.ToString() : "Unknown";
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex, "GetWindowsOSName", "Utilities");
            }
            finally
            {
                _loggingManager.Exit();
            }
            return "Unknown";
        }

        public string GetOsVersion()
        {
            try
            {
                _loggingManager.Enter();
                using var registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                // If the key opens but has no CurrentBuild value, GetValue returns null and
                // ToString throws. The catch logs that, and the method returns Unknown.
                return registryKey != null ? registryKey.GetValue("CurrentBuild").ToString() : "Unknown";
            }
            catch(Exception ex)
            {
                _loggingManager.Error(ex, "GetOsVersion", "Utilities");
            }
            finally
            {
                _loggingManager.Exit();
            }
            return "Unknown";
        }

        public void GetProcessorInfo(StringBuilder stringBuilder)
        {
            try
            {
                _loggingManager.Enter();
                stringBuilder.AppendLine("\n\nDisplaying Processor Name....");
                // Only processor entry 0 is read, so one name is reported even when several
                // entries exist. The key is opened with a read-only subtree check.
                using var registryKey = Registry.LocalMachine
                    .OpenSubKey(@"Hardware\Description\System\CentralProcessor\0", RegistryKeyPermissionCheck.ReadSubTree);
                if ((registryKey != null) && (registryKey.GetValue("ProcessorNameString") != null))
                {
                    stringBuilder.AppendLine(registryKey.GetValue("ProcessorNameString").ToString());
                }
            }
            catch(Exception ex)
            {
                stringBuilder.AppendLine(ex.Message);
            }
            finally
            {
                _loggingManager.Exit();
            }
        }

        public string GetDesktopName()
        {
            return Dns.GetHostName();
        }

        public string GetDesktopUserName()
        {
            // Substitutes an empty string so callers never receive null here.
            return Environment.UserName ?? "";
        }

        public string GetDesktopMacAddress()
        {
            try
            {
                _loggingManager.Enter();
                string macAddresses = string.Empty;

                // Picks the first interface that is up and reports a non-empty address. Because of
                // the break, += only ever adds one address, in the separator-free hex form that
                // PhysicalAddress.ToString gives, such as 00155D012345. No match returns an empty
                // string; an exception returns null.
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up && nic.GetPhysicalAddress().ToString() != "")
                    {
                        macAddresses += nic.GetPhysicalAddress().ToString();
                        break;
                    }
                }
                return macAddresses;
            }
            catch(Exception ex)
            {
                _loggingManager.Error( ex,"GetMyMACAddress","Helper");
            }
            finally
            {
                _loggingManager.Exit();
            }
            return null;
        }
    }
}
