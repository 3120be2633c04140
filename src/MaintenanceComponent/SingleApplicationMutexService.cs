/*
 * Keeps one instance of the application running per product module and keeps a companion Aos
 * executable running beside it. Initialize, which runs once per process, creates the product
 * folder and hands the Aos watcher loop to the task wrapper. It then tries to hold an exclusive
 * write handle on a lock file named after the module; a launch that cannot get it may signal the
 * running instance through a named event, then kills itself. The holder creates the named mutex
 * and event, and a background thread waits on the event to bring the window forward.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ServerComponent.Interfaces;
using CydaRel.Tracker.Core.Common.ConfigManager;
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Views;
using Unity;
using Unity.Resolution;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class SingleApplicationMutexService : ISingleApplicationMutexService, IDisposable
    {
        private readonly ITaskWrapper _taskWrapper;
        private readonly IConfigManager _configManager;
        private readonly ILoggingManager _loggingManager;
        private readonly ICydaRelDerivedConstantsProvider _cydaRelDerivedConstantsProvider;
        private readonly IIoWrapper _ioWrapper;
        private string _uniqueMutexName;
        private string _uniqueEventName;
        /// <summary>
        /// Holds the lock file open; while this handle lives, no other process can open the file
        /// for writing.
        /// </summary>
        private FileStream _writeStream;
        /// <summary>
        /// Read and set only through Interlocked.Exchange, so two threads racing into Initialize
        /// cannot both pass.
        /// </summary>
        private int _initialized;

        private readonly IUnityContainer _unityContainer;

        public Mutex Mutex { get; set; }

        public SingleApplicationMutexService(ITaskWrapper taskWrapper, IConfigManager configManager, ILoggingManager loggingManager,
            ICydaRelDerivedConstantsProvider cydaRelDerivedConstantsProvider, IIoWrapper ioWrapper, IUnityContainer unityContainer)
        {
            _taskWrapper=taskWrapper;
            _configManager=configManager;
            _loggingManager=loggingManager;
            _cydaRelDerivedConstantsProvider=cydaRelDerivedConstantsProvider;
            _ioWrapper=ioWrapper;
            _unityContainer=unityContainer;
        }

        public void Initialize()
        {
            // Idempotency guard: only the FIRST caller on this process performs
            // the mutex/event/AoS-launch sequence. Subsequent calls become no-ops.
            if (Interlocked.Exchange(ref _initialized, 1) == 1)
            {
                _loggingManager.Info("SingleApplicationMutexService Initialize: already done for this process - skipping.");
                return;
            }
            _loggingManager.Enter();
            // Both lock files live in the product folder, which a start from the build folder
            // finds missing.
            Utilities.TryCatch("Creating the product folder", () => _ioWrapper.CreateDirectoryRecursively(_cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder));
            // Runs before the single-instance check, so even a launch that is about to exit hands
            // the Aos watcher to the task wrapper first.
            EnsureAosIsRunning();

            Utilities.TryCatch("Initialize() SingleApplicationMutexService", () =>
            {
                // Both names are the module name plus a fixed suffix, so every launch of one
                // module computes the same names while different modules do not collide. The mutex
                // name also serves as the lock file name.
                _uniqueEventName=_configManager.ProductModuleName+"1d2bc787-2a3a-41bf-84dc-d062c6a1878d";
                _uniqueMutexName=_configManager.ProductModuleName+"fbc0ddad-ab4f-43ff-9b49-a8485a3046b8";

                // File.OpenWrite opens with no sharing, so a second process's attempt throws and
                // TakeALock returns false.
                var isLocked = TakeALock(_uniqueMutexName);
                if(!isLocked)
                {
                    var parentProcess = GetParentProcess();
                    if (parentProcess != null)
                    {
                        _loggingManager.Info("Parent process: " + parentProcess.ProcessName);
                        // Only a launch whose parent is explorer signals the running instance to
                        // come forward. Launches from any other parent, or with no detectable
                        // parent, just exit.
                        if (!string.IsNullOrEmpty(parentProcess.ProcessName) && parentProcess.ProcessName.ToLower() == "explorer")
                        {
                            try
                            {
                                // OpenExisting throws if the event does not exist, as when the
                                // lock holder has not reached the point where it creates the
                                // event; the error is only logged.
                                EventWaitHandle.OpenExisting(_uniqueEventName).Set();
                            }
                            catch (Exception exception)
                            {
                                _loggingManager.Error("Failed to signal existing instance", exception);
                            }

                            Thread.Sleep(300);
                        }
                    }
                    else
                    {
                        _loggingManager.Info("Unable to detect parent process.");
                    }

                    _loggingManager.Info("Cannot take a lock on the cydarel lock file. So, Exiting");
                    Process processRunning = Process.GetCurrentProcess();
                    // Kill ends this process, so normally only the lock holder reaches the code
                    // below.
                    processRunning.Kill();
                }

                _loggingManager.Info("Killed the self process as the duplicate process exists.");

                // initiallyOwned true requests ownership, and mutexWasCreated tells whether this
                // call created the named mutex or opened one another process had already made.
                Mutex=new Mutex(true, _uniqueMutexName, out var mutexWasCreated);
                // Auto-reset means each Set releases one WaitOne and then resets, so each signal
                // from a later launch yields one foreground request.
                var eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, _uniqueEventName);
                GC.KeepAlive(Mutex);

                if (mutexWasCreated)
                {
                    // Long-lived waiter for future app instances.
                    // Runs for the lifetime of this App instance.
                    var waiterThread = new Thread(() =>
                    {
                        try
                        {
                            _loggingManager.Info("Waiting for the event wait handle...");
                            // WaitOne blocks until signalled and returns true, so the loop lasts
                            // as long as the process. The window call is posted to the WPF
                            // dispatcher because UI objects may only be touched on the UI thread,
                            // and ?. skips it when Resolve gives null. As a background thread, the
                            // waiter does not keep the process alive.
                            while (eventWaitHandle.WaitOne())
                            {
                                _loggingManager.Info("Invoking this existing Instance");
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    _unityContainer.Resolve<ITrackerInteractiveControl>()?.BringToForeground();
                                }));
                            }
                        }
                        catch (Exception exception)
                        {
                            _loggingManager.Error(exception);
                        }
                    });
                    waiterThread.IsBackground = true;
                    waiterThread.Start();
                    _loggingManager.Info("Exiting from Mutex");
                }
                else
                {
                    // Another instance holds the mutex -> signal it and shut this one down.
                    eventWaitHandle.Set();
                    _loggingManager.Info("Killing a instance from Mutex");
                    // Application.Shutdown must run on the UI thread, so it is routed through the
                    // task wrapper's UI-thread helper.
                    _taskWrapper.ExecuteFunctionInUiThread("Trying to shutdown application", () =>
                    {
                        Application.Current.Shutdown();
                    });
                }
            });
            _loggingManager.Exit();
        }

        /// <summary>
        /// Static, so the count is shared by every instance in the process. It starts at 1 and
        /// launches are allowed only while it is below 100, so at most 99 launches happen; after
        /// that the loop keeps polling without starting anything.
        /// </summary>
        private static int _kickStartCount = 1;

        public void EnsureAosIsRunning()
        {
            _loggingManager.Enter();
            _taskWrapper.ExecuteFunctionInNewThread("Kick Starting AOS keep alive process with path as "+_cydaRelDerivedConstantsProvider.AosApplicationExeFullPath, () =>
            {
                // Named from the ProductModuleName app setting, read straight from the
                // configuration file, plus .Aos and a fixed suffix, inside the product folder.
                var aosLockFile = Path.Combine(_cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder, System.Configuration.ConfigurationManager.AppSettings["ProductModuleName"]+".Aosfbc0ddad-ab4f-43ff-9b49-a8485a3046b8");
                _loggingManager.Info("AOS Lock file is "+aosLockFile);
                while (true)
                {
                    // A successful exclusive open means no other process holds the file, which the
                    // loop takes as Aos not running. While the file is held, only the 5-second
                    // sleep happens.
                    if (CanTakeALockOnAosFile(aosLockFile) && _kickStartCount < 100)
                    {
                        try
                        {
                            var aosExecutablePath = _cydaRelDerivedConstantsProvider.AosApplicationExeFullPath;
                            _loggingManager.Info("Attempting to start Aos.exe from path: " + aosExecutablePath);
                            if (!_ioWrapper.FileExists(aosExecutablePath))
                            {
                                _loggingManager.Warn("Aos.exe not found at path: " + aosExecutablePath + ". Skipping process start.");
                                // When the executable is missing, the loop waits 30 seconds and
                                // continue skips the 5-second sleep, so checks come every 30
                                // seconds until the file appears.
                                Thread.Sleep(TimeSpan.FromSeconds(30));
                                continue;
                            }
                            // Launch Aos.exe independently via cmd.exe.
                            var cmdStartInfo = new ProcessStartInfo
                            {
                                FileName = "cmd.exe",
                                Arguments = $"/c start \"\" \"{aosExecutablePath}\"",
                                UseShellExecute = false,
                                CreateNoWindow = true,
                                WindowStyle = ProcessWindowStyle.Hidden
                            };
                            // The empty quoted first argument to start keeps the quoted path from
                            // being read as a window title. cmd.exe exits after start, so Aos is
                            // not left as a direct child of this process. The count rises only
                            // when Process.Start returns without throwing.
                            Process.Start(cmdStartInfo);
                            _loggingManager.Info("Aos.exe started via cmd.exe for independence. Path: " + aosExecutablePath);
                            
                            _kickStartCount++;
                            _loggingManager.Info("Kick Started the Process ..  "+aosExecutablePath);
                        }
                        catch (Exception exception)
                        {
                            _loggingManager.Error(exception);
                        }
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                }
            });
            _loggingManager.Exit();
        }

        private bool TakeALock(string uniqueMutexName)
        {
            try
            {
                _loggingManager.Enter();
                var cydaRelLockFile = Path.Combine(_cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder, uniqueMutexName);
                // The stream is kept in a field, so the handle stays open after return. Any
                // failure to open, not only a sharing conflict, counts as not locked.
                _writeStream=File.OpenWrite(cydaRelLockFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _loggingManager.Exit();
            }
        }

        private bool CanTakeALockOnAosFile(string aosLockFile)
        {
            try
            {
                _loggingManager.Enter();
                // OpenWrite creates the file when it is absent. The stream is closed at once, so
                // this only tests whether the file is free and does not hold it.
                var aosWriteStream=File.OpenWrite(aosLockFile);
                aosWriteStream.Close();
                aosWriteStream.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _loggingManager.Exit();
            }
        }

        /// <summary>
        /// Information class 0 asks for basic process information, which is written into the struct
        /// below; a status of 0 means success.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
           ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// Field order and pointer sizes must match the native layout; InheritedFromUniqueProcessId
        /// carries the parent's process id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        public Process GetParentProcess_Fallback()
        {
            PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
            int returnLength;
            int status = NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
            if (status != 0)
                return null;
            var parentPid = pbi.InheritedFromUniqueProcessId.ToInt32();
            try
            {
                var parentProcess = Process.GetProcessById(parentPid);                
                _loggingManager.Info($"Parent process {parentProcess}");
                return parentProcess;
            }
            catch (Exception ex)
            {
                _loggingManager.Error("Error at GetParentProcess", ex);
                return null;
            }
        }

        public Process GetParentProcess()
        {
            try
            {
                // WMI is tried first: it looks up this process's Win32_Process by id and reads
                // ParentProcessId. Any exception, including GetProcessById throwing because the
                // parent has exited, switches to the native fallback. That fallback returns null
                // when the native call reports failure or the id cannot be opened.
                using (ManagementObject mo = new ManagementObject("win32_process.handle='" + Process.GetCurrentProcess().Id.ToString() + "'"))
                {
                    mo.Get();
                    var parentProcess = Process.GetProcessById(Convert.ToInt32(mo["ParentProcessId"]));
                    _loggingManager.Info($"Parent process {parentProcess}");
                    return parentProcess;
                }
            }
            catch(Exception ex)
            {
                _loggingManager.Error($"WMI failed, falling back to Win32 API.", ex);
                return GetParentProcess_Fallback();
            }
        }

        public void Dispose()
        {
            _loggingManager.Enter();
            Utilities.TryCatch("Dispose of Single Application Mutex Service", () =>
            {
                Mutex?.Dispose();
            });
            _loggingManager.Exit();
        }
    }
}
