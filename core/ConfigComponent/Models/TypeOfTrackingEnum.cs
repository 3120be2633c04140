/*
 * Whether tracking is automatic or manual; Automatic is the default value.
 */
namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public enum TypeOfTrackingEnum
    {
        Automatic,
        Manual
    }
}
