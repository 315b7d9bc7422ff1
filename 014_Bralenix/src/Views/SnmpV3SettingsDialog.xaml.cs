using System.Windows;

namespace Bralenix.Views
{
    /// <summary>
    /// ApplicationSettingWindowService sets its view model as DataContext. Once loaded,
    /// the view model is handed the window (it turns off cut, copy and paste in the password boxes).
    /// </summary>
    public partial class SnmpV3SettingsDialog : Window
    {
        public SnmpV3SettingsDialog()
        {
            InitializeComponent();
            Loaded += (sender, e) => (DataContext as ViewModels.Snmpv3SettingsViewModel)?.LoadedCommand.Execute(this);
        }
    }
}
