using System;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>A break or idle reason; QuestionJson holds its follow-up questions.</summary>
    public class BreakReasonsModel
    {
        public Guid Id { get; set; }
        public string BreakReason { get; set; }
        public string Description { get; set; }
        public bool IsWorking { get; set; }
        public bool IsProductive { get; set; }
        public string QuestionJson { get; set; }
    }
}
