/*
 * Fills the supply dialog from one device: the model name, the four cartridge numbers, and whether
 * the device is mono. OK closes the window passed in. The URL button is shown and wired to one of
 * two sources, or hidden, and that choice is made once at construction.
 */
using System;
using System.Diagnostics;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;

namespace Bralenix.ViewModels.Dashboard
{
    /// <summary>
    /// ViewModel for Supplies Information
    /// </summary>
    public class SuppliesInformationViewModel : ViewModel
    {
        public ReactiveProperty<string> CyanType { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> MagentaType { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> YellowType { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> BlackType { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<string> ModelName { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<bool> IsUrlDisplay { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> IsMono { get; } = new ReactiveProperty<bool>();

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public ReactiveCommand OpenUrlCommand { get; } = new ReactiveCommand();

        public SuppliesInformationViewModel(DeviceDataVm dataVm, System.Windows.Window window)
        {
            ModelName.Value = dataVm.ModelName.Value;
            CyanType.Value = dataVm.SupplyCartridgeNumberC.Value;
            MagentaType.Value = dataVm.SupplyCartridgeNumberM.Value;
            YellowType.Value = dataVm.SupplyCartridgeNumberY.Value;
            BlackType.Value = dataVm.SupplyCartridgeNumberK.Value;
            IsMono.Value = dataVm.TonerInkVolume.Value.IsMono;

            OkCommand.Subscribe(_ => { window.Close(); });

            // A configured dashboard website URL takes precedence over the device's supply URL.
            // The setting is read again when the command runs, so a later change to it is picked
            // up.
            if (!string.IsNullOrEmpty(MainWindowViewModel.GlobalConfiguration.SectionDashBoard.WebsiteUrl))
            {
                IsUrlDisplay.Value = true;
                OpenUrlCommand.Subscribe(_ => OpenUrl(MainWindowViewModel.GlobalConfiguration.SectionDashBoard.WebsiteUrl));
            }
            else if (dataVm.SupplyUrlExits == true)
            {
                // Used only when no website URL is set and SupplyUrlExits is true; the shop
                // address is built from the model name and PC region language at click time.
                IsUrlDisplay.Value = true;
                OpenUrlCommand.Subscribe(_ => { OpenUrl(Umbrella.Common.SupplyUrlService.SupplyUrlService.GetOnlineShopURL(dataVm.ModelName.Value, dataVm.PcRegionLanguage).ToString()); });
            }
            else
            {
                // With no URL source the button is hidden and OpenUrlCommand has no subscriber, so
                // running it does nothing.
                IsUrlDisplay.Value = false;
            }
        }

        private void OpenUrl(string url)
        {
            try
            {
                // The URL is started as a process file name. Any exception is logged under the
                // user-operation category and not rethrown.
                Process.Start(new ProcessStartInfo(url));
            }
            catch
            {
                Logger.Error(LogCategory.UserOperation, "Failed to open Url.");
            }
        }
    }
}
