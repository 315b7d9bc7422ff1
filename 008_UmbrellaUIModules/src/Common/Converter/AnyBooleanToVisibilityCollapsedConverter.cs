/*
 * Multi-binding converter that gives Visible when any bound value is a true bool and Collapsed
 * otherwise. Non-bool values such as UnsetValue count as false, and an empty array gives
 * Collapsed. ConvertBack throws, so bindings using it must be one-way.
 */
using System.Windows;
using System;
using System.Windows.Data;
using System.Globalization;
using System.Linq;

namespace UmbrellaUIModules.Common.Converter;
public class AnyBooleanToVisibilityCollapsedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
           values.Any(v => v is bool b && b) ? Visibility.Visible : Visibility.Collapsed;

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
