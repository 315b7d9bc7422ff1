/*
 * Keeps the dashboard tab's list of group tabs, which one is selected, and the summary panels that
 * show the selected group's data. Overall is always the first tab. Static group tabs and smart
 * group tabs come after it. The constructor wires several streams. The filter stream from
 * sub-group nodes and changes to SelectedIndex both feed the selection logic, and that logic
 * updates the IsSelected flags and refreshes Summary for the chosen group or sub node.
 * UpdateDashboard is called once for each kind of group collection and picks its branch by the
 * generic type name. Static methods push auto-configuration progress updates through shared
 * subjects, so every dashboard instance gets them. DisposeIObservable ends the instance's own
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Bralenix.Models;
using Bralenix.Models.Dashboard;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.Azure;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.TaskLog;

namespace Bralenix.ViewModels.Dashboard
{
    /// <summary>
    /// Each entry in GroupList wraps one group. Selection is held in two places that must agree:
    /// SelectedIndex, and the IsSelected flag on each entry.
    /// </summary>
    public class DashboardTabViewModel : ViewModel
    {
        #region Variables

        //Subject used to update AC Progress DateTimeFormat
        private static Subject<ConfigurationControl> UpdateAcProgressDateTimeFormatSubj { get; }
            = new Subject<ConfigurationControl>();

        //Object that holds the OverAll group view model to reduce memory size and constant create
        private static readonly AllDeviceGroupVm OverAll = new AllDeviceGroupVm(Resources.DashboardUserControl_TextBlock_Overall,
            new List<string>());

        /// <summary>
        /// Stored by UpdateConfig and read later by the queued print-volume reload in
        /// UpdateDashboard, which runs after the call that set it has returned.
        /// </summary>
        private ConfigurationControl _config;

        #endregion

        #region Constructor

        /// <summary>
        /// deviceList is kept by the SelectedIndex subscription and reused on every later selection
        /// change. config is captured by the client-summary subscription.
        /// </summary>
        public DashboardTabViewModel(ObservableCollection<DeviceDataVm> deviceList,
            ConfigurationControl config)
        {
            // FilterDashboardSubject is static, so a filter raised by a sub node in any dashboard
            // reaches this handler. Item1 acts only when true, and Item2 is the node that raised
            // it.
            FilterDeviceObservable = StaticGroupSubDashboardVm.FilterDashboardSubject;
            FilterDeviceSubscribe = FilterDeviceObservable.Subscribe(x =>
            {
                var targetVm = x.Item2;
                if (x.Item1)
                {
                    GroupVm targetParentVm = null;

                    // Finds the static group that owns the node. A Two node's parent is that
                    // group. A Three node sits one level deeper, so its parent's parent is used.
                    // For any other node type the parent stays null and nothing happens.
                    if (targetVm.NoteType == StaticGroupSubNoteType.Two)
                    {
                        targetParentVm = targetVm.ParentNodeVm;
                    }
                    else if (targetVm.NoteType == StaticGroupSubNoteType.Three)
                    {
                        if (targetVm.ParentNodeVm is StaticGroupSubDashboardVm item)
                        {
                            targetParentVm = item.ParentNodeVm;
                        }
                    }

                    if (targetParentVm != null)
                    {
                        // Looks only at tabs that hold a static group, and picks the one whose
                        // GroupId equals the owning group's GroupId.
                        var allStaticDashboardVms = GroupList.Where(g => g.Group.Value is StaticGroupDashboardVm).ToList();
                        var selectStaticDashboardVm = allStaticDashboardVms
                            .FirstOrDefault(g => g.Group.Value.GroupId == targetParentVm.GroupId);

                        if (selectStaticDashboardVm != null)
                        {
                            // Clears the sub-node selection on every other static tab, so only the
                            // chosen tab keeps a highlighted sub node.
                            foreach (var otherItem in allStaticDashboardVms
                                .Where(g => g != selectStaticDashboardVm).ToList())
                            {
                                if (otherItem.Group.Value is StaticGroupDashboardVm staticGroup)
                                {
                                    staticGroup.IsSelect.Value = false;
                                }
                            }

                            // Kept so the code can tell whether assigning the index will raise a
                            // change notification.
                            var oldIndex = SelectedIndex.Value;
                            var newIndex = GroupList.IndexOf(selectStaticDashboardVm);
                            SelectedIndex.Value = newIndex;

                            //The value may not rest, so select it here
                            selectStaticDashboardVm.IsSelected.Value = true;

                            //PropertyChange is updated only when the beforechange index is different when index is assigned, so forceNotify is used here.
                            if (oldIndex == newIndex)
                            {
                                // Forcing the notification re-runs the SelectedIndex subscription
                                // below. That makes Summary pick up the newly selected sub node
                                // even when the tab was already selected.
                                SelectedIndex.ForceNotify();
                            }
                        }
                    }
                }
            });

            // Always add Overall device
            GroupList.Add(new DashboardViewModel(OverAll) { IsSelected = { Value = true } });
            // Both panels are created before any subscription can fire. MoveToDeviceTab and
            // ShowPage already exist here because property initializers run before the constructor
            // body.
            ClientSummary.Value = new ClientSummaryViewModel();
            Summary.Value = new DeviceSummaryViewModel(deviceList, OverAll, MoveToDeviceTab, ShowPage,
                config);

            // Hiding the left side also flips the tooltip, so the tooltip always describes the
            // next click: Show while hidden, Hide while visible.
            LeftSideButtonCommand.Subscribe(() =>
            {
                LeftSideIsHidden.Value = !LeftSideIsHidden.Value;
                LeftSideToolTip.Value = LeftSideIsHidden.Value ? Resources.DeviceGroupsUserControl_ToolTip_Show : Resources.DeviceGroupsUserControl_ToolTip_Hide;
            });

            // The auto-configuration progress panel is shown only while Overall, at index 0, is
            // selected.
            ShowAutoConfigProgress =
                SelectedIndex.Select(x => x == 0).ToReactiveProperty();
            // Skip(1) drops the value that ReactiveProperty emits at once on subscription, so the
            // initial 0 does not trigger a summary refresh during construction.
            SelectedIndexObservable = SelectedIndex.Skip(1);
            // Every index change runs this handler. It first syncs the IsSelected flags, then
            // refreshes Summary for the selected tab's group.
            SelectedIndexSubscribe = SelectedIndexObservable.Subscribe(x =>
            {
                if (GroupList.Count > 0)
                {
                    // An index of -1 means no tab is selected, and the handler falls back to
                    // Overall. Assigning 0 re-enters this handler with 0, which already syncs
                    // flags and refreshes Summary. The next lines then set the same state again
                    // before returning.
                    if (x == -1 && GroupList.Any())
                    {
                        SelectedIndex.Value = 0;
                        GroupList[0].IsSelected.Value = true;
                        UpdateIsSelectedValue(0);
                        return;
                    }

                    UpdateIsSelectedValue(x);

                    var targetGroupVm = GroupList[x].Group.Value;

                    //--- Start IT26363 ---
                    if (targetGroupVm is StaticGroupDashboardVm staticDashboard)
                    {
                        // If a static tab is selected, a selected sub node narrows the summary. A
                        // selected Two node in AzureConnectTypes wins. Otherwise the first
                        // selected Three node found in any SubMenu is used. If neither is
                        // selected, the whole group is shown.
                        var azureGroupType = staticDashboard.AzureConnectTypes.Value
                            .FirstOrDefault(n => n.IsSelect.Value);
                        var selectedItem = azureGroupType != null ? (GroupVm)azureGroupType : staticDashboard.AzureConnectTypes.Value
                            ?.Select(n => n.SubMenu.Value?.FirstOrDefault(g => g.IsSelect.Value))
                            .FirstOrDefault(it => it != null);

                        if (selectedItem != null)
                        {
                            targetGroupVm = selectedItem;
                        }
                    }
                    //--- End IT26363 ---

                    Summary.Value.Update(deviceList, targetGroupVm, true);
                }
            });
            
            // Every instance subscribes to the shared static subject, so one
            // UpdateAcProgressDateTimeFormat call reformats the progress panel of every dashboard
            // that still exists.
            AutoConfigProgress.Value = new AutoConfigProgressViewModel();
            UpdateAcProgressDateTimeFormatSubj.Subscribe(x => AutoConfigProgress.Value.UpdateDateTimeFormat(x));

            // The client tab publishes its client list here. Visibility is recomputed from the
            // list's count together with the config captured by the constructor.
            ShowClientSummaryObservable = ClientTabViewModel.UpdateClientMaintenanceInfoPanelSubject;
            ShowClientSummarySubscribe = ShowClientSummaryObservable.Subscribe(x => UpdateVisibility(config, x.Count));
        }

        #endregion

        #region For paying

        /// <summary>
        /// Handed to DeviceSummaryViewModel in the constructor. Whatever subscribes outside
        /// receives the status and group to open in the device tab.
        /// </summary>
        public Subject<(DeviceStatus, GroupVm)> MoveToDeviceTab { get; set; }
            = new Subject<(DeviceStatus, GroupVm)>();

        //Subject For Update page
        public Subject<(CreateTaskType createTaskType, DeviceFilterList filterList)> ShowPage { get; set; }
            = new Subject<(CreateTaskType createTaskType, DeviceFilterList filterList)>();

        #endregion

        #region ViewModel Properties

        /// <summary>
        /// Starts as true.
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>(true);

        //Groups rendered on the left side.
        public ReactiveCollection<DashboardViewModel> GroupList { get; } =
            new ReactiveCollection<DashboardViewModel>();

        //AC progress panel 
        public ReactiveProperty<bool> ShowAutoConfigProgress { get; }

        //AC Panel display information
        public ReactiveProperty<AutoConfigProgressViewModel> AutoConfigProgress { get; }
            = new ReactiveProperty<AutoConfigProgressViewModel>();

        /// <summary>
        /// Starts at 0, which matches the Overall tab that the constructor adds first.
        /// </summary>
        public ReactiveProperty<int> SelectedIndex { get; } = new ReactiveProperty<int>(0);

        /// <summary>
        /// Set to SelectedIndex with its first value skipped. Set to null by DisposeIObservable.
        /// </summary>
        public IObservable<int> SelectedIndexObservable { get; set; }

        /// <summary>
        /// The subscription to SelectedIndexObservable, which DisposeIObservable disposes.
        /// </summary>
        private IDisposable SelectedIndexSubscribe { get; }

        //Indicates whether the leftside is hidden or not.
        public ReactiveProperty<bool> LeftSideIsHidden { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Starts with the Hide text because the left side starts visible.
        /// </summary>
        public ReactiveProperty<string> LeftSideToolTip { get; } = new ReactiveProperty<string>(Resources.DeviceGroupsUserControl_ToolTip_Hide);

        //Monitoring status
        public ReactiveProperty<DeviceSummaryViewModel> Summary { get; } =
            new ReactiveProperty<DeviceSummaryViewModel>();

        //View model to hold client monitoring display information.
        public ReactiveProperty<ClientSummaryViewModel> ClientSummary { get; } =
            new ReactiveProperty<ClientSummaryViewModel>();

        /// <summary>
        /// Collapsed until UpdateVisibility finds Azure master mode, an active profile and at least
        /// one client.
        /// </summary>
        public ReactiveProperty<Visibility> ClientSummaryVisibility { get; } =
            new ReactiveProperty<Visibility>(Visibility.Collapsed);

        /// <summary>
        /// Toggles LeftSideIsHidden and updates LeftSideToolTip to match.
        /// </summary>
        public ReactiveCommand LeftSideButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Points at the client tab's static update subject. Set to null by DisposeIObservable.
        /// </summary>
        private IObservable<List<ClientItemViewModel>> ShowClientSummaryObservable { get; set; }

        /// <summary>
        /// Kept only so DisposeIObservable can end the client-summary subscription.
        /// </summary>
        private IDisposable ShowClientSummarySubscribe { get; }

        /// <summary>
        /// Points at the static sub-dashboard filter subject. Set to null by DisposeIObservable.
        /// </summary>
        private IObservable<(bool, StaticGroupSubDashboardVm)> FilterDeviceObservable { get; set; }

        /// <summary>
        /// Kept only so DisposeIObservable can end the filter subscription.
        /// </summary>
        private IDisposable FilterDeviceSubscribe { get; }

        #endregion

        #region Methods

        //Method to dispose IObservableProperty in all property;
        public void DisposeIObservable()
        {
            // The child panels release their own subscriptions first. Then this instance drops its
            // three subscriptions and finally runs the Livet base disposal.
            ClientSummary.Value.DisposeIObservable();
            Summary.Value.DisposeIObservable();

            SelectedIndexSubscribe?.Dispose();
            SelectedIndexObservable = null;

            FilterDeviceSubscribe?.Dispose();
            FilterDeviceObservable = null;

            ShowClientSummarySubscribe?.Dispose();
            ShowClientSummaryObservable = null;

            base.Dispose();
        }

        //Method to update the isselected value of the group according to the index value
        private void UpdateIsSelectedValue(int index)
        {
            //Since it is a switch-type selection, just set 'true " to the selected item.
            var targetVm = GroupList[index];
            // index must be a valid position in GroupList. The caller makes sure of this for -1 by
            // switching to 0 first.
            targetVm.IsSelected.Value = true;

            //For all items except the selected item, change to false.
            var allTargetGroup = GroupList.Where(x => x != targetVm).ToList();

            // Every other tab is cleared in a single pass, so exactly one tab has IsSelected set
            // to true afterwards.
            foreach (var group in allTargetGroup)
            {
                group.IsSelected.Value = false;

                // For an unselected static tab, its own IsSelect flag is cleared as well, so a
                // sub-node selection does not linger on a tab that is not shown.
                if (group.Group.Value is StaticGroupDashboardVm staticGroup)
                {
                    staticGroup.IsSelect.Value = false;
                }
            }
        }

        public void UpdateConfig(ConfigurationControl config)
        {
            // Also stored for the queued print-volume reload, which reads _config when it runs
            // rather than the config argument.
            _config = config;
            Summary.Value.PrintVolumeViewModel.Value.UpdateConfig(_config);
            // Only the print-volume and device-detection panels get the new config here.
            Summary.Value.DeviceDetectionStatusViewModel.Value.UpdateConfig(_config);
        }

        //Method to update all information on the Dashboard
        public void UpdateDashboard<T>(ObservableCollection<T> groupList, ObservableCollection<DeviceDataVm> deviceList, 
            ConfigurationControl config) where T : GroupVm
        {
            // The config is applied before the empty check, so the panels get it even when no
            // group work follows.
            UpdateConfig(config);

            if (!GroupList.Any())
            {
                return;
            }

            // The branch is chosen by the name of T, not by the runtime types of the items. Only
            // AllDeviceGroupVm, StaticGroupVm or SmartGroupVm as T does anything.
            if (typeof(T).Name == nameof(AllDeviceGroupVm))
            {
                // The device list is read under the shared read lock while the machine IDs are
                // copied into Overall's ID list.
                using (MainWindowViewModel.DeviceListLock.Read())
                {
                    OverAll.DeviceIdList.Value = new ObservableCollection<string>(deviceList.Select(x => x.MachineId.Value));
                }

                // Queued on the UI dispatcher, so this method returns before the data is fetched.
                // The print-volume panel shows its Waiting page until the fetch finishes.
                Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    Summary.Value.PrintVolumeViewModel.Value.ShowPageType.Value = PageType.Waiting;
                    await PrintVolumeDataUtils.GetPrintVolumeData(_config);
                    // The check runs after the fetch completes. If Overall is still selected, the
                    // whole summary is rebuilt for it. Otherwise only the print-volume view is
                    // refiltered with the new data.
                    if (GroupList[0].IsSelected.Value)
                    {
                        Summary.Value.Update(deviceList, OverAll, false);
                    }
                    else
                    {
                        Summary.Value.PrintVolumeViewModel.Value.FilterData();
                    }
                }));

                return;
            }

            if (typeof(T).Name == nameof(StaticGroupVm))
            {
                // A non-empty list rebuilds every static tab. An empty list removes all of them.
                if (groupList.Count > 0)
                {
                    // The old static tabs are captured first, because the selected sub node must
                    // be read from them before they are removed.
                    var oldDashboardViewModel = GroupList.Where(x => x.Group.Value is StaticGroupDashboardVm).ToList();
                    List<StaticGroupDashboardVm> newStaticGroupDashboardVm = new List<StaticGroupDashboardVm>();

                    //Create a StaticGroupDashboardVm model from groupList
                    foreach (var itemGroup in groupList.ToList())
                    {
                        // Only items that are StaticGroupBaseVm become tabs. Other items are
                        // skipped.
                        if (itemGroup is StaticGroupBaseVm staticGroup)
                        {
                            var group = new StaticGroupDashboardVm(staticGroup);
                            newStaticGroupDashboardVm.Add(group);
                        }
                    }

                    //Create a DashboardViewModel model from newStaticGroupDashboardVm
                    List<DashboardViewModel> newDashboardViewModel = new List<DashboardViewModel>();

                    foreach (StaticGroupDashboardVm staticGroup in newStaticGroupDashboardVm)
                    {
                        newDashboardViewModel.Add(new DashboardViewModel(staticGroup));
                    }
                    // Copies IsShown and the Two-node IsExpanded flags from old tabs to new tabs
                    // that have the same GroupId, so expanded menus survive the rebuild.
                    RefreshShowMenu(oldDashboardViewModel, newDashboardViewModel);

                    //Perform update processing based on the original state
                    //Although there are five patterns in which the trip occurs on the tab, use the same function.
                    //There are cases where the processing is changed for each difference, so in that case it will be changed separately.
                    //1.    Create selection group
                    //2.    Edit selection group
                    //2.3   Split selection group (Split a selection group -> a selection group is created)
                    //3.    Delete selected group
                    //4.    Screen side menu selected group
                    //By the way, the placement process is separated according to the selected group.
                    //･Selection group
                    //･AllDevice

                    DashboardViewModel oldDashboardGroup = null;          //If an old group is selected, it is used.
                    // Both variables stay null unless the previously selected tab was a static
                    // group that still exists in the new list.
                    StaticGroupDashboardBaseVm oldSelectGroupVm = null;   //If an old group is selected, it is used.

                    // Takes the first tab flagged IsSelected. With no flagged tab, the selection
                    // falls back to Overall.
                    var oldSelectDashboardVmList = GroupList.FirstOrDefault(x => x.IsSelected.Value);

                    if (oldSelectDashboardVmList != null)
                    {
                        var oldDashBoardGroupVm = oldSelectDashboardVmList.Group.Value;

                        // If Overall or a smart tab was selected, nothing changes. Its position
                        // before the static tabs is not disturbed by the rebuild.
                        if (oldDashBoardGroupVm is StaticGroupDashboardVm oldSelectInSelectGroupVm)
                        {
                            // Matching is by GroupId.Value, because the new tabs are new objects.
                            var oldSelectGroupId = oldSelectInSelectGroupVm.GroupId.Value;
                            var targetNewDashboardGroup = newDashboardViewModel.FirstOrDefault(
                                x => x.Group.Value.GroupId.Value == oldSelectGroupId);

                            //Case of updating the same group, previous state information is used.
                            if (targetNewDashboardGroup != null)
                            {
                                oldDashboardGroup = targetNewDashboardGroup;
                                // The old selection is looked up the same way the index handler
                                // does it: a selected Two node first, then the first selected
                                // Three node in any SubMenu.
                                var oldSelectSubStaticGroupVm = 
                                    oldSelectInSelectGroupVm.AzureConnectTypes.Value.FirstOrDefault(n => n.IsSelect.Value);
                                
                                StaticGroupDashboardBaseVm oldSelectNot2Vm = oldSelectSubStaticGroupVm;

                                //If GroupLevel2 is not selected, use the SubMenu of GroupLevel1.
                                if (oldSelectNot2Vm == null)
                                {
                                    var targetLevel3 = oldSelectInSelectGroupVm.AzureConnectTypes.Value?
                                                           .Select(n => n.SubMenu.Value?.FirstOrDefault(x => x.IsSelect.Value))
                                                           .FirstOrDefault(it => it != null);
                                    
                                    if (targetLevel3 != null)
                                    {
                                        oldSelectNot2Vm = targetLevel3;
                                    }
                                }

                                // A Two node is found again among the new tab's AzureConnectTypes
                                // with the same GroupId.
                                if (oldSelectNot2Vm?.NoteType == StaticGroupSubNoteType.Two)
                                {
                                    var level2 = ((StaticGroupDashboardVm)targetNewDashboardGroup.Group.Value)?.AzureConnectTypes.Value?
                                                     .FirstOrDefault(g => g.GroupId.Value == oldSelectNot2Vm.GroupId.Value);
                                    
                                    if (level2 != null)
                                    {
                                        oldSelectGroupVm = level2;
                                    }
                                }
                                else if (oldSelectNot2Vm?.NoteType == StaticGroupSubNoteType.Three)
                                {
                                    // A Three node is searched for across every SubMenu of the new
                                    // tab.
                                    var level3 = ((StaticGroupDashboardVm)targetNewDashboardGroup.Group.Value).AzureConnectTypes.Value?.SelectMany(x => x.SubMenu.Value)
                                        .FirstOrDefault(g => g.GroupId.Value == oldSelectNot2Vm.GroupId.Value);
                                    
                                    if (level3 != null)
                                    {
                                        oldSelectGroupVm = level3;
                                    }
                                    //It's a group that doesn't have a group, but could you pick out the parent.
                                    //Select the parent at this time
                                    else if (((StaticGroupSubDashboardVm)oldSelectNot2Vm).ParentNodeVm != null)
                                    {
                                        var parentVm = ((StaticGroupSubDashboardVm)oldSelectNot2Vm).ParentNodeVm;
                                        var level1 = ((StaticGroupDashboardVm)targetNewDashboardGroup.Group.Value)?.AzureConnectTypes.Value?
                                                     .FirstOrDefault(g => g.GroupId.Value == parentVm.GroupId.Value);
                                        
                                        if (level1 != null)
                                        {
                                            oldSelectGroupVm = level1;
                                        }
                                    }
                                }
                            }
                            //If the group you were selecting has been deleted, select the AllDevices tab.
                            else
                            {
                                // The selected group no longer exists, so the selection moves to
                                // Overall before the tabs are swapped.
                                SelectedIndex.Value = 0;
                            }
                        }
                    }
                    else
                    {
                        // No tab was selected, so Overall is selected.
                        SelectedIndex.Value = 0;
                    }

                    //Remove all groups after processing
                    oldDashboardViewModel.ForEach(x => GroupList.Remove(x));

                    //Create a new tab
                    newDashboardViewModel.ForEach(x => GroupList.Add(x));

                    //Control the state when the old group is selected
                    if (oldDashboardGroup != null)
                    {
                        //Select a group if a group with the same name exists
                        if (oldSelectGroupVm != null)
                        {
                            // The matching sub node in the rebuilt tab is marked selected.
                            // SelectedIndex is not assigned on this path.
                            oldSelectGroupVm.IsSelect.Value = true;
                        }
                        else
                        {
                            // The tab is found again after being re-added, because new tabs are
                            // appended at the end. For example, [Overall, Static X, Smart A]
                            // becomes [Overall, Smart A, Static X], which gives index 2.
                            var index = GroupList.IndexOf(oldDashboardGroup);
                            SelectedIndex.Value = index == -1 ? 0 : index;
                        }
                    }
                }
                else
                {
                    // The list is empty, so every static tab is about to go. If a static tab is
                    // selected, or no tab is selected, the selection moves to Overall before any
                    // removal.
                    var targetDashboardGroup = GroupList.FirstOrDefault(x => x.IsSelected.Value);

                    if (targetDashboardGroup != null)
                    {
                        if (targetDashboardGroup.Group.Value is StaticGroupDashboardVm)
                        {
                            SelectedIndex.Value = 0;
                        }
                    }
                    else
                    {
                        SelectedIndex.Value = 0;
                    }

                    //Delete all groups if they are not in use
                    var allTargetGroup = GroupList.Where(x => x.Group.Value is StaticGroupDashboardVm).ToList();
                    // The tabs are collected into a list first, so GroupList is not changed while
                    // it is being enumerated.
                    allTargetGroup.ForEach(x => GroupList.Remove(x));
                }

                return;
            }

            if (typeof(T).Name == nameof(SmartGroupVm))
            {
                // Each incoming smart group either replaces the group inside an existing tab with
                // the same GroupId or becomes a new tab appended at the end.
                groupList.ToList().ForEach(sGroup =>
                {
                    var targetGroup =
                        GroupList.Where(t => t.Group.Value is SmartGroupVm).FirstOrDefault(x =>
                            sGroup.GroupId.Value == x.Group.Value.GroupId.Value);

                    if (targetGroup != null)
                    {
                        // For the selected tab, Summary is refreshed with the incoming group
                        // before the tab's group is replaced.
                        if (targetGroup.IsSelected.Value)
                        {
                            Summary.Value.Update(deviceList, sGroup, false);
                        }

                        targetGroup.Group.Value = sGroup;
                    }
                    else
                    {
                        var addVm = new DashboardViewModel(sGroup);
                        GroupList.Add(addVm);
                    }
                });

                // Smart tabs whose GroupId is missing from the incoming list are removed. With an
                // empty list, All is true for every tab, so all smart tabs are removed.
                GroupList.Where(t => t.Group.Value is SmartGroupVm).Where(
                    dashboardGroup => groupList.All(
                        group => dashboardGroup.Group.Value.GroupId.Value != group.GroupId.Value)).ToList()
                                .ForEach(g => GroupList.Remove(g));

                //Set the order.
                if (groupList.Any())
                {
                    //Make sure the smartGroup is ordered by count.
                    var smartCount = GroupList.Count(t => t.Group.Value is SmartGroupVm);
                    // After the merge, new tabs sit at the end. Reordering puts the smart tabs in
                    // incoming order right after Overall.
                    OrderGroup(groupList, smartCount);
                }
            }
        }

        //Method to update MenuGroup With selected status information
        //Keep both new and old data in the event that data change is determined.
        private void RefreshShowMenu(List<DashboardViewModel> oldDashboardViewModel, List<DashboardViewModel> targetDashboardViewModel)
        {
            // At the only call site, both lists hold static group tabs only, so the casts succeed.
            var oldStaticGroupDashboardVm = oldDashboardViewModel
                .Select(x => x.Group.Value).Cast<StaticGroupDashboardVm>().ToList();

            foreach (var item in targetDashboardViewModel.Select(x => x.Group.Value).Cast<StaticGroupDashboardVm>()
                .ToList())
            {
                // Update it to the old state
                var targetGroup = oldStaticGroupDashboardVm.FirstOrDefault(x => x.GroupId.Value == item.GroupId.Value);

                if (targetGroup != null)
                {
                    // Groups are matched by GroupId. A new group with no old counterpart keeps its
                    // default IsShown value.
                    item.IsShown.Value = targetGroup.IsShown.Value;

                    var note2Items = item.AzureConnectTypes.Value.ToList();
                    var oldNote2Items = targetGroup.AzureConnectTypes.Value.ToList();

                    foreach (var note2Item in note2Items)
                    {
                        var oldNote2Item = oldNote2Items.FirstOrDefault(x => x.GroupId.Value == note2Item.GroupId.Value);

                        if (oldNote2Item != null)
                        {
                            // Only Two nodes have their expanded state carried over. Three nodes
                            // are not matched.
                            note2Item.IsExpanded.Value = oldNote2Item.IsExpanded.Value;
                        }
                    }
                }
            }
        }

        //Method to render the Ac process panel
        public static void UpdateAcProgressPanel()
        {
            // Forwards to the main window, which owns the asynchronous refresh of the progress
            // panel.
            MainWindowViewModel.UpdateAcProgressPanelAsyncSubj.OnNext(true);
        }

        //Method to update the Ac progress panel
        public static void UpdateAcProgressPanel(List<TaskLogData> taskLogList, List<AutoConfigurationProfile> acProfileList, ConfigurationControl cfg)
        {
            // Passes the task logs, profiles and config as one tuple on the main window's subject.
            MainWindowViewModel.UpdateAcProgressPanelSubj.OnNext((taskLogList, acProfileList, cfg));
        }

        //Method to update the AC progress panel DateTime format
        public static void UpdateAcProgressDateTimeFormat(ConfigurationControl cfg)
        {
            // Goes out on the shared static subject. Every dashboard instance subscribed in its
            // constructor calls UpdateDateTimeFormat with this config.
            UpdateAcProgressDateTimeFormatSubj.OnNext(cfg);
        }

        //Method to Update ClientSummaryVisibility
        public void UpdateVisibility(ConfigurationControl config, int clientCount)
        {
            // Visible only when all three conditions hold: Azure master mode, at least one active
            // Azure profile, and clientCount above 0. For example, master mode with an active
            // profile and 0 clients stays collapsed.
            ClientSummaryVisibility.Value = !config.SectionAzureConnect.IsAzureMasterMode() ||
                                            !config.SectionAzureProfile.Any(x => x.Active) ||
                                            clientCount <= 0
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        // For sorting tabs by number of smart groups.
        private void OrderGroup<T>(ObservableCollection<T> groups, int smartCount) 
            where T : GroupVm
        {
            // If the first item is a smart group, the smart tabs start right after Overall.
            // Otherwise they are placed after smartCount smart tabs.
            var orderBase = groups[0] is SmartGroupVm ? 0 : smartCount;

            for (var index = 0; index < groups.Count; index++)
            {
                // The tab is looked up by GroupId, among tabs whose group is of type T.
                var target = GroupList.Where(x => x.Group.Value is T)
                    .FirstOrDefault(x => x.Group.Value.GroupId.Value == groups[index].GroupId.Value);

                if (target != null)
                {
                    var sourceIndex = GroupList.IndexOf(target);
                    // The +1 skips Overall. For example, [Overall, Static X, Smart A] with
                    // incoming [Smart A] gives a target of 0 + 0 + 1 = 1.
                    var targetIndex = orderBase + index + 1;

                    if (sourceIndex != targetIndex)
                    {
                        // Moving the tabs in incoming order means earlier tabs are already in
                        // place when later ones move. [Overall, Static X, Smart A] becomes
                        // [Overall, Smart A, Static X].
                        GroupList.Move(sourceIndex, targetIndex);
                    }
                }
            }
        }
        #endregion
    }
}
