/*
 * Builds one dashboard row for an auto-configuration profile from its latest task log record:
 * pie-chart slice values, centre texts, error and ignored counts, and a formatted finish time. The
 * constructor picks one of two states. It uses a zero state when the profile has not run or has no
 * log, and otherwise fills the row from the log. The task screen's view model is used twice: to
 * read the target count from its working task list, and, on a detail click, to find and open the
 * matching task entry.
 */
using System;
using System.Linq;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.TaskLog;

namespace Bralenix.ViewModels.Dashboard;

/// <summary>
/// 進捗リストアイテムのビューモデルクラス
/// </summary>
public class AutoConfigProgressItemViewModel
{
    /// <summary>
    /// プロファイルIDを取得、設定します。
    /// </summary>
    public string ProfileId { get; }

    /// <summary>
    /// 最終実行時刻のソート用文字列を取得、設定します。
    /// </summary>
    public CustomSortTimeString LastApplyDateFormatable { get; } = new(DateTimeOffset.Now);

    /// <summary>
    /// プロファイル名を取得、設定します。
    /// </summary>
    public ReactiveProperty<string> Title
    {
        get;
        set;
    } = new(string.Empty);

    /// <summary>
    /// 最終実行時刻を取得、設定します。
    /// </summary>
    public ReactiveProperty<string> LastApplyDate
    {
        get;
        set;
    } = new(string.Empty);

    /// <summary>
    ///  Completedの数をグラフに表示するクラスを取得、設定します。
    /// </summary>
    public ReactiveProperty<ChartValues<int>> CompletedDeviceCount
    {
        get;
        set;
    } = new();

    /// <summary>
    ///  Errorの数をグラフに表示するクラスを取得、設定します。
    /// </summary>
    public ReactiveProperty<ChartValues<int>> ErrorDeviceCount
    {
        get;
        set;
    } = new();

    /// <summary>
    ///  NotDiscoverの数をグラフに表示するクラスを取得、設定します。
    /// </summary>
    public ReactiveProperty<ChartValues<int>> NotDiscoveredDeviceCount
    {
        get;
        set;
    } = new();

    /// <summary>
    /// Error数のテキストを取得、設定します。
    /// </summary>
    public ReactiveProperty<string> ErrorDeviceCountText
    {
        get;
        set;
    } = new(string.Empty);

    /// <summary>
    /// IGN数のテキストを取得、設定します。
    /// </summary>
    public ReactiveProperty<string> IgnoredDeviceCountText
    {
        get;
        set;
    } = new(string.Empty);

    /// <summary>
    /// [x/y]のテキスト(x/y)を取得、設定します。
    /// </summary>
    public ReactiveProperty<string> PieChartCenterText1
    {
        get;
        set;
    } = new(string.Empty);

    /// <summary>
    /// [x/y]のテキスト(Completed/◆/■)を取得、設定します。
    /// </summary>
    public ReactiveProperty<string> PieChartCenterText2
    {
        get;
        set;
    } = new(string.Empty);

    /// <summary>
    /// 詳細ボタンを表示するかを取得、設定します。
    /// </summary>
    public ReactiveProperty<bool> EnableShowDetailBtn
    {
        get;
        set;
    } = new(false);

    /// <summary>
    /// 対象デバイス一覧の「詳細」ボタンクリック時の動作を定義するコマンドを取得、設定します。
    /// </summary>
    public ReactiveCommand ShowDetailCommand
    {
        get;
        set;
    } = new();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="taskVm">タスク画面のビューモデル</param>
    /// <param name="acProfile">連続一括設定プロファイル</param>
    /// <param name="taskLogData">タスクの最終実行結果</param>
    /// <param name="cfg">アプリ共通設定</param>
    public AutoConfigProgressItemViewModel(TaskViewModel taskVm, AutoConfigurationProfile acProfile, TaskLogData taskLogData, ConfigurationControl cfg)
    {
        // まだ実行されていない場合、ログレコードは無いので値は0で初期化しておく
        if (!acProfile.ExecutedFlag || taskLogData == null)
        {
            // Zero state: there is no log record, so the ID comes from the profile. Title and
            // target come from the working task with the same profile ID; if none matches, both
            // are null, giving a null title and a centre text of "0/".
            ProfileId = acProfile.ProfileId;
            TaskDataLogViewModel? taskVmLog = taskVm?.WorkingTaskList.Value?.FirstOrDefault(t => t.ProfileId == acProfile.ProfileId);

            CompletedDeviceCount.Value = new ChartValues<int> { 0 };
            ErrorDeviceCount.Value = new ChartValues<int> { 0 };
            // Completed and error are 0 and not-discovered is 1, so the chart has exactly one
            // non-zero slice while nothing has been counted yet.
            NotDiscoveredDeviceCount.Value = new ChartValues<int> { 1 };

            Title.Value = taskVmLog?.TaskName.Value;
            PieChartCenterText1.Value = "0/" + taskVmLog?.Target.Value;
            PieChartCenterText2.Value = Properties.Resources.Common_TaskStatus_Completed;
            // LastApplyDateFormatable keeps its construction-time value here, and this empty text
            // is what makes UpdateDateTimeFormat skip the row.
            LastApplyDate.Value = string.Empty;
            ErrorDeviceCountText.Value = "0";
            IgnoredDeviceCountText.Value = "0";
            // No handler is attached to ShowDetailCommand on this path, so only filled rows react
            // to the detail button.
            EnableShowDetailBtn.Value = false;

            return;
        }

        ProfileId = taskLogData.ProfileId;

        // The get-only property is reassigned in the constructor to the log's finish time,
        // rendered with the configured date format.
        LastApplyDateFormatable = new CustomSortTimeString(taskLogData.FinishedTime, cfg.SectionPreferences.DateFormat);

        // タスクログから取得
        int completedCount = taskLogData.CompletedDevNum;
        // Ignored devices are counted inside ErrorDevNum and shown separately: with ErrorDevNum 5
        // and IgnoredDevNum 2, the error slice and text are 3 and the ignored text is 2.
        int errorCount = taskLogData.ErrorDevNum - taskLogData.IgnoredDevNum;
        int notDiscoverCount = taskLogData.NotDiscoveredDevNum;
        int ignoredCount = taskLogData.IgnoredDevNum;


        CompletedDeviceCount.Value = new ChartValues<int> { completedCount };
        ErrorDeviceCount.Value = new ChartValues<int> { errorCount };
        NotDiscoveredDeviceCount.Value = new ChartValues<int> { notDiscoverCount };

        Title.Value = acProfile.Name;
        // Completed count over the target of the working task with this profile ID, for example
        // "3/10"; with no matching task the null target formats as empty, giving "3/".
        PieChartCenterText1.Value = string.Format("{0}/{1}", completedCount, taskVm?.WorkingTaskList.Value?.FirstOrDefault(t => t.ProfileId == taskLogData.ProfileId)?.Target.Value);
        PieChartCenterText2.Value = Properties.Resources.Common_TaskStatus_Completed;
        LastApplyDate.Value = LastApplyDateFormatable.ToString();
        ErrorDeviceCountText.Value = errorCount.ToString();
        IgnoredDeviceCountText.Value = ignoredCount.ToString();
        EnableShowDetailBtn.Value = true;

        // [詳細]ボタンクリック時のイベント
        ShowDetailCommand.Subscribe(_ =>
        {
            if (taskVm == null) return;

            // TaskList is searched on each click, matching TaskId to the log's TaskLogId, so the
            // current list is used; a miss passes null to ShowDetail.
            TaskDataLogViewModel? taskLogVm = taskVm.TaskList?.FirstOrDefault(task => task.TaskId == taskLogData.TaskLogId);
            taskVm.ShowDetail(taskLogVm);
        });
    }
}
