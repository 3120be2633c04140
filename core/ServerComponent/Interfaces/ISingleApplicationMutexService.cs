namespace CydaRel.Tracker.Core.ServerComponent.Interfaces
{
    public interface ISingleApplicationMutexService
    {
        /// <summary>Keeps one running copy: a second start hands over to the first and ends.</summary>
        void Initialize();

        void EnsureAosIsRunning();
    }
}
