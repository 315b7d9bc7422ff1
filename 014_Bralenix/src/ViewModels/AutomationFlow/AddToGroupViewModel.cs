/*
 * Drives the "add to group" step of an automation flow. It turns the configuration's three levels
 * of static groups into one flat, checkable list and pre-checks the groups named by the scenario's
 * DeviceGroup apply actions. It lets the user create a new top-level group and returns the checked
 * groups as ApplyAction profiles. It also listens on Af.SettingsSubject: when another component
 * publishes a different configuration, it rebuilds the list and carries check states over by
 * GroupId. The constructor loads data before subscribing, so _config is already set when the
 * handler first compares against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    /// <summary>
    /// Main window Content group Selector ViewModel
    /// </summary>
    public class AddToGroupViewModel : ViewModel, IAutomationFlowBase
    {
        /// <summary>
        /// Current configuration. It is replaced by settings notifications and changed in place
        /// when AddGroup adds a group.
        /// </summary>
        private ConfigurationControl _config;

        /// <summary>
        /// Persists a configuration. AddGroup awaits it before publishing the configuration to
        /// other listeners.
        /// </summary>
        private readonly Func<ConfigurationControl, Task> _updateApplicationSetting;

        /// <summary>
        /// Group data for Note VM
        /// </summary>
        public ReactiveCollection<StaticGroupBaseVm> GroupList { get; } = new ReactiveCollection<StaticGroupBaseVm>();

        /// <summary>
        /// Starts from the scenario's Active flag. While it is true, CheckSetting demands at least
        /// one checked group.
        /// </summary>
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>(false);
        public ReactiveCommand<Window> AddStaticGroupsCommand { get; }

        /// <summary>
        /// Keeps the settings subscription so its owner can dispose it and stop synchronisation.
        /// </summary>
        public IDisposable SettingChange { get; set; }

        public AddToGroupViewModel(DeviceActionScenarioData scenario,
            ConfigurationControl config,
            List<DeviceDataVm> allDeviceList, 
            Func<ConfigurationControl, Task> settingChangeAction)
        {
            _updateApplicationSetting = settingChangeAction;

            // Enabled only while the flat list has fewer than 255 entries, counting every level.
            // For example, 254 entries plus one new group gives 255 and disables it. It starts
            // enabled because no change event fires until the list changes.
            AddStaticGroupsCommand = GroupList
                .ToCollectionChanged()
                .Select(t => GroupList.Count < 255)
                .ToReactiveCommand<Window>(initialValue: true);

            LoadData(scenario, config, allDeviceList);

            // Each execution wraps the window passed as the command parameter in a new
            // MainWindowService.
            AddStaticGroupsCommand.Subscribe(async x =>
                await AddGroup(new MainWindowService(x)).ConfigureAwait(true));
            SettingChange = Af.SettingsSubject.Subscribe(
                conf =>
                {
                    // A configuration that Equals the current one causes no rebuild, including the
                    // instance AddGroup publishes itself.
                    if (_config.Equals(conf)) return;
                    _config = conf;
                    UpdateGroupList(allDeviceList);
                }
            );
        }

        /// <summary>
        /// Clears the list and fills it again. With no scenario, or no AutoConfigurationTask in its
        /// parameter, every group starts unchecked.
        /// </summary>
        public void LoadData(DeviceActionScenarioData scenario,
            ConfigurationControl config,
            List<DeviceDataVm> allDeviceList)
        {
            _config = config;
            GroupList.Clear();
            if (scenario != null)
            {
                // The scenario stores its parameters as JSON. Only apply actions of type
                // DeviceGroup decide which groups start checked.
                var currentData = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                IsSet.Value = scenario.Active;
                if (currentData != null && currentData.AutoConfigurationTask != null)
                {
                    var groups = currentData.AutoConfigurationTask.ApplyProfile
                        .ApplyActions
                        .Where(x => x.ProfileType == ProfileType.DeviceGroup).ToList();


                    AddStaticGroupVm(config, allDeviceList, groups);
                    return;
                }
                AddStaticGroupVm(config, allDeviceList, new List<ApplyAction>());
            }
            else
            {
                AddStaticGroupVm(config, allDeviceList, new List<ApplyAction>());
            }
        }

        /// <summary>
        /// The configuration is modified by others
        /// Synchronize the display
        /// </summary>
        /// <param name="allDeviceList"></param>
        public void UpdateGroupList(List<DeviceDataVm> allDeviceList)
        {
            // Builds from the _config field, so the configuration must be swapped in before this
            // is called.
            var newList = GetStaticGroupVms(_config, allDeviceList);

            // Snapshot of the checked entries, taken before the list is replaced. Groups missing
            // from the new configuration lose their selection, and groups that are new start
            // unchecked.
            var oldSelected = GroupList.Where(x => x.IsChecked.Value)
                .ToList();

            var updateList = new List<StaticGroupBaseVm>();
            foreach (var note1Vm in newList)
            {
                updateList.Add(note1Vm);
                var selected1 = oldSelected.
                    FirstOrDefault(x => x.GroupId.Value == note1Vm.GroupId.Value);
                if (selected1 != null)
                {
                    note1Vm.IsChecked.Value = selected1.IsChecked.Value;
                }

                // Flattening is depth-first: each top group, then each of its children, then each
                // child's own children. That is the order in which the entries appear in
                // GroupList.
                foreach (var note2Vm in note1Vm.AzureConnectTypes.Value.ToList())
                {
                    updateList.Add(note2Vm);
                    var selected2 = oldSelected.
                        FirstOrDefault(x => x.GroupId.Value == note2Vm.GroupId.Value);
                    if (selected2 != null)
                    {
                        note2Vm.IsChecked.Value = selected2.IsChecked.Value;
                    }

                    foreach (var note3Vm in note2Vm.SubMenu.Value.ToList())
                    {
                        updateList.Add(note3Vm);
                        var selected3 = oldSelected.
                            FirstOrDefault(x => x.GroupId.Value == note3Vm.GroupId.Value);
                        if (selected3 != null)
                        {
                            note3Vm.IsChecked.Value = selected3.IsChecked.Value;
                        }
                    }
                }
            }

            // The list is swapped only after the whole new list is built, so the old entries stay
            // readable during matching.
            GroupList.Clear();
            updateList.ForEach(GroupList.Add);
        }


        /// <summary>
        /// Appends without clearing. LoadData clears GroupList before calling this.
        /// </summary>
        private void AddStaticGroupVm(ConfigurationControl config,
            List<DeviceDataVm> allDeviceList,
            List<ApplyAction> groups)
        {

            var newList = GetStaticGroupVms(config, allDeviceList);

            var addList = new List<StaticGroupBaseVm>();
            foreach (var note1Vm in newList)
            {
                addList.Add(note1Vm);
                // An entry is checked when any DeviceGroup action's ProfileId equals its GroupId,
                // at whatever level the entry sits.
                note1Vm.IsChecked.Value = groups
                    .Any(g => g.ProfileId == note1Vm.GroupId.Value);

                foreach (var note2Vm in note1Vm.AzureConnectTypes.Value.ToList())
                {
                    addList.Add(note2Vm);
                    note2Vm.IsChecked.Value = groups
                        .Any(g => g.ProfileId == note2Vm.GroupId.Value);

                    foreach (var note3Vm in note2Vm.SubMenu.Value.ToList())
                    {
                        addList.Add(note3Vm);
                        note3Vm.IsChecked.Value = groups
                            .Any(g => g.ProfileId == note3Vm.GroupId.Value);
                    }
                }
            }

            addList.ForEach(GroupList.Add);
        }

        /// <summary>
        /// Builds the tree from copies of the three configuration sections, so removals below do
        /// not touch the configuration.
        /// </summary>
        private List<StaticGroupVm> GetStaticGroupVms(ConfigurationControl config,
            List<DeviceDataVm> allDeviceList)
        {
            var sectionStaticGroup = config.SectionStaticGroup.ToList();
            var sectionStaticGroupSub = config.SectionStaticGroupSub.ToList();
            var sectionStaticGroupSubSub = config.SectionStaticGroupSubSub.ToList();

            // Parse the sub groups
            var subGroupList = new List<(ConfigurationSectionStaticGroup,
                List<ConfigurationSectionStaticGroup>)>();
            // Each second-level group takes the third-level groups whose ParentGroupId equals its
            // Id. Taken groups are removed from the working copy, so each attaches to at most one
            // parent, and those with no matching parent are left out.
            foreach (ConfigurationSectionStaticGroup item in sectionStaticGroupSub)
            {
                var itemSubList = sectionStaticGroupSubSub
                    .Where(x => x.ParentGroupId == item.Id)
                    .ToList();

                // If there is an intermediate node, remove it from the parent node
                if (itemSubList.Count > 0)
                {
                    itemSubList.ForEach(x =>
                    {
                        sectionStaticGroupSubSub.Remove(x);
                    });
                }
                subGroupList.Add((item, itemSubList));
            }

            // Parse the top groups
            var allGroupList = new List<(ConfigurationSectionStaticGroup,
                List<(ConfigurationSectionStaticGroup,
                List<ConfigurationSectionStaticGroup>)>)>();
            // Same pairing one level up. For example, top A (Id 1), second-level B (ParentGroupId
            // 1, Id 2) and third-level C (ParentGroupId 2) give (A, [(B, [C])]). Second-level
            // groups whose parent is absent do not appear.
            foreach (ConfigurationSectionStaticGroup item in sectionStaticGroup)
            {
                var itemSubList = subGroupList
                    .Where(x => x.Item1.ParentGroupId == item.Id)
                    .ToList();

                // If there is an intermediate node, remove it from the parent node
                if (itemSubList.Count > 0)
                {
                    itemSubList.ForEach(x =>
                    {
                        subGroupList.Remove(x);
                    });
                }

                allGroupList.Add((item, itemSubList));
            }

            // Create groupVm instance 
            // Parse the static group and add note vm
            var newList = new List<StaticGroupVm>();
            // Each group view model keeps only those of its DeviceId values that belong to a
            // device in allDeviceList.
            var allDeviceIds = allDeviceList.Select(x => x.MachineId.Value).ToList();
            foreach (var gp in allGroupList)
            {
                var sectionGroup = gp.Item1;
                var subList = gp.Item2;

                var ssVm = new StaticGroupVm(sectionGroup, 
                    sectionGroup.DeviceId.Where(t => allDeviceIds.Any(dev => dev == t)).ToList(),
                    true, 
                    false,
                    false);

                // The second- and third-level pairs are handed to the top group view model, which
                // makes the child entries read in the flattening loops.
                ssVm.CreateSubGroupInit(subList);

                newList.Add(ssVm);
            }

            return newList;
        }

        // New item
        public async Task AddGroup(MainWindowService service)
        {
            var newGroup = new ConfigurationSectionStaticGroup();
            // The names of entries at every level are passed to the edit dialog.
            var groupNameList = GroupList.Select(g => g.GroupName.Value).ToList();

            var result = service.ShowEditGroupDialog(newGroup,
                                                    groupNameList,
                                                    0,
                                                    CreateNoteGroupOrRenameEnum.NewGroup,
                                                    false);
            // When Item1 is true, Item3 is the group the dialog produced.
            if (result.Item1)
            {
                Subject<bool> closeSubj = new Subject<bool>();
                bool isDone = false;
                // The waiting dialog is opened through the dispatcher from a pool thread. This
                // call does not wait for it, so the save below runs while it is showing. It is not
                // opened once the save is done.
                _ = Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!isDone) service.ShowWaitingDialog(closeSubj, true);
                }));

                // The new group always joins the top level. Its view model is checked and appended
                // at the end of the list, not in tree order.
                _config.SectionStaticGroup.Add(result.Item3);

                var vm = new StaticGroupVm(result.Item3, new List<string>(), true, false, false);
                vm.IsChecked.Value = true;
                GroupList.Add(vm);
                // Persist first, then publish, so other listeners rebuild from a saved
                // configuration. The waiting dialog is closed last through closeSubj.
                await _updateApplicationSetting(_config).ConfigureAwait(true);
                Af.SettingsSubject.OnNext(_config);
                isDone = true;
                closeSubj.OnNext(true);
            }
        }

        /// <summary>
        /// Fails only when IsSet is true and no entry at any level is checked. Otherwise it returns
        /// success with an empty message.
        /// </summary>
        public (bool isSucceed, string message) CheckSetting()
        {
            if (IsSet.Value)
            {
                if (GroupList.All(x => !x.IsChecked.Value))
                {
                    // Select note group
                    return (false, Properties.Resources.Common_ACType_AddToGroup_Mess + Environment.NewLine
                        + Properties.Resources.Message_Error_GroupNotSet);
                }
            }
            return (true, string.Empty);
        }

        public T GetSetting<T>()
        {
            // Ancestors of checked subgroups are checked first, so the profiles also contain the
            // hidden intermediate and top groups.
            SetParentNoteIsChecked();

            // Cast through object, so T must match what CreateAddToGroupsScenarioData returns or
            // the cast throws InvalidCastException.
            return (T)(object)AutoConfigurationSettingsUtil.CreateAddToGroupsScenarioData(
                IsSet.Value,
                GetProfiles(
                    GroupList.Where(x => x.IsChecked.Value)
                    .Select(x => x.GetGroupInfo()).ToList()));
        }

        #region Intermediate group take out, because it is not visible
        /// <summary>
        /// Only IsChecked values change, not the collection, so assigning them during the loop is
        /// allowed. For example, a checked third-level C makes its parent B and B's parent A
        /// checked.
        /// </summary>
        private void SetParentNoteIsChecked()
        {
            foreach (var vm in GroupList)
            {
                if (!vm.IsChecked.Value) continue;
                if (vm.NoteType == StaticGroupSubNoteType.Two)
                {
                    var parentvm1 = (vm as StaticGroupSubVm)?.ParentNodeVm
                        as StaticGroupVm;
                    if (parentvm1 != null)
                    {
                        parentvm1.IsChecked.Value = true;
                    }
                }
                else if (vm.NoteType == StaticGroupSubNoteType.Three)
                {
                    var parentvm2 = (vm as StaticGroupSubVm)?.ParentNodeVm
                        as StaticGroupSubVm;
                    if (parentvm2 != null)
                    {
                        parentvm2.IsChecked.Value = true;
                        var parentvm1 = parentvm2.ParentNodeVm
                            as StaticGroupVm;
                        if (parentvm1 != null)
                        {
                            parentvm1.IsChecked.Value = true;
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Each group becomes a DeviceGroup ApplyAction carrying its Id and name. These are the
        /// ProfileId values that AddStaticGroupVm matches against GroupId when a scenario is loaded
        /// again.
        /// </summary>
        private List<ApplyAction> GetProfiles(List<ConfigurationSectionStaticGroup> groups)
        {
            var profiles = new List<ApplyAction>();

            groups.ForEach(x => profiles.Add(new ApplyAction()
            {
                ProfileId = x.Id,
                ProfileName = x.GroupName,
                ProfileType = ProfileType.DeviceGroup
            }));

            return profiles;
        }
    }
}
