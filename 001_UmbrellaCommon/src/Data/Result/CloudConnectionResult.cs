/*
 * Callback result that keeps a reference to its parent result and, when built from one, copies the
 * values of matching properties.
 */
using System;
using System.Reflection;

namespace Umbrella.Common.Data.Result
{
    [Serializable]
    public class CloudConnectionResult : UmbrellaCallbackResult
    {
        public string ExtendedParam { get; set; }
        public UmbrellaCallbackResult Parent { get; set; }
        public CloudConnectionResult()
        {
        }

        public CloudConnectionResult(UmbrellaCallbackResult parent)
        {
            Parent = parent;
            foreach (var pro in parent.GetType().GetProperties())
            {
                // Each public property of the parent's runtime type is copied when this type has a
                // property of the same name, and skipped otherwise. If parent is itself a
                // CloudConnectionResult, its Parent is copied too, replacing the value set above.
                GetType().GetProperty(pro.Name)?.SetValue(this, pro.GetValue(parent, null), null);
            }
        }
    }
}
