namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>A follow-up question of a break reason and the user's answer.</summary>
    public class BreakQuestion : Common.BindableBase
    {
        private string _answer;

        public string Question { get; set; }
        public bool IsRequired { get; set; }
        public string Answer { get => _answer; set => SetProperty(ref _answer, value); }
    }
}
