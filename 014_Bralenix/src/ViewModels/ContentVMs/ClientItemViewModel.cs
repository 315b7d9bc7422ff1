/*
 * Wraps one client record from the Azure settings data as a bindable list row. The constructor
 * copies identifiers into plain fields and display values into reactive properties, turning the
 * machine id list into a count and the last update time into a sortable time string built with the
 * given format. IsSelected starts false for the view to toggle.
 */
using System;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.Azure;
using ClientConfigureSettings = Umbrella.Common.Data.Azure.ClientConfigureSettings;

namespace Bralenix.ViewModels.ContentVMs
{
    public class ClientItemViewModel : ViewModel
    {
        public ReactiveProperty<string> ClientName { get; } = new ReactiveProperty<string>(string.Empty);
        public string ClientPrimaryId;

        public ReactiveProperty<int> DeviceCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<string> ProfileName { get; } = new ReactiveProperty<string>(string.Empty);
        public string ProfileId;

        public string ClientId;

        public ReactiveProperty<CustomSortTimeString> LastUpdateTime { get; } = new ReactiveProperty<CustomSortTimeString>();

        public ClientSetting ClientSetting;

        public ReactiveProperty<string> Version { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

        public ClientItemViewModel(ClientConfigureSettings.ClientData clientData, string dataFormat)
        {
            this.ClientPrimaryId = clientData.ClientPrimaryId;

            this.ProfileId = clientData.ProfileId;
            this.ProfileName.Value = clientData.ProfileName;

            this.ClientId = clientData.ClientId;
            this.ClientName.Value = clientData.ClientName;

            // The count is read once here, so later changes to MachineIdList do not reach
            // DeviceCount; MachineIdList must be non-null.
            this.DeviceCount.Value = clientData.MachineIdList.Count;

            // The raw timestamp and dataFormat are both handed to CustomSortTimeString, which
            // decides display and sort order.
            this.LastUpdateTime.Value = new CustomSortTimeString(clientData.LastUpdateDateTime, dataFormat);

            this.ClientSetting = clientData.ClientSetting;
            // Version is read from the same ClientSetting stored just above, so ClientSetting must
            // be non-null.
            this.Version.Value = clientData.ClientSetting.ClientVersion;
        }
    }
}
