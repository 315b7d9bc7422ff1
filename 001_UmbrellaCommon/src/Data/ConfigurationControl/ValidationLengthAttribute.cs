/*
 * Public attribute holding a minimum and maximum length; the constructor takes min first, so (1,
 * 20) gives MinLength 1 and MaxLength 20.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    public class ValidationLengthAttribute : Attribute
    {
        public ValidationLengthAttribute(int minLen, int maxLen)
        {
            MaxLength = maxLen;
            MinLength = minLen;
        }

        public virtual int MaxLength { get; }
        public virtual int MinLength { get; }
    }
}
