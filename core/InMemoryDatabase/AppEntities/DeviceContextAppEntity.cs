using CydaRel.Tracker.Core.Common;

namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>What the agent reports about the machine it runs on.</summary>
    public class DeviceContextAppEntity : BindableBase
    {
        private string _trackerVersion;

        public string TrackerVersion { get => _trackerVersion; set => SetProperty(ref _trackerVersion, value); }
        public bool IsApplicationRunningInSilentMode { get; set; }
    }
}
