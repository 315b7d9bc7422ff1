using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using Bralenix.Models.Filtering;
using Umbrella.Common.ApplicationCommunication;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Views.Pages;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.AutoProvisioning;
using System.Reactive.Linq;
using System.Linq.Expressions;
using System.Reactive;
using Bralenix.Models;
using System.Windows.Controls;
using Bralenix.ViewModels.ContentVMs;
using Livet;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Read-only details of a device master settings task: the firmware update flag, the settings
    /// file, the schedule and whether each target device is supported.
    /// </summary>
    public class DeviceMasterSettingsDetailViewModel: ViewModel
    {
        public string Title { get; }
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<Visibility> IsDeviceMasterSettings { get; set; } = new ReactiveProperty<Visibility>();
        public ReactiveProperty<string> UpdateToLatest { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SettingFilePath { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SpecificTime { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> StartTime { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<DeviceDataVm> SelectedDevice { get; set; } = new ReactiveProperty<DeviceDataVm>();
        public ReactiveProperty<TaskDataLogViewModel> TaskVm { get; }
        public ReactiveProperty<Visibility> SupportVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        public ReactiveProperty<bool> IsScheduleSetting { get; set; }
        public ReactiveProperty<bool> IsScheduleDetail { get; set; }
        public IObservable<bool> ResultObservable { get; }
        private IDisposable TaskVmTargetDevicesSubscribe { get; }

        /// <summary>
        /// TaskVm is assigned first because SetSupportVisibility and the subscription below read
        /// TaskVm.Value. A null selectedTaskVm therefore throws here.
        /// </summary>
        public DeviceMasterSettingsDetailViewModel(IPageNavigationService service, TaskViewModel task, TaskDataLogViewModel selectedTaskVm)
        {
            TaskVm = new ReactiveProperty<TaskDataLogViewModel>(selectedTaskVm);
            Title = LoadAndUpdateProfile(task);
            IsScheduleSetting = new ReactiveProperty<bool>(false);
            IsScheduleDetail = new ReactiveProperty<bool>(true);
            SetSupportVisibility();
            // Cancel yields false and navigates back. Select and Do are lazy, so GoBack only runs
            // once ResultObservable has a subscriber.
            ResultObservable = CancelCommand.Select(_ => false).Do(_ => service?.GoBack());
            // Support state is recalculated whenever target devices are added, removed or
            // replaced.
            TaskVmTargetDevicesSubscribe = TaskVm.Value.TargetDevices.ToCollectionChanged().Subscribe(_ => SetSupportVisibility());
        }

        public void DisposeIObservable()
        {
            TaskVmTargetDevicesSubscribe?.Dispose();
            Dispose();
        }

        /// <summary>
        /// Returns the page title. It is empty for other task types or when DmsActionParam is null,
        /// and then the detail fields keep their defaults.
        /// </summary>
        private string LoadAndUpdateProfile(TaskViewModel taskVm)
        {
            if (taskVm is DeviceMasterSettingsTaskViewModel)
            {
                IsDeviceMasterSettings.Value = Visibility.Visible;
                var currentTask = taskVm.SelectedTask.Value;
                var dmsAction = currentTask.DmsActionParam;
                if (dmsAction == null)
                {
                    return string.Empty;
                }
                UpdateToLatest.Value = dmsAction.UpdateToLatestFirmware ? Properties.Resources.Common_Text_On : Properties.Resources.Common_Text_Off;
                SettingFilePath.Value = dmsAction.SettingsFile.SettingFile;
                SpecificTime.Value = ScheduleParser.ToTaskVmFrequency(dmsAction);
                StartTime.Value = ScheduleParser.ToTaskVmTimeStamp(dmsAction);
            }
            else
            {
                return string.Empty;
            }

            // The char adds one space between the two parts, for example "Detail" and "Task1" give
            // "Detail Task1".
            return Properties.Resources.Common_Text_Detail_Mess + ' ' + taskVm.SelectedTask.Value.DmsActionParam.Name;
        }

        /// <summary>
        /// A device counts as supported only when SchemaVersion is above 0. The marker is visible
        /// if any device is unsupported, and collapsed for an empty list because All returns true.
        /// </summary>
        private void SetSupportVisibility()
        {
            var targetDevices = TaskVm.Value.TargetDevices.ToList();
            targetDevices.ForEach(d =>
            {
                d.IsSupported.Value = d.SchemaVersion.Value > 0;
                d.Support.Value = d.SchemaVersion.Value > 0 ? string.Empty : Properties.Resources.Common_DeviceResult_Error_Unsupported;
            });
            SupportVisibility.Value = targetDevices.All(d => d.IsSupported.Value == true) 
                ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
