using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Util;
using UmbrellaUIModules.Common.Models;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.Properties;

namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// Unicast address dialog: one address, an address range, a node name or the entries of an
    /// address-list file; when adding devices, USB or Azure may be chosen instead. OK checks the
    /// entry, keeps it and closes; Get returns the entries (null before OK and for USB/Azure).
    /// </summary>
    public class UniCastAddressSettingWindowViewModel : ViewModel
    {
        private readonly IMessageBoxService messageBoxService;

        /// <summary>
        /// Stays null until OK accepts an entry, and is set back to null when OK is pressed with
        /// USB or Azure chosen.
        /// </summary>
        private IEnumerable<ISettingInformation> result;

        public ReactiveProperty<UnicastSettingType> SettingType { get; }

        public ReactiveProperty<IPAddress> IPAddress { get; }

        public ReactiveProperty<IPAddress> RangeStartAddress { get; }

        public ReactiveProperty<IPAddress> RangeEndAddress { get; }

        public ReactiveProperty<string> NodeName { get; }

        public ReactiveProperty<string> FilePath { get; }

        /// <summary>USB and Azure are offered only when the dialog adds devices.</summary>
        public ReactiveProperty<bool> CanSelectUsb { get; }

        public ReactiveProperty<bool> CanSelectAzure { get; }

        public ReadOnlyReactiveProperty<bool> IsUsb { get; }

        public ReadOnlyReactiveProperty<bool> IsAzure { get; }

        public ReactiveCommand BrowseCommand { get; } = new ReactiveCommand();

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public UniCastAddressSettingWindowViewModel(Action closeWindowAction, IMessageBoxService messageBoxService,
            ISettingInformation settingInformation = null, bool isAddDeviceMode = false, bool isMasterMode = false,
            bool isActiveAzureProfileExists = false, bool usePublicPath = false)
        {
            this.messageBoxService = messageBoxService;
            // The starting kind follows the type of settingInformation; null, or any other type
            // such as a single address, starts as Unicast.
            SettingType = new ReactiveProperty<UnicastSettingType>(settingInformation switch
            {
                IPAddressRangeInformation => UnicastSettingType.Range,
                NodeNameInformation => UnicastSettingType.NodeName,
                _ => UnicastSettingType.Unicast,
            });
            // Each field takes a value only from information of its own kind, so the others start
            // as null addresses or empty strings.
            IPAddress = new ReactiveProperty<IPAddress>((settingInformation as IPAddressInformation)?.Address);
            var range = (settingInformation as IPAddressRangeInformation)?.UnicastAddressRange;
            RangeStartAddress = new ReactiveProperty<IPAddress>(range?.StartAddress);
            RangeEndAddress = new ReactiveProperty<IPAddress>(range?.EndAddress);
            NodeName = new ReactiveProperty<string>((settingInformation as NodeNameInformation)?.NodeName ?? string.Empty);
            FilePath = new ReactiveProperty<string>(string.Empty);
            CanSelectUsb = new ReactiveProperty<bool>(isAddDeviceMode);
            // Azure devices are added only by the master with an active Azure profile.
            CanSelectAzure = new ReactiveProperty<bool>(isAddDeviceMode && isMasterMode && isActiveAzureProfileExists);
            // These follow SettingType, so choosing USB or Azure shows at once without further
            // code.
            IsUsb = SettingType.Select(t => t == UnicastSettingType.Usb).ToReadOnlyReactiveProperty();
            IsAzure = SettingType.Select(t => t == UnicastSettingType.Azure).ToReadOnlyReactiveProperty();

            BrowseCommand.Subscribe(_ =>
            {
                // The dialog gets the folder of the file already chosen, or null as the folder
                // when no file has been chosen yet.
                var path = new StandardFileDialogService().OpenFile(new[] { ExtType.Txt, ExtType.Csv },
                    Resources.SEARCH_SETTINGS_ADDRESS_LIST_FILE,
                    string.IsNullOrEmpty(FilePath.Value) ? null : Path.GetDirectoryName(FilePath.Value), usePublicPath);
                // A cancelled dialog returns null and leaves both the path and the kind unchanged;
                // choosing a file also switches the kind to File.
                if (path != null)
                {
                    FilePath.Value = path;
                    SettingType.Value = UnicastSettingType.File;
                }
            });

            OkCommand.Subscribe(_ =>
            {
                // USB and Azure need no address, so the window closes with Get returning null, as
                // before OK. Callers tell them apart by IsUsb and IsAzure.
                if (SettingType.Value == UnicastSettingType.Usb || SettingType.Value == UnicastSettingType.Azure)
                {
                    result = null;
                    closeWindowAction?.Invoke();
                    return;
                }

                result = CreateEntries();
                // When the entry is not valid, the message has been shown and the window stays
                // open for correction.
                if (result != null)
                {
                    closeWindowAction?.Invoke();
                }
            });
        }

        public IEnumerable<ISettingInformation> Get() => result;

        /// <summary>
        /// What was entered, as text: the address, the range, the node name or the file path.
        /// </summary>
        public string GetAddressInfo() => SettingType.Value switch
        {
            UnicastSettingType.Unicast => IPAddress.Value?.ToString() ?? string.Empty,
            UnicastSettingType.Range => $"{RangeStartAddress.Value}-{RangeEndAddress.Value}",
            UnicastSettingType.NodeName => NodeName.Value ?? string.Empty,
            UnicastSettingType.File => FilePath.Value ?? string.Empty,
            _ => string.Empty,
        };

        /// <summary>
        /// The entries of the chosen kind, or null (with a message) when they are not valid.
        /// </summary>
        private IEnumerable<ISettingInformation> CreateEntries()
        {
            switch (SettingType.Value)
            {
                case UnicastSettingType.Range:
                    // Only a missing end is rejected here.
                    if (RangeStartAddress.Value == null || RangeEndAddress.Value == null)
                    {
                        return ShowError(Resources.MESSAGE_ERROR_IP_RANGE);
                    }

                    return new UnicastAddressRange(RangeStartAddress.Value, RangeEndAddress.Value).ToISettingInformation().ToEnumerable();
                case UnicastSettingType.NodeName:
                    // The name is trimmed before the check, and the trimmed name is what gets
                    // kept.
                    var nodeName = NodeName.Value?.Trim() ?? string.Empty;
                    return IpUtil.NodeName_ValidCheck(nodeName)
                        ? nodeName.ToISettingInformation().ToEnumerable()
                        : ShowError(Resources.MESSAGE_ERROR_INVALID_NODE_NAME);
                case UnicastSettingType.File:
                    // File.Exists is false for a null or empty path, so File with no path gives
                    // the not-found message.
                    if (!File.Exists(FilePath.Value))
                    {
                        return ShowError(Resources.COMMON_RESULT_ERROR_FILE_NOT_FOUND);
                    }

                    var entries = new AddressListFileReader().Read(FilePath.Value).ToList();
                    // A file holding no entries counts as invalid rather than as an empty result.
                    return entries.Any() ? entries : ShowError(Resources.COMMON_RESULT_ERROR_INVALID_FILE);
                default:
                    // This is the Unicast case; a missing address reuses the range error text.
                    return IPAddress.Value == null
                        ? ShowError(Resources.MESSAGE_ERROR_IP_RANGE)
                        : IPAddress.Value.ToISettingInformation().ToEnumerable();
            }
        }

        /// <summary>
        /// Always returns null, so a check can return ShowError(...) as its failed result. With no
        /// message box service the failure shows nothing.
        /// </summary>
        private IEnumerable<ISettingInformation> ShowError(string message)
        {
            messageBoxService?.ShowMessage(MessageManager.GetInstance().GetAppliName(), message, MessageType.Caution, ButtonType.OK);
            return null;
        }
    }
}
