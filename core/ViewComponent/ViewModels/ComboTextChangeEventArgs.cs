using System;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>Tells the split view which time box changed and to what.</summary>
    public class ComboTextChangeEventArgs : EventArgs
    {
        public string PropartyName { get; set; }
        public TimeSpan PropartyValue { get; set; }
    }
}
