namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    /// <summary>Keeps whether the user exited by choice and the one-time restart flag.</summary>
    public interface IApplicationRegistryService
    {
        void SaveUserExitedByChoiceInTheRegistry(bool hasUserExited);
        void SaveAosApplicationRestartedStatus();
        bool IsAosRestartedStatusExistsInTheRegistry();
    }
}
