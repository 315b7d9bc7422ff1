/*
 * Rebuilds the dashboard's progress rows, one per auto-configuration profile, pairing each profile
 * with its newest auto-provisioning task log. Update takes profiles, logs and configuration from
 * the caller. UpdateAsync fetches profiles and logs itself. UpdateDateTimeFormat only re-renders
 * the dates of existing rows.
 */
using Umbrella.Common.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.TaskLog;

namespace Bralenix.ViewModels.Dashboard;

/// <summary>
/// 連続一括設定進捗ダイアログのビューモデルクラス
/// </summary>
public class AutoConfigProgressViewModel
{
    /// <summary>
    /// 進捗アイテムリストを取得、設定します。
    /// </summary>
    public ReactiveCollection<AutoConfigProgressItemViewModel> ItemList
    {
        get;
        set;
    } = new();

    public void Update(TaskViewModel taskVm, List<TaskLogData> allTaskLogList, List<AutoConfigurationProfile> autoConfigProfileList, ConfigurationControl cfg)
    {
        // Clearing first makes each call replace all rows; a null profile list leaves the list
        // empty.
        ItemList.Clear();

        // For each profile the newest matching log wins: logs of type AutoProvisioning with the
        // same profile ID are ordered by FinishedTime descending, so of runs finished at 10:00 and
        // 12:00 the 12:00 one is used. With no match, or a null log list, the row gets null and
        // shows its zero state.
        autoConfigProfileList?.ForEach(profile =>
        {
            // タスクの最終実行結果を取得
            TaskLogData? taskLogData =
            allTaskLogList?.Where(taskLog => taskLog.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoProvisioning)
                .Where(taskLog => taskLog.ProfileId == profile.ProfileId)
                .OrderByDescending(taskLog => taskLog.FinishedTime)
                .FirstOrDefault();

            ItemList.Add(new AutoConfigProgressItemViewModel(taskVm, profile, taskLogData, cfg));
        });
    }

    /// <summary>
    /// ログの状態に合わせて、アイテムを更新します。
    /// </summary>
    /// <param name="taskVm">タスク画面のビューモデル</param>
    public async Task UpdateAsync(TaskViewModel taskVm)
    {
        // プロファイルの情報を取得
        List<AutoConfigurationProfile> allAcProfileList = await PlatformAccess.Instance.GetAutoConfigurationProfileListAsync().ConfigureAwait(true);

        // 連続一括設定(DeviceActionScenarioData.ActionType = 22)の最終実行結果を取得
        List<TaskLogData> allTaskLogList = await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync().ConfigureAwait(true);

        // ログが取得できなかった場合はプログラム終了する
        if (allTaskLogList == null)
        {
            // If control comes back from the dialog, the method returns before clearing, so the
            // rows from the previous update stay in place.
            await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
            return;
        }

        ItemList.Clear();

        allAcProfileList?.ForEach(profile =>
        {
            TaskLogData? taskLogData =
            allTaskLogList?.Where(taskLog => taskLog.ActionTypeMainId == DeviceActionScenarioData.ActionType.AutoProvisioning)
            .Where(taskLog => taskLog.ProfileId == profile.ProfileId)
            .OrderByDescending(taskLog => taskLog.FinishedTime)
            .FirstOrDefault();

            // Unlike Update, the date format here comes from the global configuration rather than
            // a parameter.
            ItemList.Add(new AutoConfigProgressItemViewModel(taskVm, profile, taskLogData, MainWindowViewModel.GlobalConfiguration));
        });
    }

    public void UpdateDateTimeFormat(ConfigurationControl cfg)
    {
        // Only rows with a non-empty date are touched, which skips zero-state rows whose timestamp
        // is just their construction time. Each remaining timestamp is re-rendered in the new
        // format without reloading any log.
        ItemList.Where(p => !string.IsNullOrEmpty(p.LastApplyDate.Value))
            .ForEach(p =>
            {
                p.LastApplyDateFormatable.UpdateDateTimeFormat(cfg.SectionPreferences.DateFormat);
                p.LastApplyDate.Value = p.LastApplyDateFormatable.ToString();
            });
    }
}
