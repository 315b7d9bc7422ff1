/*
 * Backs up settings from the target devices into a folder. The page offers either all settings or
 * a user-picked subset of retrieve items. The constructor builds one row per retrieve item, marks
 * device support and works out which options are enabled from each device's properties. The backup
 * command checks the input and then opens a waiting dialog bound to CloseSubject. The retrieve
 * itself runs in the DbModule CanWriteSubject handler, which closes that dialog, calls
 * PlatformAccess.RetrieveAsync and, on success, feeds the result subject. ResultObservable merges
 * that success with CancelCommand and navigates back on either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Device;
using static Umbrella.Common.Data.Deploy.DeployData;
using Umbrella.Common.Log;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// タスク作成機能　CreateTaskの説明
    /// </summary>
    public class BackupDeviceSettingsPageViewModel : CreateTaskCommonViewModel
    {
        /// <inheritdoc/>
        public string Title => Bralenix.Properties.Resources.Common_Task_Backup;

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
     
        public ReactiveProperty<string> SavePath { get; } = new ReactiveProperty<string>();
        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();
        public ReactiveCommand BackupDeviceSettingsCommand { get; }
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Paired with BackupMethodIsUserSelected as two radio flags, kept mutually exclusive by
        /// the subscriptions set up in the constructor.
        /// </summary>
        public ReactiveProperty<bool> BackupMethodIsAllSetting { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> BackupMethodIsUserSelected { get; } = new ReactiveProperty<bool>(false);
        public ReactiveCollection<RetrieveItemViewModel> Items { get; } = new ReactiveCollection<RetrieveItemViewModel>();
        /// <summary>
        /// Emits true only after a retrieve call that did not return -1; ResultObservable is built
        /// on it.
        /// </summary>
        private System.Reactive.Subjects.Subject<bool> BackupDeviceSettingsCommandResultSubject { get; } = new System.Reactive.Subjects.Subject<bool>();
        /// <summary>
        /// Handed to the waiting dialog and signalled at the start of every CanWrite notification,
        /// so the dialog closes before the outcome is handled.
        /// </summary>
        private System.Reactive.Subjects.Subject<bool> CloseSubject { get; } = new System.Reactive.Subjects.Subject<bool>();
        public ReactiveProperty<bool> ExcludeDeviceSpecificSettings { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> BackupSettingIsEnable { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> ExcludeDeviceSpecificSettingsIsEnable { get; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Both radio subscriptions are held here so DisposeIObservable can release them.
        /// </summary>
        private System.IDisposable BackupMethodIsAllSettingSubscribe { get; }
        private System.IDisposable BackupMethodIsUserSelectedSubscribe { get; }
        private IObservable<bool> BackupDeviceSettingsCommandResultObservable { get; }
        
        /// <summary>
         /// コンストラクタ
         /// </summary>
        public BackupDeviceSettingsPageViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl configuration)
            : base(service, checkedDeviceList, configuration)
        {
            this.SavePath.Value = string.Empty;

            // Collects every value of the RetrieveItem enum, in the order Enum.GetValues returns
            // them.
            List<Umbrella.Common.Data.Deploy.DeployData.RetrieveItem> values = Enum.GetValues(typeof(Umbrella.Common.Data.Deploy.DeployData.RetrieveItem)).OfType<Umbrella.Common.Data.Deploy.DeployData.RetrieveItem>().ToList();

            // Every row starts checked, so switching to user-selected mode without edits still
            // selects all items.
            values.ForEach(n => this.Items.Add(new RetrieveItemViewModel(n, true)));

            // Devices that support backup get collapsed support markers; the others get visible
            // ones.
            foreach (var item in this.TargetDeviceList.List)
            {
                if (item.IsBackupDeviceSettingsSupported())
                {
                    SupportCollapsed(item);
                }
                else
                {
                    SupportVisible(item, false);
                }
            }

            // Observed on the WPF dispatcher because the handler opens dialogs and touches bound
            // properties.
            this.CanWrite = Bralenix.Models.DbModule.Current.CanWriteSubject.ObserveOn(System.Windows.Application.Current.Dispatcher).Subscribe(
              async (canWrite) =>
              {

                  // Closes the waiting dialog first, so it also closes on the permission-error and
                  // service-error paths.
                  this.CloseSubject.OnNext(true);

                  if (canWrite)
                  {
                      // Only checked rows are sent, although the all-settings flag is passed
                      // alongside them.
                      List<RetrieveItem> items = this.Items.Where(n => n.IsSelected.Value).Select(n => n.Item.Value).ToList();

                      // ConfigureAwait(true) resumes on the dispatcher context, which the error
                      // dialog below relies on.
                      int result = await PlatformAccess.Instance.RetrieveAsync(
                          TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(),
                          DevicePassword.Value,
                          SavePath.Value,
                          BackupMethodIsAllSetting.Value,
                          items,
                          ExcludeDeviceSpecificSettings.Value
                      ).ConfigureAwait(true);

                      // Only -1 counts as a background service failure. The result subject is not
                      // fed in that case, so the page stays open; any other value counts as
                      // success.
                      if (result == -1)
                      {
                          var service = new Bralenix.Services.MainWindowService();

                          service.ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_BackgroundService, System.Windows.Application.Current.MainWindow);

                          return;
                      }

                      Logger.Debug(Umbrella.Common.Data.Log.LogCategory.Other, "Backup Device Settings:");
                      this.BackupDeviceSettingsCommandResultSubject.OnNext(true);
                  }
                  else
                  {
                      // A false canWrite shows the folder-permission error and does not call the
                      // retrieve.
                      var service = new Bralenix.Services.MainWindowService();

                      service.ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_FolderPermission, System.Windows.Application.Current.MainWindow);
                  }

              });

            // Only a change to true clears the other flag. Picking user-selected sets this flag to
            // false, but Where(x => x) drops that false, so the two subscriptions never feed each
            // other in a loop.
            this.BackupMethodIsAllSettingSubscribe = this.BackupMethodIsAllSetting.Where(x => x).Subscribe(x => this.BackupMethodIsUserSelected.Value = false);
            this.BackupMethodIsUserSelectedSubscribe = this.BackupMethodIsUserSelected.Where(x => x).Subscribe(x => this.BackupMethodIsAllSetting.Value = false);

            // Shows the support notice if at least one device is marked NotSupported.
            this.SupportVisibility.Value = this.TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Backup is disabled if any device is Linux, or uses ODM deployment with a version
            // other than 2 or 3. For example, an ODM device at version 1 disables it.
            this.BackupSettingIsEnable.Value = !this.TargetDeviceList.List.ToList().Any(n => (n.IsSupportOdmTypeDeployment.Value && n.OdmMassDeploymentVersion.Value != 2 && n.OdmMassDeploymentVersion.Value != 3) || n.ModelType.Value == ModelType.Linux);

            // Only ODM version 3 allows this choice; any other ODM device disables it.
            this.ExcludeDeviceSpecificSettingsIsEnable.Value = !this.TargetDeviceList.List.ToList().Any(n => n.IsSupportOdmTypeDeployment.Value && n.OdmMassDeploymentVersion.Value != 3);

            // A disabled option is forced on. For example, an ODM version 2 device leaves backup
            // enabled but always excludes device-specific settings.
            this.ExcludeDeviceSpecificSettings.Value = !this.ExcludeDeviceSpecificSettingsIsEnable.Value;

            this.BackupDeviceSettingsCommandResultObservable = this.BackupDeviceSettingsCommandResultSubject;
            // Success maps to true and cancel to false; either one calls GoBack on the
            // constructor's navigation service. Publish().RefCount() shares one upstream, so
            // GoBack runs once per event however many observers subscribe.
            this.ResultObservable = BackupDeviceSettingsCommandResultObservable.Where(r => r).Select(_ => true).Merge(CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack()).Publish().RefCount();

            // Executable only while SavePath is non-empty; true is just the value before
            // SavePath's first emission.
            this.BackupDeviceSettingsCommand = this.SavePath.Select(n => !string.IsNullOrEmpty(n)).ToReactiveCommand(true);
            this.BackupDeviceSettingsCommand.Subscribe(_ =>
               {
                   // User-selected mode with no row checked shows a check-setting error and stops.
                   if (this.BackupMethodIsUserSelected.Value && this.Items.All(item => !item.IsSelected.Value))
                   {
                       Bralenix.Services.MainWindowService service = new Bralenix.Services.MainWindowService();

                       service.ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_CheckSetting + Environment.NewLine + Environment.NewLine + Bralenix.Properties.Resources.BackupDeviceSettingsUserControl_RadioButton_Selected, System.Windows.Application.Current.MainWindow);

                       return;
                   }

                   // On a failed password check the command stops here, before any dialog opens.
                   if (!this.CheckPassword())
                   {
                       return;
                   }

                   // The folder is checked for the Retrieve scenario; on failure the command
                   // stops.
                   if (!FileUtils.CheckWritePermissionScenario(SavePath.Value, Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.Retrieve))
                   {
                       return;
                   }

                   // Opening the waiting dialog is the command's last step; the retrieve follows
                   // only when CanWriteSubject emits.
                   System.Windows.Application.Current.Dispatcher.Invoke(() =>
                       {
                           Bralenix.Services.MainWindowService service = new Bralenix.Services.MainWindowService();

                           service.ShowWaitingDialog(CloseSubject, true);
                       });


               });

            this.SelectFileCommand.Subscribe(this.SelectFileDialog);

            // The password field is enabled only when at least one device is of that maker and its
            // status is not UnConfigured.
            this.DevicePasswordIsEnable.Value = this.TargetDeviceList.List.Any(n => n.DeviceMaker.Value == DeviceMaker.Panasonic && n.Status.Value != DeviceStatus.UnConfigured);
        }

        /// <summary>
        /// BackupMethodIsAllSettingの監視Subscribeを破棄
        /// BackupMethodIsUserSelectedの監視Subscribeを破棄
        /// </summary>
        public void DisposeIObservable()
        {
            // Releases the radio subscriptions before the base Dispose.
            this.BackupMethodIsUserSelectedSubscribe?.Dispose();
            this.BackupMethodIsAllSettingSubscribe?.Dispose();

            this.Dispose();
        }

        /// <summary>
        /// フォルダ選択ダイアログを開き、選択したフォルダのパスに設定するメソッド
        /// </summary>
        private void SelectFileDialog()
        {
            // The current SavePath is passed in, and whatever the helper returns is written back.
            string selectedPath = FolderHelper.ShowSelectFolderDialog(SavePath.Value);

            this.SavePath.Value = selectedPath;
            
        }
    }
    
    /// <summary>
    /// One checkable row in the retrieve-item list; the CanWrite handler reads IsSelected to build
    /// the list it sends.
    /// </summary>
    public class RetrieveItemViewModel : ViewModel
    {
        public ReactiveProperty<RetrieveItem> Item { get; }
        public ReactiveProperty<bool> IsSelected { get; }

        public RetrieveItemViewModel(RetrieveItem item, bool isSelected = false)
        {
            this.Item = new ReactiveProperty<RetrieveItem>(item);
            this.IsSelected = new ReactiveProperty<bool>(isSelected);
        }
    }
}
