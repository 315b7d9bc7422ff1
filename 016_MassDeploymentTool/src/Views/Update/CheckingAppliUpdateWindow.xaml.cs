/*
 * Code-behind for a window that hosts a Frame and shows a start page handed to it before it loads,
 * with its icon and close button removed. SetStartPage stores the page, and Window_Loaded
 * navigates to it once.
 */
using System.Windows;
using System.Windows.Controls;
using UmbrellaUIModules.Views.Helper;
using UmbrellaUIModules.Common.Helper;

namespace MassDeploymentTool.Views.Update
{
    /// <summary>
    /// CheckingAppliUpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckingAppliUpdateWindow : Window
    {
        /// <summary>
        /// 開始ページを取得/設定します。
        /// </summary>
        private Page StartPage { get; set; }

        /// <summary>
        /// CheckingAppliUpdateWindowを初期化します。
        /// </summary>
        public CheckingAppliUpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ウィンドウのソースが設定されたときに呼び出されます。
        /// </summary>
        /// <param name="e">イベントデータ</param>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // These calls are placed here because the native window handle first exists at
            // OnSourceInitialized, after base has run.
            IconHelper.RemoveIcon(this);
            WindowHelper.RemoveCloseButton(this);
        }

        /// <summary>
        /// ウィンドウが読み込まれたときに呼ばれます
        /// </summary>
        /// <param name="sender">イベント発生源</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (StartPage != null)
            {
                Frame.Navigate(StartPage);
                // Clearing the page stops a later Loaded from navigating again; a page set after
                // Loaded has fired is not shown until Loaded runs again.
                StartPage = null;
            }
        }

        /// <summary>
        /// 開始ページを設定します。
        /// </summary>
        /// <param name="startPage">開始ページ</param>
        public void SetStartPage(Page startPage)
        {
            StartPage = startPage;
        }

    }
}
