using System;
using System.Windows;
using System.Windows.Interop;

namespace BRAdmin.Installer.Views
{
    public partial class MainWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The title bar has no close box, so the window is left only through the Close button and
        /// the exit code the view model decides.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var handle = new WindowInteropHelper(this).Handle;
            NativeMethods.SetWindowLong(handle, GWL_STYLE, NativeMethods.GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
