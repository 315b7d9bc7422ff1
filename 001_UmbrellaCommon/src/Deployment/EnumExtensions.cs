/*
 * Lets enum members carry a text label through StringValueAttribute and reads that label back
 * using reflection.
 */
using System;
using System.Reflection;

namespace Umbrella.Common.Deployment
{
    public static class EnumExtensions
    {
        public static string GetString(this Enum value)
        {
            // Looks up the field named by value.ToString(), so value must be a single named
            // member. It returns null if the member has no StringValue attribute.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
            if (attributes == null || attributes.Length == 0)
            {
                return null;
            }
            return attributes[0].Value;
        }

        public static string GetStringToLower(this Enum value)
        {
            // A null label stays null; ToLower uses the current culture.
            return value.GetString()?.ToLower();
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
