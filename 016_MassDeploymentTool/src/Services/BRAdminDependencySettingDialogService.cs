/*
 * Asks, in a screen-centred modal dialog, whether to depend on BRAdmin, and returns the choice, or
 * null if the dialog is closed without confirming. The view model reports the choice and any
 * entered password through a callback.
 */
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Windows;
using Umbrella.Common.ServiceSetting;

namespace MassDeploymentTool.Services
{
    internal class BRAdminDependencySettingDialogService : DialogServiceCommon
    {
        public BRAdminDependencySettingDialogService(Window ownerWindow = null) : base(ownerWindow) { }

        public static bool? ShowDialog(bool needPassword)
        {
            bool? answer = null;
            Window window = null;
            window = new BRAdminDependencySettingDialog
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                DataContext = new BraleNixDependencySettingDialogViewModel(
                    (isBRAdminDependency, password) =>
                    {
                        // A password is checked only when the dependency is chosen and the caller
                        // required one. A null password counts as wrong, and on a wrong one an
                        // error is shown and the dialog stays open.
                        if (isBRAdminDependency & needPassword)
                        {
                            var success = !(password == null || !ServiceSettingManager.CheckPassword(password, forMdt: true));

                            if (!success)
                            {
                                ErrorWindowManager.ShowError(Properties.Resources.APP_GENERIC_FILE_OPEN_PASSWORD_ERROR_MESSAGE);
                                return; // 何もしない
                            }
                        }

                        answer = isBRAdminDependency;
                        window?.Close();
                    },
                    needPassword)
            };
            window.ShowDialog();
            return answer;
        }
    }
}
