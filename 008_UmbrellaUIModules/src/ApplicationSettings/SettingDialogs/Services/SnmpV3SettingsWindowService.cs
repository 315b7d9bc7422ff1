/*
 * Shows the SNMPv3 settings dialog modally over the owner window and returns the edited section
 * wrapped in a Result. ShowDialog builds the window, a message box service bound to that window
 * and the view model, whose completion callback sets DialogResult to true and closes the window.
 * Success requires both a true dialog result and a non-null value from the view model; any other
 * outcome gives a failed Result. The view model's subscriptions are disposed on both return paths.
 */
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.ApplicationSettings.ViewModels;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.Services;
using UmbrellaUIModules.Views;

namespace UmbrellaUIModules.ApplicationSettings.SettingDialogs.Services
{
    public class SnmpV3SettingsWindowService : DialogServiceCommon, ISnmpV3SettingsWindowService
    {
        public SnmpV3SettingsWindowService(Window ownerWindow) : base(ownerWindow)
        {
        }

        /// <summary>
        /// Open SNMPv3 setting dialog
        /// </summary>
        /// <param name="configurationSectionSNMP"></param>
        /// <returns></returns>
        public Result<ConfigurationSectionSNMP> ShowDialog(ConfigurationSectionSNMP configurationSectionSNMP)
        {
            var window = new SnmpV3SettingsDialog();

            //Create the instance
            var messageBoxService = new MessageBoxService(window);
            // Setting DialogResult before Close makes base.ShowDialog return true; closing the
            // window any other way leaves the result false or null and the method returns a
            // failure.
            var viewModel = new Snmpv3SettingsWindowViewModel(() =>
            {
                window.DialogResult = true;
                window.Close();
            }, messageBoxService, configurationSectionSNMP);
            //Binding ViewModel
            window.DataContext = viewModel;

            var result = base.ShowDialog(window);
            if (!(result ?? false))
            {
                viewModel.DisposeIObservable();
                return new Result<ConfigurationSectionSNMP>().CreateFail();
            }

            var data = viewModel.Get();
            viewModel.DisposeIObservable();

            return data == null ? new Result<ConfigurationSectionSNMP>().CreateFail()
                : new Result<ConfigurationSectionSNMP>().CreateSuccess(data);
        }
    }
}
