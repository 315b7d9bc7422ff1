/*
 * Event handlers for the main window view model. They maintain the static group tree, create
 * device view models and register them in the device lists, and fill in the two snack bars. They
 * also keep the four sidebar selection indices mutually exclusive and dispatch load, delete and
 * search actions. Most handlers finish by calling FilterDevice, UpdateDeviceStatusDetail or
 * ForceNotify on a shared collection, so bindings refresh even when a collection instance is
 * unchanged. Device status updates share _devicesLock and the per-list read locks with other code
 * that touches ExistDeviceList and AllAzureDeviceList.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages;
using Livet;
using Reactive.Bindings;
using UmbrellaUIModules.Common.Helper;
using UmbrellaUIModules.Common.UserControls;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.SmartFilter;
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bralenix.ViewModels;

public partial class MainWindowViewModel : ViewModel
{
	/// <summary>
	/// Returns (may delete, group is assigned). An empty id gives (false, false); an unassigned
	/// group gives (true, false); an assigned group the user confirms gives (true, true); an
	/// assigned group the user declines gives (false, true).
	/// </summary>
	private (bool, bool) CanDeleteStaticGroup(MainWindowService service, string groupId)
	{
		if (string.IsNullOrEmpty(groupId))
		{
			return (false, false);
		}
		List<string> assignedStaticGroups = new List<string>();
		// Assigned ids come from the profiles of the autoconfiguration tab's working tasks.
		// `.Result` blocks until the list arrives, and a null list leaves assignedStaticGroups
		// empty.
		PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(TasksTabViewModel.AutoconfigurationViewModel.Value.WorkingTaskList.Value.Select((TaskDataLogViewModel task) => task.ProfileId).ToList()).Result?.ForEach(delegate(AutoConfigurationProfile task)
		{
			// Only the first SetDeviceListSettingToDevice scenario of each profile is read; its
			// apply actions of type StaticGroup contribute their ProfileId.
			DeviceActionScenarioData deviceActionScenarioData = task.DeviceActionScenarioDataList?.FirstOrDefault((DeviceActionScenarioData x) => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.SetDeviceListSettingToDevice);
			if (deviceActionScenarioData != null)
			{
				ActionParameter actionParameter = JsonUtil.Deserialize<ActionParameter>(deviceActionScenarioData.ActionParameter);
				assignedStaticGroups.AddRange(from aa in actionParameter.AutoConfigurationTask.ApplyProfile.ApplyActions
					where aa.ProfileType == ProfileType.StaticGroup
					select aa.ProfileId);
			}
		});
		bool flag = false;
		if (assignedStaticGroups.Contains(groupId))
		{
			flag = true;
			// A null dialog result is treated as a refusal through `?? false`.
			if (!(service.ShowMessageBox(Resources.Message_Info_DeleteAssignedFilterGroup) ?? false))
			{
				return (false, true);
			}
		}
		return (true, flag);
	}

	/// <summary>
	/// ForceNotify is needed because removing an item does not replace the Value, so subscribers of
	/// the property itself would otherwise not be told.
	/// </summary>
	private void OnDeleteStaticGroupChild_Work(StaticGroupVm groupInfo)
	{
		StaticGroupList.Value.Remove(groupInfo);
		StaticGroupList.ForceNotify();
	}

	/// <summary>
	/// A device leaves the parent only if no remaining sibling still lists it. Example: children
	/// A{d1,d2} and B{d2}; removing A leaves {d2}, and {d1,d2} except {d2} is {d1}, so the parent
	/// drops d1 and keeps d2. A parent that is not a StaticGroupVm makes this a no-op.
	/// </summary>
	private void OnDeleteStaticGroupChild_Work(StaticGroupSubVm groupInfo)
	{
		GroupVm parentNodeVm = groupInfo.ParentNodeVm;
		if (!(parentNodeVm is StaticGroupVm staticGroupVm))
		{
			return;
		}
		// The child is removed before the remaining-device set is built, so that set never
		// contains the removed child's own ids.
		staticGroupVm.AzureConnectTypes.Value.Remove(groupInfo);
		List<string> firstList = staticGroupVm.AzureConnectTypes.Value.SelectMany((StaticGroupSubVm x) => x.DeviceIdList.Value).Distinct().ToList();
		List<string> second = groupInfo.DeviceIdList.Value.ToList();
		second.Except(firstList).ToList().ForEach(delegate(string x)
		{
			staticGroupVm.RemoveDevice(x);
		});
		staticGroupVm.DeviceIdList.ForceNotify();
		StaticGroupList.ForceNotify();
	}

	/// <summary>
	/// Removes a second-level child, prunes its first-level parent as above, then cascades to the
	/// top-level StaticGroupVm. The top-level group keeps a device if any other first-level child
	/// still lists it.
	/// </summary>
	private void OnDeleteStaticGroupChildSecondary_Work(StaticGroupSubVm groupInfo)
	{
		GroupVm parentNodeVm = groupInfo.ParentNodeVm;
		if (!(parentNodeVm is StaticGroupSubVm staticGroupSubVm))
		{
			return;
		}
		staticGroupSubVm.SubMenu.Value.Remove(groupInfo);
		List<string> firstList = staticGroupSubVm.SubMenu.Value.SelectMany((StaticGroupSubVm x) => x.DeviceIdList.Value).Distinct().ToList();
		List<string> second = groupInfo.DeviceIdList.Value.ToList();
		List<string> list = second.Except(firstList).ToList();
		// The cascade runs only when the first-level parent actually lost devices. StaticGroupList
		// is still notified either way.
		if (list.Count > 0)
		{
			list.ForEach(delegate(string x)
			{
				staticGroupSubVm.RemoveDevice(x);
			});
			staticGroupSubVm.DeviceIdList.ForceNotify();
			parentNodeVm = staticGroupSubVm.ParentNodeVm;
			if (parentNodeVm is StaticGroupVm staticGroupVm)
			{
				StaticGroupSubVm parentGroupInfo2 = staticGroupSubVm;
				// The first-level parent is excluded because the candidate devices were just
				// removed from it, so only its siblings can justify keeping them.
				List<string> firstList2 = (from x in staticGroupVm.AzureConnectTypes.Value.Where((StaticGroupSubVm g) => g != parentGroupInfo2)
					select x.DeviceIdList.Value).SelectMany((IEnumerable<string> x) => x).Distinct().ToList();
				List<string> list2 = list.Except(firstList2).ToList();
				if (list2.Count > 0)
				{
					list2.ForEach(delegate(string x)
					{
						staticGroupVm.RemoveDevice(x);
					});
					staticGroupVm.DeviceIdList.ForceNotify();
				}
			}
		}
		StaticGroupList.ForceNotify();
	}

	/// <summary>
	/// Only checking the box triggers a refilter; unchecking leaves the current filter in place.
	/// </summary>
	private void OnFilterDeviceInStaticGroupChecked_Work(bool x)
	{
		if (x)
		{
			FilterDevice();
		}
	}

	private void OnFilterDeviceHideStaticGroupChecked_Work(bool x)
	{
		if (x)
		{
			FilterDevice();
		}
	}

	/// <summary>
	/// The notification is raised only when at least one static group exists.
	/// </summary>
	private void OnExistStaticGroupChanged_Work(bool x)
	{
		if (StaticGroupList.Value.Count > 0)
		{
			StaticGroupList.ForceNotify();
		}
	}

	/// <summary>
	/// The view model wraps the result of DeepCopyHelper.DeepCopy. Its profile collections are then
	/// cleared and refilled from the source data's own collections, so they hold the source's
	/// entries.
	/// </summary>
	private DeviceDataVm CreateDeviceDataVmCopy(DeviceData data)
	{
		DeviceDataVm item = new DeviceDataVm(DeepCopyHelper.DeepCopy(data));
		item.DeviceLogProfiles.Clear();
		item.NotificationProfiles.Clear();
		// The subscription is kept on the item, and each property-change name is forwarded to
		// ItemPropertyChangedSubject.
		item.PropertyChangedObservableSubject = item.PropertyChangedObservable.Subscribe(UpdateDeviceOnOfflineTime_Work);
		data.DeviceLogProfiles.ToList().ForEach(item.DeviceLogProfiles.Add);
		data.NotificationProfiles.ToList().ForEach(item.NotificationProfiles.Add);
		ModifyDeviceDetailProperties(item);
		return item;
	}

	private void UpdateDeviceOnOfflineTime_Work(string propertyName)
	{
		ItemPropertyChangedSubject.OnNext(propertyName);
	}

	/// <summary>
	/// A device can land in both lists. ExistDeviceList admission depends on the current
	/// master-mode flag, while AllAzureDeviceList takes every Azure or MasterModeAzure connection.
	/// </summary>
	private void AddDevice(DeviceDataVm d)
	{
		if (DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, IsMasterMode.Value))
		{
			ExistDeviceList.Add(d);
		}
		if ((d.DeviceDataCopy.ConnectionType == ConnectionType.Azure || d.DeviceDataCopy.ConnectionType == ConnectionType.MasterModeAzure) ? true : false)
		{
			AllAzureDeviceList.Add(d);
		}
	}

	/// <summary>
	/// Unlike CreateDeviceDataVmCopy, this wraps the given DeviceData directly and leaves its
	/// profile collections as they are.
	/// </summary>
	private DeviceDataVm CreateDeviceDataVm(DeviceData data)
	{
		DeviceDataVm item = new DeviceDataVm(data);
		item.PropertyChangedObservableSubject = item.PropertyChangedObservable.Subscribe(UpdateDeviceOnOfflineTime_Work);
		ModifyDeviceDetailProperties(item);
		return item;
	}

	private void AddCreatedDevice(DeviceDataVm d)
	{
		if (DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, IsMasterMode.Value))
		{
			ExistDeviceList.Add(d);
		}
		if (d.DeviceDataCopy.ConnectionType == ConnectionType.Azure || d.DeviceDataCopy.ConnectionType == ConnectionType.MasterModeAzure)
		{
			AllAzureDeviceList.Add(d);
		}
	}

	private void OnAzureConnectionChanged_Work(bool a)
	{
		UpdateAzureConnectedStatus(Configuration, false);
	}

	/// <summary>
	/// The bar is raised one z-level above the discover snack bar. For SendTestMailSucceed the
	/// title, text, button text and indicator keep their previous values, and only type, task links
	/// and lifetime change. A null Item6 means a 10-second live period.
	/// </summary>
	private void OnSnackBarStarted_Work((string, string, string, NotificationType, bool, TimeSpan?, CreateTaskType, TasksTabViewModel, TaskLogData, bool, Action<TasksTabViewModel, TaskLogData>) x)
	{
		SnackBarVm.ZIdex.Value = DiscoverSnackBarVm.ZIdex.Value + 1;
		if (x.Item7 != CreateTaskType.SendTestMailSucceed)
		{
			SnackBarVm.Title.Value = x.Item1;
			SnackBarVm.Text.Value = x.Item2;
			SnackBarVm.RightButtonText.Value = x.Item3;
			SnackBarVm.ShowIndicator.Value = x.Item5;
		}
		TimeSpan transitionTime = x.Item6 ?? TimeSpan.FromSeconds(10.0);
		SnackBarVm.NotificationType.Value = x.Item4;
		SnackBarVm.TasksTabViewModel = x.Item8;
		SnackBarVm.TaskLogData = x.Item9;
		SnackBarVm.ShowCenterButton.Value = x.Item10;
		SnackBarVm.NavigateToTaskDetail = x.Item11;
		SetSnackBarLivePeriod(x.Item7, transitionTime);
	}

	/// <summary>
	/// The discover bar is placed one z-level above the general snack bar, so whichever bar was
	/// shown last is on top.
	/// </summary>
	private void OnDiscoverStarted_Work((string, string, string, bool, CreateTaskType, Action) x)
	{
		string item = x.Item1;
		string item2 = x.Item2;
		string item3 = x.Item3;
		bool item4 = x.Item4;
		CreateTaskType item5 = x.Item5;
		Action item6 = x.Item6;
		DiscoverSnackBarVm.ZIdex.Value = SnackBarVm.ZIdex.Value + 1;
		DiscoverSnackBarVm.Title.Value = item;
		DiscoverSnackBarVm.Text.Value = item2;
		DiscoverSnackBarVm.RightButtonText.Value = item3;
		DiscoverSnackBarVm.RightButtonEnable.Value = true;
		DiscoverSnackBarVm.ShowIndicator.Value = item4;
		// CloseAfterDuration runs first; then for any type other than Unknow, TimerSub is disposed
		// right after.
		DiscoverSnackBarVm.CloseAfterDuration(TimeSpan.FromSeconds(10.0));
		if (item5 != CreateTaskType.Unknow)
		{
			DiscoverSnackBarVm.TimerSub?.Dispose();
		}
		DiscoverSnackBarVm.CancelDiscover = item6;
		DiscoverSnackBarVm.IsActive.Value = true;
	}

	/// <summary>
	/// The device list is copied under the read lock and filtered outside it, so the lock is not
	/// held during filtering. Matching machine ids are only added; devices already in the group are
	/// not removed here.
	/// </summary>
	private void UpdateSmartGroupDevices(SmartGroupVm g)
	{
		List<DeviceData> list;
		using (DeviceListLock.Read())
		{
			list = ExistDeviceList.Select((DeviceDataVm n) => n.DeviceDataCopy).ToList();
		}
		SmartFilter.DoSmartFilter(g.GetFilterInfo(), list, true).ForEach(delegate(DeviceData n)
		{
			g.AddDevice(n.MachineId);
		});
		g.DeviceIdList.ForceNotify();
	}

	/// <summary>
	/// The grid is shown when at least one column is visible; the event arguments are not
	/// consulted.
	/// </summary>
	private void OnExistDeviceChangeAction_Work(object sender, NotifyCollectionChangedEventArgs e)
	{
		DataGridVisibility.Value = (ColumnSettings.Any((ColumnSetting n) => n.IsVisible.Value) ? Visibility.Visible : Visibility.Collapsed);
	}

	/// <summary>
	/// A node name missing from either list is skipped for that list, so a status for a non-Azure
	/// device still updates the first list and the status detail.
	/// </summary>
	private void OnDeviceStatusChanged_Work(Tuple<string, DeviceStatus> status)
	{
		// _devicesLock serializes whole status updates, and each list is read under its own read
		// lock. Only the first device with a matching node name in each list changes status.
		lock (_devicesLock)
		{
			using (DeviceListLock.Read())
			{
				ExistDeviceList.FirstOrDefault((DeviceDataVm device) => device.NodeName.Value == status.Item1)?.ChangeStatus(status.Item2);
			}
			using (AzureDeviceListLock.Read())
			{
				AllAzureDeviceList.FirstOrDefault((DeviceDataVm device) => device.NodeName.Value == status.Item1)?.ChangeStatus(status.Item2);
			}
			UpdateDeviceStatusDetail();
		}
	}

	/// <summary>
	/// Runs once per _isLoaded. The wait cursor is set here, and the two profile loads are started
	/// without being awaited, so this returns before they finish.
	/// </summary>
	private void OnLoaded_Work(object x)
	{
		if (_isLoaded)
		{
			return;
		}
		Mouse.OverrideCursor = Cursors.Wait;
		_dBModule.GetAllDeviceList();
		LoadAllDmsProfileListToApp().ConfigureAwait(true);
		LoadAllMcProfileListToApp().ConfigureAwait(true);
	}

	/// <summary>
	/// The four selection indices are mutually exclusive: a real selection resets the other three
	/// to -1 and refilters. Each reset re-enters that index's handler with -1, which refilters only
	/// if its other three indices are all -1 at that moment. Deselecting while another index is set
	/// does nothing.
	/// </summary>
	private void OnSelectedAllDeviceIndexChanged_Work(int x)
	{
		if (x == -1 && SelectedStaticGroupIndex.Value == -1 && SelectedSmartGroupIndex.Value == -1 && SelectedAzureProfileIndex.Value == -1)
		{
			FilterDevice();
			return;
		}
		if (x != -1)
		{
			SelectedStaticGroupIndex.Value = -1;
			SelectedSmartGroupIndex.Value = -1;
			SelectedAzureProfileIndex.Value = -1;
			FilterDevice();
		}
	}

	/// <summary>
	/// Same exclusion rule as the all-device handler, with the smart group index as the active one.
	/// </summary>
	private void OnSelectedSmartGroupIndexChanged_Work(int x)
	{
		if (x == -1 && SelectedStaticGroupIndex.Value == -1 && SelectedAllDeviceIndex.Value == -1 && SelectedAzureProfileIndex.Value == -1)
		{
			FilterDevice();
			return;
		}
		if (x != -1)
		{
			SelectedStaticGroupIndex.Value = -1;
			SelectedAllDeviceIndex.Value = -1;
			SelectedAzureProfileIndex.Value = -1;
			FilterDevice();
		}
	}

	/// <summary>
	/// Same exclusion rule, with the static group index as the active one.
	/// </summary>
	private void OnSelectedStaticGroupIndexChanged_Work(int x)
	{
		if (x == -1 && SelectedSmartGroupIndex.Value == -1 && SelectedAllDeviceIndex.Value == -1 && SelectedAzureProfileIndex.Value == -1)
		{
			FilterDevice();
			return;
		}
		if (x != -1)
		{
			SelectedSmartGroupIndex.Value = -1;
			SelectedAllDeviceIndex.Value = -1;
			SelectedAzureProfileIndex.Value = -1;
			FilterDevice();
		}
	}

	/// <summary>
	/// Same exclusion rule, with the Azure profile index as the active one.
	/// </summary>
	private void OnSelectedAzureProfileIndexChanged_Work(int x)
	{
		if (x == -1 && SelectedSmartGroupIndex.Value == -1 && SelectedAllDeviceIndex.Value == -1 && SelectedStaticGroupIndex.Value == -1)
		{
			FilterDevice();
			return;
		}
		if (x != -1)
		{
			SelectedSmartGroupIndex.Value = -1;
			SelectedAllDeviceIndex.Value = -1;
			SelectedStaticGroupIndex.Value = -1;
			FilterDevice();
		}
	}

	private void OnCheckedDeviceCollectionChanged_Work(CollectionChanged<DeviceDataVm> x)
	{
		UpdateAllCheckStatus();
	}

	private void OnShowAllSchedule_Work()
	{
		IsShowAllAction.Value = !IsShowAllAction.Value;
	}

	private void OnShowAllInstantTask_Work()
	{
		IsShowAllInstantTask.Value = !IsShowAllInstantTask.Value;
	}

	private void OnDeviceCheckedListChanged_Work(string a)
	{
		UpdateAllCheckStatus();
	}

	/// <summary>
	/// The local delete path takes priority. The Azure delete path runs only when local delete is
	/// disabled and master mode is on. Neither task is awaited.
	/// </summary>
	private void OnDeleteDevice_Work(object x)
	{
		if (DeleteDeviceEnable.Value)
		{
			DeleteDevice().ConfigureAwait(true);
		}
		else if (IsMasterMode.Value)
		{
			DeleteDeviceFromAzureAsync().ConfigureAwait(true);
		}
	}

	private void OnSearchingBox_Work(object x)
	{
		MainTabPage current = MainTabPage.Current;
		if (DeviceTabSelected.Value)
		{
			// The grid is first looked up by name in the logical tree, with a visual-tree search
			// as the fallback. If neither finds it, nothing is selected.
			DataGrid dataGrid = LogicalTreeHelper.FindLogicalNode(current, "DeviceList") as DataGrid ?? DependencyObjectExHelper.FindVisualChildren<DataGrid>(current).FirstOrDefault((DataGrid d) => d.Name == "DeviceList");
			if (!(dataGrid == null))
			{
				dataGrid.SelectAll();
			}
		}
	}

	private void OnSearchBoxSet_Work(bool isSearching)
	{
		// Update-specific-device is enabled only while not searching and when at least one checked
		// device is local.
		SetMenuButtonEnable(CreateTaskType.UpdateSpecificDevice, !isSearching && CheckedDeviceList.List.Any((DeviceDataVm x) => IsLocalDevice(x)));
	}

	private void OnDeviceStatusDetailRefresh_Work(object s, EventArgs e)
	{
		UpdateDeviceStatusDetail();
	}

	/// <summary>
	/// The static groups are written to the config on every change, even during startup. The
	/// profile reload and dashboard refresh are skipped while _startUpFlag is set.
	/// </summary>
	private async void OnStaticGroupListChanged_Work(ObservableCollection<StaticGroupVm> x)
	{
		SetSectionStaticGroupToConfigFileExtend(x);
		if (_startUpFlag)
		{
			return;
		}
		// A null filter requests the profile list without restricting it to specific profile ids.
		List<AutoConfigurationProfile> list = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync(null).ConfigureAwait(true);
		UpdateAutoconfigurationList(list);
		DashboardTabViewModel.Value?.UpdateDashboard(x, ExistDeviceList, Configuration);
	}
}
