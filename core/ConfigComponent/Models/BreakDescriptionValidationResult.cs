/*
 * Outcome of checking a break description: whether it passes, and a message.
 */
namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public class BreakDescriptionValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }
}
