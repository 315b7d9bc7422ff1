/*
 * Shows the unicast address dialog modally. The usePublicPath flag given at construction is passed
 * to every view model it creates. Success is returned only if the dialog's accept callback set
 * DialogResult to true and the view model's Get returned a non-null result; otherwise the Result
 * fails.
 */
using System.Collections.Generic;
using System.Windows;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;
using UmbrellaUIModules.Views;

namespace UmbrellaUIModules.Services
{
    public class UnicastAddressSetingWindowService
        : DialogServiceCommon, IUnicastAddressSetingWindowService, ICollectionControllerService
    {
        /// <summary>
        /// Fixed for the life of the service and forwarded unchanged to each dialog's view model.
        /// </summary>
        private readonly bool usePublicPath;

        public UnicastAddressSetingWindowService(Window? ownerWindow = null, bool usePublicPath = false) : base(ownerWindow)
        {
            this.usePublicPath = usePublicPath;
        }

        public Result<IEnumerable<ISettingInformation>> ShowDialog(ISettingInformation settingInformation = null)
        {
            var window = new UnicastAddressSetingWindow();
            // The message box service is tied to this dialog window.
            var messageBoxService = new MessageBoxService(window);
            var viewModel = new UniCastAddressSettingWindowViewModel(() =>
            {
                window.DialogResult = true;
                window.Close();
            }, messageBoxService, settingInformation,usePublicPath:this.usePublicPath);

            window.DataContext = viewModel;

            var dialogResult = base.ShowDialog(window);

            // A null or false result, such as closing the window without the accept callback, is
            // treated as cancel.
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
