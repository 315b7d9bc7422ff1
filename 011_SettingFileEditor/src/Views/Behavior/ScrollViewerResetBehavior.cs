/*
 * Scrolls the attached ScrollViewer back to the top each time the bound ResetTrigger value
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace SettingFileEditor.Views.Behavior
{
    // ソートされた際にスクロール位置をリセットするための対応
    public class ScrollViewerResetBehavior : Behavior<ScrollViewer>
    {
        // ソートが失敗した場合にスクロール位置をリセットしないための対応
        public static readonly DependencyProperty ResetTriggerProperty =
            DependencyProperty.Register(nameof(ResetTrigger), typeof(bool), typeof(ScrollViewerResetBehavior), new PropertyMetadata(default(bool), OnResetTriggerChanged));

        public bool ResetTrigger
        {
            get { return (bool)GetValue(ResetTriggerProperty); }
            set { SetValue(ResetTriggerProperty, value); }
        }

        /// <summary>
        /// Called only when the value actually changes, so the source must toggle it for each
        /// reset. Setting true twice scrolls once.
        /// </summary>
        private static void OnResetTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisObject = d as ScrollViewerResetBehavior;
            if (thisObject != null)
                thisObject.OnResetTriggerChanged();
        }

        private void OnResetTriggerChanged()
        {
            // Only the vertical offset is reset; the horizontal position is kept.
            AssociatedObject.ScrollToVerticalOffset(0);
        }
    }
}
