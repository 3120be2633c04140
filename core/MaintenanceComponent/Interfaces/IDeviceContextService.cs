using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface IDeviceContextService
    {
        /// <summary>Fills IInMemoryDb.DeviceContextAppEntity from the machine.</summary>
        void FillDeviceContext();

        /// <summary>Fills the device context and sends it to the server.</summary>
        Task ReportDeviceContextAsync();
    }
}
