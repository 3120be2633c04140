using System;
using Unity;

namespace CydaRel.Tracker.Core.Common
{
    public static class Utilities
    {
        /// <summary>
        /// Runs the action; an exception is logged under the description and swallowed.
        /// </summary>
        public static void TryCatch(string description, Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                LogError(description, exception);
            }
        }

        /// <summary>
        /// Returns the function's result, or the default value after logging its exception.
        /// </summary>
        public static T TryCatchFunc<T>(string description, Func<T> func, T defaultValue)
        {
            try
            {
                return func();
            }
            catch (Exception exception)
            {
                LogError(description, exception);
                return defaultValue;
            }
        }

        /// <summary>A registry value may not be null: a missing id is stored as the empty Guid.</summary>
        public static object EnsureNotNull(Guid? value)
        {
            return value ?? Guid.Empty;
        }

        public static object EnsureNotNull(string value)
        {
            return value ?? string.Empty;
        }

        private static void LogError(string description, Exception exception)
        {
            if (ApplicationUnityConfig.UnityContainer.IsRegistered<ILoggingManager>())
            {
                ApplicationUnityConfig.UnityContainer.Resolve<ILoggingManager>().Error(exception, description);
            }
        }
    }
}
