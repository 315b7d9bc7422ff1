/*
 * Code-behind for the OAuth settings user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace UmbrellaUIModules.ApplicationSettings.Views.UserControls
{
    /// <summary>
    /// OAuthSettingsUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class OAuthSettingsUserControl : UserControl
    {
        public OAuthSettingsUserControl()
        {
            InitializeComponent();
        }
    }
}
