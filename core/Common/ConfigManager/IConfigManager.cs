namespace CydaRel.Tracker.Core.Common.ConfigManager
{
    public interface IConfigManager
    {
        string ProductModuleName { get; }
        bool IsEnvironmentEnabled { get; }
        string CydaRelDBPathNew { get; }
        string Environment { get; }

        /// <summary>The back-end's address; the settings point it at the server stand-in by default.</summary>
        string ServerBaseAddress { get; }
    }
}
