/*
 * Opens the application's settings dialogs and message boxes, and turns result codes into display
 * text. Most dialog methods follow the same steps: build the view, then build its view model from
 * the inputs plus callbacks that close the dialog or show an error owned by it. Each then sets the
 * view model as DataContext, calls the inherited ShowDialog, and reads the outcome from the view
 * model as a success flag paired with a value. Several view models receive this service, so they
 * can open further dialogs through it. Import and export load or save a ConfigurationControl file
 * and report the outcome in a message box owned by Parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.ViewModels;
using Bralenix.Views;
using Bralenix.Views.Helper;
using Microsoft.WindowsAPICodePack.Dialogs;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using UmbrellaUIModules.Services;
using Umbrella.PF.Protocol.Smtp;
using System.Collections.ObjectModel;
using Bralenix.ViewModels.ContentVMs;
using System.Linq;

namespace Bralenix.Services
{
    public class ApplicationSettingWindowService : DialogServiceCommon, IApplicationSettingWindowService
    {
        /// <summary>
        /// Stores the window that owns the message boxes, file pickers and folder pickers opened by
        /// later calls; the base class receives null rather than this window.
        /// </summary>
        public ApplicationSettingWindowService(Window parent) : base(null)
        {
            Parent = parent;
        }

        /// <summary>
        /// With this constructor Parent stays null, so every method that passes Parent as an owner
        /// passes null.
        /// </summary>
        public ApplicationSettingWindowService() : base(null) { }

        public (bool, ConfigurationSchedule) ShowScheduleSettingWindow(ConfigurationSchedule scheduleInfo)
        {
            var dialog = new ScheduleSettingsWindow();
            // The view model gets the dialog's Close method so it can end the dialog itself; the
            // pair it returns is read only after ShowDialog comes back.
            var vm = new ScheduleSettingsWindowViewModel(scheduleInfo, dialog.Close);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            return vm.GetResult();
        }

        public (bool, string) ShowEmailSettingWindow(string email, Func<string, bool> isValidDataAction = null)
        {
            // isValidDataAction is optional and is forwarded as it is, possibly null; unlike most
            // dialogs here, no close callback is passed, and the view model is created before the
            // window.
            var vm = new EmailSettingsWindowViewModel(email, isValidDataAction);
            var dialog = new EmailSettingsWindow { DataContext = vm };
            ShowDialog(dialog);
            return vm.GetResult();
        }

        public void ShowCheckMailServerMessage(bool checkResult, string errorMsg)
        {
            // Both branches show the same text; checkResult only chooses Info or Error styling,
            // and the owner here is the inherited OwnerWindow, not Parent.
            if (checkResult)
            {
                MessageUtil.ShowMessage(OwnerWindow, Resources.Common_Application_Title, errorMsg,
               MessageDialogViewModel.MessageType.Info);
            }
            else
            {
                MessageUtil.ShowMessage(OwnerWindow, Resources.Common_Application_Title, errorMsg,
                    MessageDialogViewModel.MessageType.Error);
            }
        }

        /// <summary>
        /// Translates an SMTP check result into a localized message. Success and any value not
        /// listed return an empty string, so an empty result means there is nothing to report;
        /// ErrorFailure uses the generic internal error text.
        /// </summary>
        public string GetCheckMailServerErrorMessage(SmtpWrapperResult result)
        {
            string errorMessage = string.Empty;
            switch (result)
            {
                case SmtpWrapperResult.Success:
                    errorMessage = string.Empty;
                    break;
                case SmtpWrapperResult.ErrorCryptNotsupported:
                    errorMessage = Resources.Message_Error_CryptNotsupported;
                    break;
                case SmtpWrapperResult.ErrorCryptCertFailed:
                    errorMessage = Resources.Message_Error_CryptCertFailed;
                    break;
                case SmtpWrapperResult.ErrorSmtpAccess:
                    errorMessage = Resources.Message_Error_SmtpAccess;
                    break;
                case SmtpWrapperResult.ErrorAuthNotsupported:
                    errorMessage = Resources.Message_Error_AuthNotsupported;
                    break;
                case SmtpWrapperResult.ErrorAuthNotsupported1:
                    errorMessage = Resources.Message_Error_AuthNotsupported1;
                    break;
                case SmtpWrapperResult.ErrorAuthFailSmtp:
                    errorMessage = Resources.Message_Error_AuthFailSmtp;
                    break;
                case SmtpWrapperResult.ErrorFailure:
                    errorMessage = Resources.Message_Error_Internal;
                    break;
                default:
                    errorMessage = string.Empty;
                    break;
            }
            return errorMessage;
        }

        public (bool, ConfigurationSectionDeviceStatusProfile) ShowDeviceStatusEmailProfile(
            ConfigurationSectionDeviceStatusProfile profile, List<string> profileNames, bool isEmailFromEnable)
        {
            var dialog = new SendDeviceStatusSettingDialog();
            // Passing this lets the view model open further dialogs through this service; errors
            // it reports appear in message boxes owned by this dialog and titled with its title.
            var vm = new SendDeviceStatusSettingUserControlViewModel(profile, this, isEmailFromEnable, dialog.Close,
                message =>
                {
                    MessageUtil.ShowMessage(dialog, dialog.Title, message,
                        MessageDialogViewModel.MessageType.Error);
                })
            {
                // Set through the object initializer, so the list is assigned only after the
                // constructor has run.
                ExistProfileNames = profileNames
            };
            dialog.DataContext = vm;
            // The window is fitted to the screen before it is shown.
            WindowHelper.FitScreen(dialog);
            this.ShowDialog(dialog);
            return vm.GetSetting();
        }

        public (bool, ConfigurationSectionSNMP) ShowSnmpv3SettingsWindow(ConfigurationSectionSNMP profile)
        {
            var dialog = new SnmpV3SettingsDialog();
            var vm = new Snmpv3SettingsViewModel(profile, dialog.Close,
                message =>
                {
                    MessageUtil.ShowMessage(dialog, dialog.Title, message, MessageDialogViewModel.MessageType.Error);
                });
            dialog.DataContext = vm;
            ShowDialog(dialog);
            // Releases the view model's observable subscriptions once the dialog has returned and
            // before the setting is read.
            vm.DisposeIObservable();
            return vm.GetSetting();
        }

        public void ShowWaitingDialog(Subject<bool> subject = null)
        {
            var dialog = new CheckPermissionWaitingDialog();
            // The optional subject is handed to the view model together with the close callback;
            // when none is given, null is passed.
            var vm = new CheckPermissionWaitingDialogViewModel(dialog.Close, subject);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            vm.DisposeIObservable();
        }

        /// <summary>
        /// The dialog type defaults to EdpkFilePassword; the flag and password pair comes from the
        /// view model after the dialog has been shown.
        /// </summary>
        public (bool, string) ShowEnterPasswordDialog(PasswordDialogType type = PasswordDialogType.EdpkFilePassword)
        {
            var dialog = new EnterPasswordDialog();
            var vm = new EnterPasswordDialogViewModel(dialog.Close, type);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            return vm.GetPassword();
        }

        public (bool, string) ShowPasswordSettingsDialog(ConfigurationSectionSecurity security)
        {
            var dialog = new PasswordSettingsDialog();
            // Here the error callback comes before the close callback, the reverse of the order
            // used by the other view model constructors in this class.
            var vm = new PasswordSettingsDialogViewModel(security, message =>
            {
                MessageUtil.ShowMessage(dialog, dialog.Title, message, MessageDialogViewModel.MessageType.Error);
            }, dialog.Close);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            return vm.GetResult();
        }

        public (bool, ConfigurationSectionDeviceLogProfile) ShowDeviceLogProfileWindow(
            ConfigurationSectionDeviceLogProfile profile, List<string> existNameList, bool isEmailFromEnable)
        {
            var dialog = new SendDeviceLogSettingDialog();
            // This view model receives the dialog window itself instead of only its Close method,
            // along with the service, the email flag and the list of existing names.
            var vm = new SendLogSettingViewModel(profile, this, isEmailFromEnable, existNameList, message =>
            {
                MessageUtil.ShowMessage(dialog, dialog.Title, message, MessageDialogViewModel.MessageType.Error);
            }, dialog);
            dialog.DataContext = vm;
            // As with the device status dialog, the window is fitted to the screen before it is
            // shown, and subscriptions are released before the setting is read.
            WindowHelper.FitScreen(dialog);
            ShowDialog(dialog);
            vm.DisposeIObservable();
            return vm.GetSetting();
        }

        public (bool isOk, DeviceMasterSettingsProfile profile) ShowDeviceMasterSettingsProfileDialog(
             DeviceMasterSettingsProfile profile, List<string> profileNameList)
        {
            var dialog = new DeviceMasterSettingsProfileDialog();
            // Same pattern as the log profile dialog: the existing names, the service, the error
            // callback and the dialog instance go to the view model, and GetSettings supplies the
            // result.
            var vm = new DeviceMasterSettingsProfileViewModel(profile, profileNameList, this, message =>
            {
                MessageUtil.ShowMessage(dialog, dialog.Title, message, MessageDialogViewModel.MessageType.Error);
            }, dialog);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            return vm.GetSettings();
        }

        public (bool, ManageCertificateProfile) ShowManageCertificateProfileDialog(
            ManageCertificateProfile profile, List<string> profileNameList)
        {
            var dialog = new ManageCertificateProfileDialog();
            // Unlike the device master dialog, this view model does not receive the service.
            var vm = new ManageCertificateProfileViewModel(profile, profileNameList, message =>
            {
                MessageUtil.ShowMessage(dialog, dialog.Title, message, MessageDialogViewModel.MessageType.Error);
            }, dialog);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            return vm.GetSettings();
        }

        public void ShowInformationDialog(string productName, string version, string copyRight)
        {
            var dialog = new InformationDialog();
            // A dialog service bound to this window goes to the view model; the message callback
            // also carries the message type, so the view model chooses the styling itself.
            var diaService = new InformationDialogService(dialog);
            var vmDlg = new InformationDialogViewModel(productName, version, copyRight, diaService,
                (message, type) =>
                {
                    MessageUtil.ShowMessage(dialog, dialog.Title, message, type);
                }, dialog.Close);
            dialog.DataContext = vmDlg;
            ShowDialog(dialog);
        }

        public void ShowLicenseDialog()
        {
            // The "Licenses" name is appended without a separator, so the installation folder path
            // must end with a backslash. When the registry path is missing, the current directory
            // is used instead.
            var licenseFolder = Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath) ?? Directory.GetCurrentDirectory()) + "Licenses";

            // Only the view receives the folder path; the view model gets just the close callback.
            var dialog = new LicenseDialog(licenseFolder);
            var vmDlg = new LicenseDialogViewModel(dialog.Close);
            dialog.DataContext = vmDlg;
            ShowDialog(dialog);
        }

        public void ShowEulaPpDialog()
        {
            // Delegates to a new SendApplicationLogDialogService created on each call.
            var diaService = new SendApplicationLogDialogService();
            diaService.ShowEulaPpDialog();
        }

        public void ShowInvalidPasswordErrorDialog()
        {
            // Shows the retry password text as an error owned by Parent.
            MessageUtil.ShowMessage(Parent, Resources.Common_Application_Title, Resources.Message_Error_RetryPassword, MessageDialogViewModel.MessageType.Error);
        }

        public string SelectSettingFileSavePath(string title, string okBtnText, string defaultName,
                                                        string defaultExtension,
                                                        params CommonFileDialogFilter[] filters)
        {
            // The owner window is Parent, and the filters are passed through unchanged.
            return
                FolderHelper.SelectSettingFileSavePath(title, okBtnText, defaultName, defaultExtension, Parent, filters);
        }

        public string SelectSettingFileLoadPath(string title, string okBtnText, params CommonFileDialogFilter[] filters)
        {
            // The default path is empty, so the picker's starting location is left to
            // FolderHelper.
            return FolderHelper.SelectFile(title, string.Empty, okBtnText, Parent, 0, filters);
        }

        /// <summary>
        /// Loads a settings file using the current setting, adjusts the loaded configuration, hands
        /// it to updateSetting with the device list, and then reports the outcome. The loader's
        /// message is shown only when loading fails.
        /// </summary>
        public void ImportSetting(string filepath, Action<ConfigurationControl, ObservableCollection<DeviceDataVm>> updateSetting, ObservableCollection<DeviceDataVm> allDeviceList, ConfigurationControl setting)
        {            
            (ConfigurationControl config, bool wasNormallyLoaded, string message) = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, filepath, setting);
            if (wasNormallyLoaded)
            {
                // A configuration with no device list profile gets one default profile, so an
                // imported configuration always has at least one.
                if(config.SectionDeviceListProfile.Count == 0)
                {
                    config.SectionDeviceListProfile.Add(new ConfigurationSectionDeviceListProfile());
                }
                // The three Modify calls run before the configuration is handed to updateSetting,
                // so the callback receives the adjusted sections.
                config.ModifySectionAzureProfile();
                config.ModifySectionDeviceListColumn();
                config.ModifySectionDbMaintenance();
                // updateSetting may be null; then nothing is applied, but the success message is
                // still shown.
                updateSetting?.Invoke(config, allDeviceList);                
                MessageUtil.ShowMessage(Parent, Resources.Common_Application_Title, Resources.Message_Info_ImportSettingSucceed,
                    MessageDialogViewModel.MessageType.Info);
                // The file path permission check runs only after the success message has been
                // shown.
                PlatformAccess.Instance.FilePathPermissionCheckScenario(config);
            }
            else
            {
                // The generic failure text and the loader's message are joined with a CRLF line
                // break.
                MessageUtil.ShowMessage(Parent, Resources.Common_Application_Title, Resources.Message_Error_ImportSettingFailed + "\r\n" + message,
                    MessageDialogViewModel.MessageType.Error);
            }
        }

        /// <summary>
        /// Saves setting to filepath, passing true as the saver's flag. On success a fixed message
        /// appears; on failure the saver's own message is shown as the error text.
        /// </summary>
        public void ExportSetting(string filepath, ConfigurationControl setting)
        {
            (bool exportSucceed, string message) = new ConfigurationFileSaver().SaveDefaultConfigurationControl(setting, filepath, true);
            if (exportSucceed)
            {
                MessageUtil.ShowMessage(Parent, Resources.Common_Application_Title,
                    Resources.Message_Info_ExportApplicationData_Success,
                    MessageDialogViewModel.MessageType.Info);
            }
            else
            {
                MessageUtil.ShowMessage(Parent, Resources.Common_Application_Title,
                    message,
                    MessageDialogViewModel.MessageType.Error);
            }
        }

        public string SelectFile(
            string defaultPath,
            string filterName1, string filterString1,
            string filterName2, string filterString2,
            Window ownerWindow)
        {
            // The two filters are built from the name and pattern pairs in argument order, and the
            // owner is the ownerWindow argument, not Parent.
            return FolderHelper.SelectFile(string.Empty, defaultPath, string.Empty, ownerWindow,
                 200, new CommonFileDialogFilter(filterName1, filterString1),
                 new CommonFileDialogFilter(filterName2, filterString2)
                );
        }

        public string SelectFolder(string defaultPath)
        {
            // The folder picker is owned by Parent.
            return FolderHelper.ShowSelectFolderDialog(defaultPath, Parent);
        }

        /// <summary>
        /// Maps a callback result to message text, with the table chosen by action type:
        /// BackupApplicationData uses the backup table, and every other action type uses the import
        /// table. Succeeded gives an info message, not an empty string. Any result a table does not
        /// list, including InvalidDataFormat, returns an empty string. For example, ZipFileNotExist
        /// with BackupApplicationData returns empty, because only the import table lists it.
        /// </summary>
        public string GetErrorMessage((CallbackResult result, DeviceActionScenarioData.ActionType ActionType) result)
        {
            var errorMessage = string.Empty;
            switch (result.ActionType)
            {
                case DeviceActionScenarioData.ActionType.BackupApplicationData:
                    switch (result.result)
                    {
                        case CallbackResult.Succeeded:
                            errorMessage = Resources.Message_Info_BackupFileSucceed;
                            break;
                        case CallbackResult.InvalidSubDataPath:
                            errorMessage = Resources.Message_Error_ExportApplicationData_InvalidZipFilePath;
                            break;
                        case CallbackResult.ApplicationDataPathNotExist:
                            errorMessage = Resources.Message_Error_ExportApplicationData_ApplicationDataPathNotExist;
                            break;
                        case CallbackResult.FailedToSaveZip:
                            errorMessage = Resources.Message_Error_ExportApplicationData_FailedToSaveZipFile;
                            break;
                        case CallbackResult.PermissionError:
                            errorMessage = Resources.Message_Error_ExportApplicationData_PermissionError;
                            break;
                        case CallbackResult.InternalError:
                            errorMessage = Resources.Message_Error_Internal;
                            break;
                    }                    
                    break;
                default:
                    switch (result.result)
                    {
                        case CallbackResult.Succeeded:
                            errorMessage = Resources.Message_Info_ImportApplicationData_Success;
                            break;
                        case CallbackResult.ZipFileNotExist:
                            errorMessage = Resources.Message_Error_ImportApplicationData_ZipFileNotExist;
                            break;
                        case CallbackResult.InvalidApplicationDataPath:
                            errorMessage = Resources.Message_Error_ImportApplicationData_InvalidApplicationDataPath;
                            break;
                        case CallbackResult.FailedToRemoveOldDataFolder:
                            errorMessage = Resources.Message_Error_ImportApplicationData_FailedToRemoveOldBackupDataFolder;
                            break;
                        case CallbackResult.FailedToRenameOldDataFolder:
                            errorMessage =
                                Resources.Message_Error_ImportApplicationData_SameNameToBackupDataFolderFileExist;
                            break;
                        case CallbackResult.FailedToRenameDataFolder:
                            errorMessage = Resources.Message_Error_ImportApplicationData_FailedToBackupDataFolder;
                            break;
                        case CallbackResult.FailedToExtractZip:
                            errorMessage = Resources.Message_Error_ImportApplicationData_FailedToExtract;
                            break;
                        case CallbackResult.PermissionError:
                            errorMessage = Resources.Message_Error_ImportApplicationData_NoPermission;
                            break;
                        case CallbackResult.FailedToRemoveDataFolder:
                            errorMessage = Resources.Message_Error_ImportApplicationData_CannotDeleteBackup;
                            break;
                        case CallbackResult.FailedToCreateApplicationDataFolder:
                            errorMessage = Resources.Message_Error_ImportApplicationData_RecoveryFailed;
                            break;
                        case CallbackResult.InternalError:
                            errorMessage = Resources.Message_Error_Internal;
                            break;
                        case CallbackResult.InvalidDataFormat:
                            break;
                    }
                    break;
            }
            return errorMessage;
        }

        /// <summary>
        /// Reports a duplicate when checkedItem's ToString text equals that of any item in
        /// itemsList; only the text is compared. When editIndex is not -1 and the item at that
        /// index has the same text, the match counts as the item being edited, and the method
        /// returns false. Example with texts A and B and checked item B: editIndex 1 gives false,
        /// while editIndex 0 or -1 gives true. With texts B and B, editIndex 0 still gives false,
        /// because only the edited slot is checked.
        /// </summary>
        public bool CheckDuplicatedItem<T>(List<T> itemsList, T checkedItem, int editIndex = -1)
        {
            var duplicatedItem = itemsList.FirstOrDefault(n => n.ToString() == checkedItem.ToString());
            if (duplicatedItem == null)
            {
                return false;
            }

            if (editIndex != -1)
            {
                // When editIndex is not -1, it must be a valid index of itemsList, or the indexer
                // throws ArgumentOutOfRangeException.
                if (itemsList[editIndex].ToString() == checkedItem.ToString())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null when the parameterless constructor is used.
        /// </summary>
        private Window Parent { get; }
    }
}
