/*
 * Edits the send-files step of an automation scenario as a list of up to ten file rows. Each row
 * is a FilePathVm that sorts its path by extension into a plain send, a device-setting apply or an
 * encrypted PJL send. SendFilesViewModel loads the rows from the scenario's serialized
 * ActionParameter, checks them in CheckSetting and writes them back as a Send list in GetSetting.
 * Each row captures _config and _supportCpjl when it is built, so when either changes,
 * UdpateFileList rebuilds the rows. Rows call back into SetSolSettingPanelVisibility when their
 * path changes, and that decides whether the solution-provider panel is shown.
 */
using Bralenix.Models;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using Umbrella.Common.Util.Deploy;
using static Bralenix.Models.FolderHelper;
using static Bralenix.Services.AutomationFlowService;
using static Bralenix.ViewModels.SendFilesTaskPageViewModel;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using static Umbrella.Common.Util.AutoConfiguration.AutoConfigurationSettingsUtil;
using static Umbrella.Common.Util.Deploy.FilePackager;
using static Bralenix.Models.FileUtils;
using Bralenix.Models.Configurations;

namespace Bralenix.ViewModels.AutomationFlow
{
    // The scenario's action types, not the view's own ActionType of Bralenix.ViewModels.
    using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;

    /// <summary>
    /// The constructor wires the commands and subscriptions before calling LoadData, so the rows
    /// that LoadData adds already update ShowDeleteButton and AddFileCommand's can-execute state.
    /// </summary>
    public class SendFilesViewModel : ViewModel, IAutomationFlowBase
    {
        private readonly AutomationFlowService _automationFlowService;
        /// <summary>
        /// LoadData, a differing configuration from Af.SettingsSubject and a saved solution setting
        /// all replace this; each row keeps the instance that was current when it was built.
        /// </summary>
        private ConfigurationControl _config;
        /// <summary>
        /// Keeps ShowDeleteButton in step with the row count; DisposeIObservable disposes it.
        /// </summary>
        private IDisposable FilePathListSubscribe { get; }
        /// <summary>
        /// Rows can be added only while fewer than this many exist.
        /// </summary>
        private const int MaxFileCount = 10;
        /// <summary>
        /// True when the loaded scenario already holds a SendCryptPjl entry. It lets .cpjl rows
        /// stay while the solution section is disabled, and every LoadData resets it to false.
        /// </summary>
        private bool _supportCpjl;
        public SendFilesViewModel(DeviceActionScenarioData scenario, AutomationFlowService afService,
            MainWindowService mainService, ObservableCollection<DeviceDataVm> allDeviceList, ConfigurationControl settings,
            Func<ConfigurationControl, System.Threading.Tasks.Task> settingChangedAction,
            Action<List<DeviceMasterSettingsProfile>> dmsSettingChangedAction, Func<string, MessageDialogViewModel.MessageType, bool?> showMessage, Action closeWindow)
        {
            _automationFlowService = afService;
            // Fires on every add, remove and clear, so the delete button hides at one row and
            // shows at two.
            FilePathListSubscribe = FilePathList.ToCollectionChanged()
                    .Subscribe(_ =>
                    {
                        ShowDeleteButton.Value = FilePathList.Count > 1;
                    });

            // Can-execute follows the row count: at 9 rows one more add is allowed, and the add
            // that makes 10 disables the command until a row is removed.
            AddFileCommand = FilePathList.ToCollectionChanged()
                        .Select(_ => FilePathList.Count < MaxFileCount)
                        .ToReactiveCommand();

            AddFileCommand.Subscribe(() =>
            {
                // The new empty row captures the current _config and _supportCpjl.
                FilePathList.Add(new FilePathVm(string.Empty, _automationFlowService, _config, showMessage, SetSolSettingPanelVisibility, _supportCpjl));
            });

            DeleteFileCommand.Subscribe(() =>
            {
                // Removes the last row, then recomputes the panel because that row may have held
                // the only .cpjl or .fpjl path.
                FilePathList.Remove(FilePathList.LastOrDefault());
                SetSolSettingPanelVisibility();
            });

            FilePathChangeCommand.Subscribe(item =>
            {
            });

            BrowseFileCommand.Subscribe(item =>
            {
                // The parameter is expected to be the clicked ListViewItem; any other object, or
                // an item whose content isn't a FilePathVm, is ignored.
                if (item is ListViewItem listViewItem)
                {
                    if (listViewItem.Content is FilePathVm filePathVm)
                    {
                        // Setting the chosen path fires the row's own FilePath handler, which
                        // reclassifies it and may ask for a package password; the last argument
                        // passes whether the solution section is enabled.
                        filePathVm.FilePath.Value = afService
                        .ShowSelectFile(filePathVm.FilePath.Value, SelectFileType.AutoConfiguration, _config.SectionSolution.IsEnable);
                    }
                }
            });


            SettingChange = Af.SettingsSubject.Subscribe(config =>
            {
                // Skips the configuration this view model has just published itself, and any equal
                // one, so the rows aren't rebuilt twice.
                if (_config.Equals(config))
                {
                    return;
                }
                // The rows are rebuilt so each captures the new configuration, then the panel is
                // recomputed.
                _config = config;
                UdpateFileList(showMessage);
                SetSolSettingPanelVisibility();
            });

            // The dialog edits a deep copy, so cancelling leaves _config untouched; closeWindow
            // runs whether or not the settings were saved.
            SolutionSettingCommand.Subscribe(async () =>
            {
                (bool IsSave, ConfigurationControl UpdatedConfigurationControl, List<DeviceMasterSettingsProfile> DmsProfiles, List<ManageCertificateProfile> McProfiles) result = mainService
                    .ShowApplicationSettings(_config.DeepCopy(), MainWindowViewModel.GlobalDmsProfileList,
                    MainWindowViewModel.GlobalMcProfileList,
                    ApplicationSettingType.Solution, allDeviceList, _supportCpjl);
                if (result.IsSave)
                {
                    // The waiting dialog is opened on the dispatcher from a pool thread so this
                    // handler can continue into the save steps; it closes when closeSubj emits
                    // true. It is not opened once the save steps are done.
                    Subject<bool> closeSubj = new Subject<bool>();
                    bool isDone = false;
                    _ = System.Threading.Tasks.Task.Run(() =>
                      {
                          System.Windows.Application.Current.Dispatcher.Invoke(() =>
                          {
                              if (!isDone) mainService
                              .ShowWaitingDialog(closeSubj);
                          });
                      });
                    // The order matters: the new configuration is adopted and saved first, then
                    // .cpjl and .fpjl paths are cleared if the solution section is now off, then
                    // the rows are rebuilt against it before the panel and other subscribers are
                    // updated.
                    _config = result.UpdatedConfigurationControl;
                    SolutionId.Value = _config.SectionSolution.SolutionProviderId;
                    await settingChangedAction(_config);
                    dmsSettingChangedAction(result.DmsProfiles);
                    UpdateCpjlAndFpjlFilePath();
                    UdpateFileList(showMessage);
                    SetSolSettingPanelVisibility();
                    // Publishes the same instance already held in _config, so this view model's
                    // own SettingsSubject handler sees it as equal and returns early.
                    Af.SettingsSubject.OnNext(result.UpdatedConfigurationControl);
                    isDone = true;
                    closeSubj.OnNext(true);
                }
                closeWindow();
            });

            LoadData(scenario, settings, showMessage);
            SetSolSettingPanelVisibility();
        }

        public ReactiveCollection<FilePathVm> FilePathList { get; } = new ReactiveCollection<FilePathVm>();
        public ReactiveProperty<string> SolutionId { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<bool> ShowDeleteButton { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> ShowSolutionSetting { get; } = new ReactiveProperty<bool>(false);
        public ReactiveCommand AddFileCommand { get; }
        public ReactiveCommand DeleteFileCommand { get; } = new ReactiveCommand();
        public ReactiveCommand FilePathChangeCommand { get; } = new ReactiveCommand();
        public ReactiveCommand<object> BrowseFileCommand { get; } = new ReactiveCommand();
        public ReactiveCommand SolutionSettingCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>();
        public IDisposable SettingChange { get; set; }

        public void DisposeIObservable()
        {
            // Releases both subscriptions, then runs the Livet view model's own disposal.
            SettingChange?.Dispose();
            FilePathListSubscribe?.Dispose();
            Dispose();
        }
        public void LoadData(DeviceActionScenarioData scenario, ConfigurationControl settings, Func<string, MessageDialogViewModel.MessageType, bool?> showMessage)
        {
            // Clearing the rows and resetting _supportCpjl first makes a repeated load replace the
            // list rather than append to it. _supportCpjl must be set before any row is built
            // because each row copies it.
            _config = settings;
            _supportCpjl = false;
            FilePathList.Clear();

            if (scenario != null)
            {
                IsSet.Value = scenario.Active;
                // The action parameter is stored in the scenario as JSON.
                var ap = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                if (ap.AutoConfigurationTask != null)
                    _supportCpjl = ap.AutoConfigurationTask.SendList.Any(x => x.ActionType == ActionType.SendCryptPjl);
                // Each entry becomes one row, with the path read from the sub-object that matches
                // its action type. For example, a SendFile entry reads t.SendFile.File. Only
                // device-setting entries bring a stored password; every type other than the two
                // named falls to the default case.
                ap.AutoConfigurationTask?.SendList.ForEach(t =>
                {
                    switch (t.ActionType)
                    {
                        case ActionType.ApplyDeviceSetting:
                            FilePathList.Add(new FilePathVm(t.ApplyDeviceSettingFile.SettingFile, _automationFlowService, _config, showMessage, SetSolSettingPanelVisibility, _supportCpjl, t.ApplyDeviceSettingFile.EdpkPassword));
                            break;
                        case ActionType.SendCryptPjl:
                            FilePathList.Add(new FilePathVm(t.SendCryptPjl.File, _automationFlowService, _config, showMessage, SetSolSettingPanelVisibility, _supportCpjl));
                            break;
                        default:
                            FilePathList.Add(new FilePathVm(t.SendFile.File, _automationFlowService, _config, showMessage, SetSolSettingPanelVisibility, _supportCpjl));
                            break;
                    }
                });
            }

            SetSolSettingPanelVisibility();
            // Keeps at least one row, so an empty or null scenario still shows one blank path
            // field.
            if (FilePathList.Count == 0)
            {
                FilePathList.Add(new FilePathVm(string.Empty, _automationFlowService, _config, showMessage, SetSolSettingPanelVisibility, _supportCpjl));
            }
        }

        private void UdpateFileList(Func<string, MessageDialogViewModel.MessageType, bool?> showMessage)
        {
            // Rows are copied before clearing so paths and passwords survive. The rebuilt rows
            // don't prompt for a password again because FilePath's subscription reacts only to
            // later changes.
            List<FilePathVm> newFilePathList = FilePathList.ToList();
            FilePathList.Clear();
            newFilePathList.ForEach(x => FilePathList.Add(new FilePathVm(x.FilePath.Value, _automationFlowService, _config, showMessage, SetSolSettingPanelVisibility, _supportCpjl, x.EdpkPassWord)));
        }
        private static bool IsMatchFileExtension(string filePath, string targetExt)
        {
            // Dots are stripped and case is ignored, so an extension of .CPJL matches "cpjl"; a
            // path with no extension gives false.
            var ext = GetFileExtension(filePath)?.Replace(".", "");
            return ext != null && ext.Equals(targetExt, StringComparison.OrdinalIgnoreCase);
        }

        public void UpdateCpjlAndFpjlFilePath()
        {
            // With the solution section enabled every path is kept; only while it is disabled are
            // .cpjl and .fpjl paths cleared.
            if (_config.SectionSolution.IsEnable)
            {
                return;
            }

            foreach (var fn in FilePathList)
            {
                var extension = GetFileExtension(fn.FilePath.Value)?.Replace(".", "");
                var isCpjl = FileType.Cpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var isFpjl = FileType.Fpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                if (isCpjl || isFpjl)
                {
                    // Clearing the path fires the row's handler, which reclassifies the row as a
                    // plain send.
                    fn.FilePath.Value = string.Empty;
                }
            }
            // The panel is hidden directly, since SetSolSettingPanelVisibility returns early when
            // the solution section and cpjl support are both off.
            ShowSolutionSetting.Value = false;
        }
        private void SetSolSettingPanelVisibility()
        {
            // When neither the solution section nor cpjl support is on, SolutionId and the panel
            // keep their previous values.
            if (!_config.SectionSolution.IsEnable && !_supportCpjl)
            {
                return;
            }
            SolutionId.Value = _config.SectionSolution.SolutionProviderId;
            // Shown when some row is .cpjl or .fpjl and either advanced mode is on or a provider
            // id is set. For example, a single .fpjl row with an empty id and advanced mode off
            // keeps it hidden.
            ShowSolutionSetting.Value = (FilePathList.Any(n => IsMatchFileExtension(n.FilePath.Value, "cpjl")) || FilePathList.Any(n => IsMatchFileExtension(n.FilePath.Value, "fpjl"))) && (ConfigurationControlHelper.IsAdvanceMode(_config) || !string.IsNullOrEmpty(SolutionId.Value));
        }
        private string GetFilePath(FilePathVm vm, ActionType type)
        {
            // GetSetting uses this so only the sub-object matching the row's type receives the
            // path, and the others get an empty string.
            if (vm.SendFileType == type)
            {
                return vm.FilePath.Value;
            }
            return string.Empty;
        }
        public (bool isSucceed, string message) CheckSetting()
        {
            // An inactive step always passes, whatever its rows hold.
            if (!IsSet.Value)
                return new(true, string.Empty);

            // Fails when every row is blank or when any non-blank path doesn't exist; blank rows
            // next to valid ones are allowed.
            if (FilePathList.All(n => string.IsNullOrEmpty(n.FilePath.Value)) || FilePathList.Any(n => !string.IsNullOrEmpty(n.FilePath.Value) && !File.Exists(n.FilePath.Value)))
            {
                return new(false, Properties.Resources.Common_ACType_SendFiles_Mess + Environment.NewLine + Properties.Resources.Message_Error_InvalidFilePath);
            }
            // The limit is 200 MiB, 209,715,200 bytes, and a file of exactly that size already
            // fails.
            if (FilePathList.Any(n => File.Exists(n.FilePath.Value) && new FileInfo(n.FilePath.Value).Length >= 200L * 1024 * 1024))
            {
                return new(false, Properties.Resources.Common_ACType_SendFiles_Mess + Environment.NewLine + Properties.Resources.Message_Error_FileSizeOver);
            }

            // Mirrors the row-level check: a .cpjl row needs the solution section enabled or a
            // loaded scenario that already held one.
            if (!_config.SectionSolution.IsEnable && FilePathList.Any(t => t.SendFileType == ActionType.SendCryptPjl) && (!_supportCpjl))
            {
                return new(false, Properties.Resources.Common_ACType_SendFiles_Mess + Environment.NewLine + Properties.Resources.Message_Error_FileNotSupport);
            }

            // Existing files are checked in list order and the first failure stops the loop; a
            // failed read-permission check returns an empty message.
            foreach (var item in FilePathList)
            {
                if (File.Exists(item.FilePath.Value))
                {
                    //Check permission Read
                    if (!CheckReadPermissionScenario(item.FilePath.Value, ActionType.SendFile))
                    {
                        return new(false, string.Empty);
                    }

                    //Check availability of file
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The waiting dialog is opened with Af.CloseSubject synchronously through
                        // the dispatcher's Invoke, and Af.IsCanRead is read only after Invoke
                        // returns.
                        new MainWindowService().ShowWaitingDialog(Af.CloseSubject);
                    });

                    if (!Af.IsCanRead)
                    {
                        return new(false, Properties.Resources.Common_ACType_SendFiles_Mess + Environment.NewLine + Properties.Resources.Message_Error_FolderPermission);
                    }
                }
            }
            return new(true, string.Empty);
        }

        public T GetSetting<T>()
        {
            List<Send> sendList = new List<Send>();
            // Blank rows are skipped, so the non-blank paths keep their order and the gaps are
            // dropped.
            FilePathList.Where(x => !string.IsNullOrEmpty(x.FilePath.Value)).ToList().ForEach(t =>
            {
                // Every Send carries all three sub-objects, and only the one matching ActionType
                // has a path. For example, a .dpk row fills ApplyDeviceSettingFile.SettingFile and
                // leaves both File fields empty. The provider id goes only on SendCryptPjl entries
                // and the password only on ApplyDeviceSetting ones.
                sendList.Add(new Send
                {
                    ActionType = t.SendFileType,
                    SendCryptPjl = new SendCryptPjl
                    {
                        File = GetFilePath(t, ActionType.SendCryptPjl),
                        SolutionProviderId = t.SendFileType == ActionType.SendCryptPjl ? SolutionId.Value : string.Empty
                    },
                    ApplyDeviceSettingFile = new ApplyDeviceSettingFile
                    {
                        SettingFile = GetFilePath(t, ActionType.ApplyDeviceSetting),
                        EdpkPassword = t.SendFileType == ActionType.ApplyDeviceSetting ? t.EdpkPassWord : string.Empty
                    },
                    SendFile = new SendFile
                    {
                        File = GetFilePath(t, ActionType.SendFile)
                    }
                });
            });

            // The cast through object compiles for any T but throws InvalidCastException at run
            // time unless T matches the type of the created scenario data.
            return (T)(object)CreateSendFilesScenarioData(IsSet.Value, sendList);
        }

    }

    /// <summary>
    /// One row of the list: it reclassifies its path on every change, asks for and checks the
    /// password of an encrypted package, and clears its own path when the file can't be used.
    /// </summary>
    public class FilePathVm : ViewModel
    {
        public FilePathVm(string filePath, AutomationFlowService afService, ConfigurationControl config, Func<string, MessageDialogViewModel.MessageType, bool?> showMessage, Action setSolution, bool supportCpjl, string edpkPassword = "")
        {
            FilePath.Value = filePath;
            EdpkPassWord = edpkPassword;
            // This runs before the row joins FilePathList, so the panel is computed without this
            // row; LoadData and the callers of UdpateFileList recompute it afterwards.
            setSolution();
            // SendFileType is set here because the FilePath subscription below doesn't replay the
            // current value.
            var (actionType, encrypted) = GetActionType();
            SendFileType = actionType;
            FilePath.Subscribe(x =>
            {
                setSolution();
                (var actionType, var encrypted) = GetActionType();
                SendFileType = actionType;
                // An encrypted package needs its password: cancelling or a wrong password clears
                // the path, and a correct one is kept for GetSetting.
                if (SendFileType == ActionType.ApplyDeviceSetting && encrypted)
                {
                    var (isEnter, passwordEdpk) = afService.ShowEnterPasswordDialog();
                    if (!isEnter)
                    {
                        // Clearing re-enters this handler with an empty path, which is classed as
                        // SendFile and prompts for nothing.
                        FilePath.Value = string.Empty;
                    }
                    else if (!CheckEdpkPassword(this.FilePath.Value, passwordEdpk))
                    {
                        MessageUtil.ShowMessage(null, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_IncorrectPassword, MessageDialogViewModel.MessageType.Error);
                        FilePath.Value = string.Empty;
                    }
                    else
                    {
                        EdpkPassWord = passwordEdpk;
                    }
                }

                // Uses the config and supportCpjl captured at construction, which is why the owner
                // rebuilds the rows when they change.
                if (!config.SectionSolution.IsEnable && !supportCpjl && SendFileType == ActionType.SendCryptPjl)
                {
                    showMessage(Properties.Resources.Message_Error_FileNotSupport, MessageDialogViewModel.MessageType.Error);
                    FilePath.Value = string.Empty;
                }
            });
        }
        (ActionType, bool) GetActionType()
        {
            // Maps by extension, ignoring case. .cpjl gives SendCryptPjl, and .edpk or .eldpk
            // gives an encrypted ApplyDeviceSetting. .json, .dpk or .ldpk gives a plain
            // ApplyDeviceSetting, and anything else, including .fpjl and no extension, is a plain
            // SendFile.
            var extension = GetFileExtension(this.FilePath.Value)?.Replace(".", "");
            if (string.IsNullOrEmpty(extension))
            {
                return (ActionType.SendFile, false);
            }
            if (extension.Equals(FileType.Cpjl.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return (ActionType.SendCryptPjl, false);
            }
            else if (extension.Equals(FileType.Edpk.ToString(), StringComparison.OrdinalIgnoreCase)
                || extension.Equals(FileType.Eldpk.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return (ActionType.ApplyDeviceSetting, true);
            }
            else if (extension.Equals(FileType.Json.ToString(), StringComparison.OrdinalIgnoreCase)
                || extension.Equals(FileType.Dpk.ToString(), StringComparison.OrdinalIgnoreCase)
                || extension.Equals(FileType.Ldpk.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return (ActionType.ApplyDeviceSetting, false);
            }
            return (ActionType.SendFile, false);
        }

        /// <summary>
        /// DistinctUntilChanged without RaiseLatestValueOnSubscribe, so subscribers see only later,
        /// differing values, and setting the same path again does nothing.
        /// </summary>
        public ReactiveProperty<string> FilePath { get; } = new ReactiveProperty<string>(string.Empty, ReactivePropertyMode.DistinctUntilChanged);
        public ActionType SendFileType { get; set; }
        /// <summary>
        /// Empty unless passed at construction or accepted from the password dialog.
        /// </summary>
        public string EdpkPassWord { get; set; }
    }
}
