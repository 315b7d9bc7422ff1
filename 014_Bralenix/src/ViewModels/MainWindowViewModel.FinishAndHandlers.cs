/*
 * Rebuilds the main window's device lists from a device master list and, on the first completed
 * run only, loads task scenarios, task logs, profiles and clients. It then refreshes groups,
 * filters, dashboard and the Azure master views before re-enabling the window. Device lists are
 * shared through DeviceListLock and AzureDeviceListLock. The flags `_isLoaded` and `_startUpFlag`
 * on `drb` carry state across runs. The other handlers await a single `drb` method, except the
 * settings handler, which applies edited settings while a waiting dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using Livet;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DeviceLog;
using Umbrella.Common.Data.TaskLog;
using TimeSpan = System.TimeSpan;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// The close button is disabled here and re-enabled at the end. The early returns after
        /// ShowErrorAndExit skip every step from the group rebuild onward, so the window stays
        /// locked on those paths.
        /// </summary>
        public async void FinishMasterDbxProcess(ReadOnlyCollection<DeviceData> list)
        {
            this.service.EnableCloseButton(false);
            // The rebuild runs on a pool thread. ConfigureAwait(true) resumes on the captured
            // context, so the later assignments to bound properties and to Mouse.OverrideCursor
            // happen there.
            await Task.Run(() =>
            {
                drb.TasksTabViewModel.WorkingTaskList.Value.Clear();
                // The lists are rebuilt from the notice under both write locks so readers never
                // see a partially built list; each row forwards its changes (its check) as refresh does.
                using (AzureDeviceListLock.Write())
                DeviceListLock.Write(() =>
                {
                    // Every old row from both lists has DisposeIObservable called before the lists
                    // are cleared, so no row leaves the lists without it.
                    drb.ExistDeviceList.Concat(drb.AllAzureDeviceList).ToList().ForEach(device => device.DisposeIObservable());
                    drb.ExistDeviceList.Clear();
                    drb.AllAzureDeviceList.Clear();
                    foreach (var x in list)
                    {
                        drb.AddDevice(drb.CreateDeviceDataVm(x));
                    }
                });
            }).ConfigureAwait(true);

            // The one-time load covers scenarios, task logs, profiles and clients. Once
            // `_isLoaded` is true, later calls only rebuild lists and refresh views.
            if (!this.drb._isLoaded)
            {
                var workingTaskList = await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true);

                // A null result is treated as a database access failure. Only the scenario, task
                // log and client lists are checked this way.
                if (workingTaskList == null)
                {
                    await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                    return;
                }

                var taskLogList = await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync().ConfigureAwait(true);

                if (taskLogList == null)
                {
                    await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                    return;
                }

                var profileList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync().ConfigureAwait(true);
                var clientList = await PlatformAccess.Instance.GetClientDataAsync().ConfigureAwait(true);

                if (clientList == null)
                {
                    await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                    return;
                }

                // The working tasks and task logs are loaded only after all three checks pass, so
                // they never start from a partial set.
                this.drb.LoadWorkingTask(workingTaskList, profileList, clientList);
                this.drb.LoadTaskLogData(taskLogList, profileList);

                await this.drb.UpdateBudge().ConfigureAwait(true);

                Bralenix.ViewModels.Dashboard.DashboardTabViewModel.UpdateAcProgressPanel(taskLogList, profileList, this.drb.Configuration);

                // `_isLoaded` is set only after every step above has finished. An early return
                // leaves it false, so the next call retries the whole load.
                this.drb._isLoaded = true;
            }

            // The "all devices" group is recreated from the machine IDs of the current rows. It is
            // read under the lock because the list was just replaced.
            using (DeviceListLock.Read())
                this.drb.AllDeviceGroupList.Value = new ObservableCollection<AllDeviceGroupVm>()
                {
                    new AllDeviceGroupVm(Resources.DeviceGroupsUserControl_ListView_AllDevices,
                        this.drb.ExistDeviceList.Select(dev => dev.DeviceDataCopy.MachineId).ToList())
                };

            this.drb.UpdateGroup();

            this.drb.UpdateStatusStringLang();
            this.drb.UpdateDateTimeFormat();

            await this.drb.GetLastUpdateDate().ConfigureAwait(true);
            this.drb.FilterDevice();

            this.drb.UpdateDashboard();

            // Client, dashboard and schedule-task refreshes apply only in Azure master mode.
            if (this.drb.Configuration.SectionAzureConnect.IsAzureMasterMode())
            {
                await this.drb.ClientTabViewModel.Value.Update(this.drb.Configuration, this.drb.AllAzureDeviceList).ConfigureAwait(true);

                //データセットする前にlistを渡してしまうと、中身を参照して変更しているためタイミングによっては
                //listの中にある要素がまだ無いという状態になりうるので、データを更新してから渡す
                this.drb.DashboardTabViewModel.Value.ClientSummary.Value.ClientMaintenanceInfoViewModel.Value.UpdateData(this.drb.ClientTabViewModel.Value.AllClients);

                this.drb.DashboardTabViewModel.Value.UpdateVisibility(this.drb.Configuration, this.drb.ClientTabViewModel.Value.AllClients.Count);

                // The device list is copied under a read lock, so the three task-tab updates below
                // work on a fixed copy without holding the lock.
                List<DeviceDataVm> list2;
                using (DeviceListLock.Read())
                    list2 = this.drb.ExistDeviceList.ToList();

                this.drb.TasksTabViewModel.UpdateScheduleTaskTargetDevice(list2);
                this.drb.TasksTabViewModel.UpdateScheduleTaskTargetNumber();
                this.drb.TasksTabViewModel.UpdateScheduleTaskNotifyService();
            }

            // Startup discovery happens only on a first run that finds no devices and has
            // DiscoveryOnStartupEnable set. The flag is cleared either way, so later runs never
            // trigger it.
            if (this.drb._startUpFlag)
            {
                using (DeviceListLock.Read())
                    if (!this.drb.ExistDeviceList.Any() && this.drb.Configuration.SectionPreferences.DiscoveryOnStartupEnable)
                        this.drb.DiscoverCommand.Execute();

                this.drb._startUpFlag = false;
            }

            // Closing the splash here means it disappears only after the lists and views above are
            // filled.
            closeSplashSubject.OnNext(true);

            this.drb.EnableAllControl.Value = true;
            this.drb.WindowStyle.Value = System.Windows.ResizeMode.CanResize;
            this.service.EnableCloseButton(true);

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        public async void SelectTaskHandle((UmbrellaCommand, DeviceActionScenarioData.TaskStatus) x)
        {
            await this.drb.UpdateTask(x).ConfigureAwait(true);
        }

        public async void FinishUpdateApplicationSettingProcess()
        {
            await this.drb.UpdateBudge().ConfigureAwait(true);
        }

        /// <summary>
        /// Settings are edited on a deep copy, so a cancelled dialog (res false) leaves
        /// drb.Configuration unchanged.
        /// </summary>
        public async void ValidationHandle(object _)
        {
            var c = DeepCopyHelper.DeepCopy(this.drb.Configuration);
            var s = this.drb._mainWindowService.ShowApplicationSettings(c, GlobalDmsProfileList, GlobalMcProfileList, ApplicationSettingType.General, this.drb.ExistDeviceList, false);

            if (!s.res)
                return;

            // This subject closes the waiting dialog. It receives a single OnNext, sent after all
            // three updates below finish.
            var closeSubj = new Subject<bool>();
            var isDone = false;

            // The dialog is opened through the dispatcher (WPF needs the UI thread) from a task
            // that is not awaited, so applying the settings continues at once. It is not opened
            // once they are applied.
            _ = Task.Run(() => System.Windows.Application.Current.Dispatcher.Invoke(() => { if (!isDone) this.drb._mainWindowService.ShowWaitingDialog(closeSubj, false); }));

            // The application settings are applied first, then the DMS profiles, then the
            // certificate profiles, each using the values returned by the dialog.
            await this.drb.UpdateApplicationSettingAsync(s.settings).ConfigureAwait(true);

            this.drb.UpdateDeviceMasterSettings(s.dmsProfileList);

            this.drb.UpdateManageCertificate(s.mcProfileList);

            // isDone is set before the close signal, so a dialog invocation that starts after this
            // point does not open.
            isDone = true;
            closeSubj.OnNext(true);
        }

        public async void MenuHandle(object x)
        {
            await this.drb.MenuAction(x).ConfigureAwait(true);
        }

        public async void TaskFinishedHandle((TaskViewModel, ActionTypeTaskTab) x)
        {
            await this.drb.ShowTaskSettingPage(x.Item1, x.Item2).ConfigureAwait(true);
        }
    }
}
