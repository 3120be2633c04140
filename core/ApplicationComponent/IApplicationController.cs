using System.Threading.Tasks;

namespace CydaRel.Tracker.Core.ApplicationComponent
{
    public interface IApplicationController
    {
        /// <summary>Loads the saved contexts, starts the lasting services and shows the first screen.</summary>
        Task Initialize();
    }
}
