/*
 * Lets the user drag the selected group out of a ListView while a half-transparent snapshot of its
 * row follows the pointer. A left press on a row arms the drag. The next move with the button held
 * builds a DragAdorner, starts DoDragDrop, and removes the adorner when that blocking call
 * returns. Meanwhile DragEnter, DragOver and DragLeave on the list move, show or hide the adorner.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Bralenix.ViewModels.ContentVMs;

using Microsoft.Xaml.Behaviors;


namespace Bralenix.Views.Behavior
{
    public class DragWithAdornerBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Created by InitializeAdornerLayer and cleared by FinishDragOperation after it is removed
        /// from the layer.
        /// </summary>
        private DragAdorner _dragAdorner;
        /// <summary>
        /// Pointer position at the press, replaced by the position at drag start;
        /// UpdateDragAdornerLocation measures movement from it.
        /// </summary>
        private Point _ptMouseDown;
        /// <summary>
        /// True when the last left press landed inside a ListViewItem container, so presses on
        /// empty space or on the scrollbars start no drag.
        /// </summary>
        private bool _pressedOnItem;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += listView_PreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove += listView_PreviewMouseMove;
            AssociatedObject.DragLeave += listView_DragLeave;
            AssociatedObject.DragEnter += listView_DragEnter;
            AssociatedObject.DragOver += listView_DragOver;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonDown -= listView_PreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove -= listView_PreviewMouseMove;
            AssociatedObject.DragLeave -= listView_DragLeave;
            AssociatedObject.DragEnter -= listView_DragEnter;
            AssociatedObject.DragOver -= listView_DragOver;
        }

        private void listView_DragOver(object sender, DragEventArgs e)
        {
            UpdateDragAdornerLocation();
        }

        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _ptMouseDown = GetMousePosition(AssociatedObject);
            _pressedOnItem = e.OriginalSource is DependencyObject source
                && ItemsControl.ContainerFromElement(AssociatedObject, source) is ListViewItem;
        }

        private void listView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts on any move with the left button held after a press on a row. There is no minimum distance.
            if (Mouse.LeftButton != MouseButtonState.Pressed || !_pressedOnItem)
            {
                return;
            }

            // The dragged row is the selected one, found by SelectedIndex, which is not
            // necessarily the row under the press.
            if (AssociatedObject.SelectedItem == null)
            {
                return;
            }

            var itemToDrag = GetListViewItem(AssociatedObject.SelectedIndex);

            if (itemToDrag == null)
            {
                return;
            }

            var adornerLayer = InitializeAdornerLayer(itemToDrag);
            // DoDragDrop blocks until the drop or cancel, so FinishDragOperation runs only after
            // the drag is over.
            PerformDragOperation();
            FinishDragOperation(adornerLayer);
        }

        private void listView_DragLeave(object sender, DragEventArgs e)
        {
            // DragLeave also fires when the pointer crosses between child elements, so the adorner
            // is hidden only when the cursor is really outside the list's bounds.
            if (!IsMouseOver(AssociatedObject))
            {
                if (_dragAdorner != null)
                {
                    _dragAdorner.Visibility = Visibility.Hidden;
                }
            }
        }

        private void listView_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;

            // This returns when no drag is running or the adorner is already showing; otherwise
            // the adorner is moved to the cursor before it is shown, so it does not appear at its
            // old spot.
            if (_dragAdorner == null || _dragAdorner.Visibility == Visibility.Visible)
            {
                return;
            }

            UpdateDragAdornerLocation();
            _dragAdorner.Visibility = Visibility.Visible;
        }

        private void FinishDragOperation(AdornerLayer adornerLayer)
        {
            if (adornerLayer == null)
            {
                return;
            }
            if (_dragAdorner == null)
            {
                // With no adorner of this behavior, every adorner on the ListView in this layer is
                // removed.
                var currentAdorners = adornerLayer.GetAdorners(AssociatedObject);
                currentAdorners?.ToList().ForEach(x => adornerLayer.Remove(x));
                return;
            }
            adornerLayer.Remove(_dragAdorner);
            _dragAdorner = null;
        }

        private ListViewItem GetListViewItem(int index)
        {
            // Until the containers are generated, and for rows that are not realized, the result
            // is null.
            if (AssociatedObject.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return AssociatedObject.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private AdornerLayer InitializeAdornerLayer(ListViewItem itemToDrag)
        {
            var visualBrush = new VisualBrush(itemToDrag);
            _dragAdorner = new DragAdorner(AssociatedObject, itemToDrag.RenderSize, visualBrush) { Opacity = 0.5 };
            var adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);
            adornerLayer?.Add(_dragAdorner);

            // Taking the position again here puts the adorner under the cursor even if the pointer
            // moved since the press.
            _ptMouseDown = GetMousePosition(AssociatedObject);

            return adornerLayer;
        }

        private bool IsMouseOver(Visual target)
        {
            var bounds = VisualTreeHelper.GetDescendantBounds(target);
            var mousePos = GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        private void PerformDragOperation()
        {
            // Only StaticGroupVm and SmartGroupVm items are dragged, with the item itself as the
            // data; for anything else no drag runs and the adorner is removed at once.
            if (AssociatedObject.SelectedItem is GroupVm listGroup)
            {
                switch (listGroup)
                {
                    case StaticGroupVm group:
                        DragDrop.DoDragDrop(AssociatedObject, group, DragDropEffects.Move);
                        break;
                    case SmartGroupVm group:
                        DragDrop.DoDragDrop(AssociatedObject, group, DragDropEffects.Move);
                        break;
                }
            }
        }

        public void UpdateDragAdornerLocation()
        {
            if (_dragAdorner != null)
            {
                var position = GetMousePosition(AssociatedObject);
                // The horizontal offset is the pointer's movement alone; the vertical offset is
                // the row's top plus the movement. For example, a start at (30,50), the cursor at
                // (45,90) and a row top of 48 give offsets (15, 88).
                var left = position.X - _ptMouseDown.X;
                var itemRelativePos = GetListViewItem(AssociatedObject.SelectedIndex).TranslatePoint(new Point(0, 0), AssociatedObject);
                var top = itemRelativePos.Y + (position.Y - _ptMouseDown.Y);
                _dragAdorner.SetOffsets(left, top);
            }
        }

        public Point GetMousePosition(Visual relativeTo)
        {
            var mousePosition = default(NativeMethods.Win32Point);
            // The cursor position is read in screen coordinates and converted by PointFromScreen
            // into relativeTo's space.
            NativeMethods.GetCursorPos(ref mousePosition);
            return relativeTo.PointFromScreen(new Point(mousePosition.X, mousePosition.Y));
        }
    }
}
