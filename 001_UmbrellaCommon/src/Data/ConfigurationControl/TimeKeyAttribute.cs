/*
 * Attribute exposing an hours-and-minutes pattern: hours 0–23 and minutes 0–59, each with an
 * optional leading zero, so "9:5" matches and "24:00" fails.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class TimeKeyAttribute : Attribute
    {
        public virtual string Reg { get; } = @"^([0-1][0-9]|[2][0-3]|[0-9]):([0-5][0-9]|[0-9])$";
    }
}
