/*
 * Opens the application's modal dialogs and message boxes on behalf of the main window. Almost
 * every Show or Open method follows one pattern: create the view, build its view model with
 * callbacks that close the view or show a message owned by it, make the view model the
 * DataContext, and show the view modally. Once the dialog returns, the method releases the view
 * model's subscriptions where it has them and returns the result the view model collected.
 * TargetWindow is set by the one-argument constructor or by assignment; it owns the message boxes
 * raised here and is the window that Close and EnableCloseButton act on.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Reactive.Subjects;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Azure;
using Bralenix.Models;
using Bralenix.ViewModels;
using Bralenix.ViewModels.AutomationFlow;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Services;
using UmbrellaUIModules.ViewModels;
using UmbrellaUIModules.Views;

namespace Bralenix.Services;

public class MainWindowService : DialogServiceCommon
{
    /// <summary>
    /// Read by ShowMessageBox, ShowDiscoveryAutomationExportImportMessage, Close and
    /// EnableCloseButton. The parameterless constructor leaves it null, so it must be assigned
    /// before any of those members is used.
    /// </summary>
    public Window TargetWindow;
    public MainWindowService(Window targetWindow) : base(null)
    {
        this.TargetWindow = targetWindow;
    }

    public MainWindowService() : base(null) { }

    public bool ShowPasswordLockDialog(string passwordHash)
    {
        var window = new Bralenix.Views.PasswordLockDialog();
        // Error messages from the view model are owned by this dialog. The result is read from the
        // view model only after the modal call returns, so it holds whatever the user did before
        // closing.
        var vm = new PasswordLockDialogViewModel(message => { MessageUtil.ShowMessage(window, window.Title, message, MessageDialogViewModel.MessageType.Error); }, () => { window.Close(); }, passwordHash);
        window.DataContext = vm;
        this.ShowDialog(window);
        return vm.GetResult();
    }

    public (bool res, string password) ShowEnterPasswordDialog()
    {
        var window = new Bralenix.Views.EnterPasswordDialog();
        // The window's Close method is handed over as the close callback, and the password tuple
        // is taken from the view model after the dialog closes.
        var vm = new EnterPasswordDialogViewModel(window.Close, PasswordDialogType.CreateIniFilePassword);
        window.DataContext = vm;
        this.ShowDialog(window);
        return vm.GetPassword();
    }

    public bool? ShowMessageBox(string message)
    {
        // Shown as a warning titled and owned by TargetWindow; MessageUtil's nullable answer is
        // returned unchanged.
        return MessageUtil.ShowMessage(TargetWindow, TargetWindow.Title, message, MessageDialogViewModel.MessageType.Warning);
    }

    public void ShowErrorDialog(string message, Window ownerWindow = null)
    {
        var window = new Bralenix.Views.ErrorMessage();
        var vm = new ErrorMessageViewModel(message, window.Close);
        window.DataContext = vm;
        this.ShowDialog(window);
    }

    public void ShowEditSendApplicationLogDialog(Window ownerWindow, bool onSettingsWindow)
    {
        var dialog = new Bralenix.Views.EditSendApplicationLogDialog();

        var service = new SendApplicationLogDialogService();
        var vm = new EditSendApplicationLogDialogViewModel(() => { dialog.Close(); }, service, onSettingsWindow);

        // Closing fires for every close, including the title-bar button, so the decision is made
        // here: when IsSave is true SavePfData runs, and otherwise only OnlyResetUuid runs.
        dialog.Closing += (sender, e) =>
        {
            if (vm.IsSave)
            {
                vm.AppLogVm.Value.SavePfData();
            }
            else
            {
                vm.AppLogVm.Value.OnlyResetUuid();
            }
        };
        dialog.DataContext = vm;
        // Unlike the other dialogs, this one is sized against ownerWindow and shown through the
        // window's own ShowDialog rather than the inherited helper.
        Bralenix.Views.Helper.WindowHelper.FitBaseWindow(dialog, ownerWindow);
        dialog.ShowDialog();
    }

    public void ShowDeviceDetailsWindow(DeviceDataVm deviceVm)
    {
        // The dialog binds directly to the caller's view model instance, so changes made in it act
        // on that same object.
        var deviceDetailsDialog = new Bralenix.Views.DeviceDetailsDialog() { DataContext = deviceVm };
        this.ShowDialog(deviceDetailsDialog);
    }

    public void ShowDeviceTransferredFileWindow(DeviceTransferredFileVm deviceTransferredFileVm)
    {
        var deviceTransferredFileDialog = new Bralenix.Views.DeviceTransferredFileDialog() { DataContext = deviceTransferredFileVm };
        this.ShowDialog(deviceTransferredFileDialog);
    }

    public (bool res, List<string> addressList, bool isUsb, bool isAzure, string addressListInfo) ShowAddDeviceDialog(bool isMasterMode, bool isActiveAzureProfileExists)
    {
        var window = new UmbrellaUIModules.Views.UnicastAddressSetingWindow();
        var messageBoxservice = new MessageBoxService(window);
        // The close callback sets DialogResult to true before closing, which is what lets res
        // below be true.
        var vm = new UniCastAddressSettingWindowViewModel(() => { window.DialogResult = true; window.Close(); }, messageBoxservice, null, true, isMasterMode, isActiveAzureProfileExists, false);
        window.DataContext = vm;

        bool? res = this.ShowDialog(window);

        return (
            res == true,
            vm.Get() == null ? new List<string>() : IpUtil.CheckIpv4AddressList(vm.Get().Where(a => a != null).Select(a => a.ToString()).ToList(), true).Item2,
            vm.IsUsb.Value,
            vm.IsAzure.Value,
            vm.GetAddressInfo());
    }

    public (bool res, ConfigurationControl settings, List<DeviceMasterSettingsProfile> dmsProfileList, List<ManageCertificateProfile> mcProfileList)
        ShowApplicationSettings(
            ConfigurationControl settings,
            List<DeviceMasterSettingsProfile> dmsProfileList,
            List<ManageCertificateProfile> mcProfileList,
            ApplicationSettingType type = ApplicationSettingType.General,
            ObservableCollection<DeviceDataVm> allDeviceList = null,
            bool supportSolution = false)
    {
        var window = new Bralenix.Views.ApplicationSettingsWindow();
        var service = new ApplicationSettingWindowService(window);
        // RestartApp is passed as a callback, so the settings view model can set the restart flag
        // and shut the application down.
        var vm = new ApplicationSettingsWindowViewModel
            (
                type,
                dmsProfileList,
                mcProfileList,
                settings, allDeviceList, service,
                (message, messageType) =>
                    MessageUtil.ShowMessage(window, window.Title, message, messageType), RestartApp, window, supportSolution
            );
        window.DataContext = vm;
        Bralenix.Views.Helper.WindowHelper.FitScreen(window);
        this.ShowDialog(window);
        // Runs only after the modal dialog has returned, so the view model's observables stay in
        // place for as long as the window is open.
        vm.DisposeIObservable();
        return vm.GetResult();
    }

    public (bool res, ClientSetting settings)
        ShowClientSettings(
            ClientSetting settings)
    {
        // Reuses the application settings window with the client-settings constructor, and reads
        // the outcome through GetResultClientSetting rather than GetResult.
        var window = new Bralenix.Views.ApplicationSettingsWindow();
        var service = new ApplicationSettingWindowService(window);
        var vm = new ApplicationSettingsWindowViewModel
        (
            settings,
            service,
            (message, messageType) =>
                MessageUtil.ShowMessage(window, window.Title, message, messageType), window
        );
        window.DataContext = vm;
        Bralenix.Views.Helper.WindowHelper.FitScreen(window);
        this.ShowDialog(window);
        vm.DisposeIObservable();
        return vm.GetResultClientSetting();
    }

    public (bool res, AutoConfigurationProfile profile) ShowAutomationFlowDialog(ConfigurationControl settings, MainWindowService mainService, ObservableCollection<DeviceDataVm> allDeviceList, Func<ConfigurationControl, Task> settingChangeAction, Action<List<DeviceMasterSettingsProfile>> dmsSettingChangeAction, AutoConfigurationProfile profile, bool isEdit, bool borVisibility, bool ufVisibility)
    {
        var afWindow = new Bralenix.Views.AutomationFlowWindow();
        var service = new AutomationFlowService(afWindow);
        // settingChangeAction and dmsSettingChangeAction are passed straight to the view model;
        // this method never invokes them itself.
        var vm = new AutomationFlowViewModel(settings, mainService, allDeviceList, settingChangeAction, dmsSettingChangeAction, (message, messageType) => MessageUtil.ShowMessage(afWindow, afWindow.Title, message, messageType), profile, service, afWindow, isEdit, borVisibility, ufVisibility);
        afWindow.DataContext = vm;
        Bralenix.Views.Helper.WindowHelper.FitScreen(afWindow);
        this.ShowDialog(afWindow);
        vm.DisposeIObservable();
        return vm.GetResult();
    }

    public (bool res, AutoConfigurationProfile profile) ShowSetPwdForUnConfiguredDevDialog(AutoConfigurationProfile profile)
    {
        var afWindow = new Bralenix.Views.SetPwdForUnConfiguredDevWindow();
        var vm = new SetPwdForUnConfiguredDevViewModel((message, messageType) => MessageUtil.ShowMessage(afWindow, afWindow.Title, message, messageType), profile, afWindow);
        afWindow.DataContext = vm;
        Bralenix.Views.Helper.WindowHelper.FitScreen(afWindow);
        this.ShowDialog(afWindow);
        return vm.GetResult();
    }

    public (bool res, bool isDetectDevice) ShowAutomationFlowTypeDialog()
    {
        var dialog = new Bralenix.Views.AutomationFlowTypeDialog();
        var vm = new AutomationFlowTypeViewModel(dialog);
        dialog.DataContext = vm;
        ShowDialog(dialog);
        // Both res and isDetectDevice come from the view model; the dialog's own return value is
        // ignored.
        return vm.GetResult();
    }

    public (bool res, ConfigurationControl settings) OpenColumnSettingsDialog(ConfigurationControl settings)
    {
        var window = new Bralenix.Views.ColumnGroupSettingsWindow();
        // Validation errors appear as error messages owned by the column settings window.
        var vm = new ColumnSettingsWindowViewModel(settings, message => MessageUtil.ShowMessage(window, window.Title, message, MessageDialogViewModel.MessageType.Error), () => { window.Close(); });
        window.DataContext = vm;

        ShowDialog(window);

        vm.DisposeIObservable();
        return vm.GetResult();
    }

    public (bool res, bool deleteGroup, ConfigurationSectionStaticGroup groupinfo) ShowEditGroupDialog(
        ConfigurationSectionStaticGroup groupinfo, IEnumerable<string> groupNames,
        int selectedDevicesCount, CreateNoteGroupOrRenameEnum createEnum, bool hasUnconfigureDevice = false)
    {
        var dialog = new Bralenix.Views.EditGroupDialog();
        // When hasUnconfigureDevice is true the view model sees a count of 0: 5 selected devices
        // including an unconfigured one give 0. The using declaration disposes vm when the method
        // exits, after GetGroupInfo has built the returned tuple.
        using var vm = new EditGroupDialogViewModel(groupinfo, groupNames, hasUnconfigureDevice ? 0 : selectedDevicesCount, createEnum, dialog.Close, () =>
        {
            // The duplicate-name error uses the application title, not the dialog's title.
            MessageUtil.ShowMessage(dialog, Properties.Resources.Common_Application_Title,
                Properties.Resources.Message_Error_DuplicatedGroupName,
                MessageDialogViewModel.MessageType.Error);
        });
        dialog.DataContext = vm;

        ShowDialog(dialog);
        // The settings subscription is disposed and its observable cleared as soon as the dialog
        // closes, before the group info is read; the using disposal at method exit follows.
        vm.UpdateApplicationSettingSubscribe.Dispose();
        vm.UpdateApplicationSettingObservable = null;
        return vm.GetGroupInfo();
    }

    public (bool res, ConfigurationSectionSmartFilter smartFilter) ShowSmartFilterDialog(
        string title, ConfigurationSectionSmartFilter smartFilter, IEnumerable<string> groupNames)
    {
        var dialog = new Bralenix.Views.SmartFilterDialog();
        // The view model gets its own service bound to this dialog, together with message and
        // close callbacks that target the dialog.
        var vm = new SmartFilterDialogViewModel(new SmartFilterDialogService(dialog), title, smartFilter, groupNames,
            (message, messageType) => { MessageUtil.ShowMessage(dialog, dialog.Title, message, messageType); },
            () => { dialog.Close(); });
        dialog.DataContext = vm;
        ShowDialog(dialog);
        return vm.GetResult();
    }

    public (bool result, ConfigurationSectionAzureProfile azureSetting) ShowAzureConnectionDialog(ConfigurationSectionAzureProfile azureProfile, ConfigurationControl config, Subject<bool> closeSubject, bool isNewProfile = false)
    {
        var dialog = new Bralenix.Views.AzureConnectionDialog();
        // closeSubject is passed on unchanged, so the caller and the view model share the same
        // subject instance.
        var vm = new AzureConnectionDialogViewModel(dialog, azureProfile, config, closeSubject, isNewProfile);
        dialog.DataContext = vm;
        ShowDialog(dialog);
        return vm.GetResult();
    }

    public (bool isOk, ConfigurationSectionAzureProfile azureSetting) ShowAzureProfileDialog(ConfigurationSectionAzureProfile azureProfile, IEnumerable<string> groupNames)
    {
        var dialog = new Bralenix.Views.AzureProfileDialog();
        var vm = new AzureProfileDialogViewModel(dialog, azureProfile, groupNames,
            message => { MessageUtil.ShowMessage(dialog, dialog.Title, message, MessageDialogViewModel.MessageType.Error); });
        dialog.DataContext = vm;
        ShowDialog(dialog);
        return vm.GetResult();
    }


    public (bool res, List<StaticGroupBaseVm> selectedItems) OpenAddToGroupsDialog(List<StaticGroupBaseVm> groups)
    {
        var dialog = new Bralenix.Views.AddToGroupsDialog();

        // The view model receives this service instance along with a dialog-bound service.
        using var vm = new AddToGroupsDialogViewModel(new AddToGroupsDialogService(dialog), groups, this);
        dialog.DataContext = vm;
        ShowDialog(dialog);
        // Same cleanup as in ShowEditGroupDialog: the subscription is released and the observable
        // cleared before the result is read, and the using disposal follows.
        vm.UpdateApplicationSettingSubscribe.Dispose();
        vm.UpdateApplicationSettingObservable = null;
        return vm.GetResult();
    }

    public (bool res, string sendTo) ShowSendTestEmailDialog()
    {
        var dialog = new Bralenix.Views.SendTestEmailDialog();

        var vm = new SendTestEmailDialogViewModel(() => { dialog.Close(); });
        dialog.DataContext = vm;
        ShowDialog(dialog);
        return vm.GetResult();
    }

    public void ShowWaitingDialog(Subject<bool> subject = null, bool canClose = true)
    {
        var dialog = new Bralenix.Views.CheckPermissionWaitingDialog();
        // The subject is optional and canClose defaults to true; both go to the view model with
        // dialog.Close as its close callback.
        var vm = new CheckPermissionWaitingDialogViewModel(dialog.Close, subject, canClose);
        dialog.DataContext = vm;
        ShowDialog(dialog);
        vm.DisposeIObservable();
    }

    public void Close()
    {
        // Needs TargetWindow to be set, or this dereferences null.
        this.TargetWindow.Close();
    }

    public static void RestartApp()
    {
        // Runs on the UI dispatcher, so any thread may call it; Invoke waits for the work to
        // finish. NeedRestart is set before Shutdown so shutdown handling can see it, and if
        // setting it throws, the exception is written to the console and the application keeps
        // running.
        Application.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                App.NeedRestart = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            Application.Current.Shutdown();
        });
    }

    /// <summary>
    /// lastResult picks the branch: 1 means an export outcome and any other value means import.
    /// (Success, 1) shows the export-succeeded info, (Success, 0) shows nothing, and
    /// (File_Not_Exist, 1) falls to the internal-error message.
    /// </summary>
    public void ShowDiscoveryAutomationExportImportMessage((CallbackResult callbackResult, int lastResult) result)
    {
        if (result.lastResult == 1)
        {
            switch (result.callbackResult)
            {
                case CallbackResult.Success:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Info_ExportSucceed, MessageDialogViewModel.MessageType.Info);
                    break;
                case CallbackResult.Export_Failed:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_ExportFailed, MessageDialogViewModel.MessageType.Error);
                    break;
                case CallbackResult.Export_Success_NoProfile:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_ExportFailedNoProfile, MessageDialogViewModel.MessageType.Error);
                    break;
                default:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_Internal, MessageDialogViewModel.MessageType.Error);
                    break;
            }
        }
        else
        {
            switch (result.callbackResult)
            {
                case CallbackResult.File_Not_Exist:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_ImportApplicationData_ZipFileNotExist, MessageDialogViewModel.MessageType.Error);
                    break;
                case CallbackResult.Import_Failed:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_ImportFailed, MessageDialogViewModel.MessageType.Error);
                    break;
                case CallbackResult.Import_Success_NoProfile:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_ImportFailedNoProfile, MessageDialogViewModel.MessageType.Error);
                    break;
                case CallbackResult.AutoProvisioning_InvalidFile:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Common_DeviceResult_Error_InvalidFile, MessageDialogViewModel.MessageType.Error);
                    break;
                // A successful import shows no message, unlike a successful export.
                case CallbackResult.Success:
                    break;
                default:
                    MessageUtil.ShowMessage(TargetWindow, Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_Internal, MessageDialogViewModel.MessageType.Error);
                    break;
            }
        }
    }

    public void EnableCloseButton(bool enable)
    {
        // Acts on TargetWindow, so it needs that field set, just like Close.
        Bralenix.Views.Helper.WindowHelper.EnableCloseButton(TargetWindow, enable);
    }
}
