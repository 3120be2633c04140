namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public class InteractiveModeSettingsModel
    {
        public bool AbilityToPause { get; set; }
        public bool AbilityToSelectBreakReasons { get; set; }
        public bool AbilityToSelectIdleReasons { get; set; }
    }
}
