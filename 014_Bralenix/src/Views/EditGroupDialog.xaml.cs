/*
 * Code-behind for a dialog window. The Cancel button closes it, and the title-bar icon is removed
 * once the native window exists.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.Views.Helper;

namespace Bralenix.Views
{
    /// <summary>
    ///     EditGroupDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class EditGroupDialog : Window
    {
        public EditGroupDialog()
        {
            this.InitializeComponent();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Icon removal has to wait until this override runs, because WPF creates the window's
        /// Win32 handle only at this point.
        /// </summary>
        protected override void OnSourceInitialized( System.EventArgs e )
        {
            base.OnSourceInitialized( e );
            //この一行でウィンドウからアイコンを完全に取り除いています
            IconHelper.RemoveIcon( this );
        }
    }
}
