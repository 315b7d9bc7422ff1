/*
 * Shows an about dialog whose bindings come from a new AboutWindowViewModel. It opens modally over
 * a given owner or centred on the screen, and its OK button closes it.
 */
using System.Windows;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// AboutWindow.xaml に対する相互作用ロジック
    /// </summary>
    public partial class AboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            DataContext = new ViewModels.AboutWindowViewModel();
        }

        public void ShowDialongOnCenter(Window owner = null)
        {
            Owner = owner;
            // Centring on the screen is forced only when no owner is passed. ShowDialog then
            // blocks the caller until the window closes.
            if (Owner is null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            ShowDialog();
        }

        /// <summary>
        /// OKボタン押下イベント
        /// </summary>
        /// <param name="sender">send</param>
        /// <param name="e">e</param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            UmbrellaUIModules.Views.Helper.IconHelper.RemoveIcon(this);
        }
    }
}
