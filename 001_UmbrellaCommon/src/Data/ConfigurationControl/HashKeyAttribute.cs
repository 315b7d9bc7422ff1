/*
 * Marker attribute whose only data is an Ext suffix defaulting to "hash".
 */
using System;

namespace Umbrella.Common.Data.ConfigurationControl
{
    [AttributeUsage(AttributeTargets.All)]
    internal class HashKeyAttribute : Attribute
    {
        public string Ext = "hash";
    }
}
