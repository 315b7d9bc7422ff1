/*
 * Edits the discovery schedule list and the run-at-startup flag. The constructor wraps each
 * incoming schedule in ConfigurationScheduleEx and hands them to a CollectionControlListViewVM,
 * along with a dialog-backed collection service and a duplicate-item message. Adding or editing an
 * entry goes through ConfigurationCollectionService.ShowDialog, which opens the schedule window
 * through the window service and wraps the result again. GetSettings unwraps whatever the list
 * holds and pairs it with the startup flag.
 */
using System.Collections.Generic;
using System.Linq;
using Reactive.Bindings;
using Umbrella.Common.Util;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.ViewModels;
using UmbrellaUIModules.Services;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ApplicationSettings.Models;
using Bralenix.Services;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// デバイスディスカバリースケジュール設定に対応するViewModel
    /// </summary>
    public class DeviceDiscoveryScheduleViewModel : Livet.ViewModel
    {
        public DeviceDiscoveryScheduleViewModel(
            List<ConfigurationSchedule> deviceTargetSchedules,
            bool discoveryOnStartupEnable,
            IApplicationSettingWindowService windowService)
        {
            DiscoveryOnStartupEnable = new ReactiveProperty<bool>(discoveryOnStartupEnable);
            var collectionService = new ConfigurationCollectionService(windowService);
            // The list is built from the DeepCopyTo results, not from the deviceTargetSchedules
            // objects themselves.
            var schedules = deviceTargetSchedules.Select(x => x.DeepCopyTo()).ToList();
            // The same collectionService instance is used for every add and edit the list
            // performs, so each of them goes through ShowDialog below.
            SettingListVm = new CollectionControlListViewVM(
                    schedules.Select(d => new ConfigurationScheduleEx(d)),
                    DiscoverySettingDefines.MaxItemCount,
                    collectionService,
                    new ScheduleCollectionControlMessageData()
                );
            SettingListVm.IsEnableSettings.Value = true;
        }

        /// <summary>
        /// ディスカバリー実行時間のスケジュールリストとしての、ViewModel全体
        /// </summary>
        public CollectionControlListViewVM SettingListVm { get; }

        /// <summary>
        /// 起動時にディスカバリーを実行するか
        /// </summary>
        public ReactiveProperty<bool> DiscoveryOnStartupEnable { get; }

        /// <summary>
        /// 起動時のディスカバリースケジュール実行を取得します。
        /// </summary>
        /// <returns>起動時のディスカバリースケジュール実行</returns>
        public (List<ConfigurationSchedule> discoveryTimes, bool)  GetSettings()
        {
            // OfType skips any list entry that is not a ConfigurationScheduleEx, so only items
            // created in the constructor or by ShowDialog are returned, in list order. The tuple's
            // second element is unnamed and carries the startup flag.
            return (SettingListVm.SettingList.OfType<ConfigurationScheduleEx>().Select(c => c.Schedule).ToList(),
                DiscoveryOnStartupEnable.Value);
        }
    }


    /// <summary>
    /// SettingInformationを継承するConfigurationSchedule
    /// </summary>
    class ConfigurationScheduleEx : ScheduleInfo, ISettingInformation
    {
        public ConfigurationScheduleEx(ConfigurationSchedule value) : base(value)
        {
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    /// <summary>
    /// ConfigurationScheduleを操作するUmbrellaUIModules.Services.ICollectionControllerServiceインターフェイスの実装
    /// </summary>
    class ConfigurationCollectionService : ICollectionControllerService
    {
        public ConfigurationCollectionService(IApplicationSettingWindowService windowService)
        {
            WindowService = windowService;
        }

        private IApplicationSettingWindowService WindowService { get; }

        /// <summary>
        /// A null argument, or one that is not a ConfigurationScheduleEx, is treated as a new entry
        /// whose schedule starts as a daily period. A cancelled window yields a failed Result; OK
        /// yields a one-element array holding the edited schedule.
        /// </summary>
        public Result<IEnumerable<ISettingInformation>> ShowDialog(ISettingInformation? settingInformation = null)
        {
            // The as-cast returns null for any other ISettingInformation type too, so such an
            // argument also falls through to the new daily schedule.
            var config = settingInformation as ConfigurationScheduleEx ??
                        new ConfigurationScheduleEx(new ConfigurationSchedule() { Period = SchedulePeriod.Daily });
            var (isOk, schedule) = WindowService.ShowScheduleSettingWindow(config.Schedule);

            if (!isOk)
            {
                return new Result<IEnumerable<ISettingInformation>>().CreateFail();
            }

            // The returned schedule is wrapped in a new ConfigurationScheduleEx rather than
            // written back into the passed-in object.
            return new Result<IEnumerable<ISettingInformation>>().CreateSuccess(new ConfigurationScheduleEx[] { new ConfigurationScheduleEx(schedule) });
        }
    }

    /// <summary>
    /// ConfigurationScheduleを操作するICollectionControllerServiceクラスに渡すエラーメッセージを定義したクラス
    /// </summary>
    class ScheduleCollectionControlMessageData : ICollectionControlMessageData
    {
        /// <summary>
        /// Text the list control receives for an item that duplicates an existing one, read from
        /// the project resources.
        /// </summary>
        public string AddSameItemMessage => Properties.Resources.Message_Error_DuplicatedItem;
    }
}
