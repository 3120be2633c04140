namespace CydaRel.Tracker.Core.Common.ConfigManager
{
    public interface IConfigManager
    {
        string ProductModuleName { get; }
        bool IsEnvironmentEnabled { get; }
        string CydaRelDBPathNew { get; }
        string Environment { get; }
    }
}
