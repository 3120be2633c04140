/*
 * Collects the machine's details from the device, browser and silent-mode helpers into the shared
 * DeviceContextAppEntity and sends that entity to the server. FillDeviceContext only updates the
 * in-memory entity; ReportDeviceContextAsync refills it first so what goes out is current, and
 * logs any failure instead of passing it on.
 */
using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;

namespace CydaRel.Tracker.Core.MaintenanceComponent
{
    /// <summary>What the agent reports about its machine: version, system, desktop, network card, browsers and silent mode.</summary>
    public class DeviceContextService : IDeviceContextService
    {
        private readonly IInMemoryDb _inMemoryDb;
        private readonly IDeviceDetailsService _deviceDetailsService;
        private readonly IBrowserService _browserService;
        private readonly ISilentModeHelper _silentModeHelper;
        private readonly ITrackerServerClient _trackerServerClient;
        private readonly ILoggingManager _loggingManager;

        public DeviceContextService(IInMemoryDb inMemoryDb,
            IDeviceDetailsService deviceDetailsService,
            IBrowserService browserService,
            ISilentModeHelper silentModeHelper,
            ITrackerServerClient trackerServerClient,
            ILoggingManager loggingManager)
        {
            _inMemoryDb = inMemoryDb;
            _deviceDetailsService = deviceDetailsService;
            _browserService = browserService;
            _silentModeHelper = silentModeHelper;
            _trackerServerClient = trackerServerClient;
            _loggingManager = loggingManager;
        }

        /// <summary>
        /// Fills the entity already held by the in-memory db rather than creating a new one, so
        /// every holder of that instance sees the new values.
        /// </summary>
        public void FillDeviceContext()
        {
            var deviceContext = _inMemoryDb.DeviceContextAppEntity;
            deviceContext.TrackerVersion = _deviceDetailsService.GetTrackerVersion();
            // Passes true for isForTaskScheduler and stores the helper's answer as is.
            deviceContext.IsApplicationRunningInSilentMode = _silentModeHelper.IsTheApplicationRunningInSilentMode(true);
            deviceContext.Platform = _deviceDetailsService.GetPlatform();
            deviceContext.OsName = _deviceDetailsService.GetOsName();
            deviceContext.OsVersion = _deviceDetailsService.GetOsVersion();
            deviceContext.DesktopName = _deviceDetailsService.GetDesktopName();
            deviceContext.DesktopUserName = _deviceDetailsService.GetDesktopUserName();
            deviceContext.MacAddress = _deviceDetailsService.GetDesktopMacAddress();
            deviceContext.ChromeVersion = _browserService.GetChromeVersion();
            deviceContext.FirefoxVersion = _browserService.GetFirefoxVersion();
            deviceContext.EdgeVersion = _browserService.GetEdgeVersion();
        }

        /// <summary>
        /// Any exception, from gathering details or from sending, is logged under this method and
        /// class name and the task completes normally, so callers cannot tell a failed report from
        /// a sent one.
        /// </summary>
        public async Task ReportDeviceContextAsync()
        {
            try
            {
                FillDeviceContext();
                // Sends the same shared instance that was just filled, not a copy made here.
                await _trackerServerClient.SendDeviceContextAsync(_inMemoryDb.DeviceContextAppEntity).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggingManager.Error(exception, nameof(ReportDeviceContextAsync), nameof(DeviceContextService));
            }
        }
    }
}
