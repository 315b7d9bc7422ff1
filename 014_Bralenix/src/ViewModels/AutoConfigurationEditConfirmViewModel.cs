/*
 * Drives a confirmation dialog that lists devices for an auto-configuration profile and records
 * how the dialog was answered. Apply resets the profile's applied devices, then closes. NotApply
 * only closes. Both set the result flag to true. Close invokes the close action without touching
 * the flag, and the caller reads GetResult afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using Livet;
using Reactive.Bindings;
using System;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels
{
    public class AutoConfigurationEditConfirmViewModel : ViewModel
    {
        #region プロパティ
        /// <summary>
        /// Stays false unless ApplyCommand or NotApplyCommand ran.
        /// </summary>
        private bool _isApply;
        #endregion

        #region Command
        public ReactiveCollection<ContentVMs.DeviceDataVm> DeviceList { get; } = new ReactiveCollection<ContentVMs.DeviceDataVm>();
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public ReactiveCommand ApplyCommand { get; } = new ReactiveCommand();
        public ReactiveCommand NotApplyCommand { get; } = new ReactiveCommand();

        #endregion

        /// <summary>コンストラク</summary>
        public AutoConfigurationEditConfirmViewModel(AutoConfigurationProfile profile, List<ContentVMs.DeviceDataVm> deviceList, Action closeAction)
        {
            // The caller's list is copied item by item into the bound collection, so later changes
            // to that list are not reflected.
            deviceList.ForEach(DeviceList.Add);

            CloseCommand.Subscribe(_ =>
            {
                closeAction.Invoke();
            });

            ApplyCommand.Subscribe(_ =>
            {
                // The reset runs before closeAction, so the profile is already updated when the
                // caller reads the result.
                AutoConfigurationUtil.ResetAppliedDevices(profile);
                _isApply = true;
                closeAction.Invoke();
            });

            NotApplyCommand.Subscribe(_ =>
            {
                _isApply = true;
                closeAction.Invoke();
            });
        }

        /// <summary>true=適用する/許可する/false=適用しない/許可しない</summary>
        /// <returns></returns>
        public bool GetResult()
        {
            return _isApply;
        }
    }
}
