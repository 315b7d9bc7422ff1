/*
 * Public attribute that attaches one string, given to the constructor, as Keyval on any target.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    public class EnumKeyValInfoAttribute : Attribute
    {
        public string Keyval;

        public EnumKeyValInfoAttribute(string str)
        {
            Keyval = str;
        }
    }
}
