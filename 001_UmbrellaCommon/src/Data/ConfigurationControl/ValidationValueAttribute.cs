using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    public class ValidationValueAttribute : Attribute
    {
        /// <summary>
        /// Takes the lower bound first, then the upper bound; both are stored unchanged, and their
        /// order is not checked.
        /// </summary>
        public ValidationValueAttribute(int tempMin, int tempMax)
        {
            Max = tempMax;
            Min = tempMin;
        }

        public virtual int Max { get; }
        public virtual int Min { get; }
    }
}
