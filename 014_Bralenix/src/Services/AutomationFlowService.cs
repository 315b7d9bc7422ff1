/*
 * Gives the automation flow screens file, folder and license pickers plus profile selection and
 * password dialogs, all owned by the window passed to the constructor. The pickers forward to
 * FolderHelper with that stored owner. The dialog methods build a view and its view model, set the
 * DataContext, show it through the inherited ShowDialog, and read the result from the view model
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Bralenix.Models;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.Services;

namespace Bralenix.Services
{
    public class AutomationFlowService : DialogServiceCommon
    {
        private readonly Window _ownerWindow;

        /// <summary>
        /// The base class receives null; the owner is kept in _ownerWindow and passed explicitly to
        /// each FolderHelper call.
        /// </summary>
        public AutomationFlowService(Window ownerWindow) : base(null)
        {
            _ownerWindow = ownerWindow;
        }

        public string SelectLicenseFile(string defaultPath)
        {
            return FolderHelper.SelectLicenseFile(defaultPath, 10, _ownerWindow);
        }

        public string SelectFolder(string defaultPath)
        {
            return FolderHelper.ShowSelectFolderDialog(defaultPath, _ownerWindow);
        }

        public (bool, List<ProfileItemViewModel>, ConfigurationControl) ShowSelectProfileDialog(ApplicationSettingType applicationSettingType, ConfigurationControl config, List<string> existsProfile,
            ObservableCollection<DeviceDataVm> allDeviceList, MainWindowService service, Func<ConfigurationControl, System.Threading.Tasks.Task> settingChangeAction, Action<List<DeviceMasterSettingsProfile>> dmsSettingChangeAction, Func<bool> needBackToTaskPage)
        {
            var dialog = new SelectedProfileDialog();
            // The service and all callbacks go straight to the view model together with
            // dialog.Close; the result triple is read only after the subscriptions are released.
            var vm = new SelectProfileDialogViewModel(service, applicationSettingType, config, existsProfile, allDeviceList, 
                settingChangeAction, dmsSettingChangeAction, dialog.Close, needBackToTaskPage);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            vm.DisposeIObservable();
            return vm.GetResult();
        }

        /// <summary>
        /// The file type defaults to SendFile and solurionEnable to false; both go unchanged to
        /// FolderHelper.
        /// </summary>
        public string ShowSelectFile(string filePath, FolderHelper.SelectFileType selectFileType = FolderHelper.SelectFileType.SendFile, bool solurionEnable = false)
        {
            return FolderHelper.ShowSelectFileDialog(filePath, selectFileType, solurionEnable, _ownerWindow);
        }

        public string SelectFirmwareFile(string filepath)
        {
            return FolderHelper.SelectUpdateFile(filepath, 200, _ownerWindow);
        }

        public (bool, string) ShowEnterPasswordDialog()
        {
            var dialog = new EnterPasswordDialog();
            // Always asks with EdpkFilePassword, whereas the settings service variant takes the
            // type as a parameter.
            var vm = new EnterPasswordDialogViewModel(dialog.Close, PasswordDialogType.EdpkFilePassword);
            dialog.DataContext = vm;
            ShowDialog(dialog);
            return vm.GetPassword();
        }
    }
}
