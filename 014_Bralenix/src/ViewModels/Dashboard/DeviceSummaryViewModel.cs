/*
 * Builds the dashboard panels for one group and keeps them in step with the device list. The
 * constructor and Update both filter the full device list down to the group's members, then hand
 * that subset to the five child panels. Update refreshes each child in place rather than creating
 * new ones. The print volume panel is refreshed by one of two methods, chosen by whether a group
 * is selected, through a dictionary filled in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;

namespace Bralenix.ViewModels.Dashboard;

public class DeviceSummaryViewModel : Livet.ViewModel
{
    public ReactiveProperty<DeviceStatusChartViewModel> DeviceStatusChartViewModel { get; } = new ReactiveProperty<DeviceStatusChartViewModel>();
    public ReactiveProperty<ConsumablesInformationViewModel> ConsumablesInformationViewModel { get; } = new ReactiveProperty<ConsumablesInformationViewModel>();
    public ReactiveProperty<PrintVolumeViewModel> PrintVolumeViewModel { get; } = new ReactiveProperty<PrintVolumeViewModel>();
    public ReactiveProperty<DeviceDetectionStatusViewModel> DeviceDetectionStatusViewModel { get; } = new ReactiveProperty<DeviceDetectionStatusViewModel>();
    public ReactiveProperty<MaintenanceInfoViewModel> MaintenanceInfoViewModel { get; } = new ReactiveProperty<MaintenanceInfoViewModel>();
    /// <summary>
    /// Both keys are added in the constructor, so the lookup in Update always finds an entry: true
    /// calls UpdatePrintVolumeChart and false calls Update.
    /// </summary>
    public Dictionary<bool, Action<List<DeviceDataVm>>> PrintVolumeUpdateDic = new Dictionary<bool, Action<List<DeviceDataVm>>>();
    public DeviceSummaryViewModel(ObservableCollection<DeviceDataVm> deviceVmList, GroupVm group, Subject<(DeviceStatus, GroupVm)> moveToDeviceTab, Subject<(CreateTaskType, DeviceFilterList)> showPage, ConfigurationControl config)
    {
        List<DeviceDataVm> groupList = GetGroupDeviceList(deviceVmList, group);
        DeviceStatusChartViewModel.Value = new DeviceStatusChartViewModel(groupList, group, moveToDeviceTab);
        ConsumablesInformationViewModel.Value = new ConsumablesInformationViewModel(groupList);
        MaintenanceInfoViewModel.Value = new MaintenanceInfoViewModel(groupList, showPage, config);
        DeviceDetectionStatusViewModel.Value = new DeviceDetectionStatusViewModel(groupList, config);
        PrintVolumeViewModel.Value = new PrintVolumeViewModel(groupList, config);

        PrintVolumeUpdateDic.Add(true, (x) =>
        {
            PrintVolumeViewModel.Value.UpdatePrintVolumeChart(x);
        });

        PrintVolumeUpdateDic.Add(false, (x) =>
        {
            PrintVolumeViewModel.Value.Update(x);
        });
    }

    /// <summary>
    /// Iobservableの破棄処理を呼ぶため、新規追加
    /// </summary>
    public void DisposeIObservable()
    {
        // Only the detection status panel's DisposeIObservable is called before this view model's
        // own Dispose.
        DeviceDetectionStatusViewModel.Value.DisposeIObservable();
        Dispose();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    /// <param name="deviceVmList"></param>
    /// <param name="group"></param>
    /// <param name="isGroupSelected"></param>
    public void Update(ObservableCollection<DeviceDataVm> deviceVmList, GroupVm group, bool isGroupSelected)
    {
        var groupList = GetGroupDeviceList(deviceVmList, group);
        DeviceStatusChartViewModel.Value.UpdateData(groupList, group);
        ConsumablesInformationViewModel.Value.UpdateData(groupList);
        MaintenanceInfoViewModel.Value.UpdateData(groupList);
        DeviceDetectionStatusViewModel.Value.Update(groupList);
        // isGroupSelected picks the print volume refresh; the other panels refresh the same way
        // either way.
        PrintVolumeUpdateDic[isGroupSelected](groupList);
    }

    private List<DeviceDataVm> GetGroupDeviceList(ObservableCollection<DeviceDataVm> deviceList, GroupVm group)
    {
        // The read lock is held only while filtering. ToList copies the matches, so the panels get
        // a snapshot they can use after the lock is released.
        using (MainWindowViewModel.DeviceListLock.Read())
        {
            // A device belongs to the group when its MachineId is in the group's id list, and
            // matches keep the order of the full list.
            return deviceList.Where(t => group.DeviceIdList.Value.Contains(t.MachineId.Value)).ToList();
        }
    }
}
