/*
 * Returns a version string each for Chrome, Firefox and Edge.
 */
namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface IBrowserService
    {
        string GetChromeVersion();
        string GetFirefoxVersion();
        string GetEdgeVersion();
    }
}
