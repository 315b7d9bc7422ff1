using System.Windows;
using Braravik.Client.DeploymentManager.ViewModels;

namespace Braravik.Client.DeploymentManager.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }

        /// <summary>
        /// Shows the deployment page and hides this window; the page's Back command closes it
        /// and shows this window again.
        /// </summary>
        public void NavigateToPage(Window page)
        {
            page.Show();
            Hide();
        }
    }
}
