namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    public class InteractiveModeSettingsModel
    {
        public bool AbilityToPause { get; set; }
        public bool AbilityToSelectBreakReasons { get; set; }
        public bool AbilityToSelectIdleReasons { get; set; }

        /// <summary>The user may split an idle span into pieces of their own reasons.</summary>
        public bool AbilityToSplitAwayTime { get; set; }
    }
}
