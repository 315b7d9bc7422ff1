using System.Windows;

namespace Bralenix.Views
{
    /// <summary>
    /// Plain view; ApplicationSettingWindowService sets its view model as DataContext.
    /// </summary>
    public partial class SnmpV3SettingsDialog : Window
    {
        public SnmpV3SettingsDialog()
        {
            InitializeComponent();
        }
    }
}
