/*
 * Converts an enum value to true when it equals the member named by the string ConverterParameter.
 * When the target becomes true, ConvertBack turns the parameter back into that enum member.
 */
using System.Windows;
using System;
using System.Windows.Data;
using System.Globalization;

namespace UmbrellaUIModules.Common.Converter;
public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (parameter is not string enumString)
            return DependencyProperty.UnsetValue;

        // A parameter that is not a member name of the value's type gives UnsetValue. For example,
        // value Red with parameter "Red" gives true, and with "Blue" gives false.
        if (!Enum.IsDefined(value.GetType(), enumString))
            return DependencyProperty.UnsetValue;

        var enumValue = Enum.Parse(value.GetType(), enumString);
        return value.Equals(enumValue);
    }

    public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (parameter is not string enumString)
            return DependencyProperty.UnsetValue;

        // An unchecked or null value gives UnsetValue, so the source is left unchanged and only a
        // true target writes back.
        if (value == null || (bool)value == false)
            return DependencyProperty.UnsetValue;

        return Enum.Parse(targetType, enumString);
    }
}
