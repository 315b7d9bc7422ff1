/*
 * Shows the left-right resize cursor while the pointer is over a GridSplitter, by setting the
 * override cursor on enter and clearing it on leave.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Bralenix.Views.Behavior
{
    public class GridSplitterBehavior : Behavior<GridSplitter>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave += AssociatedObject_MouseLeave;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;
        }

        /// <summary>
        /// SizeWE is shown whatever the splitter's direction, so a splitter that resizes rows also
        /// shows it.
        /// </summary>
        private void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, not just this splitter, so it is
            // cleared when the pointer leaves.
            Mouse.OverrideCursor = Cursors.SizeWE;
        }
        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            // Setting null removes the override, so each element's own Cursor applies again.
            Mouse.OverrideCursor = null;
        }
    }
}
