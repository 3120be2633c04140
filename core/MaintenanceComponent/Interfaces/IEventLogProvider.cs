namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    public interface IEventLogProvider
    {
        /// <summary>Writes the system's error events to a new temporary file and returns its path, or null.</summary>
        string GenerateEventLogErrorsFile();
    }
}
