/*
 * Backs the password settings task page, which sets an initial password or changes the existing
 * password on every target device in one request. The constructor wires all behaviour: the
 * command's enabled state follows the two new-password fields, and each device's support marking
 * follows the initial-password mode flag. Running the command validates locally, then calls
 * PlatformAccess and pushes true into the result subject on success. ResultObservable merges that
 * success with Cancel and navigates back on either one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.Views.Pages.PageNavigations;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Util;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Bralenix.ViewModels.ContentVMs;
using Properties = Bralenix.Properties;
using Logger = Umbrella.Common.Log.Logger;

namespace Bralenix.ViewModels
{
    public class PasswordSettingsTaskPageViewModel : CreateTaskCommonViewModel
    {
        /// <summary>
        /// BC から View にバインドするタイトル文字列
        /// </summary>
        public string Title => Properties.Resources.Common_Task_PasswordSettings;

        /// <summary>
        /// Read-only view of ChangePasswordCommandResultSubject; it feeds the pipeline that builds
        /// ResultObservable.
        /// </summary>
        IObservable<bool> ChangePasswordCommandResultObservable { get; }

        /// <summary>
        /// Only the change-password handler pushes into this subject, and it pushes true only after
        /// the platform call has not returned -1.
        /// </summary>
        Subject<bool> ChangePasswordCommandResultSubject { get; } = new Subject<bool>();

        /// <summary>
        /// Cancel ボタン押下状態の通知
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 初期パスワード設定モードを表すフラグ
        /// </summary>
        public ReactiveProperty<bool> SetInitialPasswordMode { get; } = new ReactiveProperty<bool>();
        
        /// <summary>
        /// パスワード変更モードを表すフラグ
        /// </summary>
        public ReactiveProperty<bool> ChangePasswordMode { get; } =
            new ReactiveProperty<bool>(true);

        /// <summary>
        /// (Old) Password
        /// </summary>
        public ReactiveProperty<string> CurrentDevicePassword { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// (New) Password
        /// </summary>
        public ReactiveProperty<string> NewPassword { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// (New) Password（再入力）
        /// </summary>
        public ReactiveProperty<string> ConfirmNewPassword { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// Change Password ボタンの押下可否を決定する Command
        /// NewPassword, ConfirmNewPassword にバインド
        /// </summary>
        public ReactiveCommand ChangePasswordCommand { get; }
        

        public PasswordSettingsTaskPageViewModel(IPageNavigationService service,
            DeviceFilterList checkedDeviceList,
            ConfigurationControl configuration)
            : base(service, checkedDeviceList, configuration)
        {
            // Enables the command only while both fields hold at least 8 characters; the null or
            // empty checks come first, so Length is never read on null. Equality is not checked
            // here: "abcdefgh" and "abcdefgX" enable the button, and CheckPasswordIsSame rejects
            // them on execution.
            ChangePasswordCommand = NewPassword.CombineLatest(ConfirmNewPassword,
                (newPassword, confirmNewPassword) =>
                    !string.IsNullOrEmpty(newPassword) &&
                    !string.IsNullOrEmpty(confirmNewPassword) &&
                    newPassword.Length >= 8 &&
                    confirmNewPassword.Length >= 8)
                .ToReactiveCommand();

            // ReactiveProperty replays its current value on Subscribe, so this body also runs once
            // during construction with false.
            SetInitialPasswordMode.Subscribe(setAPasswordForUnConfiguredDevices =>
            {
                foreach (var device in TargetDeviceList.List)
                {
                    // Each device is marked by whether it handles the selected mode, so toggling
                    // the mode re-marks the whole list.
                    if (device.IsSetPasswordForUnConfiguredOrChangePasswordSupportDevice(
                        setAPasswordForUnConfiguredDevices))
                    {
                        SupportCollapsed(device);
                    }
                    else
                    {
                        SupportVisible(device);
                    }
                }

                // Recomputed after the loop: visible as soon as any one device's Support equals
                // NotSupported, collapsed otherwise.
                SupportVisibility.Value = (TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported)) ? Visibility.Visible : Visibility.Collapsed;
            });

            // The checks run in order: mismatch, then weak, then prohibited. The first one that
            // fails shows its dialog and returns before any platform call is made.
            ChangePasswordCommand.Subscribe(async _ =>
            {
                if (!CheckPasswordIsSame())
                {
                    return;
                }

                if (StringUtil.IsMatchWithWeakPassword(NewPassword.Value))
                {
                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_WeakPassword, Application.Current.MainWindow);
                    return;
                }

                if (StringUtil.IsProhibitedPassword(NewPassword.Value))
                {
                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_ProhibitedPassword, Application.Current.MainWindow);
                    return;
                }

                // Every device in TargetDeviceList goes into one request, so all of them receive
                // the same new password.
                var machineIdList = TargetDeviceList.List.Select(x => x.MachineId.Value).ToList();

                var result = 0;
                // Initial mode sends only the new password; change mode also sends the current
                // device password.
                if (SetInitialPasswordMode.Value)
                {
                    // ConfigureAwait(true) resumes on the UI thread, which the error dialog on
                    // Application.Current.MainWindow and the navigation in ResultObservable rely
                    // on.
                    result = await PlatformAccess.Instance.SnmpChangeInitialPasswordAsync(machineIdList, NewPassword.Value).ConfigureAwait(true);
                }
                else
                {
                    result = await PlatformAccess.Instance.SnmpChangePasswordAsync(machineIdList, CurrentDevicePassword.Value, NewPassword.Value).ConfigureAwait(true);
                }

                // Only -1 is handled as a failure here; any other returned value continues as
                // success.
                if (result == -1)
                {
                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    return;
                }
                Logger.Debug(LogCategory.UserOperation, "ChangePassword:");
                ChangePasswordCommandResultSubject.OnNext(true);
            });

            ChangePasswordCommandResultObservable = ChangePasswordCommandResultSubject;

            // True from a successful change and false from Cancel are merged, and GoBack is called
            // for each one. Publish().RefCount() shares one upstream subscription among all
            // subscribers, so GoBack runs once per event rather than once per subscriber.
            ResultObservable = ChangePasswordCommandResultObservable
                .Where(r => r)
                .Select(_ => true)
                .Merge(CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack())
                .Publish()
                .RefCount();
        }


        /// <summary>
        /// The ordinal comparison is case- and culture-sensitive, so "Password1" and "password1"
        /// count as a mismatch and open the mismatch dialog.
        /// </summary>
        private bool CheckPasswordIsSame()
        {
            if (string.Compare(NewPassword.Value, ConfirmNewPassword.Value, StringComparison.Ordinal) != 0)
            {
                ShowPasswordMismatchDialog();
                return false;
            }

            return true;
        }
    }
}
