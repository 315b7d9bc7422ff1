/*
 * Edits the agent device-search settings: a list of IP addresses and node names, plus an agent
 * server port. Each address or name is wrapped in AgentInfoViewModel so it can show a connection
 * status. While search is enabled, changes to the list, the port or the enable flag are throttled
 * to 2 seconds and then checked on a thread pool thread, and the callback results set each agent's
 * status. GetSettings rebuilds a settings object from the current list and port.
 */
using UmbrellaUIModules.Properties;
using Livet;
using Reactive.Bindings;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows.Controls;
using System.Linq;
using UmbrellaUIModules.Services;
using UmbrellaUIModules.Models;
using System;
using Umbrella.Common.Util;

namespace UmbrellaUIModules.ViewModels
{
    //Viewmodel for Agent Device Search Settings
    public class DeviceSearchAgentSettingViewModel : ViewModel
    {
        private DeviceSearchAgentSettings AgentSettings { get; }
        public CollectionControlListViewVM SettingListVm { get; }

        public ReactiveProperty<int> AgentServerPort { get; }
        public ReactiveProperty<int> AgentServerPortMin { get; }
        public ReactiveProperty<int> AgentServerPortMax { get; }

        private class AgentCollectionControlMessageData : ICollectionControlMessageData
        {
            public string AddSameItemMessage => Properties.Resources.MESSAGE_ERROR_DUPLICATE_ITEM;
        }

        public DeviceSearchAgentSettingViewModel(DeviceSearchAgentSettings agentSettings, ReactiveProperty<bool> enableSearchAgentDevice, int snmpTimeout_seconds = 3, IAgentAddressSettingWindowService? iWindowService = null)
        {
            this.AgentSettings = agentSettings;
            IAgentAddressSettingWindowService windowService = iWindowService ?? new AgentAddressSettingWindowService(null);

            // The initial list holds the IP addresses first, then the node names, each wrapped for
            // status display.
            var agents = agentSettings.IPAddressList.ToISettingInformation()
                            .Concat(agentSettings.NodeNameList.ToISettingInformation())
                            .Select(i => new AgentInfoViewModel(i));

            this.SettingListVm = new CollectionControlListViewVM(agents, UmbrellaUIModules.ApplicationSettings.Models.DiscoverySettingDefines.MaxItemCount, windowService, new AgentCollectionControlMessageData(), enableSearchAgentDevice, Resources.SEARCH_SETTINGS_AGENT_BROADCAST);

            this.AgentServerPortMin = new ReactiveProperty<int>(agentSettings.AgentServerPortMin);
            this.AgentServerPortMax = new ReactiveProperty<int>(agentSettings.AgentServerPortMax);
            this.AgentServerPort = new ReactiveProperty<int>(agentSettings.AgentServerPort);

            // Events that arrive while search is disabled are dropped before throttling. For
            // example, edits at 0s and 1.5s lead to one check at about 3.5s.
            var control = this.SettingListVm.SettingList.ToCollectionChanged().Select(_ => Unit.Default)
                            .Merge(AgentServerPort.Select(_ => Unit.Default))
                            .Merge(enableSearchAgentDevice.Select(_ => Unit.Default))
                            .Where(_ => enableSearchAgentDevice.Value)
                            .Throttle(TimeSpan.FromSeconds(2))
                            .ObserveOn(ThreadPoolScheduler.Instance);

            var subscription = control.Subscribe(_ =>
            {
                try
                {
                    // A timeout of zero or less falls back to 3 seconds.
                    var snmp_timeout = (snmpTimeout_seconds > 0) ? snmpTimeout_seconds : 3;
                    var connSolvaDex = new ConnectSolvaDex(snmp_timeout);
                    // A snapshot is taken so that results are matched against the agents that
                    // existed when this check started.
                    var agents = SettingListVm.SettingList.OfType<AgentInfoViewModel>().ToList();

                    //設定済みのエージェントのステータス更新を行う
                    connSolvaDex.CheckSolvaDexStatusCallbackAsync((result) =>
                    {
                        // A result is matched to the first agent whose text equals Item1, and
                        // Item2 chooses Connected or NotConnection. A result with no match is
                        // ignored.
                        agents.FirstOrDefault(b => b.AgentInfo.ToString() == result.Item1)?.SetStatus(result.Item2 ? AgentStatus.Connected : AgentStatus.NotConnection);
                    }, agents.Select(c => c.AgentInfo.ToString()), this.AgentServerPort.Value).Wait();

                }
                catch
                {
                    //ignore
                }
            });

            // The subscription is disposed together with this view model.
            this.CompositeDisposable.Add(subscription);
        }

        public DeviceSearchAgentSettings GetSettings()
        {
            // Only AgentInfoViewModel entries are read. Their wrapped items are split by type into
            // address and node-name lists, each keeping the list order.
            return new DeviceSearchAgentSettings(
                    SettingListVm.SettingList.OfType<AgentInfoViewModel>().Select(address => address.AgentInfo).OfType<IPAddressInformation>().Select(i => i.Address).ToList(),
                    SettingListVm.SettingList.OfType<AgentInfoViewModel>().Select(address => address.AgentInfo).OfType<NodeNameInformation>().Select(i => i.NodeName).ToList(),
                    this.AgentServerPort.Value);
        }
    }
}
