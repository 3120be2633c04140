/*
 * Declares the call that loads the hybrid work mode.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    public interface IHybridWorkService
    {
        void LoadHybridWorkMode();
    }
}
