/*
 * Shows the licence information window modally through the shared dialog helper, setting no
 * DataContext here.
 */
using MassDeploymentTool.Views;
using System.Windows;

namespace MassDeploymentTool.Services
{
    public class LicenseWindowService : DialogServiceCommon
    {
        public LicenseWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public void ShowDialog()
        {
            var window = new LicenseWindow();
            this.ShowDialog(window);
        }
    }
}
