using System.Windows;
using MassDeploymentTool.ViewModels;

namespace MassDeploymentTool.Views
{
    /// <summary>
    /// Asks for a password; OK closes with DialogResult true, which the service reads.
    /// </summary>
    public partial class InputPasswordWindow : Window
    {
        public InputPasswordWindow()
        {
            InitializeComponent();
            // PasswordBox.Password is not a dependency property and cannot be bound, so the view
            // model's value is copied in at Loaded, once DataContext is set.
            Loaded += (s, e) => PasswordBox.Password = (DataContext as InputPasswordWindowViewModel)?.Password.Value ?? string.Empty;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is InputPasswordWindowViewModel vm)
            {
                vm.Password.Value = PasswordBox.Password;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
