/*
 * Drives a page that sends one chosen file to the checked devices, choosing the transfer call by
 * the file's extension. Each change of FilePath marks which devices support that file type, sets
 * the visibility of the Solution ID field and the device password field, and may prompt for an
 * Edpk/Eldpk or Zip password, storing the result in locals captured by the constructor.
 * SendFileCommand checks size and read permission and opens a waiting dialog tied to CloseSubject.
 * The Install result from DbModule's CanReadSubject closes that dialog and runs the transfer with
 * those stored passwords. A successful send or CancelCommand then drives ResultObservable, which
 * navigates back. SetPageService must be called before FilePath can hold a path whose handling
 * opens a page-service dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Deploy;
using DeviceDataVm = Bralenix.ViewModels.ContentVMs.DeviceDataVm;
using FolderHelper = Bralenix.Models.FolderHelper;
using Properties = Bralenix.Properties;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Both the send command's enabled state and each device's support mark are worked out from the
    /// extension of FilePath against the FileType names.
    /// </summary>
    public class SendFilesTaskPageViewModel : CreateTaskCommonViewModel
    {
        public string Title => Properties.Resources.Common_Task_SendFile;

        /// <summary>
        /// Stays null until SetPageService runs; the FilePath handler, CheckEdpkPassword and
        /// GetMapplyProfilePassword call it without a null check.
        /// </summary>
        private Services.SendFilesPageService _pageService;
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Its enabled state is recomputed only when FilePath emits, so a change in the device list
        /// alone reaches it only through the FilePath.ForceNotify call in the settings-update
        /// handler.
        /// </summary>
        public ReactiveCommand SendFileCommand { get; }
        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();
        public ReactiveCommand SetSolutionIdCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<string> FilePath { get; } = new ReactiveProperty<string>();
        private System.IObservable<bool> SendFileCommandResultObservable { get; }
        /// <summary>
        /// Receives edpkCheck after each completed transfer; only true values pass into
        /// ResultObservable and close the page.
        /// </summary>
        private Subject<bool> SendFileCommandResultSubject { get; } = new Subject<bool>();
        public ReactiveProperty<string> SolutionId { get; }
        public ReactiveProperty<Visibility> SolutionIdVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        public ReactiveProperty<bool> SolutionIdIsEnabled { get; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Shared with every waiting dialog opened by SendFileCommand; one OnNext closes it.
        /// </summary>
        private Subject<bool> CloseSubject { get; } = new Subject<bool>();
        private System.IObservable<(CallbackResult apiResult, bool isUpdated)> UpdateSettingObservable { get; }
        /// <summary>
        /// Held so DisposeIObservable can end the settings-update subscription.
        /// </summary>
        private IDisposable UpdateSettingSubscribe { get; }

        public SendFilesTaskPageViewModel(
            MainWindowService mainWindowService,
            IPageNavigationService service,
            DeviceFilterList checkedDeviceList,
            ObservableCollection<DeviceDataVm> allDeviceList,
            ConfigurationControl configuration,
            bool isShowDetail = false)
            : base(service, checkedDeviceList, configuration)
        {
            // Seeded from the configuration at construction; later refreshed only by
            // SetSolutionIdCommand.
            SolutionId = new ReactiveProperty<string>(Config.SectionSolution.SolutionProviderId);
            // ToReactiveCommand uses each bool from the FilePath stream as the command's
            // CanExecute value.
            SendFileCommand = FilePath.Select(n => IsSendButtonEnable(TargetDeviceList, n)).ToReactiveCommand();
            // These three locals are written by the FilePath handler and read later by the CanRead
            // handler, so the prompts made when a file is chosen supply the passwords used at send
            // time. edpkCheck starts true so files that need no password are deployed.
            var edpkCheck = true;
            var edpkPassword = "";
            var zipPassword = "";
            // ObserveOn moves the handler to the UI thread so it can read bound properties and
            // open dialogs. Results for any action type other than Install are ignored.
            CanRead = Models.DbModule.Current.CanReadSubject.ObserveOn(Application.Current.Dispatcher).Subscribe(async canRead =>
            {
                if (canRead.actionType == DeviceActionScenarioData.ActionType.Install)
                {
                    // Sent before the permission check so the waiting dialog closes in both the
                    // allowed and the refused case.
                    CloseSubject.OnNext(true);
                    if (canRead.isEnabled)
                    {
                        // Dots are stripped so the text can be compared with the FileType names;
                        // for example ".EDPK" becomes "EDPK", which matches Edpk when case is
                        // ignored. A null extension ends the handler with no dialog and no result.
                        var extension = FolderHelper.GetFileExtension(FilePath.Value)?.Replace(".", "");
                        if (extension == null)
                            return;

                        // Cpjl and Fpjl are the only types whose call takes SolutionId.
                        if (extension.Equals(FileType.Cpjl.ToString(), StringComparison.OrdinalIgnoreCase)
                            || extension.Equals(FileType.Fpjl.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            var result = await PlatformAccess.Instance
                                .CryptPjlAsync(TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), DevicePassword.Value,
                                    FilePath.Value, SolutionId.Value).ConfigureAwait(true);
                            // A result of -1 shows the background-service error and returns before
                            // the result subject fires, so the page stays open.
                            if (result == -1)
                            {
                                new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                return;
                            }

                            Logger.Debug(LogCategory.Started, "Send File (CPJL): " + FilePath.Value);
                        }
                        else if (extension.Equals(FileType.Json.ToString(), StringComparison.OrdinalIgnoreCase)
                                 || extension.Equals(FileType.Dpk.ToString(), StringComparison.OrdinalIgnoreCase)
                                 || extension.Equals(FileType.Edpk.ToString(), StringComparison.OrdinalIgnoreCase)
                                 || extension.Equals(FileType.Ldpk.ToString(), StringComparison.OrdinalIgnoreCase)
                                 || extension.Equals(FileType.Eldpk.ToString(), StringComparison.OrdinalIgnoreCase)
                                 || extension.Equals(FileType.Ssf.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // When the password prompt was cancelled or failed, the deploy call is
                            // skipped, and false reaches the result subject, so the page does not
                            // navigate back.
                            if (edpkCheck)
                            {
                                var result = await PlatformAccess.Instance
                                    .DeployAsync(TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), DevicePassword.Value,
                                        FilePath.Value, edpkPassword).ConfigureAwait(true);
                                if (result == -1)
                                {
                                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                    return;
                                }

                                Logger.Debug(LogCategory.Started,
                                    "Send File (Json/Dpk/Edpk/Ssf): " + FilePath.Value);
                            }
                        }
                        else if (extension.Equals(FileType.Zip.ToString(), StringComparison.OrdinalIgnoreCase)
                                 || extension.Equals(FileType.Csv.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Zip and Csv go without the device password. Csv always uses an empty
                            // zipPassword, because GetMapplyProfilePassword returns an empty
                            // string for non-zip files.
                            var result = await PlatformAccess.Instance
                                .MapplyAsync(TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(), FilePath.Value, zipPassword)
                                .ConfigureAwait(true);
                            if (result == -1)
                            {
                                new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                return;
                            }

                            Logger.Debug(LogCategory.Started,
                                "Send File (Zip/Csv): " + FilePath.Value);
                        }
                        else
                        {
                            // Every extension not matched above ends up here, Pjlf and Pclf
                            // included.
                            var result = await PlatformAccess.Instance.SendFileAsync(TargetDeviceList.List.Select(x => x.MachineId.Value).ToList(),
                                DevicePassword.Value,
                                FilePath.Value).ConfigureAwait(true);
                            if (result == -1)
                            {
                                new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                                return;
                            }

                            Logger.Debug(LogCategory.Started, "Send File (Other): " + FilePath.Value);
                        }

                        // true here makes ResultObservable emit true and navigate back.
                        SendFileCommandResultSubject.OnNext(edpkCheck);
                    }
                    else
                    {
                        // The Install scenario came back without read access to the file.
                        new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_FolderPermission, Application.Current.MainWindow);
                    }
                }
            });

            // Runs these checks in order; failing any of them leaves the page as it is and opens
            // no waiting dialog.
            SendFileCommand.Subscribe(_ =>
            {
                if (FolderHelper.GetFileExtension(FilePath.Value)?.Replace(".", "") == null)
                    return;

                // The limit is 200 × 1024 × 1024 = 209,715,200 bytes, and a file of exactly that
                // size is refused. If the file does not exist, this check is skipped.
                if (File.Exists(FilePath.Value) && new FileInfo(FilePath.Value).Length >= 200L * 1024 * 1024)
                {
                    new MainWindowService().ShowErrorDialog(Properties.Resources.Message_Error_FileSizeOver, Application.Current.MainWindow);
                    return;
                }

                if (!FileUtils.CheckReadPermissionScenario(FilePath.Value, DeviceActionScenarioData.ActionType.Install))
                    return;

                // The waiting dialog stays up until CloseSubject emits from the Install CanRead
                // result.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    new MainWindowService().ShowWaitingDialog(CloseSubject, true);
                });
            });

            SendFileCommandResultObservable = SendFileCommandResultSubject;
            // Do sits before Publish/RefCount, so GoBack runs once per event however many
            // observers subscribe, and runs only while at least one is subscribed. Cancel emits
            // false; a send emits true.
            ResultObservable = Observable.Merge(
                SendFileCommandResultObservable.Where(r => r).Select(_ => true),
                CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack())
                .Publish()
                .RefCount();
            SelectFileCommand.Subscribe(() =>
            {
                // Writing FilePath re-runs the FilePath handler and the send command's enabled
                // check for the new path.
                FilePath.Value = SelectFileDialog(FilePath.Value, solutionEnable: Config.SectionSolution.IsEnable);
            });
            // The support column starts hidden and every device's support mark starts empty, until
            // a file is chosen.
            SupportVisibility.Value = Visibility.Collapsed;
            TargetDeviceList.List.ToList().ForEach(n => n.Support.Value = string.Empty);
            // Each time the password field becomes disabled, any typed password is cleared, so the
            // transfer calls then receive an empty DevicePassword.
            DevicePasswordIsEnableSubscribe = DevicePasswordIsEnable.Where(x => !x).Subscribe(x => DevicePassword.Value = string.Empty);
            // Also re-run by FilePath.ForceNotify after a settings update, so support marks follow
            // a refreshed device list.
            FilePath.Subscribe(x =>
            {
                var extension = FolderHelper.GetFileExtension(FilePath.Value)?.Replace(".", "");

                var fpjlFile = FileType.Fpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var cpjlFile = FileType.Cpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var ssfFile = FileType.Ssf.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var jsonFile = FileType.Json.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var dpkFile = FileType.Dpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var edpkFile = FileType.Edpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var ldpkFile = FileType.Ldpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var eldpkFile = FileType.Eldpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var zipFile = FileType.Zip.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var csvFile = FileType.Csv.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var pjlfFile = FileType.Pjlf.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
                var pclfFile = FileType.Pclf.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);

                // Cpjl/Fpjl need the solution setting. Without it, and outside the detail view,
                // the path is cleared and the handler returns before any device is marked.
                if ((cpjlFile || fpjlFile) && Config.SectionSolution.IsEnable)
                {
                    SolutionIdVisibility.Value = Visibility.Visible;
                }
                else
                {
                    SolutionIdVisibility.Value = Visibility.Collapsed;
                    if ((cpjlFile || fpjlFile) && !isShowDetail)
                    {
                        _pageService.ShowMessage(Bralenix.Properties.Resources.Message_Error_FileNotSupport);
                        // Clearing the path emits again, so the rest of the handler is applied to
                        // the empty path.
                        FilePath.Value = string.Empty;
                        return;
                    }
                }

                foreach (var f in TargetDeviceList.List)
                {
                    // True when any target device has CryptPjlSupport; with an empty list the loop
                    // never runs and the previous value stays.
                    SolutionIdIsEnabled.Value = TargetDeviceList.List.Any(n => n.CryptPjlSupport.Value);
                    // The first matching file type decides each device. A device that supports its
                    // type, or any extension outside this chain, goes to SupportCollapsed.
                    if (cpjlFile && !f.IsCpjlSupportDevice())
                        SupportVisible(f, false);
                    else if (fpjlFile && !f.IsFpjlSupportDevice())
                        SupportVisible(f, false);
                    else if (ssfFile && !f.IsSsfSupportDevice())
                        SupportVisible(f, false);
                    else if (jsonFile && !f.IsJsonSupportDevice())
                        SupportVisible(f, false);
                    else if ((dpkFile || edpkFile) && !f.IsDpkEdpkSupportDevice())
                        SupportVisible(f, false);
                    else if ((zipFile || csvFile) && !f.IsMapplySupportDevice())
                        SupportVisible(f, false);
                    else if (pjlfFile && !f.IsPjlfSupportDevice())
                        SupportVisible(f, false);
                    else if (pclfFile && !f.IsPclfSupportDevice())
                        SupportVisible(f, false);
                    else if ((ldpkFile || eldpkFile) && !f.IsLdpkEldpkSupportDevice())
                        SupportVisible(f, false);
                    else
                        SupportCollapsed(f);
                }
                // The support column is shown only when at least one device is marked
                // NotSupported.
                SupportVisibility.Value = TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported) ? Visibility.Visible : Visibility.Collapsed;
                // Judged after the loop above, so package types use this file's support marks.
                DevicePasswordIsEnable.Value = IsDevicePasswordEnable();
                // Prompts are asked only when some device can take the file and the page is not
                // the detail view. For other file types CheckEdpkPassword resets edpkCheck to true
                // with an empty password, so the result of a previous file does not carry over.
                if (TargetDeviceList.List.ToList().Any(n => n.Support.Value != NotSupported) && !isShowDetail)
                {
                    var result = CheckEdpkPassword(edpkFile || eldpkFile);
                    edpkCheck = result.isPassword;
                    edpkPassword = result.password;
                    // Csv also goes through validation, with the empty password
                    // GetMapplyProfilePassword gives non-zip files. A cancelled Zip prompt has
                    // already cleared the path, so validation is skipped.
                    if (zipFile || csvFile)
                    {
                        var pwResult = GetMapplyProfilePassword(zipFile);
                        if (pwResult.isValid)
                        {
                            zipPassword = pwResult.password;
                            ValidateZipCsvDeploymentProfile(zipPassword);
                        }
                    }
                }
            });
            SetSolutionIdCommand.Subscribe(async _ =>
            {
                // A deep copy is passed in, so Config is untouched when the settings dialog is
                // cancelled.
                var (result, newConfig, dmsList, mcList) = mainWindowService.ShowApplicationSettings(DeepCopyHelper.DeepCopy(Config),
                    MainWindowViewModel.GlobalDmsProfileList,
                    MainWindowViewModel.GlobalMcProfileList,
                    ApplicationSettingType.Solution, allDeviceList);
                if (result)
                {
                    var closeSubj = new Subject<bool>();
                    var isDone = false;
                    // The waiting dialog is opened through the dispatcher from a worker task so
                    // this handler can go on to the await below. closeSubj closes the dialog once
                    // the settings are applied; it is not opened after that.
                    _ = Task.Run(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() => { if (!isDone) mainWindowService.ShowWaitingDialog(closeSubj, true); });
                    });
                    // Config is replaced before SettingChangedAction runs.
                    // UpdateSolutionIdVisibility runs last so it sees the new solution flag and
                    // can clear a Cpjl/Fpjl path that is no longer allowed.
                    Config = newConfig;
                    SolutionId.Value = Config.SectionSolution.SolutionProviderId;
                    await SettingChangedAction(Config).ConfigureAwait(true);
                    DmsSettingChangedAction(dmsList);
                    McSettingChangedAction(mcList);
                    UpdateSolutionIdVisibility();
                    isDone = true;
                    closeSubj.OnNext(true);
                }
            });
            UpdateSettingObservable = Models.DbModule.Current.UpdateApplicationSettingObservable;
            // Settings changes reported from elsewhere are handled on the UI thread; a result
            // other than Success is ignored.
            UpdateSettingSubscribe = UpdateSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(
                async x =>
                {
                    if (x.apiResult == CallbackResult.Success)
                    {
                        // On a failed load the current Config is kept, but the Solution ID
                        // visibility is still re-evaluated.
                        var (settings, result, _) = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, "", Config);
                        if (result)
                        {
                            Config = settings;
                        }

                        UpdateSolutionIdVisibility();

                        // isUpdated asks for a device refresh. A null list from the platform is
                        // treated as a database access error and ends the application.
                        if (x.isUpdated)
                        {
                            var deviceList = await PlatformAccess.Instance.GetDeviceAsync().ConfigureAwait(true);
                            if (deviceList == null)
                            {
                                await DbAccessErrorDialogService.ShowErrorAndExit().ConfigureAwait(true);
                                return;
                            }

                            // Keeps only devices already in the target list, matched by MachineId,
                            // and builds new view models from deep copies. The log and
                            // notification profile lists are refilled from the fetched records.
                            // Devices that are no longer executable under the Azure master mode
                            // setting drop out.
                            TargetDeviceList.ChangeList(deviceList.Where(n => TargetDeviceList.List.Any(dev => dev.MachineId.Value == n.MachineId))
                                .Select(n =>
                                {
                                    var deviceDataVm = new DeviceDataVm(DeepCopyHelper.DeepCopy(n));
                                    deviceDataVm.DeviceLogProfiles.Clear();
                                    deviceDataVm.NotificationProfiles.Clear();
                                    n.DeviceLogProfiles.ToList().ForEach(deviceDataVm.DeviceLogProfiles.Add);
                                    n.NotificationProfiles.ToList().ForEach(deviceDataVm.NotificationProfiles.Add);
                                    return deviceDataVm;
                                })
                                .Where(d => DeviceDataHelper.IsExecutableDevice(d.DeviceDataCopy, configuration.SectionAzureConnect.IsAzureMasterMode()))
                                .ToList());
                            // The path value is unchanged, so ForceNotify is what re-runs the
                            // support marks, the password prompts and the send command's enabled
                            // check against the new device list.
                            FilePath.ForceNotify();
                        }
                    }
                });
        }

        /// <summary>
        /// Ends this class's two subscriptions, then the base class's resources.
        /// </summary>
        public void DisposeIObservable()
        {
            DevicePasswordIsEnableSubscribe?.Dispose();
            UpdateSettingSubscribe?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The rules are checked in this order. Json/Dpk/Edpk/Ldpk/Eldpk files with at least one
        /// supported device enable the password. Csv/Zip disable it. Anything else, including those
        /// package types when no device supports them, is enabled when any device is not Wifi, has
        /// the given DeviceMaker and is not UnConfigured.
        /// </summary>
        private bool IsDevicePasswordEnable()
        {
            var extension = FolderHelper.GetFileExtension(FilePath.Value)?.Replace(".", "");
            if ((FileType.Json.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase)
                 || FileType.Dpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase)
                 || FileType.Edpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase)
                 || FileType.Ldpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase)
                 || FileType.Eldpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase))
                && TargetDeviceList.List.ToList().Any(n => n.Support.Value != NotSupported))
            {
                return true;
            }

            if (FileType.Csv.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase)
                || FileType.Zip.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return TargetDeviceList.List.Any(n => n.CommunicationType.Value != CommunicationType.Wifi
                    && n.DeviceMaker.Value == DeviceMaker.SHARP
                    && n.Status.Value != ContentVMs.DeviceStatus.UnConfigured);
        }

        /// <summary>
        /// Unlike the FilePath handler, this clears a Cpjl/Fpjl path without a message and also in
        /// the detail view.
        /// </summary>
        public void UpdateSolutionIdVisibility()
        {
            var extension = FolderHelper.GetFileExtension(FilePath.Value)?.Replace(".", "");
            var cpjlFile = FileType.Cpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var fpjlFile = FileType.Fpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            if ((cpjlFile || fpjlFile) && Config.SectionSolution.IsEnable)
            {
                SolutionIdVisibility.Value = Visibility.Visible;
            }
            else
            {
                SolutionIdVisibility.Value = Visibility.Collapsed;
                if (cpjlFile || fpjlFile)
                {
                    FilePath.Value = String.Empty;
                }
            }
        }

        /// <summary>
        /// Returns false only for an empty path or when no checked device supports the file's type.
        /// For example, "a.cpjl" with the solution setting off skips its branch and returns true,
        /// as do Zip, Csv, Pjlf, Pclf and unknown extensions.
        /// </summary>
        public bool IsSendButtonEnable(DeviceFilterList checkedDeviceList, string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
                return false;

            var extension = FolderHelper.GetFileExtension(filepath)?.Replace(".", "");
            var cpjlFile = FileType.Cpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var fpjlFile = FileType.Fpjl.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var ssfFile = FileType.Ssf.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var jsonFile = FileType.Json.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var dpkFile = FileType.Dpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var edpkFile = FileType.Edpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var ldpkFile = FileType.Ldpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);
            var eldpkFile = FileType.Eldpk.ToString().Equals(extension, StringComparison.OrdinalIgnoreCase);

            if (jsonFile)
            {
                return checkedDeviceList.List.Any(n => n.IsJsonSupportDevice());
            }

            if (dpkFile || edpkFile)
            {
                return checkedDeviceList.List.Any(n => n.IsDpkEdpkSupportDevice());
            }

            if (ssfFile)
            {
                return checkedDeviceList.List.Any(n => n.IsSsfSupportDevice());
            }

            if (fpjlFile)
            {
                return checkedDeviceList.List.Any(n => n.IsFpjlSupportDevice());
            }

            if (cpjlFile && Config.SectionSolution.IsEnable)
            {
                return checkedDeviceList.List.Any(n => n.IsCpjlSupportDevice());
            }

            if (ldpkFile || eldpkFile)
            {
                return checkedDeviceList.List.Any(n => n.IsLdpkEldpkSupportDevice());
            }

            return true;
        }

        /// <summary>
        /// Files that need no password give (true, empty). A cancelled prompt clears FilePath and
        /// gives false with whatever the dialog returned. A wrong password shows an error, clears
        /// FilePath and gives false with the entered text.
        /// </summary>
        public (bool isPassword, string password) CheckEdpkPassword(bool isEdpkFile)
        {
            if (!isEdpkFile) return (true, string.Empty);
            var configResult = _pageService.ShowEnterPasswordDialog(PasswordDialogType.EdpkFilePassword);
            if (!configResult.passwordResult)
            {
                FilePath.Value = String.Empty;
                return (false, configResult.password);
            }

            var result = FilePackager.CheckEdpkPassword(FilePath.Value, configResult.password);

            if (!result)
            {
                MessageUtil.ShowMessage(Application.Current.MainWindow, Properties.Resources.Common_Application_Title,
                    Properties.Resources.Message_Error_IncorrectPassword, MessageDialogViewModel.MessageType.Error);
                FilePath.Value = String.Empty;
            }

            return (result, configResult.password);
        }
        
        /// <summary>
        /// Csv and other non-zip files give (true, empty) without a prompt. A cancelled Zip prompt
        /// clears FilePath and gives false.
        /// </summary>
        private (bool isValid, string password) GetMapplyProfilePassword(bool isZipFile)
        {
            if (!isZipFile) return (true, string.Empty);
            var pwResult = _pageService.ShowEnterPasswordDialog(PasswordDialogType.ZipFilePassword);
            if (!pwResult.passwordResult)
            {
                FilePath.Value = String.Empty;
                return (false, pwResult.password);
            }

            return (true, pwResult.password);
        }

        /// <summary>
        /// Declared async void, so the FilePath handler continues without waiting for it. A false
        /// from the first check clears the path with no message. Otherwise the first value from
        /// ValidateDeploymentProfileResultSubject decides.
        /// </summary>
        private async void ValidateZipCsvDeploymentProfile(string password)
        {
            if (!PlatformAccess.Instance.ValidateDeploymentProfile(FilePath.Value, password))
            {
                FilePath.Value = "";
                return;
            }

            var validateResult =
                await Models.DbModule.Current.ValidateDeploymentProfileResultSubject.FirstAsync();
            // Any result other than Success clears the path, including ones that have no message
            // below.
            if (validateResult != ValidateDeploymentProfileResult.Success)
            {
                FilePath.Value = "";
            }

            // SsfInvalidFilePath and CsvInvalidFilePath share one message; unlisted results clear
            // the path without showing a dialog.
            var errorMessage = validateResult switch
            {
                ValidateDeploymentProfileResult.NotExistFile => Properties.Resources
                    .Common_DeviceResult_Error_FileNotFound,
                ValidateDeploymentProfileResult.NotAuthority => Properties.Resources
                    .Message_Error_FolderPermission,
                ValidateDeploymentProfileResult.InvalidFormatForMapply => Properties.Resources
                    .Message_Error_DeploymentProfile_InvalidFormat,
                ValidateDeploymentProfileResult.WrongPasswordForMapply => Properties.Resources
                    .Message_Error_IncorrectPassword,
                ValidateDeploymentProfileResult.InvalidPasswordForMapply => Properties.Resources
                    .Message_Error_DeploymentProfile_InvalidPassword,
                ValidateDeploymentProfileResult.SsfInvalidFilePath => Properties.Resources
                    .Message_Error_DeploymentProfile_InvalidFilePath,
                ValidateDeploymentProfileResult.CsvInvalidFilePath => Properties.Resources
                    .Message_Error_DeploymentProfile_InvalidFilePath,
                ValidateDeploymentProfileResult.Success => string.Empty,
                _ => string.Empty
            };
            if (!string.IsNullOrEmpty(errorMessage))
            {
                new MainWindowService().ShowErrorDialog(errorMessage, Application.Current.MainWindow);
            }
        }

        //file type
        public enum FileType
        {
            /// <summary>
            /// Member names are also the extension text: the code compares each name's ToString()
            /// with the extension, ignoring case, so renaming a member changes which files match.
            /// </summary>
            Cpjl,
            Json,
            Dpk,
            Edpk,
            Ssf,
            Fpjl,
            Zip,
            Csv,
            Pjlf,
            Pclf,
            Ldpk,
            Eldpk
        }

        /// <summary>
        /// Must be set before FilePath can hold a Cpjl/Fpjl path with the solution setting off, or
        /// an Edpk, Eldpk or Zip path, since those paths open page-service dialogs.
        /// </summary>
        public void SetPageService(SendFilesPageService pageService)
        {
            _pageService = pageService;
        }

        /// <summary>
        /// Opens the file picker with the current path; the result replaces FilePath whatever the
        /// dialog returns.
        /// </summary>
        private string SelectFileDialog(string filePath, FolderHelper.SelectFileType selectFileType = FolderHelper.SelectFileType.SendFile, bool solutionEnable = false)
        {
            return FolderHelper.ShowSelectFileDialog(filePath, selectFileType, solutionEnable);
        }
    }
}
