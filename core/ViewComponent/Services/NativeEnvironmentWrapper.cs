/*
 * Passes text to Environment.ExpandEnvironmentVariables, so a name such as %TEMP% is replaced and
 * an unknown name stays as written.
 */
using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

namespace CydaRel.Tracker.Core.ViewComponent.Services
{
    public class NativeEnvironmentWrapper : INativeEnvironmentWrapper
    {
        public string GetEnvironmentValue(string variable)
        {
            return Environment.ExpandEnvironmentVariables(variable);
        }
    }
}
