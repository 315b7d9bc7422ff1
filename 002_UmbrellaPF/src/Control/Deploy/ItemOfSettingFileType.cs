using System;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Setting file items that may be sent to a device as an empty string.
    /// </summary>
    public enum ItemOfSettingFileType
    {
        Default,
        LanNodeName,
        WLanNodeName,
        Contact,
        Location,
    }

    /// <summary>
    /// Names the setting file item a SendingEmptyStringToDeviceSettings switch stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingTypeValueAttribute : Attribute
    {
        public ItemOfSettingFileType Value { get; }

        public SettingTypeValueAttribute(ItemOfSettingFileType value)
        {
            Value = value;
        }
    }
}
