namespace CydaRel.Tracker.Core.ApplicationComponent
{
    /// <summary>Ends the application; the Windows side does it on its UI thread.</summary>
    public interface IApplicationShutdownService
    {
        void ShutDown();
    }
}
