using System.Windows;

namespace UmbrellaUIModules.Views
{
    /// <summary>
    /// SNMPv3 settings dialog; its view model closes it through the callback its service passes.
    /// </summary>
    public partial class SnmpV3SettingsDialog : Window
    {
        public SnmpV3SettingsDialog()
        {
            InitializeComponent();
        }
    }
}
