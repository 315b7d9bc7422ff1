/*
 * Returns the text of the StringValueAttribute on an enum member, or null when the member has
 * none. The lower-case variant passes that null through.
 */
using System;
using System.Reflection;

namespace UmbrellaUIModules.Models;

public static class EnumExtensions
{
    public static string GetString(this Enum value)
    {
        if (value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(StringValueAttribute), false) is
            StringValueAttribute[] attribs && attribs.Length != 0)
        {
            return attribs[0].Value;
        }

        return null;
    }

    public static string GetStringToLower(this Enum value)
    {
        return value.GetString()?.ToLower();
    }
}
