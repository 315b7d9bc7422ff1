using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Bralenix.Views.Behavior
{
    /// <summary>
    /// Draws an image of the dragged row over the list, moved by SetOffsets.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly Size _size;
        private readonly Brush _brush;
        private double _left;
        private double _top;

        public DragAdorner(UIElement adornedElement, Size size, Brush brush)
            : base(adornedElement)
        {
            _size = size;
            _brush = brush;
            // The image must not take the mouse, or drag-over and drop events would hit it and not
            // reach the list beneath.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The offsets are in the adorned element's coordinates. Without an AdornerLayer parent the
        /// values are stored but nothing is redrawn.
        /// </summary>
        public void SetOffsets(double left, double top)
        {
            _left = left;
            _top = top;
            (Parent as AdornerLayer)?.Update(AdornedElement);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_brush, null, new Rect(new Point(_left, _top), _size));
        }
    }
}
