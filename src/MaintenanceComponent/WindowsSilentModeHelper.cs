/*
 * Reports whether the tracker is running as the silent build. Ordinary callers get the flag stored
 * in the in-memory device context. The task-scheduler path instead returns false in Development
 * and otherwise inspects the executable's file name, caching the answer in a static field shared
 * by all instances.
 */
using System;
using System.Diagnostics;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.InMemoryDatabase.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class WindowsSilentModeHelper : ISilentModeHelper
    {
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        private readonly IIoWrapper _ioWrapper;
        private readonly IInMemoryDb _inMemoryDb;
        /// <summary>
        /// Null until the task-scheduler path first inspects the main module; after that it holds
        /// the result for every instance for the life of the process. Development mode and
        /// exceptions return false without setting it.
        /// </summary>
        private static bool? _isTrackerRunningInSilentModeByProcessModule;


        public WindowsSilentModeHelper(IConfigManager configManager, ILoggingManager loggingManager, IIoWrapper ioWrapper, IInMemoryDb inMemoryDb)
        {
            _inMemoryDb = inMemoryDb;
            _configManager = configManager;
            _loggingManager = loggingManager;
            _ioWrapper = ioWrapper;
        }

        /// <summary>
        /// Method to check whether Tracker is running in silent mode or not.
        /// </summary>
        public bool IsTheApplicationRunningInSilentMode(bool isForTaskScheduler = false)
        {
            try
            {
                _loggingManager.Enter($"{nameof(IsTheApplicationRunningInSilentMode)}", nameof(WindowsSilentModeHelper));
                // Without isForTaskScheduler, the answer comes straight from the in-memory device
                // context, with no environment check and no caching.
                if(!isForTaskScheduler)
                {
                    return _inMemoryDb.DeviceContextAppEntity.IsApplicationRunningInSilentMode;
                }

                // The environment test is exact and case-sensitive, and it runs before the cache
                // is read, so Development always returns false.
                if (_configManager.Environment == "Development")
                {
                    _loggingManager.Info("Application environment is in development mode");
                    return false;
                }

                _loggingManager.Info("Application environment is in customer mode");

                // The pattern binds the cached value only when it is non-null, so later calls
                // return the stored answer without reading the process module.
                if (_isTrackerRunningInSilentModeByProcessModule is { } trackerRunningInSilentModeByProcessModule)
                {
                    _loggingManager.Info($"Is SilentMode By ProcessModule => {_isTrackerRunningInSilentModeByProcessModule}");
                        return trackerRunningInSilentModeByProcessModule;
                }

                using (ProcessModule processModule = Process.GetCurrentProcess().MainModule)
                {
                    if (processModule is not null)
                    {
                        string exeFileName = processModule.FileName;
                        // The file name without its extension is lower-cased and tested with
                        // Contains, so the silent installer name may appear anywhere in it, unlike
                        // the prefix test on the process name in AutoUpdateService.
                        if (_ioWrapper.PathGetFileNameWithoutExtension(exeFileName).ToLower().Contains(AppConstants.SilentInstallerFileName))
                        {
                            _loggingManager.Info($"Application found as silent tracker so returning true");
                            _isTrackerRunningInSilentModeByProcessModule = true;
                            return true;
                        }
                    }

                    _loggingManager.Info($"Application not found as silent tracker so returning false");
                    // A missing main module also reaches this point and is cached as false.
                    _isTrackerRunningInSilentModeByProcessModule = false;
                    return false;
                }

            }
            catch (Exception ex)
            {
                _loggingManager.Error($"{nameof(IsTheApplicationRunningInSilentMode)}", ex);
                // A failure returns false and leaves the cache unset, so the next call tries
                // again.
                return false;
            }
            finally
            {
                _loggingManager.Exit($"{nameof(IsTheApplicationRunningInSilentMode)}", nameof(WindowsSilentModeHelper));
            }
        }
    }
}
