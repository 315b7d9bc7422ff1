/*
 * Window utilities shared by the views. They enable or gray the system-menu Close command, shrink
 * a window to fit the screen or a parent window while keeping its aspect ratio, and persist window
 * bounds between sessions. Saving copies the bounds into App.SizeModel and writes it as XML to a
 * per-product folder under LocalApplicationData. Recovering reads that file back into
 * App.SizeModel, applies it, and reports success through IsRecover.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;
using System.Xml;
using System.Runtime.InteropServices;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Log;


namespace Bralenix.Views.Helper
{
    public static class WindowHelper
    {
        #region CloseButtonActive
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_ENABLED = 0x00000000;
        private const uint SC_CLOSE = 0x0000F060;


        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        private static extern IntPtr GetSystemMenu( IntPtr hWnd, bool bRevert );

        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        private static extern bool EnableMenuItem( IntPtr hMenu, uint uIDEnableItem, uint uEnable );

        /// <summary>
        /// Needs the window's native handle, so call it from OnSourceInitialized or later. If no
        /// system menu comes back, nothing changes.
        /// </summary>
        public static void EnableCloseButton( Window window, bool enable )
        {
            var windowInteropHelper = new WindowInteropHelper( window );

            var hWnd = windowInteropHelper.Handle;
            var hMenu = GetSystemMenu( hWnd, false );
            if (hMenu != IntPtr.Zero)
            {
                // MF_BYCOMMAND makes SC_CLOSE count as a command ID rather than a menu position.
                // Graying that item also disables the title-bar Close button.
                EnableMenuItem( hMenu, SC_CLOSE, MF_BYCOMMAND | (enable ? MF_ENABLED : MF_GRAYED) );
            }
        }
        #endregion CloseButtonActive

        #region WindowSize : Launch
        /// <summary>
        /// Shrinks the window to fit the work area without changing its aspect ratio, then centers
        /// it. Example: a 1600×1200 window on a 1920×1040 work area gets height 1040 and width
        /// 1.333×1040 ≈ 1387. That width fits, so Left = (1920 − 1387) / 2 ≈ 267 and Top = 0. A
        /// window that already fits keeps its size and is only centered.
        /// </summary>
        public static void FitScreen( this Window window )
        {
            var size = new Size( window.Width, window.Height );

            // Width or Height is NaN when left on Auto, so the application's default main-window
            // size is used instead.
            if (double.IsNaN( window.Width ) || double.IsNaN( window.Height ))
            {
                size = new Size( App.DefaultMainWindowWidth, App.DefaultMainWindowHeight );
            }

            var ratio = size.Width / size.Height;

            var workAreaHeight = SystemParameters.WorkArea.Height;
            var workAreaWidth = SystemParameters.WorkArea.Width;

            // 高さ > 幅 > 4 : 3
            // 幅 > 高さ > 4 : 3
            // の順で スクリーンサイズに アジャストさせる。
            if (size.Height > workAreaHeight)
            {
                size.Height = workAreaHeight;
                size.Width = ratio * size.Height;

                ratio = size.Width / size.Height;

                // A very wide window can still overflow after the height cut. This second check
                // shrinks both dimensions again by the same ratio.
                if (size.Width > workAreaWidth)
                {
                    size.Width = workAreaWidth;
                    size.Height = size.Width / ratio;
                }
            }
            else if (size.Width > workAreaWidth)
            {
                size.Width = workAreaWidth;
                size.Height = size.Width / ratio;

                ratio = size.Width / size.Height;

                if (size.Height > workAreaHeight)
                {
                    size.Height = workAreaHeight;
                    size.Width = ratio * size.Width;
                }
            }

            window.Height = size.Height;
            window.Width = size.Width;
            window.Left = (workAreaWidth - window.Width) / 2.0;
            window.Top = (workAreaHeight - window.Height) / 2.0;
        }

        /// <summary>
        /// Applies the same fit as FitScreen, but against another window's size, and then centers
        /// self over that window using its Left and Top. Self needs numeric Width and Height,
        /// because NaN would carry through the ratio into every result.
        /// </summary>
        public static void FitBaseWindow( this Window self, Window baseWindow )
        {
            var ratio = self.Width / self.Height;

            // 高さ > 幅 > 4 : 3
            // 幅 > 高さ > 4 : 3
            // の順で スクリーンサイズに アジャストさせる。
            if (self.Height > baseWindow.Height)
            {
                self.Height = baseWindow.Height;
                self.Width = ratio * self.Height;

                ratio = self.Width / self.Height;

                if (self.Width > baseWindow.Width)
                {
                    self.Width = baseWindow.Width;
                    self.Height = self.Width / ratio;
                }
            }
            else if (self.Width > baseWindow.Width)
            {
                self.Width = baseWindow.Width;
                self.Height = self.Width / ratio;

                ratio = self.Width / self.Height;

                if (self.Height > baseWindow.Height)
                {
                    self.Height = baseWindow.Height;
                    self.Width = ratio * self.Width;
                }
            }

            self.Left = baseWindow.Left + ( baseWindow.Width - self.Width ) / 2.0;
            self.Top = baseWindow.Top + ( baseWindow.Height - self.Height ) / 2.0;
        }
        #endregion WindowSize : Launch

        #region WindowSize : Change Save or Recover by window open
        /// <summary>
        /// Stores the maximized flag and the normal bounds in App.SizeModel and writes them to
        /// Size.config. Any failure is logged at Debug level and swallowed, and nothing is written.
        /// </summary>
        public static void SaveWindowBounds( this Window self )
        {
            try
            {
                string parentDir = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) + Path.Combine( @"\Northwind\" + AppInfo.GetProductName( AppInfo.Pro4RegistryPath ) );

                if (!Directory.Exists( parentDir ))
                {
                    Directory.CreateDirectory( parentDir );
                }

                string appfilePathName = parentDir + Path.Combine( @"\Size.config" );

                // The flag must be read before the state is reset on the next line, or it would
                // always be false. Resetting to Normal makes Width, Height, Left and Top report
                // the restored bounds rather than the maximized ones.
                App.SizeModel.WindowMaximized = (self.WindowState == WindowState.Maximized);
                self.WindowState = WindowState.Normal;
                App.SizeModel.WindowWidth = self.Width;
                App.SizeModel.WindowHeight = self.Height;
                App.SizeModel.WindowX = self.Left;
                App.SizeModel.WindowY = self.Top;

                XmlDocument doc = new XmlDocument();
                string xml = XmlSerialize<SizeModel>( App.SizeModel );
                doc.LoadXml( xml );
                doc.Save( appfilePathName );
            }
            catch (Exception ex)
            {
                Logger.Debug( LogCategory.AllSection, ex.Message );
            }
        }

        /// <summary>
        /// Loads Size.config into App.SizeModel and applies it to the window; any value that fails
        /// the checks below keeps the window's current setting. With no file, or on an exception
        /// (which is logged), IsRecover becomes false. Call this before the window loads, because
        /// maximizing waits for Loaded.
        /// </summary>
        public static void RecoverWindowBounds( this Window self )
        {
            try
            {
                string appfilePathName = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ) +
                    Path.Combine( @"\Northwind\" + AppInfo.GetProductName( AppInfo.Pro4RegistryPath ) ) +
                    Path.Combine( @"\Size.config" );


                if (!File.Exists( appfilePathName ))
                {
                    App.SizeModel.IsRecover = false;
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load( appfilePathName );

                App.SizeModel = DeSerializer<SizeModel>( doc.InnerXml );


                double width = self.Width;
                double height = self.Height;

                // A saved size is used only if it is positive and no larger than the virtual
                // screen spanning all monitors.
                if (0 < App.SizeModel.WindowWidth && App.SizeModel.WindowWidth <= SystemParameters.VirtualScreenWidth)
                {
                    width = App.SizeModel.WindowWidth;
                }

                if (0 < App.SizeModel.WindowHeight && App.SizeModel.WindowHeight <= SystemParameters.VirtualScreenHeight)
                {
                    height = App.SizeModel.WindowHeight;
                }

                // The saved X is accepted if the window stays within the virtual screen widened by
                // OverIndex × width on each side. Example: a virtual screen from 0 to 1920 with
                // width 1000 allows X down to −800, and X plus the saved width up to 2720.
                // Otherwise a window narrower than the work area is centered. If neither holds,
                // Width and Left are not set.
                if (App.SizeModel.WindowX >= SystemParameters.VirtualScreenLeft - OverIndex * width &&
                    App.SizeModel.WindowX + App.SizeModel.WindowWidth <= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth + OverIndex * width)
                {
                    self.Width = width;
                    self.Left = App.SizeModel.WindowX;
                }
                else if (App.SizeModel.WindowWidth < SystemParameters.WorkArea.Width)
                {
                    self.Width = width;
                    self.Left = (SystemParameters.WorkArea.Width - self.Width) / 2.0;
                }

                if (App.SizeModel.WindowY >= SystemParameters.VirtualScreenTop - OverIndex * height &&
                    App.SizeModel.WindowY + App.SizeModel.WindowHeight <= SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight + OverIndex * height)
                {
                    self.Height = height;
                    self.Top = App.SizeModel.WindowY;
                }
                else if (App.SizeModel.WindowHeight < SystemParameters.WorkArea.Height)
                {
                    self.Height = height;
                    self.Top = (SystemParameters.WorkArea.Height - self.Height) / 2.0;
                }

                if (App.SizeModel.WindowMaximized)
                {
                    // Maximizing on Loaded lets the bounds set above become the normal bounds the
                    // window returns to when restored. Each call adds another handler.
                    self.Loaded += (o, e) => { self.WindowState = WindowState.Maximized; };
                }

                App.SizeModel.IsRecover = true;
            }
            catch (Exception ex)
            {
                Logger.Debug( LogCategory.AllSection, ex.Message );
                App.SizeModel.IsRecover = false;
            }
        }

		/// <summary>
        /// XMLにシリアライズする
		/// </summary>
        /// <param name="obj">オブジェクト</param>
        /// <returns>XML文字列</returns>
        public static string XmlSerialize<T>(T obj)
        {
            // Serializes by obj's runtime type rather than by T, and a null obj throws. ToString
            // still returns the text after Close, because StringWriter keeps its buffer.
            using (StringWriter writer = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(writer, obj);
                writer.Close();
                return writer.ToString();
            }
        }
		/// <summary>
        /// xmlからデシリアライズする
		/// </summary>
        /// <param name="strXml">XML文字列</param>
        /// <returns>デシリアイズしたクラス</returns>
        public static T DeSerializer<T>(string strXml) where T : class
        {
            using (StringReader reader = new StringReader(strXml))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // The as cast turns a root of another type into null instead of throwing.
                return serializer.Deserialize(reader) as T;
            }
        }

        #endregion WindowSize : Change Save or Recover by window open

        /// <summary>
        /// The fraction of the window's own width or height that may lie outside the virtual screen
        /// before saved coordinates are rejected.
        /// </summary>
        private const double OverIndex = 0.80;
    }
}
