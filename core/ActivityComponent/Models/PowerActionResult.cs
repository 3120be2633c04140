/*
 * Holds the outcome of a power action. Because the constructor is private, an instance comes only
 * from Success or Failed. A success always carries the None failure reason and native error code
 * 0. A failure carries the reason and code it was given.
 */
using CydaRel.Tracker.Core.Common.Enums;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    public class PowerActionResult
    {
        private PowerActionResult(bool isSuccess, InactivityPowerActionFailureEnum failureReason, int nativeErrorCode)
        {
            IsSuccess = isSuccess;
            FailureReason = failureReason;
            NativeErrorCode = nativeErrorCode;
        }

        public bool IsSuccess { get; }
        public InactivityPowerActionFailureEnum FailureReason { get; }

        /// <summary>The Win32 error code of a failure, 0 on success.</summary>
        public int NativeErrorCode { get; }

        public static PowerActionResult Success()
        {
            return new PowerActionResult(true, InactivityPowerActionFailureEnum.None, 0);
        }

        public static PowerActionResult Failed(InactivityPowerActionFailureEnum reason, int nativeErrorCode)
        {
            return new PowerActionResult(false, reason, nativeErrorCode);
        }
    }
}
