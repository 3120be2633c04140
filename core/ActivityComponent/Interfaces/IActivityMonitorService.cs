namespace CydaRel.Tracker.Core.ActivityComponent.Interfaces
{
    /// <summary>Watches the user's input and work while tracking: idle warnings and prompts, the break reminder, the inactivity power action.</summary>
    public interface IActivityMonitorService
    {
        void Initialize();
    }
}
