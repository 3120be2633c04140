/*
 * Records two application-context flags and reads one of them back: whether the user exited by
 * choice, and whether a restart has happened once. Each public method branches on
 * IsEnvironmentEnabled. When it is false, values go directly into a registry key, which is tried
 * first under HKEY_USERS through LocalRegistryEditorPathHelper and then under HKEY_CURRENT_USER if
 * that step throws. When it is true, the whole context is read from an AppContext.json file under
 * local app data, one property is changed, and the entity is serialized back. All work runs inside
 * Utilities.TryCatch or TryCatchFunc, and the Func calls are given false or a default entity as
 * their fallback argument.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using CydaRel.Tracker.Windows.Common;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class ApplicationRegistryService : IApplicationRegistryService
    {
        /// <summary>
        /// Supplies ApplicationContextRegistryFullPath, the key path used by the registry branch,
        /// and AosIsRestartedFullKey, the value name for the restart flag.
        /// </summary>
        private readonly ICydaRelDerivedConstantsProvider _cydaRelDerivedConstantsProvider;
        private readonly IIoWrapper _ioWrapper;
        /// <summary>
        /// IsEnvironmentEnabled chooses registry storage (false) or the JSON file (true), and
        /// CydaRelDBPathNew and ProductModuleName build the file's folder.
        /// </summary>
        private readonly IConfigManager _configManager;
        /// <summary>
        /// Used only to expand %localappdata% when locating AppContext.json.
        /// </summary>
        private readonly INativeEnvironmentWrapper _nativeEnvironmentWrapper;
        private readonly ILoggingManager _loggingManager;

        public ApplicationRegistryService(
            ICydaRelDerivedConstantsProvider cydaRelDerivedConstantsProvider,
            IIoWrapper ioWrapper,
            IConfigManager configManager,
            ILoggingManager loggingManager,
            INativeEnvironmentWrapper nativeEnvironmentWrapper)
        {
            _cydaRelDerivedConstantsProvider = cydaRelDerivedConstantsProvider;
            _ioWrapper = ioWrapper;
            _configManager = configManager;
            _nativeEnvironmentWrapper = nativeEnvironmentWrapper;
            _loggingManager = loggingManager;
        }

        public void SaveUserExitedByChoiceInTheRegistry(bool hasUserExited)
        {
            _loggingManager.Enter(nameof(ApplicationRegistryService) + " " + nameof(SaveUserExitedByChoiceInTheRegistry));

            // In the registry branch the exit flag is a value named IsExited, while the file
            // branch stores it as the entity's IsExited property.
            if (!_configManager.IsEnvironmentEnabled)
            {
                Utilities.TryCatch("Saving Application context to registry key", () =>
                {
                    RegistryKey applicationContextSubKey;
                    try
                    {
                        // Resolves the context path under HKEY_USERS for the local user. If
                        // resolving or opening throws, the catch uses the same relative path under
                        // HKEY_CURRENT_USER. CreateSubKey opens the key writable and creates it if
                        // absent.
                        var localRegistryPath = LocalRegistryEditorPathHelper.GetLocalRegistryPath(_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath, _loggingManager);
                        applicationContextSubKey = Registry.Users.CreateSubKey(localRegistryPath, true);
                        _loggingManager.Info($"AppConfig registry Path for {nameof(SaveUserExitedByChoiceInTheRegistry)} => " + applicationContextSubKey?.Name);
                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error($"Unable to get local user SID. So AppRegistry Current users path at {nameof(SaveUserExitedByChoiceInTheRegistry)}", ex);
                        applicationContextSubKey = Registry.CurrentUser.CreateSubKey(_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath);
                    }

                    // CreateSubKey may return null, in which case nothing is written. SetValue
                    // with a bool stores its string form, e.g. "True", which is the form
                    // IsAosRestartedStatusExistsInTheRegistry casts back to string.
                    if (applicationContextSubKey != null)
                    {
                        applicationContextSubKey.SetValue("IsExited", hasUserExited);
                        applicationContextSubKey.Close();
                    }
                });
            }
            else
            {
                Utilities.TryCatch("Saving Application context to registry key", () =>
                {
                    // Loading the existing entity first keeps the other flags already in the file.
                    // The ??= replaces a null result from GetAppContextFromRegistry so the write
                    // still happens.
                    var applicationContext = GetAppContextFromRegistry();
                    applicationContext ??= new ApplicationContextAppEntity();
                    applicationContext.IsExited = hasUserExited;
                    SaveAppContextToRegistry(applicationContext);
                });
            }

            _loggingManager.Exit(nameof(ApplicationRegistryService) + " " + nameof(SaveUserExitedByChoiceInTheRegistry));
        }

        public void SaveAosApplicationRestartedStatus()
        {
            _loggingManager.Enter(nameof(ApplicationRegistryService) + " " + nameof(SaveAosApplicationRestartedStatus));

            if (!_configManager.IsEnvironmentEnabled)
            {
                Utilities.TryCatch("Saving Aos app restarting status to registry key", () =>
                {
                    RegistryKey applicationContextSubKey;

                    try
                    {
                        var localRegistryPath = LocalRegistryEditorPathHelper.GetLocalRegistryPath(_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath, _loggingManager);
                        applicationContextSubKey = Registry.Users.CreateSubKey(localRegistryPath, true);
                        _loggingManager.Info($"AppConfig registry Path for {nameof(SaveAosApplicationRestartedStatus)} => " + applicationContextSubKey?.Name);
                    }
                    catch (Exception ex)
                    {
                        _loggingManager.Error($"Unable to get local user SID. So AppRegistry Current users path at {nameof(SaveAosApplicationRestartedStatus)}", ex);
                        applicationContextSubKey = Registry.CurrentUser.CreateSubKey(_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath);
                    }

                    if (applicationContextSubKey != null)
                    {
                        // The restart flag is only ever set to true in this class; no method here
                        // clears it in either branch.
                        applicationContextSubKey.SetValue(_cydaRelDerivedConstantsProvider.AosIsRestartedFullKey, true);
                        applicationContextSubKey.Close();
                    }
                });
            }
            else
            {
                Utilities.TryCatch("Saving Application context to registry key", () =>
                {
                    var applicationContext = GetAppContextFromRegistry();
                    applicationContext ??= new ApplicationContextAppEntity();
                    applicationContext.IsAosRestartedForOneTime = true;
                    SaveAppContextToRegistry(applicationContext);
                });
            }

            _loggingManager.Exit(nameof(ApplicationRegistryService) + " " + nameof(SaveAosApplicationRestartedStatus));
        }

        public bool IsAosRestartedStatusExistsInTheRegistry()
        {
            _loggingManager.Enter(nameof(ApplicationRegistryService) + " " + nameof(IsAosRestartedStatusExistsInTheRegistry));

            // In both branches Exit is logged before the wrapped lambda runs, because the method
            // returns the wrapped call's result directly.
            if (!_configManager.IsEnvironmentEnabled)
            {
                _loggingManager.Exit(nameof(ApplicationRegistryService) + " " + nameof(IsAosRestartedStatusExistsInTheRegistry));

                return Utilities.TryCatchFunc(
                    $"Getting Device Context from Registry key from device registry path {_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath}", () =>
                    {
                        RegistryKey applicationContextSubKey;
                        string localRegistryPath;
                        try
                        {
                            localRegistryPath = LocalRegistryEditorPathHelper.GetLocalRegistryPath(_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath, _loggingManager);
                            // The key is opened with the same open-or-create call the writers use,
                            // so a read can create an empty key if none exists.
                            applicationContextSubKey = Registry.Users.CreateSubKey(localRegistryPath, true);
                            _loggingManager.Info($"AppConfig registry Path for {nameof(IsAosRestartedStatusExistsInTheRegistry)} => " + applicationContextSubKey?.Name);
                        }
                        catch (Exception ex)
                        {
                            _loggingManager.Error($"Unable to get local user SID. So AppRegistry Current users path at {nameof(IsAosRestartedStatusExistsInTheRegistry)}", ex);
                            applicationContextSubKey = Registry.CurrentUser.CreateSubKey(_cydaRelDerivedConstantsProvider.ApplicationContextRegistryFullPath);
                        }

                        bool hasAosRestarted;

                        if (applicationContextSubKey != null)
                        {
                            try
                            {
                                // The cast expects the string written by
                                // SaveAosApplicationRestartedStatus, so "True" converts to true. A
                                // missing value gives null, which Convert.ToBoolean turns into
                                // false. A non-string value or unparsable text throws and ends as
                                // false through the catch.
                                var aosRestartedStatus = (string)applicationContextSubKey.GetValue(_cydaRelDerivedConstantsProvider.AosIsRestartedFullKey);
                                applicationContextSubKey.Close();
                                hasAosRestarted = Convert.ToBoolean(aosRestartedStatus);
                            }
                            catch (Exception)
                            {
                                hasAosRestarted = false;
                            }
                        }
                        else
                        {
                            // A null key means there is nothing to read, so the answer is false.
                            return false;
                        }

                        return hasAosRestarted;
                    }, false);
            }

            _loggingManager.Exit(nameof(ApplicationRegistryService) + " " + nameof(IsAosRestartedStatusExistsInTheRegistry));

            // File branch: the flag is read from the deserialized entity, and a null entity yields
            // false.
            return Utilities.TryCatchFunc(
                $"Getting app Context from Registry key from device filedb path", () =>
                {
                    var applicationContext = GetAppContextFromRegistry();

                    if (applicationContext != null)
                    {
                        return applicationContext.IsAosRestartedForOneTime;
                    }

                    return false;
                }, false);
        }

        /// <summary>
        /// Builds %localappdata% + CydaRelDBPathNew + ProductModuleName and creates that folder.
        /// The result is plain concatenation, so CydaRelDBPathNew must carry its own leading
        /// separator.
        /// </summary>
        private string GetAppContextJsonPath()
        {
            _loggingManager.Enter(nameof(ApplicationRegistryService) + " " + nameof(GetAppContextJsonPath));

            var localAppDataDevicePath = _nativeEnvironmentWrapper.GetEnvironmentValue("%localappdata%");
            localAppDataDevicePath += _configManager.CydaRelDBPathNew;
            var localAppDataDevicePathAppPath = _ioWrapper.PathCombine(localAppDataDevicePath, _configManager.ProductModuleName);
            // This runs on every read and write, so the module folder exists before ReadAllText or
            // FileWriteAllText touches the file.
            _ioWrapper.CreateDirectoryRecursively(localAppDataDevicePathAppPath);

            _loggingManager.Exit(nameof(ApplicationRegistryService) + " " + nameof(GetAppContextJsonPath));

            return _ioWrapper.PathCombine(localAppDataDevicePathAppPath, "AppContext.json");
        }

        /// <summary>
        /// Loads the context from AppContext.json. A blank or whitespace-only file yields a new
        /// entity with default values, and null is passed to TryCatchFunc as the default, so
        /// callers must handle a null result.
        /// </summary>
        private ApplicationContextAppEntity GetAppContextFromRegistry()
        {
            return Utilities.TryCatchFunc(
                $"Getting application context from filedb path",
                () =>
                {
                    var appContextJsonPath = GetAppContextJsonPath();
                    var applicationContextString = _ioWrapper.ReadAllText(appContextJsonPath);
                    if (!string.IsNullOrWhiteSpace(applicationContextString))
                    {
                        return JsonConvert.DeserializeObject<ApplicationContextAppEntity>(applicationContextString);
                    }

                    return new ApplicationContextAppEntity();
                }, default(ApplicationContextAppEntity));
        }

        /// <summary>
        /// Serializes the whole entity and overwrites AppContext.json with it. Callers pass a
        /// non-null entity, because they apply ??= before calling.
        /// </summary>
        private void SaveAppContextToRegistry(ApplicationContextAppEntity applicationContextAppEntity)
        {
            _loggingManager.Enter(nameof(ApplicationRegistryService) + " " + nameof(SaveAppContextToRegistry));

            Utilities.TryCatch(
                "Saving App context to filedb registry key", () =>
                {
                    var applicationContextString = JsonConvert.SerializeObject(applicationContextAppEntity);
                    if (!string.IsNullOrWhiteSpace(applicationContextString))
                    {
                        _ioWrapper.FileWriteAllText(applicationContextString, GetAppContextJsonPath());
                        // IsDirty is cleared only after the write call returns, marking the
                        // in-memory entity as saved.
                        applicationContextAppEntity.IsDirty = false;
                    }
                });

            _loggingManager.Exit(nameof(ApplicationRegistryService) + " " + nameof(SaveAppContextToRegistry));
        }
    }
}
