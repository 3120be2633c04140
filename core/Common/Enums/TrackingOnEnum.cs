/*
 * What tracking is based on: usage, or keyboard and mouse input.
 */
namespace CydaRel.Tracker.Core.Common.Enums
{
    public enum TrackingOnEnum
    {
        Usage,
        KeyboardAndMouse
    }
}
