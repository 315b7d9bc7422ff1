using System.Windows.Input;
using System.Windows;
using Braravik.Client.DeploymentManager.Views;

namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// Start page view model that opens the deployment page for the chosen device type.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        public ICommand SelectBrothersCommand { get; }
        public ICommand SelectRalvirixCommand { get; }

        public MainViewModel()
        {
            SelectBrothersCommand = new RelayCommand(NavigateToBrothers);
            SelectRalvirixCommand = new RelayCommand(NavigateToRalvirix);
        }

        /// <summary>
        /// Does nothing unless the main window is a MainWindow. A new page is created on every
        /// selection, so device lists from a previous visit are not kept.
        /// </summary>
        private void NavigateToBrothers()
        {
            // Invoke runs the navigation on the UI thread, which WPF requires for creating and
            // showing pages.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is MainWindow main)
                {
                    main.NavigateToPage(new Brothers_Dep());
                }
            });
        }

        private void NavigateToRalvirix()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is MainWindow main)
                {
                    main.NavigateToPage(new Ralvirix_Dep());
                }
            });
        }
    }
}
