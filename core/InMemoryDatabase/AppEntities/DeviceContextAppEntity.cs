/*
 * Holds the machine details the agent gathers and sends to the server. Only TrackerVersion is
 * backed by a field and set through SetProperty; every other property is a plain auto-property
 * that bypasses the BindableBase change handling.
 */
using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>What the agent reports about the machine it runs on.</summary>
    public class DeviceContextAppEntity : BindableBase
    {
        private string _trackerVersion;

        public string TrackerVersion { get => _trackerVersion; set => SetProperty(ref _trackerVersion, value); }
        public bool IsApplicationRunningInSilentMode { get; set; }
        public string Platform { get; set; }
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public string DesktopName { get; set; }
        public string DesktopUserName { get; set; }
        public string MacAddress { get; set; }
        public string ChromeVersion { get; set; }
        public string FirefoxVersion { get; set; }
        public string EdgeVersion { get; set; }
    }
}
