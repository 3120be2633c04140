namespace CydaRel.Tracker.Core.MaintenanceComponent.Interfaces
{
    /// <summary>Keeps IInMemoryDb.IsScreenLocked in step with the user's session.</summary>
    public interface IScreenLockHandler
    {
        void initialize();
    }
}
