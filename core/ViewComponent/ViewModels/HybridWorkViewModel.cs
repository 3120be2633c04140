using System.Collections.Generic;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.ViewComponent.Interfaces.ViewModels;

namespace CydaRel.Tracker.Core.ViewComponent.ViewModels
{
    /// <summary>Where the user works today; a choice is sent to the server by the hybrid work service.</summary>
    public class HybridWorkViewModel : BindableBase, IHybridWorkViewModel
    {
        private string _selectedMode;

        public IReadOnlyList<string> Modes { get; } = new[] { "Office", "Home" };

        public string SelectedMode { get => _selectedMode; set => SetProperty(ref _selectedMode, value); }
    }
}
