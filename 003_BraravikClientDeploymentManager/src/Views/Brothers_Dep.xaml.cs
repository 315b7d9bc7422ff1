using System.Windows;
using Braravik.Client.DeploymentManager.ViewModels;

namespace Braravik.Client.DeploymentManager.Views
{
    public partial class Brothers_Dep : Window
    {
        private readonly BrothersViewModel _viewModel = new BrothersViewModel();

        public Brothers_Dep()
        {
            InitializeComponent();
            DataContext = _viewModel;
            // The add and remove-all commands clear NewPassword; the box follows.
            _viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(BrothersViewModel.NewPassword) && string.IsNullOrEmpty(_viewModel.NewPassword))
                    NewPasswordBox.Clear();
            };
        }

        // A PasswordBox does not bind, so its text is handed to the view model here.
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = PasswordBox.Password;
        }

        private void NewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.NewPassword = NewPasswordBox.Password;
        }
    }
}
