/*
 * Code-behind for an export window that only loads its markup and, once its native window exists,
 * calls the helper that removes its icon.
 */
using System.Windows;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// ExportWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExportWindow
    {
        public ExportWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            UmbrellaUIModules.Views.Helper.IconHelper.RemoveIcon(this);
        }
    }
}
