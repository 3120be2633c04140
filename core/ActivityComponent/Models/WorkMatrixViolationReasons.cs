/*
 * A reason for breaking a work-time rule, tagged with the rule it answers.
 */
using System;

namespace CydaRel.Tracker.Core.ActivityComponent.Models
{
    public class WorkMatrixViolationReasons
    {
        public Guid? Id { get; set; }
        public string Reason { get; set; }
        public string Description { get; set; }
        public RuleCategoryEnum? RuleCategoryEnum { get; set; }
    }
}
