/*
 * Backs the custom UI file step: it loads a file path and write-lock password from a saved
 * scenario, lets the user pick a file through a dialog, validates both values and packs them into
 * scenario data. CheckSetting runs a fixed chain of checks and stops at the first failure. Its
 * last stage shows a waiting dialog on the UI thread and then reads Af.IsCanRead.
 */
using System;
using System.IO;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;

namespace Bralenix.ViewModels.AutomationFlow
{
    public class SendCustomUiFilesViewModel : ViewModel, IAutomationFlowBase
    {
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<string> FilePath { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> LockPassword { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();

        public SendCustomUiFilesViewModel(DeviceActionScenarioData scenario, System.Windows.Window window, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config)
        {
            LoadData(scenario, config);
            // The service is created once with the owner window and captured by the command, so
            // each click reuses it; the current path is passed to the dialog call, and its return
            // value replaces the path.
            var service = new AutomationFlowService(window);
            SelectFileCommand.Subscribe(_ =>
            {
                FilePath.Value = service.ShowSelectFile(FilePath.Value, FolderHelper.SelectFileType.CustomUi, false);
            });
        }

        public void LoadData(DeviceActionScenarioData scenario, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl config)
        {
            if (scenario != null)
            {
                var parameter = JsonUtil.Deserialize<ActionParameter>(scenario.ActionParameter);
                // IsSet follows the scenario's Active flag even when the parameter cannot be read.
                IsSet.Value = scenario.Active;
                if (parameter != null && parameter.AutoConfigurationTask != null)
                {
                    
                    FilePath.Value = parameter.AutoConfigurationTask.DeployCustomUi.CustomUiFile;
                    LockPassword.Value = parameter.AutoConfigurationTask.DeployCustomUi.WriteLockPassword;
                }
            }
        }

        public (bool, string) CheckSetting()
        {
            // An unset step passes at once, so none of the file or password checks run.
            if(!IsSet.Value)
            {
                return (true, string.Empty);
            }
            if (string.IsNullOrEmpty(FilePath.Value) || !File.Exists(FilePath.Value))
            {
                return (false, Resources.Common_ACType_SendCustomUiFile_Mess + System.Environment.NewLine + Resources.Message_Error_InvalidFilePath);
            }

            if (string.IsNullOrEmpty(LockPassword.Value))
            {
                return (false, Resources.Common_ACType_SendCustomUiFile_Mess + System.Environment.NewLine + Resources.Common_Text_Hint_SendCustomUiFile1);
            }

            // After the empty case has been reported separately, the lock password must still have
            // at least eight characters.
            if (LockPassword.Value.Length < 8)
            {
                return (false, Resources.Common_ACType_SendCustomUiFile_Mess + System.Environment.NewLine + Resources.Message_Error_PasswordTooShort);
            }

            // The limit is 10*1024*1024 = 10,485,760 bytes, and a file of exactly that size is
            // already rejected.
            if (File.Exists(FilePath.Value) && new FileInfo(FilePath.Value).Length >= 10*1024*1024)
            {
                return (false, Resources.Common_ACType_SendCustomUiFile_Mess + System.Environment.NewLine + Resources.Message_Error_FileSizeOver);
            }

            // Unlike the other failures, this one returns an empty message.
            if(!FileUtils.CheckReadPermissionScenario(FilePath.Value, DeviceActionScenarioData.ActionType.ApplyServerCustomUiFile))
            {
                return (false, string.Empty);
            }

            // Invoke blocks until the dialog call returns on the UI thread, so Af.IsCanRead is
            // read only afterwards.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var service = new MainWindowService();
                service.ShowWaitingDialog(Af.CloseSubject, true);
            });

            if (!Af.IsCanRead)
            {
                return (false, Resources.Common_ACType_SendCustomUiFile_Mess + System.Environment.NewLine + Resources.Message_Error_FolderPermission);
            }

            return (true, string.Empty);
        }

        public T GetSetting<T>()
        {
            // The values are written as they stand, whether or not the step is set.
            return (T)(object)AutoConfigurationSettingsUtil.CreateSendCustomUiFilesScenarioData(IsSet.Value, FilePath.Value, LockPassword.Value);
        }
    }
}
