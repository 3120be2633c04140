using Unity;

namespace CydaRel.Tracker.Core
{
    /// <summary>
    /// The one container of the application. The Windows start-up registers everything into it,
    /// and the views, converters and formatters that the container does not build resolve from it.
    /// </summary>
    public static class ApplicationUnityConfig
    {
        public static IUnityContainer UnityContainer { get; } = new UnityContainer();
    }
}
