/*
 * Backs a dialog that edits one device-log profile: file output, email sending, which log items to
 * include, format and names, send schedules and the recipient list. The constructor deep-copies
 * the passed profile, seeds reactive properties from it, and wires commands. Those commands open
 * schedule and address windows through the window service, reject entries that CheckDuplicatedItem
 * flags, and disable adding once a list holds 255 entries. OK either validates at once through
 * CheckSetting or, when file output has a folder, checks write permission, shows a waiting dialog
 * and leaves the decision to a handler on DbModule's shared write-permission subject. On success
 * IsAccept is set and the window closes; the caller then reads the edited copy through GetSetting
 * and releases subscriptions with DisposeIObservable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralenix.Models;
using Bralenix.Models.Configurations;

using Livet;
using Reactive.Bindings;
using System.Collections.ObjectModel;
using System.Windows;

using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.ConfigurationControl;

using UmbrellaUIModules.ApplicationSettings.Models;
using System.Windows.Controls;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using Bralenix.Services;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// ログファイル出力・ログ送信設定画面のVM
    /// </summary>
    public class SendLogSettingViewModel : ViewModel
    {
        /// <summary>
        /// Profile names to treat as taken; when null, CheckSetting skips the duplicate-name check
        /// entirely.
        /// </summary>
        private readonly List<string> _existNameList;

        /// <summary>
        /// Optional message sink; every use goes through ?.Invoke, so with no delegate the error
        /// and duplicate messages are simply not shown.
        /// </summary>
        private readonly Action<string> _showMessage;

        #region プロパティ

        #region バインド用

        #region 一般設定

        /// <summary>
        /// バインド用。プロファイル名
        /// </summary>
        public ReactiveProperty<string> ProfileName { get; set; }

        /// <summary>
        /// バインド用。送信スケジュール設定リスト
        /// </summary>
        public ObservableCollection<ScheduleInfo> ScheduleList { get; }

        /// <summary>
        /// バインド用。メール送信スケジュールの監視
        /// </summary>
        public IDisposable ScheduleListSubject { get; set; }

        /// <summary>
        /// バインド用。メール送信先アドレスリスト
        /// </summary>
        public ReactiveProperty<ObservableCollection<string>> EmailList { get; }

        /// <summary>
        /// バインド用。メール送信先アドレス設定リストの監視
        /// </summary>
        public IDisposable EmailListSubject { get; set; }

        /// <summary>
        /// バインド用。送信元メールアドレス
        /// </summary>
        public ReactiveProperty<string> EmailFrom { get; }

        /// <summary>
        /// バインド用。ログ内容 ステータス情報
        /// </summary>
        public ReactiveProperty<bool> IsStatusChecked { get; }

        /// <summary>
        /// バインド用。ログ内容 消耗品使用情報
        /// </summary>
        public ReactiveProperty<bool> IsConsumablesRemainingLifeChecked { get; }

        /// <summary>
        /// バインド用。ログ内容 消耗品使用情報
        /// </summary>
        public ReactiveProperty<bool> IsConsumablesReplaceCountChecked { get; }

        /// <summary>
        /// バインド用。ログ内容 消耗品使用情報
        /// </summary>
        public ReactiveProperty<bool> IsConsumablesChecked { get; }

        /// <summary>
        /// バインド用。ログ内容 紙詰まり回数
        /// </summary>
        public ReactiveProperty<bool> IsJamCountChecked { get; }

        /// <summary>
        /// バインド用。ログ内容 エラー履歴
        /// </summary>
        public ReactiveProperty<bool> IsErrorHistoryChecked { get; }

        /// <summary>
        /// バインド用。ログ形式
        /// </summary>
        public ReactiveProperty<string> LogFormat { get; }

        /// <summary>
        /// バインド用。ログファイル名
        /// </summary>
        public ReactiveProperty<string> LogFileName { get; }

        /// <summary>
        /// バインド用。ログ保存先
        /// </summary>
        public ReactiveProperty<string> LogFolder { get; }

        /// <summary>
        /// バインド用。件名
        /// </summary>
        public ReactiveProperty<string> EmailSubject { get; }

        /// <summary>
        /// バインド用。日付フォーマット
        /// </summary>
        public ReactiveProperty<string> DateFormat { get; }

        /// <summary>
        /// バインド用。ファイル出力フラグ
        /// </summary>
        public ReactiveProperty<bool> IsOutputFile { get; }

        /// <summary>
        /// バインド用。メール送信フラグ
        /// </summary>
        public ReactiveProperty<bool> IsOutputEmail { get; }

        /// <summary>
        /// バインド用。出力形式リスト
        /// </summary>
        public IReadOnlyList<string> FormatList { get; }

        /// <summary>
        /// バインド用。プロファイルId
        /// </summary>
        public ReactiveProperty<string> Id { get; }

        /// <summary>
        /// バインド用。プロファイルActive
        /// </summary>
        public bool Active { get; }

        /// <summary>
        /// バインド用。前回のメール送信設定画面で「明細を含める」がチェックされているか
        /// </summary>
        public ReactiveProperty<bool> IsEmailFromEnable { get; } = new ReactiveProperty<bool>();
        #endregion

        #region 送信スケジュール設定タブ
        /// <summary>
        /// バインド用。送信スケジュール設定追加ボタンの活性・非活性制御用
        /// </summary>
        public ReactiveProperty<bool> IsAddFrequencyEnable { get; }

        /// <summary>
        /// バインド用。送信スケジュール設定リストで選択されているスケジュール情報
        /// </summary>
        public ReactiveProperty<ScheduleInfo> SelectedSchedule { get; } = new ReactiveProperty<ScheduleInfo>();

        #endregion
        #region 電子メール タブ
        /// <summary>
        /// バインド用。メール送信先アドレス設定追加ボタンの活性・非活性制御用
        /// </summary>
        public ReactiveProperty<bool> IsAddAddressEnable { get; }

        /// <summary>
        /// バインド用。メール送信先アドレス設定リストで選択されているメールアドレス
        /// </summary>
        public ReactiveProperty<string> SelectedEmail { get; } = new ReactiveProperty<string>();
        #endregion

        #endregion

        #region コマンド

        #region 送信スケジュール設定タブ

        /// <summary>
        /// 送信スケジュール設定タブの追加ボタン押下
        /// </summary>
        public ReactiveCommand AddFrequencyCommand { get; }

        /// <summary>
        /// バインド用。送信スケジュール設定タブの編集ボタン押下
        /// </summary>
        public ReactiveCommand EditFrequencyCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// バインド用。送信スケジュール設定タブの削除ボタン押下
        /// </summary>
        public ReactiveCommand<object> DeleteFrequencyCommand { get; } = new ReactiveCommand<object>();
        #endregion

        #region 電子メール タブ

        /// <summary>
        /// 電子メール タブの追加ボタン押下
        /// </summary>
        public ReactiveCommand AddAddressCommand { get; }

        /// <summary>
        /// バインド用。電子メール タブの編集ボタン押下
        /// </summary>
        public ReactiveCommand EditAddressCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// バインド用。電子メール タブの削除ボタン押下
        /// </summary>
        public ReactiveCommand<object> DeleteAddressCommand { get; } = new ReactiveCommand<object>();

        #endregion

        #region 共通
        /// <summary>
        /// OKボタン押下
        /// </summary>
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 保存先のディレクトリを選択するコマンド
        /// </summary>
        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();

        #endregion
        #endregion

        #endregion

        #region フィールド
        /// <summary>
        /// ウィンドウを閉じるサブジェクト
        /// </summary>
        private Subject<bool> CloseSubject { get; } = new Subject<bool>();

        /// <summary>
        /// Working copy from DeepCopy that GetSetting fills and returns; its EmailFrom is also the
        /// value restored when the From field is re-enabled.
        /// </summary>
        private ConfigurationSectionDeviceLogProfile Profile { get; }

        /// <summary>
        /// Same object as the service constructor argument; the edit handlers use it because they
        /// run outside the constructor's closures.
        /// </summary>
        private IApplicationSettingWindowService WindowService { get; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Wires everything up front; window is optional, and without it Cancel and a successful OK
        /// leave the dialog open because both close through window?.Close.
        /// </summary>
        public SendLogSettingViewModel(ConfigurationSectionDeviceLogProfile profile, IApplicationSettingWindowService service, bool isEmailFromEnable,
            List<string> existNameList = null,
            Action<string> showMessage = null, Window window = null)
        {
            // Set before the subscription below, because a ReactiveProperty pushes its current
            // value to a new subscriber, so a false flag clears EmailFrom during construction.
            IsEmailFromEnable.Value = isEmailFromEnable;
            _showMessage = showMessage;
            WindowService = service;

            // The bound properties below are seeded from the argument, while edits are written
            // back only into this copy in GetSetting.
            Profile = profile.DeepCopy();

            _existNameList = existNameList;

            // Enum names are upper-cased, and LogFormat is seeded with the same transform so its
            // value matches an entry in this list; GetSetting reverses the mapping.
            FormatList = Enum.GetValues(typeof(DeviceLogFormat)).OfType<DeviceLogFormat>().Select(n => n.ToString().ToUpperInvariant()).ToList();

            // Text fields are built with CreateReactiveErrorCheckedProperty and a member selector,
            // while flags and the Id are plain ReactiveProperty values seeded from the profile.
            ProfileName = profile.CreateReactiveErrorCheckedProperty(p => p.Name);

            ScheduleList = new ObservableCollection<ScheduleInfo>(profile.SectionDeviceLogSchedule.Select(n => new ScheduleInfo(n)));

            EmailList = new ReactiveProperty<ObservableCollection<string>>(new ObservableCollection<string>(profile.EmailTo));

            EmailFrom = profile.CreateReactiveErrorCheckedProperty(p => p.EmailFrom);

            IsStatusChecked = new ReactiveProperty<bool>(profile.LogitemStatus);

            // The parent checkbox starts as the OR of its two children, e.g. meter true and
            // replace false gives a checked parent.
            IsConsumablesChecked = new ReactiveProperty<bool>(profile.LogitemConsumableMeter || profile.LogitemConsumableReplace);

            IsConsumablesRemainingLifeChecked = new ReactiveProperty<bool>(profile.LogitemConsumableMeter);

            IsConsumablesReplaceCountChecked = new ReactiveProperty<bool>(profile.LogitemConsumableReplace);

            IsJamCountChecked = new ReactiveProperty<bool>(profile.LogitemJamCount);

            IsErrorHistoryChecked = new ReactiveProperty<bool>(profile.LogitemErrorHistories);

            LogFormat = new ReactiveProperty<string>(profile.LogFormat.ToString().ToUpperInvariant());

            DateFormat = profile.CreateReactiveErrorCheckedProperty(p => p.DateFormat);

            LogFileName = profile.CreateReactiveErrorCheckedProperty(p => p.Logfilename);

            EmailSubject = profile.CreateReactiveErrorCheckedProperty(p => p.EmailSubject);

            IsOutputFile = new ReactiveProperty<bool>(profile.OutputFile);

            IsOutputEmail = new ReactiveProperty<bool>(profile.OutputEmail);

            LogFolder = profile.CreateReactiveErrorCheckedProperty(p => p.LogFolder);

            Id = new ReactiveProperty<string>(profile.Id);

            Active = profile.Active;

            // Captured once from the copy, so turning the From field off and on again restores the
            // loaded address and discards anything typed in between.
            string oldEmailFrom = Profile.EmailFrom;
            _ = IsEmailFromEnable.Subscribe(x =>
            {
                // Disabling the From field empties EmailFrom, which GetSetting then stores as is
                // or as an empty string.
                EmailFrom.Value = x ? oldEmailFrom : string.Empty;
            });

            // 「消耗品の使用状況」チェック画像更新
            _ = IsConsumablesRemainingLifeChecked.Subscribe(x =>
            {
                // A child change recomputes the parent as the OR of both children; an unchanged
                // value raises nothing, so the loop with the parent handler stops.
                IsConsumablesChecked.Value = x || IsConsumablesReplaceCountChecked.Value;
            });
            _ = IsConsumablesReplaceCountChecked.Subscribe(x =>
            {
                // Mirrors the handler above for the replace-count child.
                IsConsumablesChecked.Value = x || IsConsumablesRemainingLifeChecked.Value;
            });
            // Parent-to-children cascade; child changes made here re-enter the child handlers,
            // which write the parent again.
            _ = IsConsumablesChecked.Subscribe(x =>
            {
                if (x)
                {
                    // 「消耗品の使用状況」チェック画像更新
                    if (!IsConsumablesRemainingLifeChecked.Value && !IsConsumablesReplaceCountChecked.Value)
                    {
                        // Checking the parent with both children off turns both on; the first
                        // child's handler sets the parent to true again, which is no change.
                        IsConsumablesRemainingLifeChecked.Value = true;
                        IsConsumablesReplaceCountChecked.Value = true;
                    }
                }
                else
                {
                    // 「消耗品の使用状況」チェック画像更新
                    if (IsConsumablesRemainingLifeChecked.Value || IsConsumablesReplaceCountChecked.Value)
                    {
                        // Unchecking the parent clears both children. Clearing the first briefly
                        // sets the parent back to true through the other child, but clearing the
                        // second ends with the parent false and both children false.
                        IsConsumablesRemainingLifeChecked.Value = false;
                        IsConsumablesReplaceCountChecked.Value = false;
                    }
                }
            });

            #region 受信スケジュール設定タブ
            // 選択ボタンの活性判定
            IsAddFrequencyEnable = new ReactiveProperty<bool>(ScheduleList.Count < 255 ? true : false);

            // 受信スケジュール設定リスト
            ScheduleListSubject = ScheduleList.ToCollectionChanged().Subscribe(x =>
            {
                // Re-evaluated on every add, remove or replace; e.g. at 254 schedules the button
                // is enabled, and adding the 255th disables it.
                IsAddFrequencyEnable.Value = ScheduleList.Count < 255 ? true : false;
            });

            // The command's CanExecute follows IsAddFrequencyEnable, so the add button greys out
            // at the 255 limit.
            AddFrequencyCommand = IsAddFrequencyEnable.ToReactiveCommand();

            // 受信スケジュール設定の「追加」ボタン押下時
            AddFrequencyCommand.Subscribe(_ =>
            {
                // 新規設定Window表示
                var item = service.ShowScheduleSettingWindow(GetDefaultSchedule());

                // When Result is false nothing is added.
                if (item.Result)
                {
                    // Duplicates are checked against a snapshot of the current list, with the new
                    // schedule wrapped the same way as list entries.
                    if (service.CheckDuplicatedItem(ScheduleList.ToList(), new ScheduleInfo(item.schedule)))
                    {
                        _showMessage?.Invoke(Properties.Resources.Message_Error_DuplicatedItem);
                    }
                    else
                    {
                        // Adding raises CollectionChanged, which re-runs the 255-limit check
                        // above.
                        ScheduleList.Add(new ScheduleInfo(item.schedule));
                    }
                }
            });

            // 受信スケジュール設定の「編集」ボタン押下時
            _ = EditFrequencyCommand.Subscribe(EditSchedule);
            // 受信スケジュール設定の「削除」ボタン押下時
            _ = DeleteFrequencyCommand.Subscribe(DeleteSchedule);
            #endregion

            #region 電子メールタブ
            // 選択ボタンの活性判定
            IsAddAddressEnable = new ReactiveProperty<bool>(profile.EmailTo.Count < 255 ? true : false);

            // メールアドレス設定リスト
            EmailListSubject = EmailList.Value.ToCollectionChanged().Subscribe(x =>
            {
                IsAddAddressEnable.Value = EmailList.Value.Count < 255 ? true : false;
            });

            AddAddressCommand = IsAddAddressEnable.ToReactiveCommand();

            // メール送信先アドレス設定の「追加」ボタン押下時
            AddAddressCommand.Subscribe(_ =>
            {
                // 新規設定Window表示
                var item = service.ShowEmailSettingWindow(string.Empty, (x) => {return IsValidEmailAddress(x);});

                // Only a saved result is considered; otherwise the list stays unchanged.
                if (item.IsSave)
                {
                    // No index is passed here, unlike EditAddress, so every existing address takes
                    // part in the comparison.
                    if (service.CheckDuplicatedItem(EmailList.Value.ToList(), item.Email))
                    {
                        _showMessage?.Invoke(Properties.Resources.Message_Error_DuplicatedItem);
                    }
                    else
                    {
                        // Mutates the inner collection in place, so the count subscription above
                        // sees the change.
                        EmailList.Value.Add(item.Email);
                        // The collection reference does not change on Add, so ForceNotify raises a
                        // change notification on EmailList itself for bindings that watch the
                        // property.
                        EmailList.ForceNotify();
                    }
                }
            });

            // メール送信先アドレス設定の「編集」ボタン押下時
            _ = EditAddressCommand.Subscribe(EditAddress);
            // メール送信先アドレス設定の「削除」ボタン押下時
            _ = DeleteAddressCommand.Subscribe(DeleteAddress);
            #endregion

            #region 共通
            // キャンセルボタン押下時
            CancelCommand.Subscribe(() =>
            {
                // IsAccept stays false on this path, so GetSetting reports the dialog as not
                // accepted.
                window?.Close();
            });

            // OKボタン押下時
            OkCommand.Subscribe(() =>
            {
                // ファイル保存先が入力されていた場合
                if (IsOutputFile.Value && !string.IsNullOrEmpty(LogFolder.Value))
                {
                    // 対象ファイルに書き込み権限が無かった場合は処理終了
                    if (!FileUtils.CheckWritePermissionScenario(LogFolder.Value, DeviceActionScenarioData.ActionType.ExportSystemLog))
                    {
                        // Returns without a message of its own when the folder fails the
                        // write-permission check; the dialog stays open.
                        return;
                    }

                    // Runs the waiting dialog on the UI thread; CloseSubject lets the
                    // write-permission handler below close it.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // 待機ダイアログ表示
                        var mainWindowService = new MainWindowService();
                        // The OK command ends here; accepting or rejecting the settings happens
                        // later in the CanWriteDeviceLogSubject handler.
                        mainWindowService.ShowWaitingDialog(CloseSubject, canClose: true);
                    });
                }
                else
                {
                    // Reached when file output is off or no folder is entered; in the latter case
                    // CheckSetting reports the missing folder.
                    var msg = CheckSetting();

                    // On failure the dialog stays open so the user can correct the listed fields.
                    if (!msg.Result)
                    {
                        // Uses the constructor parameter directly, the same delegate as
                        // _showMessage.
                        showMessage?.Invoke(msg.Message);
                        return;
                    }

                    // Marks acceptance before closing so GetSetting can return true afterwards.
                    IsAccept = true;
                    // Without a window nothing closes, but IsAccept is already set.
                    window?.Close();
                }
                // Both branches end here, so the command never does more than one of
                // validate-and-close or start the permission wait.
                return;
            });

            // ファイル保存先の「選択」ボタン押下時
            SelectFileCommand.Subscribe(() =>
            {
                // The folder dialog opens at the current folder, and its return value replaces
                // LogFolder.
                LogFolder.Value = SelectFileDialog(LogFolder.Value, window);
            });

            #region DeviceLog書込み権限の判定、書込み権限がない場合の対応

            // 初期化
            DbModule.Current.CanWriteDeviceLogSubject.Dispose();
            // A fresh subject is installed on the shared DbModule instance, so this view model's
            // subscription below is the one that receives the next permission result.
            DbModule.Current.CanWriteDeviceLogSubject = new Subject<bool>();

            // ObserveOn moves the handler onto the UI dispatcher because it closes windows and
            // shows messages.
            SendLogSettingCanWriteDeviceLogSubject = DbModule.Current.CanWriteDeviceLogSubject.ObserveOn(Application.Current.Dispatcher).Subscribe(canWrite =>
            {
                // Closes the waiting dialog opened by OK before any message is shown.
                CloseSubject.OnNext(true);

                // Records a validation failure so both it and a missing write permission can be
                // reported.
                var isReturn = false;

                // Validation runs here too, because the file-output OK branch skipped
                // CheckSetting.
                var msg = CheckSetting();

                // A failed check shows its message now; with write permission it then stops,
                // without it the folder-permission message follows as well.
                if (!msg.Result)
                {
                    showMessage?.Invoke(msg.Message);
                    // Kept as a flag rather than returning, so a missing permission is still
                    // reported.
                    isReturn = true;
                }

                // 書込み権限あり
                if (canWrite)
                {
                    // 問題があった場合
                    if (isReturn)
                    {
                        // Write permission is present but the settings are invalid, so the dialog
                        // stays open.
                        return;
                    }

                    // Accepted only when write permission is granted and CheckSetting passed.
                    IsAccept = true;
                    window?.Close();
                    // Skips the folder-permission message below.
                    return;
                }

                // エラーメッセージを表示
                showMessage?.Invoke(Properties.Resources.Message_Error_FolderPermission);
            });
            #endregion

            #endregion
        }
        #endregion

        /// <summary>
        /// <see cref="ViewModel"/> で登録したイベントをRelease
        /// </summary>
        public void DisposeIObservable()
        {
            // Releases the three subscriptions stored in properties; handlers whose subscriptions
            // were discarded with _ are not reached here.
            ScheduleListSubject?.Dispose();
            EmailListSubject?.Dispose();
            SendLogSettingCanWriteDeviceLogSubject?.Dispose();

            // Finishes with the base ViewModel's Dispose.
            Dispose();
        }

        /// <summary>
        /// フォルダン選択のダイアログを表示
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="window"></param>
        /// <returns></returns>
        private string SelectFileDialog(string filePath, Window window)
        {
            // Passes the owner window through to the folder dialog helper.
            return FolderHelper.ShowSelectFolderDialog(filePath, window);
        }

        /// <summary>
        /// 「OK」 押下時の入力チェク。
        /// </summary>
        public (bool Result, string Message) CheckSetting()
        {
            // Each entry pairs a field label with an error text; only the labels end up in the
            // returned message.
            List<(string corner, string message)> message = new List<(string corner, string message)>();

            // Empty and duplicate name checks are independent, so an empty name that is also in
            // the list adds two entries.
            if (string.IsNullOrEmpty(ProfileName.Value))
            {
                // プロファイル名が未入力の場合
                message.Add((Properties.Resources.Common_TextBlock_ProfileName_Mess, Properties.Resources.Message_Error_NoProfileName));
            }
            // List.Contains compares by string equality, so only an exact, case-sensitive match
            // counts as a duplicate.
            if (_existNameList != null && _existNameList.Contains(ProfileName.Value))
            {
                // プロファイル名が重複した場合
                message.Add((Properties.Resources.Common_TextBlock_ProfileName_Mess, Properties.Resources.Message_Error_DuplicatedProfileName));
            }

            // Email checks apply only when email output is enabled.
            if (IsOutputEmail.Value)
            {
                // 「Form」が入力されているが、入力内容が不正な場合
                if (IsEmailFromEnable.Value && !IsValidEmailAddress(EmailFrom.Value))
                {
                    // The From address is validated only while its field is enabled; a disabled
                    // From field was emptied earlier and is not checked.
                    message.Add((Properties.Resources.Common_Label_From_Mess, Properties.Resources.Message_Error_InvalidAddress));
                }

                // メールアドレスが未入力の場合
                if (EmailList.Value.Count == 0)
                {
                    // Email output needs at least one recipient.
                    message.Add((Properties.Resources.Common_Label_To_Mess, Properties.Resources.Message_Error_NoAddress));
                }

                // 「Subject」が未入力の場合
                if (EmailSubject.Value == string.Empty)
                {
                    // Compared with string.Empty, so only an empty string triggers this error and
                    // a null subject does not.
                    message.Add((Properties.Resources.Common_Label_Subject_Mess, Properties.Resources.Message_Error_InvalidSubject));
                }
            }

            // ファイル出力
            if (IsOutputFile.Value)
            {
                // 「保存先」が未入力の場合
                if (LogFolder.Value == string.Empty)
                {
                    // The length limit is checked only when the folder is not empty, because of
                    // the else-if.
                    message.Add((Properties.Resources.Common_Label_Save_Mess, Properties.Resources.Message_Error_NoFilePath));
                }
                // 上限文字数を超える場合
                else if (LogFolder.Value.Length > ConfigurationControlConstants.GetLength<ConfigurationSectionDeviceLogProfile>(Profile.LogFolder).Item2)
                {
                    // The upper bound is Item2 of the pair returned by GetLength for the profile
                    // type.
                    message.Add((Properties.Resources.Common_Label_Save_Mess, Properties.Resources.Message_Error_InvalidSaveTo));
                }
            }

            // 「ファイル名」が未入力の場合
            if (LogFileName.Value == string.Empty)
            {
                // Checked regardless of output mode, although GetSetting substitutes a default for
                // an empty file name.
                message.Add((Properties.Resources.LogFileTabItem_File, Properties.Resources.Message_Error_InvalidFileName));
            }

            // Example: empty name with email on and no recipients yields the header, a blank line,
            // then the name label and the To label on separate lines.
            if (message.Count != 0)
            {
                // Null labels become empty lines through ?? "".
                return (false, Properties.Resources.Message_Error_CheckSetting + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, message.Select(e => e.corner ?? "")));
            }

            // An empty message accompanies success.
            return (true, string.Empty);
        }
        /// <summary>
        /// 「明細を送信する」が有効の場合の入力チェク。
        /// </summary>
        public bool CheckEmailFrom()
        {
            // メール送信フラグ
            if (IsOutputEmail.Value)
            {
                // Form
                if (!IsValidEmailAddress(EmailFrom.Value))
                {
                    // Unlike CheckSetting, this ignores IsEmailFromEnable and validates the From
                    // address whenever email output is on.
                    return false;
                }
            }

            // Email output off, or a valid From address, counts as passing.
            return true;
        }

        /// <summary>
        /// スケジュールの規定値設定
        /// </summary>
        public ConfigurationSchedule GetDefaultSchedule()
        {
            // Values shown in a new schedule window: daily at 13:00, a 24-hour cycle, the first
            // day for monthly and Monday for weekly.
            var schedule = new ConfigurationSchedule();

            // Set through CheckAndSet like the monthly day below; the result of each call is
            // discarded.
            schedule.CheckAndSet(s => s.DailyTime, "13:00");
            schedule.CyclicHour = 24;
            schedule.CheckAndSet(s => s.MonthlyDay, 1);
            // Period is assigned directly, so Daily is the initial selection.
            schedule.Period = SchedulePeriod.Daily;
            schedule.WeeklyWeekday = Weekday.Mon;
            return schedule;
        }

        /// <summary>
        /// メールアドレスの入力チェック
        /// </summary>
        public bool IsValidEmailAddress(string emailAddress)
        {
            // Validates by running the EmailTo member check on a throwaway profile with a
            // one-element list; a result of 0 counts as valid, so the address rules are exactly
            // those of EmailTo.
            return (new ConfigurationSectionDeviceLogProfile().CheckAndSet(p => p.EmailTo, new List<string> { emailAddress }) == 0);
        }

        /// <summary>
        /// メール送信先アドレスの「編集」ボタン押下時
        /// </summary>
        public void EditAddress()
        {
            // 編集ウィンドウの表示
            var selectedEmail = SelectedEmail.Value;
            // IndexOf returns -1 when nothing is selected, and the edit is skipped. Otherwise the
            // index is used for both the duplicate check and the assignment.
            var index = EmailList.Value.IndexOf(selectedEmail);
            // Also guards the indexer assignment below, which would throw on -1.
            if (index < 0)
            {
                return;
            }

            // Opens the window prefilled with the selected address and validates input with the
            // same rule as the add path.
            var item = WindowService.ShowEmailSettingWindow(selectedEmail, (x) => { return IsValidEmailAddress(x); });

            if (item.IsSave)
            {
                // Passes the edited entry's index to the duplicate check, unlike the add path.
                if (WindowService.CheckDuplicatedItem(EmailList.Value.ToList(), item.Email, index))
                {
                    // A duplicate leaves the original address in place.
                    _showMessage?.Invoke(Properties.Resources.Message_Error_DuplicatedItem);
                }
                else
                {
                    // The indexer replaces the item in place, which raises a Replace change; the
                    // count and the add-button state stay the same.
                    EmailList.Value[index] = item.Email;
                }
            }

        }

        /// <summary>
        /// メール送信先アドレスの「削除」ボタン押下時
        /// </summary>
        public void DeleteAddress(object parameter)
        {
            // Expects the grid's selected items as an IList; any other parameter is ignored.
            if (parameter is System.Collections.IList items)
            {
                // Removes from the inner collection, which the count subscription above observes.
                DeleteItem(items, EmailList.Value);
            }
        }

        /// <summary>
        /// 受信スケジュール設定タブの「編集」ボタン押下時
        /// </summary>
        public void EditSchedule()
        {
            // 編集ウィンドウの表示
            var selectedSchedule = SelectedSchedule.Value;
            // IndexOf uses the same reference as selectedSchedule, so the slot found is the one
            // the user selected.
            var index = ScheduleList.IndexOf(SelectedSchedule.Value);
            // The edit is skipped when no schedule is selected.
            if (selectedSchedule == null)
            {
                return;
            }
            // Opens the window with the selected entry's schedule.
            var item = WindowService.ShowScheduleSettingWindow(selectedSchedule.Schedule);

            // When Result is false nothing changes.
            if (item.Result)
            {
                // The index is passed the same way as in EditAddress.
                if (WindowService.CheckDuplicatedItem(ScheduleList.ToList(), new ScheduleInfo(item.schedule), index))
                {
                    _showMessage?.Invoke(Properties.Resources.Message_Error_DuplicatedItem);
                }
                else
                {
                    // Wraps the result in a new ScheduleInfo and replaces the slot in place,
                    // keeping the list order.
                    ScheduleList[index] = new ScheduleInfo(item.schedule);
                }
            }
        }

        /// <summary>
        /// 受信スケジュール設定タブの「削除」ボタン押下時
        /// </summary>
        public void DeleteSchedule(object parameter)
        {
            // Non-list parameters are ignored, as for addresses.
            if (parameter is System.Collections.IList items)
            {
                // Shares DeleteItem with the address list through the generic element type.
                DeleteItem(items, ScheduleList);
            }
        }

        /// <summary>
        /// DataGrid の「削除」ボタン押下時
        /// </summary>
        public void DeleteItem<T>(System.Collections.IList selectedItems, ObservableCollection<T> items)
        {
            // OfType drops items of other types, and ToList snapshots the selection so removals
            // from the bound collection do not change the sequence being iterated.
            selectedItems.OfType<T>().ToList().ForEach(n =>
            {
                // Items already gone, e.g. removed earlier in the same loop as an equal entry, are
                // skipped.
                if (items.Contains(n))
                {
                    _ = items.Remove(n);
                }
            });
        }

        /// <summary>
        /// 「OK」押下時に送信ログ情報を返す
        /// </summary>
        public (bool, ConfigurationSectionDeviceLogProfile) GetSetting()
        {
            // Active is copied unchanged from construction; the dialog has no control for it.
            Profile.Active = Active;
            // Id, name, recipients and folder go through CheckAndSet, while the remaining fields
            // are assigned directly.
            _ = Profile.CheckAndSet(p => p.Id, Id.Value);
            _ = Profile.CheckAndSet(p => p.Name, ProfileName.Value);
            _ = Profile.CheckAndSet(p => p.EmailTo, EmailList.Value.ToList());
            _ = Profile.CheckAndSet(p => p.LogFolder, LogFolder.Value);
            // Unwraps each ScheduleInfo back to its schedule in list order.
            Profile.SectionDeviceLogSchedule = ScheduleList.Select(n => n.Schedule).ToList();
            // Empties the From address only when email output is off and the address is invalid;
            // e.g. output off with "abc" gives an empty string, while output on keeps "abc".
            Profile.EmailFrom = !IsOutputEmail.Value && !IsValidEmailAddress(EmailFrom.Value) ? string.Empty : EmailFrom.Value;
            Profile.EmailSubject = EmailSubject.Value;
            Profile.LogitemStatus = IsStatusChecked.Value;
            Profile.LogitemConsumableMeter = IsConsumablesRemainingLifeChecked.Value;
            Profile.LogitemConsumableReplace = IsConsumablesReplaceCountChecked.Value;
            Profile.LogitemJamCount = IsJamCountChecked.Value;
            Profile.LogitemErrorHistories = IsErrorHistoryChecked.Value;
            // Matches the bound text against upper-cased enum names; if nothing matches,
            // FirstOrDefault yields the enum's default value.
            var format = Enum.GetValues(typeof(DeviceLogFormat))
                .Cast<DeviceLogFormat>().FirstOrDefault(n => n.ToString().ToUpperInvariant() == LogFormat.Value.ToUpperInvariant());
            Profile.LogFormat = format;
            // An empty file name falls back to "machinelog"; any other value is kept as entered.
            Profile.Logfilename = LogFileName.Value == string.Empty ? "machinelog" : LogFileName.Value;
            // An empty date format falls back to "ddd MMM dd HH:mm:ss yyyy".
            Profile.DateFormat = DateFormat.Value == string.Empty ? "ddd MMM dd HH:mm:ss yyyy" : DateFormat.Value;
            Profile.OutputFile = IsOutputFile.Value;
            Profile.OutputEmail = IsOutputEmail.Value;

            // The profile is filled in even when IsAccept is false, so callers must check the flag
            // before using it.
            return (IsAccept, Profile);
        }

        /// <summary>
        /// プロファイル名を返す
        /// </summary>
        public override string ToString()
        {
            // Returns the bound name, which may be empty or null if nothing was entered.
            return ProfileName.Value;
        }

        /// <summary>
        /// Set only on the two successful OK paths; read by GetSetting.
        /// </summary>
        private bool IsAccept { get; set; }

        /// <summary>
        /// ログの保存先のディレクトリを監視して作成可能かを返す
        /// </summary>
        public IDisposable SendLogSettingCanWriteDeviceLogSubject { get; set; }
    }
}
