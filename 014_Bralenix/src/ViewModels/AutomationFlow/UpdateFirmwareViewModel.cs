/*
 * Holds the firmware-update step of an automation flow: whether it is on, whether to update to the
 * latest firmware or send files, and a list of firmware file paths. LoadData fills this state from
 * a saved scenario's JSON action parameter, CheckSetting validates it, and GetSetting turns it
 * back into scenario data. LoadData leaves at least one row in the list, the add command is
 * disabled at five rows, and the delete button shows only when there is more than one row. A
 * settings stream resets the step to Latest with one empty row whenever both advanced mode and the
 * stored visibility flag are off.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Bralenix.Models;
using Bralenix.Services;
using Reactive.Bindings;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class UpdateFirmwareViewModel : Livet.ViewModel, IAutomationFlowBase
    {
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<UpdateMode> UpdateType { get; } = new ReactiveProperty<UpdateMode>();

        public ReactiveCommand DeleteItemCommand { get; } = new ReactiveCommand();

        public ReactiveCollection<FileListItem> FilePathCollectionList { get; } = new ReactiveCollection<FileListItem>();

        public ReactiveProperty<bool> IsAdvanceVisibility { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<Visibility> IsDeleteVisibility { get; }

        public ReactiveCommand AddCommand { get; }

        public IDisposable SettingChange { get; set; }

        private readonly AutomationFlowService _afService;

        private readonly int _maxNum = 5;

        private bool _isUfVisibility;

        public UpdateFirmwareViewModel(DeviceActionScenarioData scenario, bool isAdvance, Window window, bool ufVisibility)
        {
            _afService = new AutomationFlowService(window);

            // This is recomputed on each collection change: two rows give Visible, and one row
            // gives Collapsed.
            IsDeleteVisibility = FilePathCollectionList.ToCollectionChanged()
                .Select(x => FilePathCollectionList.Count > 1 ? Visibility.Visible : Visibility.Collapsed).ToReactiveProperty();

            // The command is enabled only while there are fewer than _maxNum rows, so with 4 rows
            // Add still runs and the fifth row disables it.
            AddCommand = FilePathCollectionList.ToCollectionChanged()
                .Select(x => FilePathCollectionList.Count < _maxNum).ToReactiveCommand();
            AddCommand.Subscribe(_ =>
            {
                AddListItem("");
            });

            // Only the last row is removed, never a chosen one.
            DeleteItemCommand.Subscribe(DeleteListItem);

            // The subscription is kept in SettingChange so its owner can dispose of it.
            SettingChange = Af.SettingsSubject.Subscribe(conf =>
            {
                IsAdvanceVisibility.Value = conf.SectionOperationMode.AdvancedModeEnable || _isUfVisibility;
                // When advanced options are hidden, any entered paths are discarded and the step
                // falls back to Latest with one empty row.
                if (!IsAdvanceVisibility.Value)
                {
                    UpdateType.Value = UpdateMode.Latest;
                    FilePathCollectionList.Clear();
                    AddListItem("");
                }
            });

            LoadData(scenario, isAdvance, ufVisibility);
        }

        public void LoadData(DeviceActionScenarioData scenario, bool isAdvance, bool ufVisibility)
        {
            // This value is stored for the settings subscription, which ORs it with the
            // advanced-mode flag on each push.
            _isUfVisibility = ufVisibility;
            IsAdvanceVisibility.Value = isAdvance;
            FilePathCollectionList.Clear();
            if (scenario != null)
            {
                IsSet.Value = scenario.Active;
                var curScenario = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                if (curScenario != null)
                {
                    // Without a parsable action parameter only isAdvance decides visibility, but
                    // with one, ufVisibility can also turn it on.
                    IsAdvanceVisibility.Value = isAdvance || ufVisibility;
                    // Only the forced sub-type loads as SendFile, and any other sub-type id loads
                    // as Latest.
                    UpdateType.Value = scenario.ActionTypeSubId == (int)DeviceActionScenarioData.FirmwareUpdateActionSubType.UpdateFirmwareForce ? UpdateMode.SendFile : UpdateMode.Latest;
                    // Null and empty paths are dropped, and if any level of the chain is null,
                    // nothing is added.
                    curScenario.AutoConfigurationTask?.FirmwareUpdate?.FilePathList?.Where(t => !string.IsNullOrEmpty(t))
                                .ToList().ForEach(AddListItem);
                }
            }

            // This covers a null scenario, an unparsable parameter, or no saved paths, so the list
            // still shows one empty row.
            if (FilePathCollectionList.Count == 0)
            {
                AddListItem("");
            }
        }

        public void AddListItem(string path)
        {
            // Every row shares this view model's AutomationFlowService for its browse dialog.
            FilePathCollectionList.Add(new FileListItem(path, _afService));
        }

        public void DeleteListItem()
        {
            FilePathCollectionList.RemoveAt(FilePathCollectionList.Count - 1);
        }

        /// <summary>
        /// The result is (true, empty) when the step is off or set to Latest. Otherwise the checks
        /// run in order: blank or missing files, then size, then read permission for each file.
        /// </summary>
        public (bool, string) CheckSetting()
        {
            if (!IsSet.Value)
            {
                return (true, string.Empty);
            }
            if (UpdateType.Value == UpdateMode.SendFile)
            {
                // This fails if every row is blank or any non-blank path does not exist, while
                // blank rows beside real files pass, e.g. {"a.bin", ""} passes when a.bin exists.
                if (FilePathCollectionList.All(n => string.IsNullOrEmpty(n.FilePath.Value))
                    || FilePathCollectionList.Any(n => !string.IsNullOrEmpty(n.FilePath.Value) && !System.IO.File.Exists(n.FilePath.Value)))
                {
                    return (false, Properties.Resources.Common_ACType_UpdateFirmware_Mess + Environment.NewLine + Properties.Resources.Message_Error_InvalidFilePath);
                }
                else if (FilePathCollectionList.Any(n => System.IO.File.Exists(n.FilePath.Value) && new System.IO.FileInfo(n.FilePath.Value).Length >= 209715200))
                {
                    return (false, Properties.Resources.Common_ACType_UpdateFirmware_Mess + Environment.NewLine + Properties.Resources.Message_Error_FileSizeOver);
                }
                else
                {
                    foreach (var item in FilePathCollectionList)
                    {
                        if (System.IO.File.Exists(item.FilePath.Value))
                        {
                            // A failed permission check returns false with an empty message rather
                            // than a step-specific one.
                            if (!FileUtils.CheckReadPermissionScenario(item.FilePath.Value, DeviceActionScenarioData.ActionType.ActionFirmwareUpdate))
                            {
                                return (false, string.Empty);
                            }
                            // Dispatcher.Invoke blocks until the dialog call returns on the UI
                            // thread, and only then is Af.IsCanRead read for this file.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                new MainWindowService().ShowWaitingDialog(Af.CloseSubject, true);
                            });
                            if (!Af.IsCanRead)
                            {
                                return (false, Properties.Resources.Common_ACType_UpdateFirmware_Mess + Environment.NewLine + Properties.Resources.Message_Error_FolderPermission);
                            }
                        }
                    }
                }
            }
            return (true, string.Empty);
        }

        public T GetSetting<T>()
        {
            // Blank rows are dropped, so only entered paths are saved, in list order.
            var fileCollection = FilePathCollectionList.Where(x => !string.IsNullOrEmpty(x.FilePath.Value))
                .Select(t => t.FilePath.Value).ToList();
            // Latest maps to the normal update, any other value to the forced one.
            var subType = UpdateType.Value == UpdateMode.Latest
                ? DeviceActionScenarioData.FirmwareUpdateActionSubType.UpdateFirmware
                : DeviceActionScenarioData.FirmwareUpdateActionSubType.UpdateFirmwareForce;
            // The cast through object lets the generic method return the concrete result, and it
            // throws InvalidCastException if T does not match.
            return (T)(object)AutoConfigurationSettingsUtil.CreateFirmwareUpdateSendFirmwareScenarioData(IsSet.Value, subType, fileCollection);
        }
    }

    /// <summary>
    /// One row of the list holds its path and a browse command that replaces the path with whatever
    /// SelectFirmwareFile returns for the current one.
    /// </summary>
    public class FileListItem
    {
        public ReactiveProperty<string> FilePath { get; } = new ReactiveProperty<string>(string.Empty, ReactivePropertyMode.Default);
        public ReactiveCommand BrowseCommand { get; } = new ReactiveCommand();
        private readonly AutomationFlowService _afService;

        public FileListItem(string path, AutomationFlowService afService)
        {
            _afService = afService;
            FilePath.Value = path;
            BrowseCommand.Subscribe(SelectFileDialog);
        }

        private void SelectFileDialog()
        {
            FilePath.Value = _afService.SelectFirmwareFile(FilePath.Value);
        }
    }
}
