/*
 * Single-method contract: Uninstall takes no arguments and returns nothing.
 */
namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface ICydaRelUninstallService
    {
        void Uninstall();
    }
}
