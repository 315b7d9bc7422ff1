/*
 * Hosts update-check pages in a frame. The caller passes the start page with SetStartPage before
 * the window loads, and Loaded navigates to it once.
 */
using System.Windows;
using System.Windows.Controls;
using UmbrellaUIModules.Common.Helper;
using UmbrellaUIModules.Views.Helper;

namespace Bralenix.Views.Update
{
    /// <summary>
    /// CheckingAppliUpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckingAppliUpdateWindow : Window
    {
        private Page StartPage { get; set; }

        public CheckingAppliUpdateWindow()
        {
            InitializeComponent();
        }

        public void SetStartPage( Page startPage )
        {
            StartPage = startPage;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // The native handle exists only after the base call, and both title-bar changes below
            // need it.
            base.OnSourceInitialized(e);

            //この一行でウィンドウからアイコンを完全に取り除いています
            IconHelper.RemoveIcon( this );

            //ウインドウ右上の閉じるボタンを押せなくする処理を入れています
            WindowHelper.RemoveCloseButton( this );

        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            if (StartPage != null)
            {
                Frame.Navigate( StartPage );
                // Clearing the page stops a later Loaded event from navigating to it again.
                StartPage = null;
            }
        }
    }
}
