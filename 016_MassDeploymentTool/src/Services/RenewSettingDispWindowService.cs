/*
 * Shows the renew-setting display window modally for a given view model, which the window takes
 * through its constructor, using the shared owner and placement rules.
 */
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Windows;

namespace MassDeploymentTool.Services
{
    internal class RenewSettingDispWindowService : DialogServiceCommon
    {
        public RenewSettingDispWindowService(Window ownerWindow = null) : base(ownerWindow)
        {
        }

        public void Show(RenewSettingDispWindowViewModel vm)
        {
            var view = new RenewSettingDispWindow(vm);
            this.ShowDialog(view);
        }
    }
}
