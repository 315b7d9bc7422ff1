using System.Runtime.InteropServices;
using System.Text;

namespace Umbrella.Common.Util.Security
{
    /// <summary>
    /// The maker's native string merge (not part of this tree; its DllImport stays as the only way
    /// to it).
    /// </summary>
    internal static class NativeMethods
    {
        internal static class StringMerger
        {
            [DllImport("StringMerger.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void MergeString(byte version, string src1, string src2, string src3, string src4, StringBuilder buffer, int length);
        }
    }
}
