using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace UmbrellaUIModules.Common.Helper;

public static class DependencyObjectExHelper
{
    /// <summary>
    /// Walks the visual tree below the element, depth first, and yields every descendant of type T.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
    {
        if (parent == null)
        {
            yield break;
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found)
            {
                yield return found;
            }

            foreach (var descendant in FindVisualChildren<T>(child))
            {
                yield return descendant;
            }
        }
    }
}
