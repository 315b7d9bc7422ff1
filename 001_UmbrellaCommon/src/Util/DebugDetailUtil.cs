/*
 * Calls to DebugWriteLineDetail compile only where DEBUG_DETAIL is defined; elsewhere the calls
 * and their argument expressions are dropped.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Umbrella.Common.Util
{
    /// <summary>
    ///     Debug with ConditionalAttribute
    /// </summary>
    public static class DebugDetailUtil
    {
        [Conditional("DEBUG_DETAIL")]
        public static void DebugWriteLineDetail(string format, params object[] args)
        {
        }
    }
}
