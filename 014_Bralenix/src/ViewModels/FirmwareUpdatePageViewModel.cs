/*
 * View model for a firmware-update task page. The constructor flags each target device's update
 * support, then wires a command that either updates with the device password or only checks,
 * depending on DoUpdate. A successful platform call pushes true into a subject. Merged with
 * cancel, that stream becomes ResultObservable, which navigates back and reports true for
 * completion or false for cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Bralenix.ViewModels
{
    public class FirmwareUpdatePageViewModel : CreateTaskCommonViewModel
    {
        public string Title => Properties.Resources.Common_Task_FirmwareUpdate;

        /// <summary>
        /// Defaults to true, so the command performs the update unless switched off; when false
        /// only a check runs and no password is required.
        /// </summary>
        public ReactiveProperty<bool> DoUpdate { get; } = new ReactiveProperty<bool>(true);

        private IObservable<bool> FirmwareUpdateCommandResultObservable { get; }

        public ReactiveCommand FirmwareUpdateCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private Subject<bool> FirmwareUpdateCommandResultSubject { get; } = new Subject<bool>();

        public FirmwareUpdatePageViewModel(IPageNavigationService service,
            DeviceFilterList checkedDeviceList,
            ConfigurationControl configuration) : base(service, checkedDeviceList, configuration)
        {
            // Unsupported devices go through SupportVisible(d, false); the notice below is shown
            // if any device's Support equals NotSupported after this pass.
            foreach (DeviceDataVm d in TargetDeviceList.List)
            {
                if (d.IsFirmwareUpdateSupported())
                {
                    SupportCollapsed(d);
                }
                else
                {
                    SupportVisible(d, false);
                }
            }

            SupportVisibility.Value = TargetDeviceList.List
                    .ToList().Any(n => n.Support.Value == NotSupported)
                ? Visibility.Visible
                : Visibility.Collapsed;


            FirmwareUpdateCommand.Subscribe(async _ =>
            {
                // IDs come from every target device, including ones flagged as unsupported.
                List<string> machineIds = TargetDeviceList.List.Select(x => x.MachineId.Value).ToList();

                int ret;
                if (DoUpdate.Value)
                {
                    // A failed password check returns without calling the platform or emitting a
                    // result.
                    if (!CheckPassword())
                        return;

                    ret = await PlatformAccess.Instance.FirmwareUpdateAsync(
                        machineIds,
                        DevicePassword.Value).ConfigureAwait(true);
                }
                else
                {
                    ret = await PlatformAccess.Instance.FirmwareUpdateCheckAsync(
                        machineIds).ConfigureAwait(true);
                }

                // A return of -1 from either call means the background service failed; no result
                // is emitted, so the page stays open.
                if (ret == -1)
                {
                    new Services.MainWindowService().ShowErrorDialog(
                        Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    return;
                }

                Logger.Debug(LogCategory.Action, "FirmwareUpdate:");

                FirmwareUpdateCommandResultSubject.OnNext(true);
            });

            FirmwareUpdateCommandResultObservable = FirmwareUpdateCommandResultSubject;

            // Where(r => r) drops false values, and Publish().RefCount() shares one subscription
            // so GoBack runs once per event however many observers subscribe.
            ResultObservable = FirmwareUpdateCommandResultObservable
                .Where(r => r)
                .Select(_ => true)
                .Merge(
                    CancelCommand.Select(_ => false)
                )
                .Do(_ => service?.GoBack())
                .Publish()
                .RefCount();
        }
    }
}
