/*
 * Declares two attached bool properties, DisplayBadge and IsError, that any DependencyObject can
 * carry. Both default to false and bind two-way by default. The static Get and Set pairs follow
 * the naming pattern XAML uses to reach attached properties.
 */
using System.Windows;

namespace UmbrellaUIModules.Common.Behavior;
public static class BadgeProperty
{
    /// <summary>
    /// The registered name "DisplayBadge" must match the Get/Set suffix for XAML to resolve the
    /// attached property.
    /// </summary>
    public static readonly DependencyProperty DisplayBadgeProperty =
       DependencyProperty.RegisterAttached(
           "DisplayBadge",
           typeof(bool),
           typeof(BadgeProperty),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static bool GetDisplayBadge(DependencyObject obj)
    {
        return (bool)obj.GetValue(DisplayBadgeProperty);
    }

    public static void SetDisplayBadge(DependencyObject obj, bool value)
    {
        obj.SetValue(DisplayBadgeProperty, value);
    }

    /// <summary>
    /// With BindsTwoWayByDefault, a binding on IsError writes changes back to its source without an
    /// explicit Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty IsErrorProperty =
      DependencyProperty.RegisterAttached(
          "IsError",
          typeof(bool),
          typeof(BadgeProperty),
          new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static bool GetIsError(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsErrorProperty);
    }

    public static void SetIsError(DependencyObject obj, bool value)
    {
        obj.SetValue(IsErrorProperty, value);
    }
}
