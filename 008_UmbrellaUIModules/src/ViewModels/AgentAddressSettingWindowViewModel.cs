using System;
using System.Collections.Generic;
using System.Net;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Util;
using UmbrellaUIModules.Common.Models;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Properties;

namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// Agent address dialog: one agent given by IP address or by node name. OK checks the entry,
    /// keeps it and closes; Get returns it as an agent row for the agent list (null before OK).
    /// </summary>
    public class AgentAddressSettingWindowViewModel : ViewModel
    {
        private readonly IMessageBoxService messageBoxService;

        private IEnumerable<ISettingInformation> result;

        public ReactiveProperty<bool> IsIPAddress { get; }

        public ReactiveProperty<IPAddress> IPAddress { get; }

        public ReactiveProperty<string> NodeName { get; }

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        public AgentAddressSettingWindowViewModel(Action closeWindowAction, IMessageBoxService messageBoxService,
            ISettingInformation settingInformation = null)
        {
            this.messageBoxService = messageBoxService;
            // An edited row arrives as the agent row itself; its wrapped entry fills the dialog.
            var info = (settingInformation as AgentInfoViewModel)?.AgentInfo ?? settingInformation;
            IsIPAddress = new ReactiveProperty<bool>(!(info is NodeNameInformation));
            IPAddress = new ReactiveProperty<IPAddress>((info as IPAddressInformation)?.Address);
            NodeName = new ReactiveProperty<string>((info as NodeNameInformation)?.NodeName ?? string.Empty);
            OkCommand.Subscribe(_ =>
            {
                result = CreateEntry();
                if (result != null)
                {
                    closeWindowAction?.Invoke();
                }
            });
        }

        public IEnumerable<ISettingInformation> Get() => result;

        /// <summary>
        /// The entry as one agent row, or null (with a message) when it is not valid.
        /// </summary>
        private IEnumerable<ISettingInformation> CreateEntry()
        {
            if (IsIPAddress.Value)
            {
                if (IPAddress.Value == null)
                {
                    ShowError(Resources.MESSAGE_ERROR_IP_RANGE);
                    return null;
                }

                return new AgentInfoViewModel(IPAddress.Value.ToISettingInformation()).ToEnumerable();
            }

            var nodeName = NodeName.Value?.Trim() ?? string.Empty;
            if (!IpUtil.NodeName_ValidCheck(nodeName))
            {
                ShowError(Resources.MESSAGE_ERROR_INVALID_NODE_NAME);
                return null;
            }

            return new AgentInfoViewModel(nodeName.ToISettingInformation()).ToEnumerable();
        }

        private void ShowError(string message)
        {
            messageBoxService?.ShowMessage(MessageManager.GetInstance().GetAppliName(), message, MessageType.Caution, ButtonType.OK);
        }
    }
}
