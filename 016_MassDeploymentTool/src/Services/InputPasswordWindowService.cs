/*
 * Asks for a password in a modal dialog and returns it as a success result, or a failure result
 * when the dialog does not end with a true result. All arguments go to the view model unchanged.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Windows;

namespace MassDeploymentTool.Services
{
    public class InputPasswordWindowService : DialogServiceCommon
    {
        public InputPasswordWindowService(Window ownerWindow = null) : base(ownerWindow)
        {
        }

        public ResultInfo<string> Show(string password = null, bool isPasswordVisible = false, bool isAllowEmpty = true, bool isAllowMultiByte = true)
        {
            var vm = new InputPasswordWindowViewModel(password, isPasswordVisible, isAllowEmpty, isAllowMultiByte);
            var window = new InputPasswordWindow { DataContext = vm };
            var result = this.ShowDialog(window);
            // A null result, as when the window is closed without a dialog result, is treated like
            // false.
            if (!result.GetValueOrDefault())
            {
                return ResultInfo<string>.CreateFail();
            }

            return ResultInfo<string>.CreateSuccess(vm.Password.Value);
        }
    }
}
