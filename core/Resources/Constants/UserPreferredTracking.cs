/*
 * Tracking preference enum; its only member, NonProductive, has value 0.
 */
namespace CydaRel.Tracker.Core.Resources.Constants
{
    public enum UserPreferredTracking
    {
        NonProductive
    }
}
