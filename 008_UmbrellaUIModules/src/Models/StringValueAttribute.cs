/*
 * Attaches fixed text to any target; EnumExtensions.GetString reads it back from enum members.
 */
using System;

namespace UmbrellaUIModules.Models;

[AttributeUsage(AttributeTargets.All)]
public class StringValueAttribute : Attribute
{
    // Attribute query用
    public StringValueAttribute(string value)
    {
        Value = value;
    }

    public string Value { get; }
}
