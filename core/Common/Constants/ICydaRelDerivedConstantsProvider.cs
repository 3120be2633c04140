namespace CydaRel.Tracker.Core.Common.Constants
{
    /// <summary>
    /// Paths and names derived from the configured product module. Registry paths are relative
    /// (no hive); AosIsRestartedFullKey is a value name under the application context key.
    /// </summary>
    public interface ICydaRelDerivedConstantsProvider
    {
        string CydaRelProductBaseFolder { get; }
        string AosApplicationExeFullPath { get; }
        string ApplicationContextRegistryFullPath { get; }
        string UserContextRegistryFullPath { get; }
        string AosIsRestartedFullKey { get; }
    }
}
