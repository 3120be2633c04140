namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>Application flags kept between runs: the exit choice and the one-time restart.</summary>
    public class ApplicationContextAppEntity
    {
        public bool IsExited { get; set; }
        public bool IsAosRestartedForOneTime { get; set; }
        public bool IsDirty { get; set; }
    }
}
