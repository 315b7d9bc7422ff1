/*
 * Base view model for task creation pages. Its constructor builds its own DeviceFilterList of new
 * DeviceDataVm objects from the checked devices and decides whether a device password applies. It
 * also prepares a trimmed, renumbered list of device list columns and marks each device as
 * supported or not. Derived classes update that marking through SupportVisible and
 * SupportCollapsed. CheckPassword combines the password flag, the entered password and each
 * device's lock state, and may show a warning dialog. Config must be set at construction because
 * the column settings are read from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Livet;
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Bralenix.Properties;

namespace Bralenix.ViewModels
{
    public abstract class CreateTaskCommonViewModel : ViewModel
    {
        #region Member variable

        public string Title;

        /// <summary>
        /// Holds a subscription set by derived classes; it is not assigned here.
        /// </summary>
        protected IDisposable DevicePasswordIsEnableSubscribe { get; set; }

        #endregion
        #region Property

        public DeviceFilterList TargetDeviceList { get; }

        public ConfigurationControl Config { get; set; }

        public Func<ConfigurationControl, Task> SettingChangedAction { get; set; }

        /// <summary>
        /// Starts true. RaiseLatestValueOnSubscribe without DistinctUntilChanged means a new
        /// subscriber gets the current value at once, and assigning the same value again still
        /// notifies.
        /// </summary>
        public ReactiveProperty<bool> IsCheckAll { get; } = new ReactiveProperty<bool>(true, ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public ReactiveProperty<string> DevicePassword { get; } = new ReactiveProperty<string>();

        public Action<List<DeviceMasterSettingsProfile>> DmsSettingChangedAction { get; set; }
        
        public Action<List<ManageCertificateProfile>> McSettingChangedAction { get; set; }
        public IDisposable CanRead { get; set; }

        public IDisposable CanWrite { get; set; }

        #endregion

        /// <summary>
        /// Until a derived class replaces it, this emits a single false and completes.
        /// </summary>
        public IObservable<bool> ResultObservable { get; set; } = Observable.Return(false);

        /// <summary>
        /// Visible when at least one target device is marked not supported; the constructor sets
        /// its final value.
        /// </summary>
        public ReactiveProperty<Visibility> SupportVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        public ReactiveCollection<ColumnSetting> ColumnSettings { get; } = new ReactiveCollection<ColumnSetting>();

        /// <summary>
        /// Its value carries no meaning; flipping it tells listeners that positions changed and the
        /// columns should be re-sorted.
        /// </summary>
        public ReactiveProperty<bool> SortColumnsTrigger { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// True when a device password applies to at least one target device; computed once in the
        /// constructor.
        /// </summary>
        public ReactiveProperty<bool> DevicePasswordIsEnable { get; } = new ReactiveProperty<bool>(false);

        public ReactiveCollection<string> ErrorDeviceIdList = new ReactiveCollection<string>();

        public string NotSupported => Resources.Common_DeviceResult_Error_Unsupported;
        public string NoRepairRequired => Resources.Common_DeviceResult_Info_NoRepairRequired;

        protected CreateTaskCommonViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList, ConfigurationControl configurationControl)
        {
            Config = configurationControl;

            // Copy checked device list
            var targetDeviceList = new DeviceFilterList(new List<DeviceDataVm>());
            // Each checked device becomes a new DeviceDataVm built from its DeviceDataCopy. The
            // new item's log and notification profile collections are cleared and refilled from
            // the source, and the two profile strings are copied, so these values match the source
            // when the page opens.
            targetDeviceList.ChangeList(checkedDeviceList.List.Select(x =>
                                                                      {
                                                                          var item = new DeviceDataVm(x.DeviceDataCopy);
                                                                          item.DeviceLogProfiles.Clear();
                                                                          item.NotificationProfiles.Clear();

                                                                          // ToList gives a List, whose ForEach adds each
                                                                          // profile to the new item.
                                                                          x.DeviceLogProfiles.ToList().ForEach(item.DeviceLogProfiles.Add);
                                                                          x.NotificationProfiles.ToList().ForEach(item.NotificationProfiles.Add);

                                                                          item.DeviceMasterSettingsProfileString.Value = x.DeviceMasterSettingsProfileString.Value;
                                                                          item.ManageCertificateProfileString.Value = x.ManageCertificateProfileString.Value;
                                                                          return item;
                                                                      }).ToList());
            this.TargetDeviceList = targetDeviceList;

            // A password applies only when some device does not use IPP, has the MFP maker value
            // and is not unconfigured; a list of only IPP devices leaves it false.
            this.DevicePasswordIsEnable.Value = this.TargetDeviceList.List.Any(n => n.CommunicationType.Value != CommunicationType.IPP && n.DeviceMaker.Value == DeviceMaker.BrotherMfp && n.Status.Value != DeviceStatus.UnConfigured);

            // Column settings filter
            this.ColumnSettings.Clear();
            ColumnSetting.GetColumnSettings(Config.SectionDeviceListColumn, Config.SectionOperationMode.AdvancedModeEnable)
                .ForEach(n => this.ColumnSettings.Add(n));
            // Status, toner or ink, drum and encryption columns are dropped from this page. When a
            // key is absent, FirstOrDefault yields null and Remove(null) just returns false.
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "device_status"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "toner_ink_volume"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "toner_ink_info_cyan"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "toner_ink_info_magenta"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "toner_ink_info_yellow"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "toner_ink_info_black"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "drum_info"));
            this.ColumnSettings.Remove(this.ColumnSettings.FirstOrDefault(n => n.IniKey == "data_encryption"));
            // Removal leaves gaps, so positions are renumbered 1 to n in current order; columns at
            // 1, 3, 4 become 1, 2, 3.
            var index = 0;
            this.ColumnSettings.ToList().ForEach(n => n.Position.Value = ++index);
            // Negating guarantees a changed value, so subscribers are notified even though the
            // default ReactiveProperty mode skips repeated values.
            this.SortColumnsTrigger.Value = !this.SortColumnsTrigger.Value;

            foreach (var device in this.TargetDeviceList.List)
            {
                // Each device is first reset to supported, then a device with another maker is
                // marked not supported. Both calls overwrite SupportVisibility, so after the loop
                // it reflects only the last device.
                this.SupportCollapsed(device);
                if (device.DeviceMaker.Value != DeviceMaker.BrotherMfp)
                {
                    this.SupportVisible(device);
                }
            }

            // Recomputed over all devices, so the support column is visible if any device is not
            // supported, whichever device came last.
            this.SupportVisibility.Value = this.TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported)
                                               ? Visibility.Visible
                                               : Visibility.Collapsed;
        }

        /// <summary>
        /// Sets nothing, so TargetDeviceList and Config stay null and the column list stays empty.
        /// </summary>
        protected CreateTaskCommonViewModel(IPageNavigationService service)
        {
        }

        /// <summary>
        /// Marks the device unsupported with either the no-repair-required or the not-supported
        /// text, and shows the support column for the page.
        /// </summary>
        protected void SupportVisible(DeviceDataVm deviceDataVm, bool isNoRepairRequire = false)
        {
            deviceDataVm.IsSupported.Value = false;
            deviceDataVm.Support.Value = isNoRepairRequire ? NoRepairRequired : NotSupported;
            this.SupportVisibility.Value = Visibility.Visible;
        }

        /// <summary>
        /// Marks the device supported with empty text and collapses the support column for the
        /// whole page, even if other devices are still unsupported.
        /// </summary>
        protected void SupportCollapsed(DeviceDataVm deviceDataVm)
        {
            deviceDataVm.IsSupported.Value = true;
            deviceDataVm.Support.Value = string.Empty;
            this.SupportVisibility.Value = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns false only when a password is required, none was entered, some target device is
        /// password locked, and the warning dialog does not return true; a null dialog result
        /// counts as false. In every other case it returns true, for example when no password
        /// applies or one was typed in.
        /// </summary>
        public bool CheckPassword()
        {
            if (!this.DevicePasswordIsEnable.Value)
            {
                return true;
            }

            if (string.IsNullOrEmpty(this.DevicePassword.Value))
            {
                if (this.TargetDeviceList.List.Any(device => device.IsPasswordLock.Value))
                {
                    return this.ShowDevicePasswordMessageDialog().GetValueOrDefault();
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a modal warning that no device password is set; DataContext is assigned before
        /// ShowDialog so the dialog's bindings resolve when it opens.
        /// </summary>
        public bool? ShowDevicePasswordMessageDialog()
        {
            var dialog = new MessageDialog();
            var service = new MessageDialogService(dialog);
            var viewmodel = new MessageDialogViewModel(
                service,
                Resources.Common_Application_Title,
                Resources.Message_Info_PasswordNotSet,
                MessageDialogViewModel.MessageType.Warning);
            dialog.DataContext = viewmodel;

            return service.ShowDialog(dialog);
        }

        /// <summary>
        /// Same pattern as the warning dialog, but with the error message type and the password
        /// mismatch text.
        /// </summary>
        public bool? ShowPasswordMismatchDialog()
        {
            var dialog = new MessageDialog();
            var service = new MessageDialogService(dialog);
            var viewmodel = new MessageDialogViewModel(
                service,
                Resources.Common_Application_Title,
                Resources.Message_Error_PasswordMismatch2,
                MessageDialogViewModel.MessageType.Error);
            dialog.DataContext = viewmodel;

            return service.ShowDialog(dialog);
        }
    }
}
