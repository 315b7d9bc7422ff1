/*
 * Drives a page that creates one kind of task for a list of clients. The task type given to the
 * constructor decides which input panel is visible, the title and button text, and how
 * CreateClientTaskCommand is built and what it runs. Each handler calls PlatformAccess; a -1
 * result shows an error dialog and stops, and any other result pushes true into a subject.
 * ResultObservable merges those successes with cancel (as false), navigates back on either, and
 * shares one subscription among its subscribers.
 */
using Bralenix.Models.Azure;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Bralenix.ViewModels.ContentVMs;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Log;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels.Azure
{
    /// <summary>
    /// クライアントタスク作成用のViewModelクラス
    /// </summary>
    public class ClientTaskPageViewModel : CreateTaskCommonViewModel
    {
        /// <summary>
        /// Page title
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// Button's text
        /// </summary>
        public ReactiveProperty<string> ActionBtnText { get; set; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// Get Blob Uri
        /// </summary>
        public ReactiveProperty<string> BlobUri { get; set; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// Get Table Uri
        /// </summary>
        public ReactiveProperty<string> TableUri { get; set; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// Get visibility from task type
        /// </summary>
        public ReactiveProperty<Visibility> SasKeyPanelVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        /// <summary>
        /// CurrentPassword
        /// </summary>
        public ReactiveProperty<string> CurrentPassword { get; set; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// NewPassword
        /// </summary>
        public ReactiveProperty<string> NewPassword { get; set; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// ConfirmNewPassword
        /// </summary>
        public ReactiveProperty<string> ConfirmNewPassword { get; set; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// Get visibility from task type
        /// </summary>
        public ReactiveProperty<Visibility> PasswordPanelVisibility { get; set; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);
        /// <summary>
        /// Filled once from the constructor's clientList. The handlers capture a list of ids built
        /// from it at construction, so later changes to this list are not sent.
        /// </summary>
        public List<ClientItemViewModel> AllClients { get; set; } = new List<ClientItemViewModel>();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Convert create command's outcome to IObservable
        /// </summary>
        private Subject<bool> CreateClientTaskCommandResultSubject { get; } = new Subject<bool>();
        public ReactiveCommand CreateClientTaskCommand { get; }
        /// <summary>
        /// Refers to the same subject, typed only as an observable, and is the source for
        /// ResultObservable.
        /// </summary>
        private IObservable<bool> CreateClientTaskCommandResultObservable { get; }
        /// <summary>
        /// Used only by CreateClientTask to check the two URIs before the SAS key update is sent.
        /// </summary>
        private readonly CheckUri _checkUri;

        public ClientTaskPageViewModel(CreateTaskType taskType, IPageNavigationService service, List<ClientItemViewModel> clientList, ConfigurationControl config) : base(service)
        {
            _checkUri = new CheckUri(false);

            // This switch only sets panel visibility and, for the password task, recreates the
            // password fields. The if blocks below set the titles and commands.
            switch (taskType)
            {
                case CreateTaskType.UpdateSasKey:
                    SasKeyPanelVisibility.Value = Visibility.Visible;
                    PasswordPanelVisibility.Value = Visibility.Collapsed;
                    break;

                case CreateTaskType.ChangeSettingLockPassword:
                    SasKeyPanelVisibility.Value = Visibility.Collapsed;
                    PasswordPanelVisibility.Value = Visibility.Visible;

                    // When no Azure profile exists, the three password properties keep their empty
                    // initial values.
                    if (config.SectionAzureProfile.Any())
                    {
                        #region Current password

                        // Each of the three password fields is recreated from the first Azure
                        // profile's SettingLockPasswordHash through
                        // CreateReactiveErrorCheckedProperty and then set to empty, so the form
                        // starts blank.
                        CurrentPassword = config.SectionAzureProfile.FirstOrDefault().CreateReactiveErrorCheckedProperty(p => p.SettingLockPasswordHash);
                        CurrentPassword.Value = "";

                        #endregion

                        #region New password

                        NewPassword = config.SectionAzureProfile.FirstOrDefault().CreateReactiveErrorCheckedProperty(p => p.SettingLockPasswordHash);
                        NewPassword.Value = "";

                        #endregion

                        #region Confirm new password

                        ConfirmNewPassword = config.SectionAzureProfile.FirstOrDefault().CreateReactiveErrorCheckedProperty(p => p.SettingLockPasswordHash);
                        ConfirmNewPassword.Value = "";

                        #endregion
                    }

                    break;

                default:
                    SasKeyPanelVisibility.Value = Visibility.Collapsed;
                    PasswordPanelVisibility.Value = Visibility.Collapsed;
                    break;
            }

            AllClients.AddRange(clientList);

            var clientIds = AllClients.Select(x => x.ClientPrimaryId).ToList();

            // Only UpdateSasKey, RequestToDiscover and ChangeSettingLockPassword assign a command.
            // For any other task type, CreateClientTaskCommand stays null and Title is not set.
            if (taskType == CreateTaskType.UpdateSasKey)
            {
                #region create

                Title = Resources.Common_Task_UpdateSasKey;
                ActionBtnText.Value = Resources.Common_Button_Update;
                // The command is enabled only while both URI fields are non-empty.
                CreateClientTaskCommand = BlobUri.CombineLatest(TableUri, (blobUrl, tableUrl) =>
                        !String.IsNullOrEmpty(blobUrl) && !String.IsNullOrEmpty(tableUrl)).ToReactiveCommand();
                CreateClientTaskCommand.Subscribe(_ => CreateClientTask(config, clientIds));

                #endregion
            }

            if (taskType == CreateTaskType.RequestToDiscover)
            {
                #region create

                Title = Resources.Common_Task_RequestToDiscover;
                ActionBtnText.Value = Resources.Common_Task_RequestToDiscover;
                CreateClientTaskCommand = new ReactiveCommand();
                // ConfigureAwait(true) resumes on the captured context before the error dialog,
                // which uses Application.Current.MainWindow, and the push into the subject.
                CreateClientTaskCommand.Subscribe(async _ =>
                {
                    var res = await PlatformAccess.Instance.RequestToDiscoverAsync(clientIds).ConfigureAwait(true);
                    // -1 is the failure result that every handler here checks. After the error
                    // dialog the page stays open and no result is emitted.
                    if (res == -1)
                    {
                        var service = new MainWindowService();
                        service.ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                        return;
                    }
                    Logger.Debug(Umbrella.Common.Data.Log.LogCategory.Info, "Request to discovery :");
                    CreateClientTaskCommandResultSubject.OnNext(true);
                });

                #endregion
            }

            if (taskType == CreateTaskType.ChangeSettingLockPassword)
            {
                #region create

                Title = Resources.Common_Task_ChangeSettingLockPassword;
                ActionBtnText.Value = Resources.ScheduledTaskPage_Button_Apply;
                // The command is enabled only when all three password fields are non-empty.
                // Whether the new and confirmation passwords match is checked only when the
                // command runs.
                CreateClientTaskCommand = CurrentPassword.CombineLatest(NewPassword, ConfirmNewPassword, (currentPassword, newPassword, confirmNewPassword) =>
                        !String.IsNullOrEmpty(currentPassword) && !String.IsNullOrEmpty(newPassword) && !String.IsNullOrEmpty(confirmNewPassword)).ToReactiveCommand();
                CreateClientTaskCommand.Subscribe(_ => CreateChangeSettingLockPasswordTask(clientIds, CurrentPassword.Value, NewPassword.Value, ConfirmNewPassword.Value));

                #endregion
            }

            CreateClientTaskCommandResultObservable = CreateClientTaskCommandResultSubject;
            // Successes pass the Where filter; every value pushed here is true. Cancel maps to
            // false. Either one calls GoBack before reaching subscribers, and Publish().RefCount()
            // shares one upstream subscription, so GoBack runs once per event however many
            // observers subscribe.
            this.ResultObservable = CreateClientTaskCommandResultObservable.Where(r => r).Select(_ => true).Merge(CancelCommand.Select(_ => false)).Do(_ => service?.GoBack()).Publish().RefCount();
        }

        /// <summary>
        /// Returns without any message when the URI check fails. Otherwise it sends the update for
        /// every captured client id.
        /// </summary>
        public async void CreateClientTask(ConfigurationControl config, List<string> clientIds)
        {
            var isUri = await _checkUri.ConnectionCheck(BlobUri.Value, TableUri.Value, config);
            if (!isUri)
            {
                return;
            }

            var result = await PlatformAccess.Instance.UpdateSasKeyAsync(clientIds, BlobUri.Value, TableUri.Value).ConfigureAwait(true);
            if (result == -1)
            {
                var service = new MainWindowService();
                service.ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                return;
            }
            Logger.Debug(Umbrella.Common.Data.Log.LogCategory.Info, "UpdateSasKey :");
            CreateClientTaskCommandResultSubject.OnNext(true);

        }

        private async void CreateChangeSettingLockPasswordTask(List<string> clientIds, string currentPw, string newPw, string confirmNewPw)
        {
            // The new and confirmation passwords are compared ordinally; a mismatch shows an error
            // and nothing is sent. The current password is passed to the platform as typed.
            if (String.Compare(newPw, confirmNewPw, StringComparison.Ordinal) != 0)
            {
                var service = new MainWindowService();
                service.ShowErrorDialog(Resources.Message_Error_PasswordMismatch, Application.Current.MainWindow);
                return;
            }

            var result = await PlatformAccess.Instance.ChangeSettingLockPasswordAsync(clientIds, currentPw, newPw).ConfigureAwait(true);
            if (result == -1)
            {
                var service = new MainWindowService();
                service.ShowErrorDialog(Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                return;
            }

            Logger.Debug(Umbrella.Common.Data.Log.LogCategory.Info, "ChangeSettingLockPassword :");
            CreateClientTaskCommandResultSubject.OnNext(true);
        }
    }
}
