/*
 * Saves a user context entity and restores it, with the config manager's IsEnvironmentEnabled flag
 * choosing where it is kept. When the flag is off, each property is written to and read from a
 * named value under a per-user registry key. When it is on, the whole entity is serialized as JSON
 * to a file under the local application data folder. Saving can write one named property or all of
 * them, and clears the entity's dirty flag once the writes succeed. Reading rebuilds a typed
 * entity, fills defaults for missing values, and can force auto-start on based on the server
 * tracker configuration held in the in-memory database.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;
using CydaRel.Tracker.Core.Resources.Constants;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;
using CydaRel.Tracker.Windows.Common;
using Unity;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class UserContextRegistryService : IUserContextRegistryService
    {
        /// <summary>
        /// Supplies UserContextRegistryFullPath, which is used under HKEY_USERS after
        /// LocalRegistryEditorPathHelper has built the path, and used unchanged under
        /// HKEY_CURRENT_USER as the fallback.
        /// </summary>
        private readonly ICydaRelDerivedConstantsProvider _cydaRelDerivedConstantsProvider;
        /// <summary>
        /// Used only by the registry branch of the read, to resolve the IInMemoryDb whose tracker
        /// configuration decides the auto-start value.
        /// </summary>
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// Reads and writes the JSON file, combines its path parts and creates its folder.
        /// </summary>
        private readonly IIoWrapper _ioWrapper;
        /// <summary>
        /// IsEnvironmentEnabled picks the store for both methods, and CydaRelDBPathNew and
        /// ProductModuleName make up the JSON folder.
        /// </summary>
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        /// <summary>
        /// Read only by the JSON branch of the read; the registry branch resolves its own instance
        /// from the container.
        /// </summary>
        private readonly IInMemoryDb _inMemoryDb;
        /// <summary>
        /// Expands %localappdata%, which is the root of the JSON file path.
        /// </summary>
        private readonly INativeEnvironmentWrapper _nativeEnvironmentWrapper;
        public UserContextRegistryService(ICydaRelDerivedConstantsProvider cydaRelDerivedConstantsProvider,
            IUnityContainer unityContainer,
            IIoWrapper ioWrapper,
            IConfigManager configManager,
            ILoggingManager loggingManager,
            IInMemoryDb inMemoryDb,
            INativeEnvironmentWrapper nativeEnvironmentWrapper)
        {
            _cydaRelDerivedConstantsProvider = cydaRelDerivedConstantsProvider;
            _unityContainer = unityContainer;
            _ioWrapper = ioWrapper;
            _configManager = configManager;
            _loggingManager = loggingManager;
            _inMemoryDb = inMemoryDb;
            _nativeEnvironmentWrapper = nativeEnvironmentWrapper;
        }
        /// <summary>
        /// Writes the entity. A null or whitespace nameOfPropertyToUpdate writes every supported
        /// value. Any other name writes only the block whose string equals it exactly and
        /// case-sensitively, so "UserId" writes just UserId. In JSON mode the name is ignored and
        /// the whole entity is rewritten. Each branch runs its work inside Utilities.TryCatch, with
        /// a description of the step.
        /// </summary>
        public void SaveUserContextToRegistry(UserContextAppEntity userContextAppEntity, string nameOfPropertyToUpdate)
        {
            _loggingManager.Enter("UserContextRegistryService SaveUserContextToRegistry");
            if (!_configManager.IsEnvironmentEnabled)
            {
                Utilities.TryCatch("Saving User context to registry key", () =>
                {
                    RegistryKey userContextRegistryStorageKey = null;
                    try
                    {
                        // CreateSubKey makes any missing key levels and opens the key writable, so
                        // the first save also creates the key that the read method later opens.
                        var path = LocalRegistryEditorPathHelper.GetLocalRegistryPath(_cydaRelDerivedConstantsProvider.UserContextRegistryFullPath, _loggingManager);
                        userContextRegistryStorageKey = Registry.Users.CreateSubKey(path, true);
                        _loggingManager.Info("Device context registry Path for GetDeviceContextFromRegistryKey => " + userContextRegistryStorageKey?.Name);
                    }
                    catch (Exception ex)
                    {
                        // If building the path or creating the key throws, the same full path is
                        // used under HKEY_CURRENT_USER instead, so the write still goes to the
                        // running user's hive.
                        _loggingManager.Error("Unable to get local user SID. So SaveUserContextToRegistry Current users path at SaveUserContextToRegistry", ex);
                        userContextRegistryStorageKey = Registry.CurrentUser.CreateSubKey(_cydaRelDerivedConstantsProvider.UserContextRegistryFullPath);
                    }
                    // A null key skips every write and leaves IsDirty unchanged.
                    if (userContextRegistryStorageKey != null)
                    {
                        // Every block below uses the same test: a blank name selects all of them,
                        // otherwise only the one matching the name.
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "UserId")
                        {
                            userContextRegistryStorageKey.SetValue("UserId", Utilities.EnsureNotNull(userContextAppEntity.UserId));
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.UserId}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "FirstName")
                        {
                            userContextRegistryStorageKey.SetValue("FirstName", Utilities.EnsureNotNull(userContextAppEntity.FirstName));

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.FirstName}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "BearerToken")
                        {
                            userContextRegistryStorageKey.SetValue("BearerToken", Utilities.EnsureNotNull(userContextAppEntity.BearerToken));

                            // The token is written as it is, and the log records only whether it
                            // was set, never its value.
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => BearerToken(set={!string.IsNullOrWhiteSpace(userContextAppEntity.BearerToken)})");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "CompanyId")
                        {
                            userContextRegistryStorageKey.SetValue("CompanyId", Utilities.EnsureNotNull(userContextAppEntity.CompanyId));

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.CompanyId}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "UserOffsetMinutes")
                        {
                            // The read casts this value with (int), which succeeds only when it is
                            // stored as a 32-bit integer (REG_DWORD); any other kind makes the
                            // read throw.
                            userContextRegistryStorageKey.SetValue("UserOffsetMinutes", userContextAppEntity.UserOffsetMinutes);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.UserOffsetMinutes}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "IsAutoStartTracker")
                        {
                            // A missing choice counts as on, so null is stored as true. SetValue
                            // stores a bool as its text, "True" or "False", and the read compares
                            // that text with "True".
                            userContextRegistryStorageKey.SetValue("IsAutoStartTracker", !userContextAppEntity.IsAutoStartTracker.HasValue || userContextAppEntity.IsAutoStartTracker.Value);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.IsAutoStartTracker}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "EmailId")
                        {
                            // A blank email skips the write, so an earlier stored email is kept
                            // rather than cleared.
                            if (!string.IsNullOrWhiteSpace(userContextAppEntity.EmailId))
                            {
                                userContextRegistryStorageKey.SetValue("EmailId", userContextAppEntity.EmailId ?? string.Empty);

                                _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.EmailId}");
                            }
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "UserPassword")
                        {
                            // A blank password likewise keeps any earlier stored ciphertext. The
                            // read unprotects with the same null entropy and CurrentUser scope,
                            // and changing either on one side only makes stored passwords
                            // unreadable.
                            if (!string.IsNullOrWhiteSpace(userContextAppEntity.UserPassword))
                            {
                                // Kept encrypted for this Windows user (DPAPI), never as plain text.
                                userContextRegistryStorageKey.SetValue("UserPassword", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(userContextAppEntity.UserPassword), null, DataProtectionScope.CurrentUser)));
                            }
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "UserPreferredTracking")
                        {
                            // The read casts this with (int) and uses NonProductive when the value
                            // is missing.
                            userContextRegistryStorageKey.SetValue("UserPreferredTracking", userContextAppEntity.UserPreferredTracking);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.UserPreferredTracking}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "IsUserLoggedOut")
                        {
                            // Stored as the text "True" or "False"; the read treats only "True" as
                            // logged out.
                            userContextRegistryStorageKey.SetValue("IsUserLoggedOut", userContextAppEntity.IsUserLoggedOut);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.IsUserLoggedOut}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "BreakReminderSelectedIndex")
                        {
                            // Null is stored as 0, the same default the read uses when the value
                            // is missing.
                            userContextRegistryStorageKey.SetValue("BreakReminderSelectedIndex", userContextAppEntity.BreakReminderSelectedIndex ?? 0);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.BreakReminderSelectedIndex}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "SiteUrl")
                        {
                            // Null strings are stored as empty strings, because
                            // RegistryKey.SetValue throws on a null value; the path values below
                            // follow the same rule.
                            userContextRegistryStorageKey.SetValue("SiteUrl", userContextAppEntity.SiteUrl ?? string.Empty);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.SiteUrl}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "TrackerBasePath")
                        {
                            userContextRegistryStorageKey.SetValue("TrackerBasePath", userContextAppEntity.TrackerBasePath ?? string.Empty);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.TrackerBasePath}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "BackendBasePath")
                        {
                            userContextRegistryStorageKey.SetValue("BackendBasePath", userContextAppEntity.BackendBasePath ?? string.Empty);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.BackendBasePath}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "SignalRBasePath")
                        {
                            userContextRegistryStorageKey.SetValue("SignalRBasePath", userContextAppEntity.SignalRBasePath ?? string.Empty);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.SignalRBasePath}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "IdleTimeAlertInMin")
                        {
                            // Null is stored as 0, and the read's (int?) cast accepts the
                            // resulting DWORD. Unlike its neighbours, this block writes no log
                            // line.
                            userContextRegistryStorageKey.SetValue("IdleTimeAlertInMin", userContextAppEntity.IdleTimeAlertInMin ?? 0);
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "WindowsSilentAutoUpdatePath")
                        {
                            userContextRegistryStorageKey.SetValue("WindowsSilentAutoUpdatePath", userContextAppEntity.WindowsSilentAutoUpdatePath ?? string.Empty);
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.WindowsSilentAutoUpdatePath}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "WindowsInteractiveAutoUpdatePath")
                        {
                            userContextRegistryStorageKey.SetValue("WindowsInteractiveAutoUpdatePath", userContextAppEntity.WindowsInteractiveAutoUpdatePath ?? string.Empty);
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.WindowsInteractiveAutoUpdatePath}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "HybridWorkBasePathUrl")
                        {
                            userContextRegistryStorageKey.SetValue("HybridWorkBasePathUrl", userContextAppEntity.HybridWorkBasePathUrl ?? string.Empty);
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.HybridWorkBasePathUrl}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "EmployeeCode")
                        {
                            userContextRegistryStorageKey.SetValue("EmployeeCode", userContextAppEntity.EmployeeCode ?? string.Empty);

                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.EmployeeCode}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "EttBasePath")
                        {
                            userContextRegistryStorageKey.SetValue("EttBasePath", userContextAppEntity.EttBasePath ?? string.Empty);
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.EttBasePath}");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "EttAgentSharedKey")
                        {
                            userContextRegistryStorageKey.SetValue("EttAgentSharedKey", userContextAppEntity.EttAgentSharedKey ?? string.Empty);
                            // Like the bearer token, the shared key is logged only as a set flag.
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => EttAgentSharedKey(set={!string.IsNullOrWhiteSpace(userContextAppEntity.EttAgentSharedKey)})");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "RunningElsewhereInfoJson")
                        {
                            userContextRegistryStorageKey.SetValue("RunningElsewhereInfoJson", userContextAppEntity.RunningElsewhereInfoJson ?? string.Empty);
                            // Only the JSON's length is logged, 0 when it is null.
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => RunningElsewhereInfoJson(len={userContextAppEntity.RunningElsewhereInfoJson?.Length ?? 0})");
                        }
                        if (string.IsNullOrWhiteSpace(nameOfPropertyToUpdate) || nameOfPropertyToUpdate == "IsSubscriptionEnded")
                        {
                            // Stored as bool text; the read treats a missing value or anything
                            // other than "True" as false.
                            userContextRegistryStorageKey.SetValue("IsSubscriptionEnded", userContextAppEntity.IsSubscriptionEnded);
                            _loggingManager.Info($"Saving User context: {nameOfPropertyToUpdate} => {userContextAppEntity.IsSubscriptionEnded}");
                        }
                        // The key is closed after all the writes. IsDirty is cleared only when a
                        // key was obtained and no SetValue above threw, since a throw leaves the
                        // lambda before this point.
                        userContextRegistryStorageKey.Close();
                        userContextAppEntity.IsDirty = false;

                    }

                });
            }
            else
            {
                Utilities.TryCatch("Saving User context to registry key", () =>
                 {
                     // The entire entity is serialized whatever nameOfPropertyToUpdate says, so a
                     // single-property save in this mode still rewrites every property.
                     var serializedString = Newtonsoft.Json.JsonConvert.SerializeObject(userContextAppEntity);
                     if (!string.IsNullOrWhiteSpace(serializedString))
                     {
                         _ioWrapper.FileWriteAllText(serializedString, GetUserAppContextJsonPath());
                         // IsDirty is cleared only after the file write returns; empty serializer
                         // output leaves it set.
                         userContextAppEntity.IsDirty = false;
                     }
                 });
            }
            _loggingManager.Exit("UserContextRegistryService SaveUserContextToRegistry");
        }
        /// <summary>
        /// Rebuilds the user context from the store selected by IsEnvironmentEnabled. A missing
        /// registry key, or a blank JSON file, gives a fresh entity with its own defaults. Each
        /// branch runs inside Utilities.TryCatchFunc with null as its last argument.
        /// </summary>
        public UserContextAppEntity GetUserContextFromRegistry()
        {
            _loggingManager.Enter("UserContextRegistryService GetUserContextFromRegistry");
            if (!_configManager.IsEnvironmentEnabled)
            {
                return Utilities.TryCatchFunc("Getting User context from registry key", () =>
                 {
                     RegistryKey userContextRegistryStorageKey = null;
                     try
                     {
                         var path = LocalRegistryEditorPathHelper.GetLocalRegistryPath(_cydaRelDerivedConstantsProvider.UserContextRegistryFullPath, _loggingManager);
                         // Unlike CreateSubKey, OpenSubKey returns null when the key is missing,
                         // so a read before the first save yields an empty entity instead of
                         // creating the key.
                         userContextRegistryStorageKey = Registry.Users.OpenSubKey(path, true);
                         _loggingManager.Info("Device context registry Path for GetDeviceContextFromRegistryKey => " + userContextRegistryStorageKey?.Name);
                     }
                     catch (Exception ex)
                     {
                         _loggingManager.Error("Unable to get local user SID. So SaveUserContextToRegistry Current users path at GetUserContextFromRegistry", ex);
                         // The fallback opens the key read-only under HKEY_CURRENT_USER, which is
                         // enough here because the read only calls GetValue.
                         userContextRegistryStorageKey = Registry.CurrentUser.OpenSubKey(_cydaRelDerivedConstantsProvider.UserContextRegistryFullPath);
                     }
                     var userContextFromRegistryEntity = new UserContextAppEntity();
                     if (userContextRegistryStorageKey != null)
                     {
                         // A missing UserId gives Guid.Empty. Text that is not a GUID makes the
                         // Guid constructor throw, which abandons the whole read inside
                         // TryCatchFunc; CompanyId is parsed the same way two lines down.
                         var userId = new Guid(userContextRegistryStorageKey.GetValue("UserId")?.ToString() ?? Guid.Empty.ToString());
                         // A missing value casts to null, but a stored value that is not text
                         // makes the (string) cast throw.
                         var firstName = (string)userContextRegistryStorageKey.GetValue("FirstName");
                         var bearerToken = (string)userContextRegistryStorageKey.GetValue("BearerToken");
                         var companyId = userContextRegistryStorageKey.GetValue("CompanyId")?.ToString() ?? Guid.Empty.ToString();
                         var companyIdAsGuid = new Guid(companyId);
                         var siteUrl = (string)userContextRegistryStorageKey.GetValue("SiteUrl");
                         var emailId = (string)userContextRegistryStorageKey.GetValue("EmailId");
                         var protectedPassword = (string)userContextRegistryStorageKey.GetValue("UserPassword");
                         // A value this user cannot decrypt, such as one kept as plain text, gives no saved password.
                         var userPassword = protectedPassword == null ? null : Utilities.TryCatchFunc("Reading the saved password",
                             () => Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedPassword), null, DataProtectionScope.CurrentUser)), null);
                         var offset = userContextRegistryStorageKey.GetValue("UserOffsetMinutes");
                         var companyUrl = (string)userContextRegistryStorageKey.GetValue("CompanyUrl");
                         var backendBasePath = (string)userContextRegistryStorageKey.GetValue("BackendBasePath");
                         var trackerBasePath = (string)userContextRegistryStorageKey.GetValue("TrackerBasePath");
                         var signalRBasePath = (string)userContextRegistryStorageKey.GetValue("SignalRBasePath");
                         // The (int?) cast turns a missing value into null and a DWORD into its
                         // number.
                         var idleTimeAlert = (int?)userContextRegistryStorageKey.GetValue("IdleTimeAlertInMin");
                         var windowsInteractiveAutoUpdatePath = (string)userContextRegistryStorageKey.GetValue("WindowsInteractiveAutoUpdatePath");
                         var windowsSilentAutoUpdatePath = (string)userContextRegistryStorageKey.GetValue("WindowsSilentAutoUpdatePath");
                         var macInteractiveAutoUpdatePath = (string)userContextRegistryStorageKey.GetValue("MacInteractiveAutoUpdatePath");
                         var macSilentAutoUpdatePath = (string)userContextRegistryStorageKey.GetValue("MacSilentAutoUpdatePath");
                         var linuxInteractiveAutoUpdatePath = (string)userContextRegistryStorageKey.GetValue("LinuxInteractiveAutoUpdatePath");
                         var linuxSilentAutoUpdatePath = (string)userContextRegistryStorageKey.GetValue("LinuxSilentAutoUpdatePath");
                         var employeeCode = (string)userContextRegistryStorageKey.GetValue("EmployeeCode");
                         var hybridWorkBasePathUrl = (string)userContextRegistryStorageKey.GetValue("HybridWorkBasePathUrl");
                         var runningElsewhereInfoJson = (string)userContextRegistryStorageKey.GetValue("RunningElsewhereInfoJson");
                         var ettBasePath = (string)userContextRegistryStorageKey.GetValue("EttBasePath");
                         var ettAgentSharedKey = (string)userContextRegistryStorageKey.GetValue("EttAgentSharedKey");
                         var isSubscriptionEnded = userContextRegistryStorageKey.GetValue("IsSubscriptionEnded");
                         // A missing offset gives 0; a present one must be a DWORD for the cast to
                         // succeed.
                         var offsetMinutes = 0;
                         if (offset != null)
                         {
                             offsetMinutes = (int)offset;
                         }
                         var isAutoStartTracker = userContextRegistryStorageKey.GetValue("IsAutoStartTracker");

                         // The server tracker configuration is read from this resolved instance,
                         // and the auto-start decision below depends on it.
                         var inMemoryDb = _unityContainer.Resolve<IInMemoryDb>();
                         bool isAutoStartTrackerNullValue;
                         // Auto-start is decided in order. Manual tracking gives true. Otherwise,
                         // no ability to pause together with at least one work-hours entry gives
                         // true. Otherwise the stored text decides. Example: AbilityToPause false,
                         // WorkHours empty and stored "False" reach the last branch and give
                         // false.
                         if (inMemoryDb.TrackerConfigFromServer.TypeOfTracking == Core.ConfigComponent.Models.TypeOfTrackingEnum.Manual)
                         {
                             isAutoStartTrackerNullValue = true;
                         }
                         else if (inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToPause == false && inMemoryDb.TrackerConfigFromServer.WorkHours.Count > 0)
                         {
                             isAutoStartTrackerNullValue = true;
                         }
                         else
                         {
                             // A missing value gives false here, although the save method stores a
                             // null choice as true.
                             isAutoStartTrackerNullValue = isAutoStartTracker != null && (string)isAutoStartTracker == "True";
                         }

                         var userPreferredTracking = userContextRegistryStorageKey.GetValue("UserPreferredTracking");

                         int userPreferredTrackingMode;
                         // A missing value falls back to NonProductive; a present one must be a
                         // DWORD.
                         if (userPreferredTracking != null)
                             userPreferredTrackingMode = (int)userPreferredTracking;
                         else
                             userPreferredTrackingMode = (int)UserPreferredTracking.NonProductive;
                         var isUserLoggedOut = userContextRegistryStorageKey.GetValue("IsUserLoggedOut");

                         bool isUserLoggedOutVal;
                         // Only the exact text "True" counts as logged out, and a missing value
                         // counts as logged in.
                         if (isUserLoggedOut != null)
                             isUserLoggedOutVal = (string)isUserLoggedOut == "True";
                         else
                             isUserLoggedOutVal = false;
                         int selectedBreakReminderIndex = 0;
                         var breakReminderSelectedIndex = userContextRegistryStorageKey.GetValue("BreakReminderSelectedIndex");
                         // A missing index gives 0, the first entry.
                         if (breakReminderSelectedIndex != null)
                             selectedBreakReminderIndex = (int)breakReminderSelectedIndex;
                         // The key is closed before the entity is built, because every value is
                         // already in a local.
                         userContextRegistryStorageKey.Close();
                         // The arguments are positional, so their order must match
                         // SetWithoutSavingBack's parameter list exactly.
                         userContextFromRegistryEntity.SetWithoutSavingBack(userId, firstName, bearerToken,
                            companyIdAsGuid, siteUrl, emailId, userPassword, offsetMinutes, isAutoStartTrackerNullValue, userPreferredTrackingMode,
                            isUserLoggedOutVal, selectedBreakReminderIndex, companyUrl, backendBasePath,
                            trackerBasePath, signalRBasePath, idleTimeAlert, windowsInteractiveAutoUpdatePath, windowsSilentAutoUpdatePath, macInteractiveAutoUpdatePath, macSilentAutoUpdatePath,
                            linuxInteractiveAutoUpdatePath, linuxSilentAutoUpdatePath, employeeCode, hybridWorkBasePathUrl);
                         // A blank stored value leaves the entity's own default for each of these
                         // three properties.
                         if (!string.IsNullOrEmpty(runningElsewhereInfoJson))
                             userContextFromRegistryEntity.RunningElsewhereInfoJson = runningElsewhereInfoJson;
                         if (!string.IsNullOrWhiteSpace(ettBasePath))
                             userContextFromRegistryEntity.EttBasePath = ettBasePath;
                         if (!string.IsNullOrWhiteSpace(ettAgentSharedKey))
                             userContextFromRegistryEntity.EttAgentSharedKey = ettAgentSharedKey;
                         // A missing value casts to a null string, which does not equal "True", so
                         // it reads as false.
                         userContextFromRegistryEntity.IsSubscriptionEnded = (string)isSubscriptionEnded == "True";
                         return userContextFromRegistryEntity;

                     }
                     // No key was found, so a fresh entity with its own defaults is returned.
                     return new UserContextAppEntity();
                 }, null);
            }
            else
            {
                return Utilities.TryCatchFunc("Getting User context from registry key", () =>
                {
                    // GetUserAppContextJsonPath creates the folder on a read too, so only the file
                    // itself can be missing.
                    var serializedString = _ioWrapper.ReadAllText(GetUserAppContextJsonPath());
                    if (!string.IsNullOrWhiteSpace(serializedString))
                    {
                        // JSON text that is the literal null deserializes to null, and that null
                        // is returned as it is.
                        var userContext = JsonConvert.DeserializeObject<UserContextAppEntity>(serializedString);
                        if (userContext != null)
                        {
                            if (_inMemoryDb.TrackerConfigFromServer?.UserContext != null)
                            {
                                // Only an explicitly stored false is overridden, and only when the
                                // server configuration has a UserContext and tracking is Manual or
                                // pausing is not allowed. Unlike the registry branch, work hours
                                // play no part. Example: stored false, AbilityToPause false and
                                // tracking not manual give true.
                                if (userContext.IsAutoStartTracker.HasValue && userContext.IsAutoStartTracker.Value == false &&
                                    (_inMemoryDb.TrackerConfigFromServer.TypeOfTracking == Core.ConfigComponent.Models.TypeOfTrackingEnum.Manual ||
                                    !_inMemoryDb.TrackerConfigFromServer.InteractiveModeSettings.AbilityToPause))
                                {
                                    userContext.IsAutoStartTracker = true;
                                }
                            }
                        }
                        return userContext;
                    }
                    return new UserContextAppEntity();
                }, null);
            }
        }

        /// <summary>
        /// Builds the JSON file path as local app data plus CydaRelDBPathNew, then
        /// ProductModuleName, then LoggedInUserContext.json. It also ensures that the folder
        /// exists, because both the save and the read call it.
        /// </summary>
        private string GetUserAppContextJsonPath()
        {
            _loggingManager.Enter("UserContextRegistryService GetUserAppContextJsonPath");
            var cydaRelAppRootFolder = _nativeEnvironmentWrapper.GetEnvironmentValue("%localappdata%");
            // This is a plain string join, not PathCombine, so CydaRelDBPathNew has to carry its
            // own leading separator. Example: "<local>" joined with "\Data" gives "<local>\Data",
            // whereas "Data" would give "<local>Data".
            cydaRelAppRootFolder = cydaRelAppRootFolder + _configManager.CydaRelDBPathNew;
            var cydaRelMainFolder = _ioWrapper.PathCombine(cydaRelAppRootFolder, _configManager.ProductModuleName);
            // The folder is created on every call, with any missing parent folders, before the
            // file path is returned.
            _ioWrapper.CreateDirectoryRecursively(cydaRelMainFolder);
            _loggingManager.Exit("UserContextRegistryService GetUserAppContextJsonPath");
            return _ioWrapper.PathCombine(cydaRelMainFolder, "LoggedInUserContext.json");
        }
    }
}
