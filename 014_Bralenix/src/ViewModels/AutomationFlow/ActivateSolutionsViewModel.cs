/*
 * Backs the automation-flow step that activates solutions from either a license file or typed
 * license codes, with an output folder. The constructor loads any saved scenario through LoadData,
 * wires the file and folder picker commands, and subscribes to the database module's
 * write-permission stream. CheckSetting validates the current entries and, for the save-path
 * permission check, shows a waiting dialog tied to CloseSubject, then reads a flag that the
 * permission subscription sets. GetSetting turns the same entries back into scenario data.
 * ActivationCodeData is shared by LoadData, CheckSetting and GetSetting, and each of them may
 * replace it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;
using System.IO;
using Bralenix.Models;
using System.Reactive.Subjects;
using Bralenix.Properties;
using Bralenix.Services;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class ActivateSolutionsViewModel : ViewModel, IAutomationFlowBase
    {
        /// <summary>
        /// 書き込み可否
        /// </summary>
        private bool _isCanWrite = false;

        /// <summary>
        /// アクティベーションコードデータ
        /// </summary>
        public List<string> ActivationCodeData;

        /// <summary>
        /// 書き込み可否
        /// </summary>
        public IDisposable CanWrite { get; set; }

        /// <summary>
        /// 設定フラグ
        /// </summary>
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// ライセンスファイルフラグ
        /// </summary>
        public ReactiveProperty<bool> IsLicenseFile { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// ライセンスコードフラグ
        /// </summary>
        public ReactiveProperty<bool> IsLicenseCode { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// 証明書ファイルパス
        /// </summary>
        public ReactiveProperty<string> FilePath { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// ライセンスコード
        /// </summary>
        public ReactiveProperty<string> LicenseCode { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// ファイル出力場所
        /// </summary>
        public ReactiveProperty<string> SavePath { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// ファイルを開くコマンド
        /// </summary>
        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// フォルダを開くコマンド
        /// </summary>
        public ReactiveCommand SelectFolderCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 終了させるフラグ
        /// </summary>
        private Subject<bool> CloseSubject { get; } = new Subject<bool>();

        public ActivateSolutionsViewModel(DeviceActionScenarioData scenario, System.Windows.Window window)
        {
            // LoadData runs before the commands and the subscription are set up; a null scenario
            // or an unusable parameter leaves the defaults in place: file mode selected, step not
            // set and empty paths.
            LoadData(scenario);

            var service = new AutomationFlowService(window);
            // Each picker receives the current path as its starting point, and its return value
            // always overwrites the property.
            SelectFileCommand.Subscribe(_ =>
            {
                FilePath.Value = service.SelectLicenseFile(FilePath.Value);
            });
            SelectFolderCommand.Subscribe(_ =>
            {
                SavePath.Value = service.SelectFolder(SavePath.Value);
            });

            // 書き込み権限の取得
            CanWrite = DbModule.Current.CanWriteSubject
                .ObserveOn(System.Windows.Application.Current.Dispatcher)
                .Subscribe((canWrite) =>
                {
                    // The subscription runs on the UI dispatcher, and the flag is stored before
                    // CloseSubject emits, so anything reacting to that signal, such as the waiting
                    // dialog shown in CheckSetting for the save path, sees the updated value.
                    _isCanWrite = canWrite;

                    // 閉じる処理
                    CloseSubject.OnNext(true);
                });
        }

        /// <summary>
        /// シナリオのロード
        /// </summary>
        /// <param name="scenario">シナリオ情報</param>
        public void LoadData(DeviceActionScenarioData scenario)
        {
            if (scenario == null)
            {
                return;
            }

            // JSONからオブジェクトに変換
            var parameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
            // Both the parameter and its AutoConfigurationTask are required; otherwise the method
            // returns with every property unchanged, including IsSet.
            if (parameter == null || parameter.AutoConfigurationTask == null)
            {
                return;
            }
            IsSet.Value = scenario.Active;
            // Any sub-type other than FromFile selects code mode, while GetSetting writes
            // FromServer for code mode, so a loaded code-mode scenario is saved back as
            // FromServer.
            if (scenario.ActionTypeSubId == (int)LightSolutionActionSubType.FromFile)
            {
                IsLicenseFile.Value = true;
                IsLicenseCode.Value = false;
            }
            else
            {
                IsLicenseCode.Value = true;
                IsLicenseFile.Value = false;
            }
            FilePath.Value = parameter.AutoConfigurationTask.ActivateLightSolution.LicenseFile;
            ActivationCodeData = parameter.AutoConfigurationTask.ActivateLightSolution.LicenseCode;
            if (ActivationCodeData != null)
            {
                // Codes are shown one per line, e.g. ["A","B"] becomes "A", NewLine, "B", which
                // the split in CheckSetting and GetSetting turns back into the same list; when the
                // list is null, LicenseCode keeps its previous text.
                LicenseCode.Value = string.Join(System.Environment.NewLine, ActivationCodeData);
            }
            SavePath.Value = parameter.AutoConfigurationTask.ActivateLightSolution.Output;
        }

        /// <summary>
        /// 設定内容のチェック
        /// </summary>
        /// <returns>チェック結果</returns>
        public (bool, string) CheckSetting()
        {
            // 未設定の場合はチェックしない
            if (!IsSet.Value)
            {
                // An inactive step passes no matter what its entries hold.
                return (true, string.Empty);
            }

            // 保存場所の存在チェック
            if (string.IsNullOrEmpty(SavePath.Value) || !Directory.Exists(SavePath.Value))
            {
                // The save folder is checked before the mode-specific checks, so a missing folder
                // is reported even when the license entries are also invalid.
                return (false, $"{Resources.Common_ACType_ActivateSolutions}{System.Environment.NewLine}{Resources.Message_Error_InvalidFilePath}");
            }

            if (IsLicenseFile.Value)
            {
                // 証明書ファイルの存在チェック
                if (string.IsNullOrEmpty(FilePath.Value) || !File.Exists(FilePath.Value))
                {
                    return (false, $"{Resources.Common_ACType_ActivateSolutions_Mess}{System.Environment.NewLine}{Resources.Message_Error_InvalidFilePath}");
                }

                // 証明書ファイルの容量チェック
                if (File.Exists(FilePath.Value) && new FileInfo(FilePath.Value).Length >= 10485760L)
                {
                    return (false, $"{Resources.Common_ACType_ActivateSolutions_Mess}{System.Environment.NewLine}{Resources.Message_Error_FileSizeOver}");
                }

                // ホワイトリスト許諾の確認
                if (!FileUtils.CheckReadPermissionScenario(FilePath.Value, DeviceActionScenarioData.ActionType.ActivateLightSolution))
                {
                    // A failed whitelist check returns an empty message, unlike the other
                    // failures.
                    return (false, string.Empty);
                }

                // ホワイトリスト許諾の取得
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var service = new MainWindowService();
                    service.ShowWaitingDialog(Af.CloseSubject, true);
                }));

                // 読み込み権限のチェック
                if (!Af.IsCanRead)
                {
                    return (false, $"{Resources.Common_ACType_ActivateSolutions_Mess}{System.Environment.NewLine}{Resources.Message_Error_FolderPermission}");
                }
            }

            if (IsLicenseCode.Value)
            {
                // Only completely empty text fails here; text made only of line breaks yields an
                // empty list below, which the loop accepts.
                if (string.IsNullOrEmpty(LicenseCode.Value))
                {
                    return (false, $"{Resources.Common_ACType_ActivateSolutions_Mess}{System.Environment.NewLine}{Resources.Message_Error_InvalidLicenseFormat}");
                }

                // コード配列を取得
                ActivationCodeData = LicenseCode.Value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).Where(x => !string.IsNullOrEmpty(x)).ToList();
                // Lines are split on CRLF or LF and blank ones are dropped, e.g. "A\r\n\r\nB\n"
                // gives ["A","B"]. The field is replaced before validation, and the first code
                // that AnalysisCodeData rejects returns the format error.
                foreach (var activationCode in ActivationCodeData)
                {
                    if (!LightSolutionUtil.AnalysisCodeData(activationCode))
                    {
                        return (false, $"{Resources.Common_ACType_ActivateSolutions_Mess}{System.Environment.NewLine}{Resources.Message_Error_InvalidLicenseFormat}");
                    }
                }
            }

            if (!string.IsNullOrEmpty(SavePath.Value))
            {
                // ホワイトリスト許諾の確認
                if (!FileUtils.CheckWritePermissionScenario(SavePath.Value, DeviceActionScenarioData.ActionType.ActivateLightSolution))
                {
                    // As in the file branch, a failed whitelist check yields an empty message.
                    return (false, string.Empty);
                }

                // ホワイトリスト許諾の取得
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var service = new MainWindowService();
                    // The dialog receives this instance's CloseSubject, which the write-permission
                    // subscription signals after updating _isCanWrite, and the flag is read right
                    // after this synchronous Invoke.
                    service.ShowWaitingDialog(this.CloseSubject, true);
                }));

                // 書き込み権限のチェック
                if (!_isCanWrite)
                {
                    return (false, $"{Resources.Common_ACType_ActivateSolutions_Mess}{System.Environment.NewLine}{Resources.Message_Error_FolderPermission}");
                }
            }

            // Reached only when every check that applies to the chosen mode has passed.
            return (true, string.Empty);
        }

        /// <summary>
        /// 設定情報の取得
        /// </summary>
        /// <typeparam name="T">取得する設定情報の型</typeparam>
        /// <returns>設定情報</returns>
        public T GetSetting<T>()
        {
            // The code text is split again the same way, so the result reflects the current text
            // even if CheckSetting was not called. The list is passed on together with the file
            // path whichever mode is selected.
            ActivationCodeData = LicenseCode.Value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).Where(x => !string.IsNullOrEmpty(x)).ToList();
            // File mode maps to FromFile and code mode to FromServer; the cast through object only
            // succeeds when T matches the type the utility returns, otherwise it throws
            // InvalidCastException.
            return (T)(object)AutoConfigurationSettingsUtil.CreateActivateSolutionsLicenseCodeScenarioData(IsSet.Value, IsLicenseFile.Value ? LightSolutionActionSubType.FromFile : LightSolutionActionSubType.FromServer, FilePath.Value, ActivationCodeData, SavePath.Value);
        }
    }
}
