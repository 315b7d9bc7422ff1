/*
 * Defines an attached Visibility value named BadgeVisibility that any element can carry, read and
 * written through the static get and set pair.
 */
using System.Windows;

namespace Bralenix.Views.Behavior
{
    public static class BadgeProperty
    {
        /// <summary>
        /// Elements that never set it report Collapsed, and bindings to it are two-way unless the
        /// binding itself says otherwise.
        /// </summary>
        public static readonly DependencyProperty BadgeVisibilityProperty =
            DependencyProperty.RegisterAttached("BadgeVisibility", typeof(Visibility), typeof(BadgeProperty),
                new FrameworkPropertyMetadata(System.Windows.Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static Visibility GetBadgeVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(BadgeVisibilityProperty);
        }

        public static void SetBadgeVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(BadgeVisibilityProperty, value);
        }
    }
}
