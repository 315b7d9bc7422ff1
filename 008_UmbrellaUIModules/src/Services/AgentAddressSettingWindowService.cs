/*
 * Shows the agent address dialog modally and returns what it produced. The view model gets a
 * callback that marks the dialog accepted and closes it. Success is returned only if the dialog
 * ended with true and the view model's Get returned a non-null result.
 */
using System.Collections.Generic;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;
using UmbrellaUIModules.Views;

namespace UmbrellaUIModules.Services
{
    public class AgentAddressSettingWindowService
        : DialogServiceCommon, IAgentAddressSettingWindowService, ICollectionControllerService
    {
        public AgentAddressSettingWindowService(System.Windows.Window? ownerWindow = null) : base(ownerWindow)
        {
        }

        public Result<IEnumerable<ISettingInformation>> ShowDialog(ISettingInformation settingInformation = null)
        {
            var window = new AgentAddressSettingWindow();
            var messageBoxService = new MessageBoxService(window);
            // The callback is the only place here that sets DialogResult to true. Closing the
            // window any other way leaves it null or false, which becomes a failure below.
            var viewModel = new AgentAddressSettingWindowViewModel(() =>
            {
                window.DialogResult = true;
                window.Close();
            }, messageBoxService, settingInformation);

            window.DataContext = viewModel;

            var dialogResult = base.ShowDialog(window);

            // A null dialog result is treated as cancel.
            if (!(dialogResult ?? false))
            {
                return new Result<IEnumerable<ISettingInformation>>().CreateFail();
            }

            var result = viewModel.Get();

            if (result == null)
            {
                return new Result<IEnumerable<ISettingInformation>>().CreateFail();
            }

            return new Result<IEnumerable<ISettingInformation>>().CreateSuccess(result);
        }

    }
}
