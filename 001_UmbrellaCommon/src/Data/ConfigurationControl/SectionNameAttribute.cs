/*
 * Tags any code element with a name plus secret and pseudo-list flags, all held in public fields
 * that can be changed after construction.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class SectionNameAttribute : Attribute
    {
        public string Name;
        public bool IsSecret;
        public bool HasPseudoList;
        public SectionNameAttribute(string name) : this(name, false, false) { }
        /// <summary>
        /// A call with only a name binds to the one-argument overload, because C# prefers the
        /// candidate that needs no default arguments.
        /// </summary>
        public SectionNameAttribute(string name, bool isSecret = false) : this(name, isSecret, false) { }
        public SectionNameAttribute(string name, bool isSecret = false, bool hasPseudoList = false)
        {
            // The name is stored exactly as given, with no case change.
            Name = name;
            IsSecret = isSecret;
            HasPseudoList = hasPseudoList;
        }
    }
}
