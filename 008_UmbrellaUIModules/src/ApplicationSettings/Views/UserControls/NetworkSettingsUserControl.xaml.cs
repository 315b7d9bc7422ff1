/*
 * Code-behind for the network settings user control; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace UmbrellaUIModules.ApplicationSettings.Views.UserControls
{
    /// <summary>
    /// NetworkSettingsUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NetworkSettingsUserControl : UserControl
    {
        public NetworkSettingsUserControl()
        {
            InitializeComponent();
        }
    }
}
