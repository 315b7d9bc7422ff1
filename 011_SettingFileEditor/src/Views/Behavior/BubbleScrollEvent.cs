/*
 * Stops an element from using mouse-wheel input itself and re-raises it as a bubbling MouseWheel
 * event, so an ancestor scroll viewer scrolls instead.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace SettingFileEditor.Views.Behavior
{
    // ComboBoxのスクロールイベントを親のScrollViewerに伝搬させるための対応
    public sealed class BubbleScrollEvent : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewMouseWheel += this.AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewMouseWheel -= this.AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the preview event suppresses the original wheel input. A new MouseWheel
            // event with the same device, timestamp and delta is then raised from the element and
            // bubbles to its ancestors.
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = UIElement.MouseWheelEvent;
            this.AssociatedObject.RaiseEvent(eventArg);
        }
    }
}
