/*
 * Attaches a section item key and two output flags to any code element; the one- and two-argument
 * constructors chain to the three-argument one, passing false for any flag left out.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    public class SectionKeyAttribute : Attribute
    {
        public SectionKeyAttribute(string tempSectionItem) : this(tempSectionItem, false, false)
        {
        }
        public SectionKeyAttribute(string tempSectionItem, bool needCreate) : this(tempSectionItem, needCreate, false)
        {
        }
        public SectionKeyAttribute(string tempSectionItem, bool needCreate, bool appendOutputNew)
        {
            // The key is stored lower-cased with the invariant culture, so "Config" becomes
            // "config"; a null argument throws here.
            SectionItem = tempSectionItem.ToLowerInvariant();
            ForceOutput = needCreate;
            AppendOutputNew = appendOutputNew;
        }
        public virtual string SectionItem { get; }
        public virtual bool ForceOutput { get; }
        public virtual bool AppendOutputNew { get; }
    }
}
