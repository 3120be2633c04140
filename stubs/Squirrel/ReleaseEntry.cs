// Part of the Squirrel updater stand-in (see UpdateManager.cs).
namespace Squirrel
{
    /// <summary>One release of the feed: its version and package file.</summary>
    public class ReleaseEntry
    {
        public string Version { get; set; }
        public string PackageFile { get; set; }

        public override string ToString()
        {
            return Version + " (" + PackageFile + ")";
        }
    }
}
