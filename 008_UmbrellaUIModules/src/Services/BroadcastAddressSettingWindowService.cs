/*
 * Shows the broadcast address dialog for a single IPAddress. It also adapts that dialog to the
 * collection-editing ICollectionControllerService interface. A dialog that does not end with true,
 * or a null address from the view model, gives a failed Result.
 */
using System.Collections.Generic;
using System.Net;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;
using UmbrellaUIModules.Views;

namespace UmbrellaUIModules.Services
{
    public class BroadcastAddressSettingWindowService
        : DialogServiceCommon, IBroadcastAddressSettingWindowService, ICollectionControllerService
    {
        public BroadcastAddressSettingWindowService(System.Windows.Window? ownerWindow = null) : base(ownerWindow)
        {
        }

        public Result<IPAddress> ShowDialog(IPAddress ipAddress = null)
        {
            var viewModel = new BroadcastAddressSettingWindowViewModel(ipAddress);
            var window = new BroadcastAddressSettingWindow()
            {
                DataContext = viewModel,
            };

            var dialogResult = ShowDialog(window);

            if (!(dialogResult ?? false))
            {
                return new Result<IPAddress>().CreateFail();
            }

            // Get is called once for this check and again for the value.
            if (viewModel.Get() == null)
            {
                return new Result<IPAddress>().CreateFail();
            }

            return new Result<IPAddress>().CreateSuccess(viewModel.Get());
        }

        /// <summary>
        /// Interface entry point used for collection editing. Range entries fail at once without
        /// showing a dialog. Any other entry is edited through its Address, with null meaning a new
        /// address. A successful result is wrapped as one IPAddressInformation in a single-element
        /// sequence.
        /// </summary>
        Result<IEnumerable<ISettingInformation>> ICollectionControllerService.ShowDialog(ISettingInformation? settingInformation = null)
        {
            if (settingInformation is IPAddressRangeInformation)
            {
                return new Result<IEnumerable<ISettingInformation>>().CreateFail();
            }

            var ip = (settingInformation as IPAddressInformation)?.Address;
            var result = ShowDialog(ip);
            if (!result.IsSuccess)
            {
                return new Result<IEnumerable<ISettingInformation>>().CreateFail();
            }

            return new Result<IEnumerable<ISettingInformation>>().CreateSuccess(new IPAddressInformation(result.Value).ToEnumerable());
        }
    }
}
