/*
 * Imports user32's GetCursorPos to read the mouse position in screen coordinates. Win32Point's
 * sequential layout of two ints matches the Win32 POINT structure, which the call fills through
 * the ref.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace Bralenix.Views.Behavior
{
    internal static class NativeMethods
    {
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        internal static extern bool GetCursorPos(ref Win32Point pt);

        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            public readonly int X;
            public readonly int Y;
        }
    }
}
