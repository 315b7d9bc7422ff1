/*
 * Memberless marker attribute; only its presence on a target carries meaning.
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class DateFormatAttribute : Attribute
    {
    }
}
