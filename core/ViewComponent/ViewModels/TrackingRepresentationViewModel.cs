using System;
using CydaRel.Tracker.Core.ConfigComponent.Models;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    public class TrackingRepresentationViewModel
    {
        public static BreakDescriptionValidationResult ValidateBreakDescription(string description)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
