/*
 * Attribute naming a subsection and flagging whether it is secret; omitting the second constructor
 * argument leaves IsSecret false.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class SubSectionNameAttribute : Attribute
    {
        public string Name;

        public bool IsSecret;

        public SubSectionNameAttribute(string name, bool isSecret = false)
        {
            Name = name;

            IsSecret = isSecret;
        }
    }
}
