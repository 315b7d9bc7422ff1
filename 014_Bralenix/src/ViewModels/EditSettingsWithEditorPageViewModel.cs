using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using Bralenix.Models.Filtering;
using Umbrella.Common.ApplicationCommunication;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Services;
using Bralenix.Views.Pages;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;
using Bralenix.ViewModels.ContentVMs;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;

namespace Bralenix.ViewModels
{
    public class EditSettingsWithEditorPageViewModel : CreateTaskCommonViewModel
    {
        public string Title => Properties.Resources.Common_Task_WithEditor;
        public ReactiveCommand EditSettingsWithEditorCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        private Subject<bool> EditSettingsWithEditorCommandResultSubject { get; } = new Subject<bool>();
        private IObservable<bool> EditSettingsWithEditorCommandResultObservable { get; }


        public EditSettingsWithEditorPageViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList, ConfigurationControl configuration) : base(service, checkedDeviceList, configuration)
        {
            // Each target device is marked by whether it supports editing in the external editor.
            foreach (var deviceData in TargetDeviceList.List)
            {
                if (deviceData.IsEditSettingsWithEditorSupportDevice())
                {
                    SupportCollapsed(deviceData);
                }
                else
                {
                    SupportVisible(deviceData, false);
                }
            }

            // targetDeviceList supportの結果からSymbol表示を更新する。
            SupportVisibility.Value = TargetDeviceList.List.ToList()
                .Any(n => n.Support.Value == NotSupported) ? Visibility.Visible : Visibility.Collapsed;

            // 設定ファイルを出力しEditorを起動する
            EditSettingsWithEditorCommand.Subscribe(async _ =>
            {
                // A failed password check stops the export and leaves the page open.
                if (!CheckPassword())
                {
                    return;
                }

                int responseType;

                // Only -1 counts as a background service failure, and every other value counts as
                // success. ConfigureAwait(true) resumes on the UI thread, which the dialog and the
                // navigation below need.
                if ((responseType = await PlatformAccess.Instance.BackupFileWithEditorAsync(
                    TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), DevicePassword.Value)
                    .ConfigureAwait(true)) == -1)
                {
                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    return;
                }

                // This runs only on success and feeds true into ResultObservable, which navigates
                // back.
                EditSettingsWithEditorCommandResultSubject.OnNext(true);
            });

            // ResultObservable emits true after an export and false on cancel, and navigates back
            // on either. Publish().RefCount() shares one upstream subscription, so GoBack runs
            // once per event however many subscribers there are.
            EditSettingsWithEditorCommandResultObservable = EditSettingsWithEditorCommandResultSubject;

            // 結果を出力
            ResultObservable = Observable.Merge(EditSettingsWithEditorCommandResultObservable
                 .Where(r => r).Select(_ => true), CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack()).Publish().RefCount();

            // The password field is enabled only if at least one target is a WebVisionary device
            // whose status is not UnConfigured.
            DevicePasswordIsEnable.Value = TargetDeviceList.List.Any(n => n.DeviceMaker.Value == DeviceMaker.WebVisionary && n.Status.Value != DeviceStatus.UnConfigured);
        }
    }
}
