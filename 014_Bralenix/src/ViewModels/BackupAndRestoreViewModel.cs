/*
 * Backs the backup and restore page of the application settings window. The two INI commands
 * export or import only the application settings, directly through the window service. The two
 * .bak commands pick a file, run a permission check and show a waiting dialog tied to
 * CheckSubject. The transfer itself runs later, when DbModule's CanExport or CanImport subject
 * publishes: the handler signals CheckSubject, then either starts the PlatformAccess export or
 * import and opens a cancellable progress dialog fed by NavigateSubject, or shows a permission
 * error. When a backup or restore result arrives, a successful settings import reloads the
 * configuration and refreshes the view models, or restarts the app if the language changed; every
 * result is then forwarded to NavigateSubject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using ReactiveProperty = Reactive.Bindings.ReactiveProperty;
using ReactiveCommand = Reactive.Bindings.ReactiveCommand;

namespace Bralenix.ViewModels;

public class BackupAndRestoreViewModel : ViewModel
{
    public ReactiveProperty<Visibility> IsVisible { get; } =
        new(Visibility.Visible);

    public ReactiveCommand<string> ExportApplicationSettingCommand { get; } = new();
    public ReactiveCommand<string> ImportApplicationSettingCommand { get; } = new();
    public ReactiveCommand<string> ExportAllSettingCommand { get; } = new();
    public ReactiveCommand<string> ImportAllSettingCommand { get; } = new();


    /// <summary>
    /// The current settings, written by the INI export and used as the reference language after a
    /// restore.
    /// </summary>
    private ConfigurationControl _setting;
    readonly ApplicationSettingWindowService _service;
    /// <summary>
    /// The .bak paths are stored because the permission callbacks that use them run later; each new
    /// selection overwrites the previous value.
    /// </summary>
    private string _exportBakFile;
    private string _importBakFile;
    private Window _appSettingsWindow;
    /// <summary>
    /// Every permission callback pushes true here before branching, and the waiting dialog is given
    /// this subject.
    /// </summary>
    private System.Reactive.Subjects.Subject<bool> CheckSubject { get; } = new();
    /// <summary>
    /// Carries the success flag and error message of each backup or restore result to the progress
    /// dialog.
    /// </summary>
    private System.Reactive.Subjects.Subject<(bool, string)> NavigateSubject { get; } = new();

    public BackupAndRestoreViewModel(ConfigurationControl setting,
                                     IApplicationSettingWindowService service,
                                     Action<ConfigurationControl, ObservableCollection<DeviceDataVm>> updateSettingVm,
                                     Action<List<DeviceMasterSettingsProfile>, ObservableCollection<DeviceDataVm>> updateDmsSettingVm,
                                     Action<List<ManageCertificateProfile>, ObservableCollection<DeviceDataVm>> updateMcSettingVm,
                                     Action restartapp,
                                     Window ownerWindow,
                                     ObservableCollection<DeviceDataVm> allDeviceList)
    {
        var interruptibleProcessPageService = new InterruptibleProcessPageService();
        _appSettingsWindow = ownerWindow;
        _setting = setting;
        // The concrete type is required; any other IApplicationSettingWindowService implementation
        // makes this cast throw InvalidCastException.
        _service = (ApplicationSettingWindowService)service;
        
        ExportApplicationSettingCommand.Subscribe(ExportAppSetting);
        ImportApplicationSettingCommand.Subscribe(title =>
        {
            if (string.IsNullOrEmpty(title))
            {
                return;
            }

            var bakFile = _service.SelectSettingFileLoadPath(title, Resources.OpenFileDlg_Button_Import, new CommonFileDialogFilter(Resources.Common_DlgFilter_INIFiles, "*.ini"));
            // An empty path ends the command without importing anything.
            if (bakFile == string.Empty)
            {
                return;
            }
            // The INI import is done by the service, which receives updateSettingVm and the device
            // list to refresh the view models.
            _service.ImportSetting(bakFile,updateSettingVm, allDeviceList, setting);
        });
        ExportAllSettingCommand.Subscribe(ExportAllSetting);
        ImportAllSettingCommand.Subscribe(ImportAllSetting);
        // Disposing and recreating each shared DbModule subject drops observers attached to the
        // previous subject, so only the handlers subscribed here react.
        DbModule.Current.CanExportApplicationDataSubject.Dispose();
        DbModule.Current.CanExportApplicationDataSubject = new();
        // ObserveOn the dispatcher runs the handler on the UI thread, where dialogs can be shown.
        DbModule.Current.CanExportApplicationDataSubject.ObserveOn(Application.Current.Dispatcher)
            .Subscribe(async canWrite =>
            {
                CheckSubject.OnNext(true);
                if (canWrite)
                {
                    // ConfigureAwait(true) resumes on the dispatcher, so the progress dialog is
                    // opened on the UI thread once the export call returns.
                    await PlatformAccess.Instance.ExportApplicationDataAsync(_exportBakFile).ConfigureAwait(true);
                    interruptibleProcessPageService.ShowDialog(Resources.BackupRestoreProgressDlg_TextBlock_Create,Resources.BackupRestoreProgressDlg_TextBlock_Create, InterruptImportExport, NavigateSubject);
                }
                else
                {
                    var mainWindowService = new MainWindowService();
                    // When write permission is denied, an error dialog owned by the settings
                    // window is shown and no export starts.
                    mainWindowService.ShowErrorDialog(Resources.Message_Error_FolderPermission, _appSettingsWindow);
                }
            });
        DbModule.Current.CanImportApplicationDataSubject.Dispose();
        DbModule.Current.CanImportApplicationDataSubject = new();
        DbModule.Current.CanImportApplicationDataSubject.ObserveOn(Application.Current.Dispatcher)
            .Subscribe(async canRead =>
            {
                CheckSubject.OnNext(true);
                if (canRead)
                {
                    // Uses the path stored by ImportAllSetting.
                    await PlatformAccess.Instance.ImportApplicationDataAsync(_importBakFile).ConfigureAwait(true);
                    interruptibleProcessPageService.ShowDialog(Resources.BackupRestoreProgressDlg_TextBlock_Import,Resources.BackupRestoreProgressDlg_TextBlock_Import, InterruptImportExport, NavigateSubject);
                }
                else
                {
                    var mainWindowService = new MainWindowService();
                    mainWindowService.ShowErrorDialog(Resources.Message_Error_FolderPermission, _appSettingsWindow);
                }
            });
        DbModule.Current.BackupRestoreResultSubject.Dispose();
        DbModule.Current.BackupRestoreResultSubject = new();
        DbModule.Current.BackupRestoreResultSubject.ObserveOn(Application.Current.Dispatcher)
            .Subscribe(x =>
            {
                // Only a successful import of application settings reloads the configuration; any
                // other result goes straight to NavigateSubject.
                if (x.Item1 == CallbackResult.Succeeded && x.Item2 == DeviceActionScenarioData.ActionType.ImportApplicationSettings)
                {
                    // When settingExist is false, none of the view-model callbacks or the restart
                    // run.
                    var (configur, settingExist, _) = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, "", setting, null);
                    // The profile list is requested here; GetResult later blocks until it is
                    // available, and it is read only when the language is unchanged.
                    var dmsList = PlatformAccess.Instance.GetDeviceMasterSettingsProfileListAsync().ConfigureAwait(true);
                    if (settingExist)
                    {
                        // Compares the language held in _setting with the reloaded one; for
                        // example, "en" becoming "ja" calls restartapp.
                        if (_setting.SectionPreferences.Lang != configur.SectionPreferences.Lang)
                        {
                            // A changed language triggers a restart. The view-model updates are
                            // skipped in that case.
                            restartapp();
                        }
                        else
                        {
                            updateSettingVm(configur, allDeviceList);
                            updateDmsSettingVm(dmsList.GetAwaiter().GetResult(),allDeviceList);
                        }
                    }
                    // The certificate profiles are updated only when no restart was requested.
                    var mcList = PlatformAccess.Instance.GetManageCertificateProfileListAsync().ConfigureAwait(true);
                    // Uses the same condition as the else branch above, so the certificate
                    // profiles are refreshed together with the other view models.
                    if (settingExist && _setting.SectionPreferences.Lang == configur.SectionPreferences.Lang)
                    {
                        updateMcSettingVm(mcList.GetAwaiter().GetResult(),allDeviceList);
                    }
                }
                // Runs for every result, including failures and other action types, with the
                // message chosen by the service.
                NavigateSubject.OnNext((x.Item1 == CallbackResult.Succeeded, _service.GetErrorMessage(x)));
            });
    }
    public void ImportAllSetting(string title)
    {
        if (string.IsNullOrEmpty(title))
        {
            return;
        }

        // The selected path is kept in _importBakFile for the import callback.
        _importBakFile = _service.SelectSettingFileLoadPath(title, Resources.OpenFileDlg_Button_Import, new CommonFileDialogFilter(Resources.Common_DlgFilter_BAKFiles, "*.bak"));

        if (_importBakFile == string.Empty)
        {
            return;
        }

        // A missing file shows an error message on the dispatcher and stops before any permission
        // check.
        if (!File.Exists(_importBakFile))
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageUtil.ShowMessage(_appSettingsWindow, Resources.Common_Application_Title, Resources.Message_Error_InvalidFilePath, MessageDialogViewModel.MessageType.Error);
            });
            return;
        }

        // If the read check fails, the method returns without showing the waiting dialog.
        if (!FileUtils.CheckReadPermissionScenario(_importBakFile, DeviceActionScenarioData.ActionType.ImportApplicationSettings))
        {
            return;
        }
        Application.Current.Dispatcher.Invoke(() =>
        {
            var mainWindowService = new MainWindowService();
            // The waiting dialog observes CheckSubject, which the import permission callback
            // signals.
            mainWindowService.ShowWaitingDialog(CheckSubject, true);
        });
    }

    public void ExportAllSetting(string title)
    {
        if (string.IsNullOrEmpty(title))
        {
            return;
        }

        // The proposed file name is BraleNixData.bak, and the path is kept for the export step in
        // the permission callback.
        _exportBakFile = _service.SelectSettingFileSavePath(title, Resources.SaveFileDlg_Button_Backup, "BraleNixData.bak", "bak", new CommonFileDialogFilter(Resources.Common_DlgFilter_BAKFiles, "*.bak"));

        if (_exportBakFile == string.Empty)
        {
            return;
        }

        // A failed write check returns silently here, with no waiting dialog.
        if (FileUtils.CheckWritePermissionScenario(_exportBakFile, DeviceActionScenarioData.ActionType.ExportApplicationSettings))
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var mainWindowService = new MainWindowService();
                mainWindowService.ShowWaitingDialog(CheckSubject, true);
            });
        }
    }

    /// <summary>
    /// This is async void because it is passed as the cancel callback of the progress dialog. It
    /// cancels the running export or import scenario.
    /// </summary>
    private async void InterruptImportExport()
    {
        // A null scenario list is treated as a database access error: an error is shown and the
        // application exits.
        var scenario = await PlatformAccess.Instance.GetDeviceActionScenarioAsync().ConfigureAwait(true);
        if (scenario == null)
        {
            await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
            return;
        }
        // Cancels only the first scenario that is an application-settings export or import.
        var file = scenario.FirstOrDefault(x => x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ExportApplicationSettings
                                              || x.ActionTypeMainId == DeviceActionScenarioData.ActionType.ImportApplicationSettings);
        if (file != null)
        {
            PlatformAccess.Instance.CancelScenario(file.DeviceActionScenarioId);
        }
    }

    public void ExportAppSetting(string title)
    {
        if (string.IsNullOrEmpty(title))
        {
            return;
        }

        // Proposes setting.ini, with an INI filter and an all-files filter.
        var iniFile = _service.SelectSettingFileSavePath(title, Resources.SaveFileDlg_Button_Backup, "setting.ini", "ini", new CommonFileDialogFilter(Resources.Common_DlgFilter_INIFiles, "*.ini"),
            new CommonFileDialogFilter(Resources.Common_DlgFilter_AllFiles, "*.*"));

        if (iniFile == string.Empty)
        {
            return;
        }
        // Writes the current settings object to the chosen INI file.
        _service.ExportSetting(iniFile, _setting);
    }
}
