/*
 * Removes a WPF window's title-bar icon. It adds the dialog-modal-frame extended style, clears
 * both the small and the big icon with WM_SETICON, and then makes Windows redraw the frame. The
 * window's handle must already exist.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Bralenix.Views.Helper
{
    public class IconHelper
    {
        private const int GwlExStyle = -20;
        private const int WsExDlgModalFrame = 1;
        private const int SwpNoSize = 1;
        private const int SwpNoMove = 2;
        private const int SwpNoZorder = 0x4;
        private const int SwpFrameChanged = 0x20;
        private const uint WmSetIcon = 0x0080;
        private const int IconSmall = 0;
        private const int IconBig = 1;

        public static void RemoveIcon( Window window )
        {
            IntPtr handle = new WindowInteropHelper( window ).Handle;
            int win = NativeMethods.GetWindowLong(handle, GwlExStyle);
            NativeMethods.SetWindowLong( handle, GwlExStyle, win | WsExDlgModalFrame );
            NativeMethods.SendMessage( handle, WmSetIcon, new IntPtr( IconSmall ), IntPtr.Zero );
            NativeMethods.SendMessage( handle, WmSetIcon, new IntPtr( 1 ), IntPtr.Zero );
            // SWP_FRAMECHANGED makes the style change take effect, while the NoMove, NoSize and
            // NoZorder flags keep the position, size and stacking order as they are.
            NativeMethods.SetWindowPos( handle, IntPtr.Zero, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoZorder | SwpFrameChanged );
        }
    }
}
