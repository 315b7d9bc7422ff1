/*
 * Drives the reboot-device page. It classifies the target devices by reboot support, runs the
 * reboot through the platform access layer after a password check, and exposes the outcome as
 * ResultObservable. A completed request emits true and a cancel emits false, and both navigate
 * back through one shared pipeline.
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
    public class RebootDevicePageViewModel : CreateTaskCommonViewModel
    {
        /// <summary>
        /// Viewのタイトル
        /// </summary>
        public string Title => Resources.Common_Task_Reboot;

        public ReactiveCommand RebootDeviceCommand { get; } = new ReactiveCommand();

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private Subject<bool> RebootDeviceCommandResultSubject { get; } = new Subject<bool>();

        private IObservable<bool> RebootDeviceCommandResultObservable { get; }

        public RebootDevicePageViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList,
            ConfigurationControl configuration)
            : base(service, checkedDeviceList, configuration)
        {
            // Every target device is marked through SupportCollapsed or SupportVisible by its
            // reboot support, before any command can run.
            foreach (var d in TargetDeviceList.List)
            {
                if (d.IsRebootDeviceSupported())
                {
                    SupportCollapsed(d);
                }
                else
                {
                    SupportVisible(d, false);
                }
            }

			// This runs after the loop, so it reads the Support values the loop leaves behind. The
			// notice is Visible as soon as one device reports NotSupported.
			SupportVisibility.Value = TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported) ? Visibility.Visible : Visibility.Collapsed;

            RebootDeviceCommand.Subscribe(async _ =>
            {
                // 検証を行う。
                if (!CheckPassword())
                {
                    // A failed password check ends the command silently, so no result is emitted
                    // and the page stays open.
                    return;
                }
                // ConfigureAwait(true) resumes on the captured context, which the error dialog and
                // Application.Current.MainWindow below rely on.
                var ret = await PlatformAccess.Instance.SnmpRebootAsync(
                    TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(),
                    DevicePassword.Value).ConfigureAwait(true);

                // バックグラウンドサービスの接続に失敗した場合
                if (ret == -1)
                {
                    // エラーダイアログを表示する。
                    var service2 = new MainWindowService();
                    service2.ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    // A return value of -1 leaves without emitting, so ResultObservable stays
                    // silent and there is no navigation.
                    return;
                }

                // ログを出力する。
                Logger.Debug(LogCategory.SnmpLog, "Reboot Device :");

                RebootDeviceCommandResultSubject.OnNext(true);
            });
            RebootDeviceCommandResultObservable = RebootDeviceCommandResultSubject;
            // Only true results pass, next to false from cancel. Publish().RefCount() shares one
            // upstream subscription, so GoBack runs once per result, not once per subscriber.
            // Nothing flows until something subscribes.
            ResultObservable = Observable
                .Merge(
                    RebootDeviceCommandResultObservable.Where(r => r).Select(_ => true),
                    CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack())
                .Publish().RefCount();
        }
    }
}
