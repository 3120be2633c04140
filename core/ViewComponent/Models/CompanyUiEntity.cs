using System;

namespace CydaRel.Tracker.Core.ViewComponent.Models
{
    /// <summary>A company the user can log in to.</summary>
    public class CompanyUiEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
