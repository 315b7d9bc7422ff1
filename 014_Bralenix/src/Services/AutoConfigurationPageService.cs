/*
 * Opens the modal dialogs used by the auto-configuration page: conditions, groups linked to
 * variables, profile selection and edit confirmation. Each method follows the same order. It
 * creates the window and builds its view model, handing over the window's Close so the view model
 * can shut it. It then sets the view model as DataContext and shows the window through the
 * inherited ShowDialog. The outcome is taken from the view model's GetResult, not from the window
 * itself. So the view model must be built and bound before the window is shown, and it is read
 * only after ShowDialog returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using Bralenix.Models;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using UmbrellaUIModules.Services;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Views;
using System.Windows.Controls;

namespace Bralenix.Services;

public class AutoConfigurationPageService : DialogServiceCommon
{
    public Page Page;
    public AutoConfigurationPageService(Page page) : base()
    {
        Page = page;
    }

    /// <summary>
    /// 条件ダイアログを表示します
    /// </summary>
    /// <param name="condition">条件のタイプ</param>
    /// <returns>TとSの内容</returns>
    public (bool dialogResult, List<string> resultContents) ShowConditionDialog(ConditionType condition)
    {
        ConditionDialog dialog = new();
        // OpenDlgType.TextCsvSupport makes the file picker offer CSV files as well as text files,
        // and the empty list means the dialog starts with no conditions. The callback shows each
        // error as an error message owned by the dialog and titled with the dialog's own title.
        ConditionDialogViewModel vm = new(new ConditionDialogService(dialog), OpenDlgType.TextCsvSupport, condition, new List<string>(), (message) =>
        {
            MessageUtil.ShowMessage(
                dialog,
                dialog.Title,
                message,
                MessageDialogViewModel.MessageType.Error);
        }, dialog.Close);
        dialog.DataContext = vm;
        ShowDialog(dialog);
        return vm.GetResult();
    }

    /// <summary>
    /// 「変数と接続する」ダイアログを表示する
    /// </summary>
    /// <param name="groupList">修正前のグループ一覧</param>
    /// <param name="existSmartGroup">既に変数と接続しているグループ</param>
    /// <returns>閉じる押下状態、変更されたグループ一覧</returns>
    public (bool dialogResult, List<(string label, string uuid)> modifiedGroup) ShowSelectSmartGroupDialog(
        List<ConfigurationSectionSmartFilter> groupList, List<(string label, string uuid)> existSmartGroup)
    {
        SelectSmartGroupDialog dialog = new();
        // The view model receives both the full group list and the groups already linked to
        // variables, so its result can report the changed set against both.
        SelectSmartGroupViewModel vm = new(groupList, existSmartGroup, dialog.Close);
        dialog.DataContext = vm;
        ShowDialog(dialog);
        return vm.GetResult();
    }

    /// <summary>
    /// プロファイル一覧ダイアログを表示します
    /// </summary>
    /// <param name="applicationSettingType">アプリケーション設定のタイプ</param>
    /// <param name="config">アプリケーション設定</param>
    /// <param name="existsProfile">既に設定されている設定一覧</param>
    /// <param name="allDeviceList">全デバイス情報</param>
    /// <param name="service">メインウィンドウのサービス</param>
    /// <param name="settingChangeAction">適用するプロファイルが変更された際に実行するアクション</param>
    /// <param name="dmsSettingChangeAction">適用するデバイスマスター設定プロファイルが変更された際に実行するアクション</param>
    /// <returns>【ダイアログの結果】、【選択プロファイル一覧】、【アプリの設定】が入ったTuple</returns>
    public (bool dialogResult, List<ProfileItemViewModel> newProfileList, ConfigurationControl? config)
        ShowSelectProfileDialog(ApplicationSettingType applicationSettingType, ConfigurationControl? config, List<string>? existsProfile, ObservableCollection<DeviceDataVm> allDeviceList, MainWindowService service, Func<ConfigurationControl?, System.Threading.Tasks.Task> settingChangeAction,
        Action<List<DeviceMasterSettingsProfile>> dmsSettingChangeAction)
    {
        SelectedProfileDialog dialog = new();
        
        SelectProfileDialogViewModel vm = new(service, applicationSettingType, config, existsProfile, allDeviceList, settingChangeAction, dmsSettingChangeAction, dialog.Close);
        dialog.DataContext = vm;
        ShowDialog(dialog);

        // The view model's observables are released once the dialog has returned and before its
        // result tuple is taken.
        vm.DisposeIObservable();
        return vm.GetResult();
    }

    /// <summary>
    /// 確認ダイアログを表示します
    /// </summary>
    /// <param name="profile">確認を表示するプロファイル</param>
    /// <param name="deviceList">デバイスリスト</param>
    /// <returns>ダイアログの結果</returns>
    public bool ShowConfirmDialog(AutoConfigurationProfile profile, List<DeviceDataVm> deviceList)
    {
        AutoConfigurationEditConfirmDialog dialog = new();

        // Unlike the other dialogs here, only a single flag comes back.
        AutoConfigurationEditConfirmViewModel vm = new(profile, deviceList, dialog.Close);
        dialog.DataContext = vm;
        ShowDialog(dialog);

        return vm.GetResult();
    }
}
