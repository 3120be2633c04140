using System;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>The warning shown half-way to the idle prompt.</summary>
    public class HalfIdleTimeViewModel : IHalfIdleTimeViewModel
    {
        public void HandleWindowClickedToProveAsWorking()
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
