/*
 * Extension method that deep-copies a value through DeepCopyUtil and casts the result back to T.
 */
using Umbrella.Common.Util;

namespace Bralenix.Models
{
    public static class DeepCopyHelper
    {
        public static T DeepCopy<T>(this T target)
            => (T)DeepCopyUtil.DeepCopy(target);
    }
}
