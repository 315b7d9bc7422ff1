/*
 * Public attribute holding a numeric range: value_start becomes Min and value_end becomes Max, so
 * (0, 100) yields Min 0 and Max 100.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    public class ValidationValueAttribute : Attribute
    {
        public ValidationValueAttribute(int value_start, int value_end)
        {
            Max = value_end;
            Min = value_start;
        }

        public virtual int Max { get; }
        public virtual int Min { get; }
    }
}
