/*
 * Shows the licence agreement dialog centred on the screen and returns true only if the accept
 * callback ran. Accepting sets a flag and closes the window, while declining only closes it and
 * leaves the flag unset.
 */
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Windows;

namespace MassDeploymentTool.Services
{
    public class EulaWindowService : DialogServiceCommon
    {
        private bool isEulaAccepted;

        private Window window;

        public EulaWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public bool ShowDialog()
        {
            this.window = new EulaWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                DataContext = new EulaWindowViewModel(() =>
                {
                    this.isEulaAccepted = true;
                    this.window?.Close();
                },
                () =>
                {
                    this.window?.Close();
                })
            };
            this.window.ShowDialog();
            return isEulaAccepted;
        }
    }
}
