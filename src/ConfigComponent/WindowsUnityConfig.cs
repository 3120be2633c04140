using System;
using Unity;

namespace CydaRel.Tracker.Windows.ConfigComponent
{
    public class WindowsUnityConfig
    {
        public static WindowsUnityConfig Instance { get; } = new WindowsUnityConfig();

        public IUnityContainer SetUpUnity(bool isSilentInstallerBuild)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
