using System;
using System.Reflection;
using UmbrellaUIModules.Properties;

namespace UmbrellaUIModules.Common.Attributes;

/// <summary>
/// Names the resource string that describes an enum value.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MessageIDAttribute : Attribute
{
    public MessageIDAttribute(string messageID)
    {
        MessageID = messageID;
    }

    public string MessageID { get; }
}

public static class MessageIDAttributeHelper
{
    /// <summary>
    /// Returns the resource text named by the value's MessageID attribute; an empty ID or a value
    /// without the attribute gives an empty string.
    /// </summary>
    public static string GetMessageID(Enum value)
    {
        var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<MessageIDAttribute>();
        if (string.IsNullOrEmpty(attribute?.MessageID))
        {
            return string.Empty;
        }

        return Resources.ResourceManager.GetString(attribute.MessageID, Resources.Culture) ?? attribute.MessageID;
    }
}
