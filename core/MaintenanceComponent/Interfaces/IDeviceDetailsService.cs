/*
 * Supplies the machine and agent strings DeviceContextService copies into the device context, plus
 * PrintDetailedDeviceInformation, which returns nothing.
 */
namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface IDeviceDetailsService
    {
        void PrintDetailedDeviceInformation();
        string GetTrackerVersion();
        string GetPlatform();
        string GetOsName();
        string GetOsVersion();
        string GetDesktopName();
        string GetDesktopUserName();
        string GetDesktopMacAddress();
    }
}
