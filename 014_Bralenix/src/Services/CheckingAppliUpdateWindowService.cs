/*
 * Opens the application update-check window and starts it on the checking page. The window frame's
 * navigation is wrapped in a navigation service that the first view model receives, so later pages
 * are reached from inside the view models. Proxy settings are fetched through the supplied
 * function each time the window opens.
 */
using System;
using System.Windows;
using Bralenix.Properties;
using Bralenix.ViewModels.Update;
using Bralenix.Views.Update;
using Bralenix.Views.Update.Pages;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.Services;

namespace Bralenix.Services
{
    class CheckingAppliUpdateWindowService : DialogServiceCommon, IProcessingWindowService
    {
        private readonly Func<ConfigurationSectionProxy> _getProxySetting;
        public CheckingAppliUpdateWindowService(Func<ConfigurationSectionProxy> getProxySetting, Window ownerWindow = null) : base(ownerWindow)
        {
            _getProxySetting = getProxySetting;
        }

        public void ShowDialog()
        {
            var window = new CheckingAppliUpdateWindow { Title = Resources.CheckingAppliUpdateDlg_Title };
            var serviceNavigation = new CheckingAppliUpdateWindowNavigationService(window.Frame.NavigationService);
            // The checking text, the current proxy setting, a close action and the navigation
            // service go to the first page's view model.
            var vm = new CheckingUpdateNowPageViewModel(Resources.CheckingAppliUpdateDlg_TextBlock_Checking, _getProxySetting(), () => { window.Close(); }, serviceNavigation);

            var firstPage = new CheckingUpdateNowPage { DataContext = vm };

            // The start page is set before the window is shown, and the view model's subscriptions
            // are released after it returns.
            window.SetStartPage(firstPage);
            ShowDialog(window);
            vm.DisposeIObservable();
        }

    }
}
