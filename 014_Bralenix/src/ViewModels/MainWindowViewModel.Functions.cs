/*
 * Main window operations other than login and logout: pulling Azure settings into a profile,
 * deleting client and device records from Azure tables, opening the task creation page, rebuilding
 * the device lists and reacting to task commands. Most Azure work follows one pattern: a request
 * goes out through PlatformAccess.Instance, then the code awaits the first value of a matching
 * DbModule.Current subject to get the result or to know the request finished. ExistDeviceList and
 * AllAzureDeviceList are shared state, rebuilt only while both the Azure device lock and the
 * device list lock are held for writing.
 */
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Models.Settings;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Azure;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// ログイン/ログアウト以外の操作メソッド/関数コード
    /// </summary>
    public partial class MainWindowViewModel : Livet.ViewModel
    {
        #region Azure Profile & Setting Related
        /// <summary>
        /// Returns (false, null) when no data arrives, when NotifyParameter does not deserialize to
        /// AzureSettings, or when anything throws. On success it returns the same profile instance
        /// that was passed in, after it has been updated in place.
        /// </summary>
        private async Task<(bool IsSucceed, ConfigurationSectionAzureProfile Profile)> DownloadAzureSettingsIfNeed(
        Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionAzureProfile profile, bool useDefaultName)
        {
            try
            {
                // Azureから設定を取得して回る
                PlatformAccess.Instance.GetTableAzureSettings(profile, Configuration.SectionProxy);

                // The request above only starts the fetch. The settings arrive as the first value
                // of this subject, and a null value counts as failure.
                var data = await DbModule.Current.GetTableAzureSettingsSubject.FirstAsync();
                if (data == null) return (IsSucceed: false, Profile: null);

                var setting = JsonUtil.Deserialize<AzureSettings>(data.NotifyParameter);
                if (setting == null) return (IsSucceed: false, Profile: null);

                AzureSettingsUtil.UpdateSettingIfModified(profile, setting);

                // 新しくダウンロードしたAzureProfileのProfileNameをデフォルトのものにする
                if (useDefaultName)
                {
                    var creator = new ProfileInfoNameCreator(AzureProfileList.Value.Select(p => p.GroupName.Value).ToList()) { DefaultProfileName = "Azure " };
                    // The new name comes from a creator built with the GroupName of every profile
                    // in AzureProfileList and a DefaultProfileName of "Azure ", and it overwrites
                    // any existing ProfileName.
                    profile.ProfileName = creator.Create(1);
                }

                return (IsSucceed: true, Profile: profile);
            }
            catch
            {
                // Any exception is swallowed and reported as failure, so callers see only the
                // IsSucceed flag.
                return (IsSucceed: false, Profile: null);
            }
        }

        /// <summary>
        /// Azureテーブルからクライアントのレコードを削除します。
        /// </summary>
        private async Task DeleteClientTableRecordsAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, string clientId)
        {
            // The client's rows are removed under two partition keys, client and client progress.
            // Each delete is awaited through the subject's first value before the next one starts,
            // and the value itself is ignored.
            PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(profile, proxy, AzureUtil.PartitionKeyClient, new List<string>() { clientId });
            await DbModule.Current.DeleteTableDateResultSubject.FirstAsync();

            PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(profile, proxy, AzureUtil.PartitionKeyClientProgress, new List<string>() { clientId });
            await DbModule.Current.DeleteTableDateResultSubject.FirstAsync();
        }

        /// <summary>
        /// Azureテーブルからデバイスのレコードを削除します。
        /// </summary>
        private async Task DeleteDeviceTableRecordsAsync(ConfigurationSectionAzureProfile profile, ConfigurationSectionProxy proxy, List<string> devIds)
        {
            // Same pattern as the client delete, over three partition keys: registration, log and
            // status. Every id in devIds is sent with each key.
            PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(profile, proxy, AzureUtil.PartitionKeyRegistration, devIds);
            await DbModule.Current.DeleteTableDateResultSubject.FirstAsync();

            PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(profile, proxy, AzureUtil.PartitionKeyLog, devIds);
            await DbModule.Current.DeleteTableDateResultSubject.FirstAsync();

            PlatformAccess.Instance.DeleteTableRecordsSamePartitionKey(profile, proxy, AzureUtil.PartitionKeyStatus, devIds);
            await DbModule.Current.DeleteTableDateResultSubject.FirstAsync();
        }

        #endregion Azure Profile & Setting Related

        #region Task Creation

        private async Task<(bool IsSucceed, CreateTaskCommonViewModel TaskVm)> ShowCreateTaskPage(
            CreateTaskType createTaskType,
            Models.Filtering.DeviceFilterList deviceList,
            List<ClientItemViewModel> clientList)
        {

            // A null deviceList falls back to CheckedDeviceList, and a null clientList falls back
            // to the client tab's current selection. The settings update callbacks are handed to
            // the page so it can apply changes back through this view model.
            var taskPage = MainWindowPageNavigator.ShowTaskPageObservable(
            _mainWindowService,
            deviceList ?? CheckedDeviceList,
            ExistDeviceList,
            createTaskType,
            UpdateApplicationSettingAsync,
            UpdateDeviceMasterSettings,
            UpdateManageCertificate,
            DeepCopyHelper.DeepCopy(Configuration),
            clientList ?? ClientTabViewModel.Value.SelectClientList);

            // The first value of the page's ResultObservable becomes IsSucceed, and the page view
            // model is returned with it so the caller can read what was entered.
            var isSucceed = await taskPage.ResultObservable.FirstAsync();
            return (isSucceed, taskPage);

        }

        #endregion Task Creation

        #region Task Control 

        /// <summary>
        /// デバイスリストの更新を行います。
        /// </summary>
        private async void DeviceListRefresh()
        {
            // A null result is treated as an empty list, so a failed fetch still clears both lists
            // below.
            var devList = await PlatformAccess.Instance.GetDeviceAsync() ?? new List<DeviceData>();

            using (AzureDeviceListLock.Write())
            using (DeviceListLock.Write())
            {
                // Each old view model's subscription is disposed before the list is cleared, so
                // discarded items stop pushing into ItemPropertyChangedSubject.
                ExistDeviceList.ForEach(device => device.DisposeIObservable());
                ExistDeviceList.Clear();
                AllAzureDeviceList.ForEach(device => device.DisposeIObservable());
                AllAzureDeviceList.Clear();

                var devVmList = devList
                    .Select(data =>
                    {
                        var tmp = new DeviceDataVm(data);
                        // Every new view model forwards its property change names into the shared
                        // ItemPropertyChangedSubject.
                        tmp.PropertyChangedObservableSubject = tmp.PropertyChangedObservable.Subscribe(propertyName => ItemPropertyChangedSubject.OnNext(propertyName));
                        return tmp;
                    })
                    .ToList();

                devVmList.ForEach(d =>
                {
                    // The two tests are independent. One device can go into both lists, only one,
                    // or neither. Whether it is executable depends on the current IsMasterMode
                    // value. The Azure list takes both Azure and Mqtt connections.
                    if (DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, IsMasterMode.Value))
                    {
                        ExistDeviceList.Add(d);
                    }

                    if (d.DeviceDataCopy.ConnectionType == ConnectionType.Azure || d.DeviceDataCopy.ConnectionType == ConnectionType.Mqtt)
                    {
                        AllAzureDeviceList.Add(d);
                    }
                });
            }

            // Filtering and the editor check run after both locks are released.
            FilterDevice();
            await JudgeOpenSettingFileEditorAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// 指定Task情報を更新します。
        /// </summary>
        /// <param name="command"></param>
        public void ModifyTask(CommandEx command)
        {
            // 実行リストから抹消の際、Taskリストから単発のTaskを完全削除
            var tuple = (command.Command, command.Status);
            // A TaskDelete with Deleted or Stopped status removes the scenario through
            // PlatformAccess without awaiting it. A null ScenarioId becomes 0 there. Every other
            // command and status pair takes the else branch.
            if ((tuple == (UmbrellaCommand.TaskDelete, DeviceActionScenarioData.TaskStatus.Deleted)) ||
                (tuple == (UmbrellaCommand.TaskDelete, DeviceActionScenarioData.TaskStatus.Stopped)))
            {
                _ = PlatformAccess.Instance.RemoveDeviceActionScenarioAsync(new List<int> { (int)command.ScenarioId.GetValueOrDefault() });
            }
            else
            {
                // Only instant tasks with the command's ScenarioId are removed from the instant
                // task list. ToList materializes the query before RemoveTask changes the list.
                var target = TasksTabViewModel.InstantTaskViewModel.Value.TaskList.Where(n => n.ScenarioId == command.ScenarioId && IsInstantTask(n.ActionTypeMainId.Value));
                TasksTabViewModel.InstantTaskViewModel.Value.RemoveTask(target.ToList());
            }
        }

        #endregion Task Control

    }
}
