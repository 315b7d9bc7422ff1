/*
 * Opens the dashboard's detail and period dialogs. Each method creates the dialog and gives it a
 * view model built from the passed data, usually with the dialog itself, then shows it through the
 * inherited ShowDialog. Only the custom period dialog returns a value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.ViewModels.Dashboard;
using Bralenix.Views;
using Bralenix.Views.UserControls.Dashboard;
using UmbrellaUIModules.Services;

namespace Bralenix.Services
{
    public class DashboardService : DialogServiceCommon
    {
        public DashboardService() : base(null)
        {
        }

        public (bool,DateTimeOffset,DateTimeOffset) ShowCustomPeriodWindow(string startDateString, string endDateString)
        {
            var dialog = new CustomPeriodDialog();
            // using var disposes the view model when the method exits, after GetResult has
            // produced the return value; DisposeIObservable is called first, right after the
            // dialog returns.
            using var vm = new CustomPeriodDialogViewModel(dialog, startDateString, endDateString);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            vm.DisposeIObservable();
            return vm.GetResult();
        }

        public void ShowSuppliesInfoWindow(DeviceDataVm dataVm)
        {
            var dialog = new SuppliesInformationDialog();
            // The view model receives the dialog window itself rather than a close callback, as do
            // the other detail dialogs below.
            dialog.DataContext = new SuppliesInformationViewModel(dataVm, dialog);
            ShowDialog(dialog);
        }

        public void ShowConsumableDetail(List<DeviceDataVm> deviceVmList)
        {
            var dialog = new ConsumableReplacementWindow() ;
            dialog.DataContext = new ConsumableReplacementViewModel(deviceVmList, dialog);
            ShowDialog(dialog);
        }

        public void ShowClientDetail(List<ClientItemViewModel> clientList)
        {
            var dialog = new ClientDetailWindow();
            dialog.DataContext = new ClientDetailViewModel(clientList, dialog);
            ShowDialog(dialog);
        }

        public void ShowDetailsOfUsageWindow(List<DevicePrintVolumeVm> deviceVmList, string timeRange)
        {
            var dialog = new DetailsOfUsageDialog();
            dialog.DataContext = new DetailsOfUsageDialogViewModel(deviceVmList, timeRange, dialog);
            ShowDialog(dialog);
        }

        /// <summary>
        /// configuration is optional and passed to the view model as it is, null when omitted.
        /// </summary>
        public void ShowDetailsOfRequiringCertificateUpdateWindow(List<DeviceDataVm> deviceVmList, ConfigurationControl configuration = null)
        {
            var dialog = new DetailsOfRequiringCertificateUpdateDialog();
            dialog.DataContext = new DetailsOfRequiringCertificateUpdateDialogViewModel(deviceVmList, dialog, configuration);
            ShowDialog(dialog);
        }
    }
}
