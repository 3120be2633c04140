using System.Windows.Controls;
using System.Windows.Input;

namespace CydaRel.Tracker.Windows.ViewComponent.Views
{
    /// <summary>A border that raises Click on a left click.</summary>
    public class ClickableBorder : Border
    {
        public event MouseButtonEventHandler Click;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Click?.Invoke(this, e);
        }
    }
}
