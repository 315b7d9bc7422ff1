/*
 * Runs the add-device dialog modally and returns the chosen devices. The window's view model gets
 * this service as its listener. A selection stores a success result and closes the window, while
 * cancelling only closes it. ShowDialog returns whatever result is stored once the modal loop
 * ends.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.View.AddDevice;
using MassDeploymentTool.ViewModels.AddDevice;
using System.Collections.Generic;
using System.Windows;
using Umbrella.Common.Data.Device;

namespace MassDeploymentTool.Services
{
    public class AddDeviceWindowService : DialogServiceCommon, IAddDeviceWindowListener
    {
        private Window window;

        /// <summary>
        /// Starts as a failure, so closing the window without a selection reports failure.
        /// </summary>
        private ResultInfo<IEnumerable<DeviceData>> answer = ResultInfo<IEnumerable<DeviceData>>.CreateFail();

        public AddDeviceWindowService(Window ownerWindow = null) : base(ownerWindow) { }

        public ResultInfo<IEnumerable<DeviceData>> ShowDialog()
        {
            this.window = new AddDeviceWindow
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = new AddDeviceWindowViewModel(this)
            };

            this.window.ShowDialog();
            return this.answer;
        }

        private void Dismiss()
        {
            this.window?.Close();
        }

        public void DeviceSelected(IEnumerable<DeviceData> deviceDatas)
        {
            this.answer = ResultInfo<IEnumerable<DeviceData>>.CreateSuccess(deviceDatas);
            this.Dismiss();
        }

        public void DeviceSelectionCanceled()
        {
            this.Dismiss();
        }
    }
}
