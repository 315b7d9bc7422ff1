/*
 * Scrolls a ScrollViewer vertically by half the wheel delta on each preview wheel event.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Bralenix.Views.Behavior
{
    public class ScrollViewBehavior : Behavior<ScrollViewer>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_OnMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_OnMouseWheel;
            base.OnDetaching();
        }
        private void AssociatedObject_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel turns away from the user, so 120 lowers the offset
            // by 60 and scrolls up, and -120 scrolls down by 60.
            AssociatedObject.ScrollToVerticalOffset(AssociatedObject.VerticalOffset - (e.Delta / 2.0));
        }
    }
}
