/*
 * Shows the About dialog modally, giving it a fresh AboutWindowViewModel and leaving owner and
 * placement to the shared dialog helper.
 */
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Windows;

namespace MassDeploymentTool.Services
{
    internal class AboutWindowService : DialogServiceCommon
    {
        public AboutWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public void ShowDialog()
        {
            var w = new AboutWindow { DataContext = new AboutWindowViewModel() };
            this.ShowDialog(w);
        }
    }
}
