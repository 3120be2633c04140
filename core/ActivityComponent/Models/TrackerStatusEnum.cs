/*
 * The kinds of span a day's record can hold.
 */
namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    public enum TrackerStatusEnum
    {
        Working,
        Break,
        Idle,
        Personal
    }
}
