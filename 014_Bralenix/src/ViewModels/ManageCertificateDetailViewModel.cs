/*
 * Shows the details of the selected manage-certificate task. The constructor fills the title and
 * profile fields when the task view model is a manage-certificate one. It then flags each target
 * device as supported or not and repeats that check whenever the target-device collection changes.
 * Cancel emits false and navigates back, and DisposeIObservable ends the collection subscription.
 */
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Livet;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.Phoenix;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// ManageCertificateDetailView用ViewModel
    /// </summary>
    public class ManageCertificateDetailViewModel : ViewModel
    {
        // Public properties
        public string Title { get; }
        /// <summary>
        /// Set once here. The collection subscription watches the TargetDevices of this initial
        /// value.
        /// </summary>
        public ReactiveProperty<TaskDataLogViewModel> TaskVm { get; }
        public ReactiveProperty<Visibility> IsManageCertificate { get; set; } = new ReactiveProperty<Visibility>();
        public ReactiveProperty<string> CaCertificateFilePath { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> DeviceCertificateFilePath { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<int> DaysRemaining { get; set; } = new ReactiveProperty<int>();
        public ReactiveProperty<string> SpecificTime { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> StartTime { get; set; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool> IsScheduleSetting { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsScheduleDetail { get; set; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<DeviceDataVm> SelectedDevice { get; set; } = new ReactiveProperty<DeviceDataVm>();
        public ReactiveProperty<Visibility> SupportVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        // [Cancel] button press hook
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// GoBack runs only while something subscribes, once per subscriber for each Cancel press.
        /// </summary>
        public IObservable<bool> ResultObservable { get; }

        IDisposable TaskVmTargetDevicesSubscribe { get; }

        public ManageCertificateDetailViewModel(IPageNavigationService service, TaskViewModel task, TaskDataLogViewModel selectedTaskVm)
        {
            TaskVm = new ReactiveProperty<TaskDataLogViewModel>(selectedTaskVm);
            Title = LoadAndUpdateProfile(task);

            // Runs before the subscription exists, so devices already in the list are flagged
            // immediately.
            SetSupportVisibility();

            ResultObservable = CancelCommand.Select(_ => false).Do(_ => service?.GoBack());
            // Every collection change re-evaluates all devices, not just the changed one.
            TaskVmTargetDevicesSubscribe = TaskVm.Value.TargetDevices.ToCollectionChanged().Subscribe(_ => SetSupportVisibility());
        }

        /// <summary>
        /// IObservable<T>系プロパティの破棄を行います
        /// </summary>
        public void DisposeIObservable()
        {
            // The collection subscription is released first, then the view model's own Dispose
            // runs.
            TaskVmTargetDevicesSubscribe?.Dispose();
            Dispose();
        }

        private string LoadAndUpdateProfile(TaskViewModel taskVm)
        {
            //MC以外のViewModelが設定されたらタイトルは表示しない
            if (taskVm is ManageCertificateTaskViewModel == false)
            {
                // For a non-manage-certificate task, the title and all profile fields stay empty
                // and IsManageCertificate keeps its default.
                return string.Empty;
            }
            else
            {
                IsManageCertificate.Value = Visibility.Visible;
            }

            ManageCertificateProfile profile = taskVm.SelectedTask.Value.McActionParam;
            if (profile == null)
            {
                // With no profile, the section is shown but the title and fields stay empty.
                return string.Empty;
            }

            CaCertificateFilePath.Value = profile.CaCertificateFile;
            DeviceCertificateFilePath.Value = profile.DeviceCertificateFile;
            DaysRemaining.Value = profile.DaysRemaining;
            SpecificTime.Value = McScheduleParser.ToTaskVmFrequency(profile);
            StartTime.Value = McScheduleParser.ToTaskVmTimeStamp(profile);

            // The title is the localized detail text, a space, then the profile name.
            return Properties.Resources.Common_Text_Detail_Mess + " " + profile.Name;
        }
        private void SetSupportVisibility()
        {
            TaskVm.Value.TargetDevices.ToList().ForEach( d =>
            {
                // For example, a device with certificate capability Supported, a non-wired
                // connection and schema version 1 is supported with an empty message. The same
                // device when wired gets the unsupported message.
                bool isSupported = d.PhoenixCapability.Value.CertificationInfo == PhoenixCapability.CapabilityStatus.Supported &&
                                   d.DeviceDataCopy.ConnectionType != Umbrella.Common.Data.Device.ConnectionType.Wired &&
                                   //スキーマバージョンが1以上(1がProvisioning TLSで使用される）
                                   d.SchemaVersion.Value >= 1;

                d.IsSupported.Value = isSupported;
                d.Support.Value = isSupported ? string.Empty : Properties.Resources.Common_DeviceResult_Error_Unsupported;
            });

            // IsSupported プロパティが false 持つ DeviceDataVm がなければ、コントロールを非表示
            SupportVisibility.Value =
                TaskVm.Value.TargetDevices.ToList().All(d => d.IsSupported.Value == true)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
        }
    }
}
