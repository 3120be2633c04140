/*
 * Reads each App.config appSettings value afresh on every access, with nothing cached; a missing
 * key yields null.
 */
using System.Configuration;
using CydaRel.Tracker.Core.Common.ConfigManager;

namespace CydaRel.Tracker.Windows.ConfigComponent
{
    /// <summary>The settings of App.config.</summary>
    public class WindowsConfigManager : IConfigManager
    {
        public string ProductModuleName => ConfigurationManager.AppSettings["ProductModuleName"];

        /// <summary>
        /// A missing or unparsable value counts as false; only text that bool.TryParse reads as
        /// true, such as "True", turns it on.
        /// </summary>
        public bool IsEnvironmentEnabled => bool.TryParse(ConfigurationManager.AppSettings["IsEnvironmentEnabled"], out var isEnabled) && isEnabled;

        public string CydaRelDBPathNew => ConfigurationManager.AppSettings["CydaRelDBPathNew"];

        public string Environment => ConfigurationManager.AppSettings["Environment"];

        public string ServerBaseAddress => ConfigurationManager.AppSettings["ServerBaseAddress"];
    }
}
