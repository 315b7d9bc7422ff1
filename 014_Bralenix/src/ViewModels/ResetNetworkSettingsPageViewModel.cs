/*
 * Drives the reset-network-settings page. It checks the device password, asks the platform access
 * layer to reset the network settings of every target device, and reports through
 * ResultObservable: true after a completed request, false on cancel. Each target device is also
 * classified by reset support, which controls a not-supported notice.
 */
using System.Linq;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Bralenix.ViewModels
{
    public class ResetNetworkSettingsPageViewModel : CreateTaskCommonViewModel
    {
        /// <summary>
        /// Viewのタイトル
        /// </summary>
        public string Title => Resources.Common_Task_Reset;
        public ReactiveCommand ResetNetworkCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private Subject<bool> ResetNetworkCommandResultSubject { get; } = new Subject<bool>();

        private IObservable<bool> ResetNetworkCommandResultObservable { get; }

        public ResetNetworkSettingsPageViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList,
            ConfigurationControl configuration)
            : base(service, checkedDeviceList, configuration)
        {
            // The handler is attached here but only runs when the command fires, after the support
            // loop below has already run.
            ResetNetworkCommand.Subscribe(async _ =>
            {
                // 検証を行う。
                if (!CheckPassword())
                {
                    // When CheckPassword fails, nothing is sent and no result is emitted.
                    return;
                }
                // Every target machine id goes out in one call with the shared password.
                // ConfigureAwait(true) keeps the rest on the captured context that the dialog code
                // needs.
                var ret = await PlatformAccess.Instance.SnmpNetworkResetAsync(
                    TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(),
                    DevicePassword.Value).ConfigureAwait(true);

                // バックグラウンドサービスの接続に失敗した場合
                if (ret == -1)
                {
                    // エラーダイアログを表示する。
                    var service2 = new MainWindowService();
                    service2.ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    // A result of -1 returns before OnNext, so the page neither logs the request
                    // nor navigates back.
                    return;
                }

                // ログを出力する。
                Logger.Debug(LogCategory.SnmpLog, "Reset Network Settings:");
                ResetNetworkCommandResultSubject.OnNext(true);
            });

            foreach (var d in TargetDeviceList.List)
            {
                // Devices without reset support go through SupportVisible with false. Supported
                // ones go through SupportCollapsed.
                if (d.IsResetNetworkSettingsSupported())
                {
                    SupportCollapsed(d);
                }
                else
                {
                    SupportVisible(d, false);
                }
            }

			// Visible when any device ends up with Support equal to NotSupported, otherwise
			// Collapsed. For example, 1 unsupported device out of 5 is enough.
			SupportVisibility.Value = TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported) ? Visibility.Visible : Visibility.Collapsed;

            ResetNetworkCommandResultObservable = ResetNetworkCommandResultSubject;
            // Merges completed resets (true) and cancels (false) and calls GoBack on each.
            // Publish().RefCount() shares that side effect among all subscribers instead of
            // repeating it.
            ResultObservable = Observable
                .Merge(
                    ResetNetworkCommandResultObservable.Where(r => r).Select(_ => true),
                    CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack())
                .Publish().RefCount();
        }
    }
}
