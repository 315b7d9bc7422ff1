using System.Windows;

namespace UmbrellaUIModules.Views
{
    /// <summary>
    /// Broadcast address dialog; OK accepts the address bound to the view model.
    /// </summary>
    public partial class BroadcastAddressSettingWindow : Window
    {
        public BroadcastAddressSettingWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
