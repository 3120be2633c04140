/*
 * Carries out an inactivity power action on Windows (lock, sleep, sign out or shut down) through
 * Win32 calls, and reports success or a classified failure. TryPerform dispatches on the action.
 * Sleep and shut down first enable the shutdown privilege on the process token. Sleep also probes
 * the machine's power capabilities before calling SetSuspendState, and shut down falls back from
 * ExitWindowsEx to InitiateShutdown. A failing step stores a failure kind and a native error code
 * in instance fields, and TryPerform turns these into its result. Two separate public helpers
 * pulse the idle timers and check that this process owns the only active console session.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CydaRel.Tracker.Core.ActivityComponent.Interfaces;
using CydaRel.Tracker.Core.ActivityComponent.Models;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Windows.ActivityComponent
{
    public class WindowsPowerActionService : IPowerActionService
    {
        /// <summary>
        /// Flags for ExitWindowsEx: log off the user, or shut down and power off.
        /// </summary>
        private const int EWX_LOGOFF = 0x00000000;
        private const int EWX_POWEROFF = 0x00000008;

        private const int SystemPowerCapabilitiesLevel = 4; // SYSTEM_POWER_CAPABILITIES
        /// <summary>
        /// Size of the unmanaged buffer handed to CallNtPowerInformation; every offset below must
        /// stay inside it.
        /// </summary>
        private const int SystemPowerCapabilitiesBufferBytes = 128;
        /// <summary>
        /// Byte offsets into that buffer. Each byte is read as a flag, and nonzero means the
        /// machine reports that capability.
        /// </summary>
        private const int OffsetSystemS1 = 3;
        private const int OffsetSystemS2 = 4;
        private const int OffsetSystemS3 = 5;
        private const int OffsetAoAc = 20; // AOAc: Connected-standby (Modern Standby) capable
        /// <summary>
        /// TrySleep records this code with CapabilityUnavailable in two cases: when the capability
        /// probe finds no sleep state, and when SetSuspendState fails with it.
        /// </summary>
        private const int ERROR_NOT_SUPPORTED = 50;

        /// <summary>
        /// Reason code passed unchanged to both ExitWindowsEx and InitiateShutdown.
        /// </summary>
        private const uint SHUTDOWN_REASON = 0x80040000;
        /// <summary>
        /// Token access and attribute values that TryEnableShutdownPrivilege uses to switch on
        /// SeShutdownPrivilege.
        /// </summary>
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const int TOKEN_QUERY = 0x00000008;
        private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// ClassifyExitWindowsFailure maps these codes to PrivilegeUnavailable and AccessDenied.
        /// TryEnableShutdownPrivilege also uses 1300 to detect a privilege the user does not hold.
        /// </summary>
        private const int ERROR_NOT_ALL_ASSIGNED = 1300;
        private const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Power-off flag and status codes for InitiateShutdown, which returns its status as a
        /// value that TryShutDown classifies directly.
        /// </summary>
        private const int SHUTDOWN_POWEROFF = 0x00000008;
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_SHUTDOWN_IS_SCHEDULED = 1190;
        private const int ERROR_OPERATION_ABORTED = 995;
        private const int ERROR_REQUEST_ABORTED = 1235;

        // Without ES_CONTINUOUS: each call only resets the idle timers once.
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        /// <summary>
        /// Arguments for WTSEnumerateSessions: 0 addresses the local server, and WTSActive is the
        /// session State value counted as active.
        /// </summary>
        private const int WTS_CURRENT_SERVER_HANDLE_VALUE = 0;
        private const int WTSActive = 0;

        private readonly ILoggingManager _loggingManager;

        /// <summary>
        /// Failure kind and native code for the current TryPerform call. They are reset at its
        /// start, so a result never carries an earlier call's failure.
        /// </summary>
        private InactivityPowerActionFailureEnum _lastFailureReason;
        private int _lastFailureNativeCode;

        // The Win32 error of TryEnableShutdownPrivilege's failed step, taken before logging and
        // CloseHandle can change the last error.
        private int _shutdownPrivilegeError;

        public WindowsPowerActionService(ILoggingManager loggingManager)
        {
            _loggingManager = loggingManager;
        }

        /// <summary>
        /// Both values are read back only at the end of TryPerform, and a later call here
        /// overwrites an earlier one.
        /// </summary>
        private void RecordFailure(InactivityPowerActionFailureEnum reason, int nativeErrorCode)
        {
            _lastFailureReason = reason;
            _lastFailureNativeCode = nativeErrorCode;
        }

        /// <summary>
        /// Runs the requested action and returns Success as soon as one succeeds; every other path
        /// falls through to the Failed result built from the recorded failure. Lock out and sign
        /// out run with the caller's current rights, while sleep and shut down must first enable
        /// SeShutdownPrivilege. A privilege failure is reported with the Win32 error of the step
        /// that failed. Example: Sleep for a user lacking the privilege gets AdjustTokenPrivileges'
        /// code 1300 and returns Failed(PrivilegeUnavailable, 1300).
        /// </summary>
        public PowerActionResult TryPerform(InactivityPowerActionEnum action)
        {
            RecordFailure(InactivityPowerActionFailureEnum.None, 0);

            try
            {
                switch (action)
                {
                    case InactivityPowerActionEnum.LockOut:
                        // LockWorkStation runs before Invoke is entered, because it is evaluated
                        // as Invoke's argument; Invoke only logs a refusal.
                        if (Invoke("LockWorkStation", LockWorkStation()))
                        {
                            return PowerActionResult.Success();
                        }
                        RecordFailure(InactivityPowerActionFailureEnum.WindowsRefused, Marshal.GetLastWin32Error());
                        break;

                    case InactivityPowerActionEnum.Sleep:
                        if (!TryEnableShutdownPrivilege())
                        {
                            RecordFailure(
                                InactivityPowerActionFailureEnum.PrivilegeUnavailable,
                                _shutdownPrivilegeError);
                            break;
                        }

                        if (TrySleep())
                        {
                            return PowerActionResult.Success();
                        }
                        break;

                    case InactivityPowerActionEnum.SignOut:
                        if (TrySignOut())
                        {
                            return PowerActionResult.Success();
                        }
                        break;

                    case InactivityPowerActionEnum.ShutDown:
                        if (!TryEnableShutdownPrivilege())
                        {
                            RecordFailure(
                                InactivityPowerActionFailureEnum.PrivilegeUnavailable,
                                _shutdownPrivilegeError);
                            break;
                        }

                        if (TryShutDown())
                        {
                            return PowerActionResult.Success();
                        }
                        break;

                    default:
                        RecordFailure(InactivityPowerActionFailureEnum.Unsupported, 0);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from the native calls or the logger lands here and is reported as
                // Unsupported with native code 0.
                _loggingManager.Error($"Power action {action} threw.", e);
                RecordFailure(InactivityPowerActionFailureEnum.Unsupported, 0);
            }

            // A failure left as None is reported as WindowsRefused, so a Failed result never
            // carries None as its reason.
            return PowerActionResult.Failed(
                _lastFailureReason == InactivityPowerActionFailureEnum.None
                    ? InactivityPowerActionFailureEnum.WindowsRefused
                    : _lastFailureReason,
                _lastFailureNativeCode);
        }

        /// <summary>
        /// Whether the machine reports a conventional sleep state (S1, S2 or S3).
        /// If the capabilities cannot be read, SetSuspendState is left to decide.
        /// </summary>
        /// <param name="modernStandbyOnly">Set when the machine reports AOAc (Modern Standby).</param>
        private bool CanReachARealSleepState(out bool modernStandbyOnly)
        {
            // Cleared first, so the early return on a status failure leaves it false.
            modernStandbyOnly = false;
            // The unmanaged buffer is freed in the finally on every path.
            IntPtr buffer = Marshal.AllocHGlobal(SystemPowerCapabilitiesBufferBytes);

            try
            {
                // Zeroed so that any byte the call does not fill reads as a cleared flag.
                for (int i = 0; i < SystemPowerCapabilitiesBufferBytes; i++)
                {
                    Marshal.WriteByte(buffer, i, 0);
                }

                uint status = CallNtPowerInformation(
                    SystemPowerCapabilitiesLevel,
                    IntPtr.Zero,
                    0,
                    buffer,
                    SystemPowerCapabilitiesBufferBytes);

                // A nonzero NTSTATUS returns true, so TrySleep still attempts SetSuspendState and
                // judges the outcome by its error instead.
                if (status != 0)
                {
                    _loggingManager.Info(
                        $"Power action: could not read this machine's power capabilities (status {status}); "
                        + "letting SetSuspendState decide.");
                    return true;
                }

                bool sleepS1 = Marshal.ReadByte(buffer, OffsetSystemS1) != 0;
                bool sleepS2 = Marshal.ReadByte(buffer, OffsetSystemS2) != 0;
                bool sleepS3 = Marshal.ReadByte(buffer, OffsetSystemS3) != 0;
                // The AOAc flag is read even when a sleep state exists; TrySleep only uses it when
                // S1, S2 and S3 are all zero, to pick its log message. Example: S1–S3 zero with
                // AOAc set returns false and sets modernStandbyOnly to true.
                modernStandbyOnly = Marshal.ReadByte(buffer, OffsetAoAc) != 0;
                return sleepS1 || sleepS2 || sleepS3;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Checks capabilities, then calls SetSuspendState with all three arguments false, which
        /// asks for a suspend rather than a hibernate. Every false return records a failure first.
        /// </summary>
        private bool TrySleep()
        {
            bool modernStandbyOnly;

            // No reachable sleep state is recorded as CapabilityUnavailable with code 50, the same
            // result as SetSuspendState failing with ERROR_NOT_SUPPORTED below.
            if (!CanReachARealSleepState(out modernStandbyOnly))
            {
                RecordFailure(InactivityPowerActionFailureEnum.CapabilityUnavailable, ERROR_NOT_SUPPORTED);
                _loggingManager.Info(modernStandbyOnly
                    ? "Power action: this machine only supports modern standby, which no supported API can enter on demand. "
                      + "SetSuspendState would hibernate instead of sleeping, so Sleep is not attempted. "
                      + "Standing down; the rule re-arms on next input."
                    : "Power action: this machine exposes no sleep state SetSuspendState can reach. "
                      + "Standing down; the rule re-arms on next input.");
                return false;
            }

            if (SetSuspendState(false, false, false))
            {
                _loggingManager.Info("Power action: machine suspended via SetSuspendState.");
                return true;
            }

            // Read straight after the call, before logging can change the thread's last error.
            int error = Marshal.GetLastWin32Error();
            if (error == ERROR_NOT_SUPPORTED)
            {
                RecordFailure(InactivityPowerActionFailureEnum.CapabilityUnavailable, error);
                _loggingManager.Info(
                    "Power action: this machine has no sleep state available (modern standby with no "
                    + "hibernate target). Standing down; the rule re-arms on next input.");
            }
            else
            {
                RecordFailure(InactivityPowerActionFailureEnum.WindowsRefused, error);
                _loggingManager.Info(
                    $"Power action: SetSuspendState refused (error {error}). "
                    + "Standing down; the rule re-arms on next input.");
            }

            return false;
        }

        /// <summary>
        /// Requests a log off via ExitWindowsEx without touching the shutdown privilege. On refusal
        /// the Win32 error is classified; for example, 5 is recorded as AccessDenied.
        /// </summary>
        private bool TrySignOut()
        {
            if (ExitWindowsEx(EWX_LOGOFF, SHUTDOWN_REASON))
            {
                _loggingManager.Info("Power action: sign out initiated.");
                return true;
            }

            int error = Marshal.GetLastWin32Error();
            RecordFailure(ClassifyExitWindowsFailure(error), error);
            _loggingManager.Info(
                $"Power action: sign out refused (error {error}). "
                + "Standing down; the rule re-arms on next input.");

            return false;
        }

        // Shared by Sign Out and Shut Down.
        private static InactivityPowerActionFailureEnum ClassifyExitWindowsFailure(int nativeErrorCode)
        {
            // Also applied to the status returned by InitiateShutdown. Examples: 5 gives
            // AccessDenied and 1300 gives PrivilegeUnavailable. 995, 1190 and 1235 give
            // AlreadyInProgress. 50 and any unlisted code give WindowsRefused.
            switch (nativeErrorCode)
            {
                case ERROR_ACCESS_DENIED:
                    return InactivityPowerActionFailureEnum.AccessDenied;
                case ERROR_NOT_ALL_ASSIGNED:
                    return InactivityPowerActionFailureEnum.PrivilegeUnavailable;
                case ERROR_OPERATION_ABORTED:
                case ERROR_SHUTDOWN_IS_SCHEDULED:
                case ERROR_REQUEST_ABORTED:
                    return InactivityPowerActionFailureEnum.AlreadyInProgress;
                case ERROR_NOT_SUPPORTED:
                    return InactivityPowerActionFailureEnum.WindowsRefused;
                default:
                    return InactivityPowerActionFailureEnum.WindowsRefused;
            }
        }

        /// <summary>
        /// Tries ExitWindowsEx first and calls InitiateShutdown only if that refuses. The
        /// ExitWindowsEx error is only logged; the recorded failure comes from InitiateShutdown's
        /// status. Example: ExitWindowsEx fails with 5, then InitiateShutdown returns 1190, so
        /// AlreadyInProgress is recorded with code 1190.
        /// </summary>
        private bool TryShutDown()
        {
            int exitWindowsErrorCode = 0;
            if (ExitWindowsEx(EWX_POWEROFF, SHUTDOWN_REASON))
            {
                _loggingManager.Info("Power action: shut down initiated.");
                return true;
            }

            exitWindowsErrorCode = Marshal.GetLastWin32Error();
            _loggingManager.Info(
                $"Power action: ExitWindowsEx(EWX_POWEROFF) refused (error {exitWindowsErrorCode}); "
                + "trying InitiateShutdown.");

            // A null machine name targets the local computer, and the grace period is zero.
            uint initiateShutdownStatus = InitiateShutdown(null, null, 0, SHUTDOWN_POWEROFF, SHUTDOWN_REASON);
            if (initiateShutdownStatus == ERROR_SUCCESS)
            {
                _loggingManager.Info("Power action: shut down initiated via InitiateShutdown.");
                return true;
            }

            RecordFailure(ClassifyExitWindowsFailure((int)initiateShutdownStatus), (int)initiateShutdownStatus);
            _loggingManager.Info(
                $"Power action: shut down refused by both mechanisms (ExitWindowsEx {exitWindowsErrorCode}, "
                + $"InitiateShutdown {initiateShutdownStatus}). Standing down; the rule re-arms on next input.");

            return false;
        }

        /// <summary>
        /// Resets the display and system idle timers once.
        /// </summary>
        public void PulseCountdownKeepAlive()
        {
            // Because the state is not held, callers must repeat this pulse within the idle
            // timeout to keep holding off sleep and display-off.
            SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        /// <summary>
        /// True only when this process's own session is the sole ACTIVE session on this
        /// machine. Any failure to establish that is reported as false.
        /// </summary>
        public bool IsSoleActiveConsoleSession()
        {
            try
            {
                // Three checks in order: a session is attached to the console, this process
                // belongs to it, and no second session is active.
                uint consoleSessionId = WTSGetActiveConsoleSessionId();

                // 0xFFFFFFFF: no session is attached to the physical console.
                if (consoleSessionId == 0xFFFFFFFF)
                {
                    return false;
                }

                if (Process.GetCurrentProcess().SessionId != (int)consoleSessionId)
                {
                    _loggingManager.Info(
                        "Power action session check: this process is not the active console session.");
                    return false;
                }

                IntPtr sessionInfoPtr = IntPtr.Zero;
                int count = 0;

                // On success the call allocates the array that sessionInfoPtr points to. The
                // finally below frees it only after this success, so a failed call frees nothing.
                if (!WTSEnumerateSessions(new IntPtr(WTS_CURRENT_SERVER_HANDLE_VALUE), 0, 1, ref sessionInfoPtr, ref count))
                {
                    _loggingManager.Info(
                        $"Power action session check: WTSEnumerateSessions failed (error {Marshal.GetLastWin32Error()}); treating as not sole session.");
                    return false;
                }

                try
                {
                    int activeCount = 0;
                    // Entries are read by stepping the pointer by the marshalled struct size, so
                    // WTS_SESSION_INFO's layout must match the native array element.
                    int structSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));

                    for (int i = 0; i < count; i++)
                    {
                        var info = (WTS_SESSION_INFO)Marshal.PtrToStructure(sessionInfoPtr + (i * structSize), typeof(WTS_SESSION_INFO));
                        if (info.State == WTSActive)
                        {
                            activeCount++;
                        }
                    }

                    // Zero or one active session returns true, since this process's session was
                    // already confirmed as the console session.
                    if (activeCount > 1)
                    {
                        _loggingManager.Info(
                            $"Power action session check: {activeCount} active sessions on this machine; standing down.");
                        return false;
                    }

                    return true;
                }
                finally
                {
                    WTSFreeMemory(sessionInfoPtr);
                }
            }
            catch (Exception e)
            {
                _loggingManager.Error("Power action session check failed; treating as not sole session.", e);
                return false;
            }
        }

        // --- low-level helpers ------------------------------------------------

        private bool TryEnableShutdownPrivilege()
        {
            // Enables SeShutdownPrivilege on this process's token in three steps: open the token,
            // look up the privilege's LUID, then adjust. Every false return sets
            // _shutdownPrivilegeError first, so TryPerform reports the code from this call; on
            // success the field holds 0.
            IntPtr tokenHandle = IntPtr.Zero;

            try
            {
                // GetCurrentProcess gives a pseudo-handle that needs no closing; only the token
                // handle is closed in the finally.
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out tokenHandle))
                {
                    _shutdownPrivilegeError = Marshal.GetLastWin32Error();
                    _loggingManager.Info(
                        $"Power action: OpenProcessToken failed (error {_shutdownPrivilegeError}).");
                    return false;
                }

                // Asks for one privilege, enabled; the lookup below fills in its LUID.
                var newState = new TOKEN_PRIVILEGES
                {
                    PrivilegeCount = 1,
                    Attributes = SE_PRIVILEGE_ENABLED
                };

                // A null system name looks the privilege up on the local machine.
                if (!LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, out newState.Luid))
                {
                    _shutdownPrivilegeError = Marshal.GetLastWin32Error();
                    _loggingManager.Info(
                        $"Power action: LookupPrivilegeValue failed (error {_shutdownPrivilegeError}).");
                    return false;
                }

                // AdjustTokenPrivileges succeeds even when the privilege is not assigned;
                // that case shows as ERROR_NOT_ALL_ASSIGNED.
                bool adjusted = AdjustTokenPrivileges(tokenHandle, false, ref newState, 0, IntPtr.Zero, IntPtr.Zero);
                int lastError = Marshal.GetLastWin32Error();
                _shutdownPrivilegeError = lastError;

                if (!adjusted)
                {
                    _loggingManager.Info(
                        $"Power action: AdjustTokenPrivileges failed (error {lastError}). Standing down.");
                    return false;
                }

                if (lastError == ERROR_NOT_ALL_ASSIGNED)
                {
                    _loggingManager.Info(
                        "Power action: SeShutdownPrivilege is not assigned to this user; IT policy forbids the action. "
                        + "Standing down.");
                    return false;
                }

                // A successful call with any nonzero code, not only 1300, is still treated as a
                // failure.
                if (lastError != 0)
                {
                    _loggingManager.Info(
                        $"Power action: AdjustTokenPrivileges reported error {lastError}. Standing down.");
                    return false;
                }

                return true;
            }
            finally
            {
                // The token is closed only when OpenProcessToken opened one.
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }
            }
        }

        /// <summary>
        /// Returns the result unchanged and logs the last Win32 error when it is false.
        /// </summary>
        private bool Invoke(string apiName, bool result)
        {
            if (!result)
            {
                _loggingManager.Info(
                    $"Power action: {apiName} refused (error {Marshal.GetLastWin32Error()}). "
                    + "Standing down; the rule re-arms on next input.");
            }

            return result;
        }

        // --- P/Invoke surface -------------------------------------------------

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool LockWorkStation();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        /// <summary>
        /// U1 marshalling matches this API's one-byte BOOLEAN arguments and return value, unlike
        /// the four-byte BOOL of the other imports.
        /// </summary>
        [DllImport("powrprof.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SetSuspendState(
            [MarshalAs(UnmanagedType.U1)] bool hibernate,
            [MarshalAs(UnmanagedType.U1)] bool forceCritical,
            [MarshalAs(UnmanagedType.U1)] bool disableWakeEvent);

        /// <summary>
        /// No SetLastError here, because the call returns its NTSTATUS directly.
        /// </summary>
        [DllImport("powrprof.dll")]
        private static extern uint CallNtPowerInformation(
            int informationLevel,
            IntPtr inputBuffer,
            uint inputBufferSize,
            IntPtr outputBuffer,
            uint outputBufferSize);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(
            IntPtr tokenHandle,
            bool disableAllPrivileges,
            ref TOKEN_PRIVILEGES newState,
            int bufferLength,
            IntPtr previousState,
            IntPtr returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr hServer, int reserved, int version, ref IntPtr ppSessionInfo, ref int pCount);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Pack = 4 places Luid at offset 4, directly after the count, matching the native layout
        /// of one LUID followed by its attributes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        /// <summary>
        /// Element of the array that WTSEnumerateSessions returns; only State is read.
        /// </summary>
        private struct WTS_SESSION_INFO
        {
            public int SessionId;
            public IntPtr pWinStationName;
            public int State;
        }

        /// <summary>
        /// CharSet.Unicode with ExactSpelling false lets the runtime bind the wide-character entry
        /// point.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false)]
        private static extern uint InitiateShutdown(string lpMachineName, string lpMessage, uint dwGracePeriod, uint dwShutdownFlags, uint dwReason);
    }
}
