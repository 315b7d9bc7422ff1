/*
 * Attribute holding a regular-expression string passed at construction; Reg is read-only but
 * virtual, so subclasses may override it.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class ValidationRegExAttribute : Attribute
    {
        public ValidationRegExAttribute(string tempReg)
        {
            Reg = tempReg;
        }

        public virtual string Reg { get; }
    }
}
