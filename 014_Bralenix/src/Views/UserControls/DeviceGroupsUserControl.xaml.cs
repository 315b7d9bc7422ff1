/*
 * Code-behind for a user control with a draggable left panel, a Ctrl+A shortcut and a submenu
 * handler. A thumb drag clamps the new panel width to 100–400, writes it into keyframes of three
 * storyboard resources and begins one of them, so later open and close animations use the dragged
 * width. Ctrl+A goes to the view model's select-all command.
 */
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// DeviceGroupsUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceGroupsUserControl : UserControl
    {
        /// <summary>
        /// Clamp bounds for the left panel width set by thumb drags.
        /// </summary>
        private const int MinLength = 100;
        private const int MaxLength = 400;
        public DeviceGroupsUserControl()
        {
            InitializeComponent();
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Ctrl+A also matches with Shift or Alt held; the DataContext must be a
            // MainWindowViewModel or the cast throws.
            if (e.Key == Key.A && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                ((MainWindowViewModel)this.DataContext).DataGridSelectAllCommand.Execute();
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }


        private void Thumb_OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Example: width 380 dragged by +50 gives 430, clamped to 400; 120 dragged by -40
            // gives 80, raised to 100.
            var fixSize = LeftPanel.Width + e.HorizontalChange;
            if (fixSize < MinLength)
            {
                fixSize = MinLength;
            }

            if(fixSize > MaxLength)
            {
                fixSize = MaxLength;
            }

            var sb = this.TryFindResource("StoryboardOpen") as Storyboard;
            if(sb?.Children != null && sb.Children.Count > 0)
            {
                if (sb.Children[0] is DoubleAnimationUsingKeyFrames d &&
                    d.KeyFrames != null &&
                    d.KeyFrames.Count > 0 )
                {
                    (d.KeyFrames[1] as EasingDoubleKeyFrame)?.SetValue(EasingDoubleKeyFrame.ValueProperty, fixSize);
                }
            }

            // Its start keyframe takes the current width and its end keyframe the clamped width,
            // so beginning it below animates between them.
            var sb1 = this.TryFindResource("StoryboardOpen1") as Storyboard;
            if(sb1?.Children != null && sb1.Children.Count > 0)
            {
                if (sb1.Children[0] is DoubleAnimationUsingKeyFrames d &&
                    d.KeyFrames != null &&
                    d.KeyFrames.Count > 0)
                {
                    (d.KeyFrames[0] as SplineDoubleKeyFrame)?.SetValue(SplineDoubleKeyFrame.ValueProperty, LeftPanel.Width);
                    (d.KeyFrames[1] as EasingDoubleKeyFrame)?.SetValue(EasingDoubleKeyFrame.ValueProperty, fixSize);
                }
            }

            // Closing then starts from the dragged width.
            var sb2 = this.TryFindResource("StoryboardClose") as Storyboard;
            if (sb2?.Children != null && sb2.Children.Count > 0)
            {
                if (sb2.Children[0] is DoubleAnimationUsingKeyFrames d &&
                    d.KeyFrames != null &&
                    d.KeyFrames.Count > 0)
                {
                    (d.KeyFrames[0] as SplineDoubleKeyFrame)?.SetValue(SplineDoubleKeyFrame.ValueProperty, fixSize);
                }
            };

            
            sb1?.Begin();
        }

        private void MenuItem_OnSubmenuOpened(object sender, RoutedEventArgs e)
        {
            var deMenuItem = sender as MenuItem;
            // A null sender or DataContext yields null and does nothing; a DataContext of another
            // type makes the cast throw.
            var vm = (AzureProfileVm)deMenuItem?.DataContext;
            if (vm != null)
            {
                // Any failure here, such as a menu with fewer than two items, is swallowed and
                // leaves the item unchanged.
                try
                {
                    ((MenuItem)deMenuItem.Items[1]).IsEnabled = vm.GetAzureProfileInfo().Active;
                }
                catch { }
            }
        }

        // Prevent the focused tree item from scrolling to its original position,
        // as the tree view will scroll the item into view when the item gains focus.
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
