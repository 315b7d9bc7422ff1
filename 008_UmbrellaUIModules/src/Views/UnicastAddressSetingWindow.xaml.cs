using System.Windows;

namespace UmbrellaUIModules.Views
{
    /// <summary>
    /// Unicast address dialog; its view model closes it through the callback its service passes.
    /// </summary>
    public partial class UnicastAddressSetingWindow : Window
    {
        public UnicastAddressSetingWindow()
        {
            InitializeComponent();
        }
    }
}
