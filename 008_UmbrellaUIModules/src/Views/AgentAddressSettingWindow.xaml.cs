using System.Windows;

namespace UmbrellaUIModules.Views
{
    /// <summary>
    /// Agent address dialog; its view model closes it through the callback its service passes.
    /// </summary>
    public partial class AgentAddressSettingWindow : Window
    {
        public AgentAddressSettingWindow()
        {
            InitializeComponent();
        }
    }
}
