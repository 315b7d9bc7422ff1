/*
 * Re-raises each wheel movement over a ListBox as a bubbling MouseWheel event from the ListBox
 * itself, so the elements that contain the list also receive it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

// ListBox内のScrollViewerがHorizontalScrollBarVisibility=Visible時、
// SlideBarが効かないため、動作補正する
namespace Bralenix.Views.Behavior
{
    public class ListBoxScrollViewerBehavior : Behavior<ListBox>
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
            // The new args copy the device, timestamp and Delta, but name MouseWheelEvent as the
            // event and the ListBox as the source; the original preview event is left unhandled.
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = sender };
            var parent = sender as ListBox;
            if (parent != null)
            {
                parent.RaiseEvent(eventArg);
            }
        }
    }
}
