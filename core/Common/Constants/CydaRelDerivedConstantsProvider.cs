/*
 * Builds the install folder, the helper exe path and the registry key paths from the configured
 * product module name. Each property reads the name from the config manager whenever it is
 * accessed, so nothing is cached.
 */
using System;
using System.IO;
using CydaRel.Tracker.Core.Common.ConfigManager;

namespace CydaRel.Tracker.Core.Common.Constants
{
    public class CydaRelDerivedConstantsProvider : ICydaRelDerivedConstantsProvider
    {
        /// <summary>
        /// Ends in a backslash so the module name appends directly: module "X" gives
        /// Software\CydaRel\X\UserContext.
        /// </summary>
        private const string RegistryRootPath = @"Software\CydaRel\";

        private readonly IConfigManager _configManager;

        public CydaRelDerivedConstantsProvider(IConfigManager configManager)
        {
            _configManager = configManager;
        }

        /// <summary>The install root of the module under the user's local app data.</summary>
        public string CydaRelProductBaseFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _configManager.ProductModuleName);

        /// <summary>The keep-alive helper is the same program built under the module name "&lt;module&gt;.Aos".</summary>
        public string AosApplicationExeFullPath =>
            Path.Combine(CydaRelProductBaseFolder, _configManager.ProductModuleName + ".Aos.exe");

        public string ApplicationContextRegistryFullPath => RegistryRootPath + _configManager.ProductModuleName + @"\ApplicationContext";

        public string UserContextRegistryFullPath => RegistryRootPath + _configManager.ProductModuleName + @"\UserContext";

        /// <summary>
        /// A fixed value name that does not depend on the module, unlike the paths above.
        /// </summary>
        public string AosIsRestartedFullKey => "IsAosRestartedForOneTime";
    }
}
