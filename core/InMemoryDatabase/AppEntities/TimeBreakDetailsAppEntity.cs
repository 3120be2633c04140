/*
 * Carries the display text of the break in progress, held in the shared in-memory db.
 */
namespace CydaRel.Tracker.Core.InMemoryDatabase.AppEntities
{
    /// <summary>The break in progress.</summary>
    public class TimeBreakDetailsAppEntity
    {
        public string BreakInDisplayTime { get; set; }
    }
}
