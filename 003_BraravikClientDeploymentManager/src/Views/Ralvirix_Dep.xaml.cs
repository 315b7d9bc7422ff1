using System.Windows;
using Braravik.Client.DeploymentManager.ViewModels;

namespace Braravik.Client.DeploymentManager.Views
{
    public partial class Ralvirix_Dep : Window
    {
        private readonly RalvirixViewModel _viewModel = new RalvirixViewModel();

        public Ralvirix_Dep()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        // A PasswordBox does not bind, so its text is handed to the view model here.
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = PasswordBox.Password;
        }
    }
}
