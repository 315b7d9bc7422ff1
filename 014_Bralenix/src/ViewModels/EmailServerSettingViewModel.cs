/*
 * Lets the user pick how email is sent and edit either SMTP or OAuth sign-in settings for that
 * method. At construction it reads the stored OAuth data from the platform and builds two
 * SMTP/OAuth view-model pairs: one from the stored settings and one blank. Whenever
 * AuthenticationMethod changes, it swaps which pair is exposed. It also watches the stored-data
 * OAuth view model. Entering the Signing step opens a progress dialog fed through NavigateSubject,
 * and the next sign-in state sends that dialog its result. The remaining methods compare the
 * current values with the construction-time snapshot and delete the stored OAuth data or return
 * the edited settings.
 */
using System;
using Livet;
using Bralenix.Models;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using UmbrellaUIModules.ApplicationSettings.ViewModels;
using Reactive.Bindings;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using UmbrellaUIModules.ApplicationSettings.Services.OAuth;
using System.Windows;
using UmbrellaUIModules.ApplicationSettings.Services;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.ApplicationCommunication;
using Bralenix.Services;
using System.Threading.Tasks;
using Reactive.Bindings.Extensions;

namespace Bralenix.ViewModels
{
    public class EmailServerSettingViewModel : ViewModel
    {
        private const string OAuthClientId = "00000000-0000-0000-0000-000000000000";
        private const string OAuthRedirectUrlPort = "55950";

        /// <summary>
        /// Built from the OAuth data read at construction. Only this instance's error, sign-in
        /// state and sign-step streams are observed, and only it receives proxy updates, so sign-in
        /// works through this instance alone.
        /// </summary>
        private readonly OAuthSettingsViewModel _oldOAuthSettingsVm;
        /// <summary>
        /// Snapshot of the platform OAuth data taken once at construction. It is never null because
        /// a null result is replaced. It is the baseline for CompareSetting and
        /// CancelToRecoverOAuthData.
        /// </summary>
        private readonly Umbrella.Common.Data.OAuth.OAuthData _latestOAuthData;
        public ApplicationSettingsShareViewModel ShareApplicationSettings { get; set; }
        public ReactiveProperty<EmailServerAuthenticationMethod> AuthenticationMethod { get; }
        /// <summary>
        /// Its AuthenticationMethod keeps the value passed in until GetSetting overwrites it, which
        /// CancelToRecoverOAuthData relies on.
        /// </summary>
        private ConfigurationSectionEmailServerSettings EmailServerSettings { get; }
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible, ReactivePropertyMode.Default);
        public ReactiveProperty<Visibility> ErrorBadgeShow { get; } 
        public ReactiveProperty<ConfigurationSectionProxy> SectionProxy { get; } = new ReactiveProperty<ConfigurationSectionProxy>(new ConfigurationSectionProxy(), ReactivePropertyMode.Default);
        public ReactiveProperty<OAuthSettingsViewModel> OutlookSettingsVm { get; } 
        public ReactiveProperty<SmtpSettingViewModel> SmtpSettingVm { get; }
        public ReactiveProperty<OAuthSettingsViewModel.SignStep> CurrentSignStep { get; }
        public ReactiveProperty<OAuthState> SignInState { get; }
        /// <summary>
        /// Non-null only between the Signing step opening the dialog and the next sign-in state. At
        /// other times the null-conditional calls drop results.
        /// </summary>
        private Subject<(bool,string)> NavigateSubject { get; set; }

        public EmailServerSettingViewModel(IApplicationSettingWindowService service, ConfigurationSectionSmtpSettings smtpSettings, ConfigurationSectionEmailServerSettings emailServerSettings, ApplicationSettingsShareViewModel shareApplicationSettings)
        {
            ShareApplicationSettings = shareApplicationSettings;
            // The proxy is copied once here; later changes reach the stored-data OAuth view model
            // through the SectionProxy subscription below.
            SectionProxy.Value = shareApplicationSettings.SectionProxy.Value;

            // Email Server Setting の画面情報を初期化
            EmailServerSettings = emailServerSettings.DeepCopy();

            // Placeholder OAuth pane shown while SMTP is selected, so the stored account is not
            // displayed then.
            var defaultOAuthSettingsVm = new OAuthSettingsViewModel(new Umbrella.Common.Data.OAuth.OAuthData() { AuthenticationType = Umbrella.Common.Data.OAuth.AuthenticationType.OAuth }, SectionProxy.Value, OAuthClientId, OAuthRedirectUrlPort);
            var defaultSmtpSettingVm = new SmtpSettingViewModel(service, new ConfigurationSectionSmtpSettings(), null);

            // Blocks the constructor until the platform call completes.
            var task = PlatformAccess.Instance.GetOAuthData();
            _latestOAuthData = task.Result ?? new Umbrella.Common.Data.OAuth.OAuthData { AuthenticationType = Umbrella.Common.Data.OAuth.AuthenticationType.OAuth };
            _oldOAuthSettingsVm = new OAuthSettingsViewModel(_latestOAuthData, SectionProxy.Value, OAuthClientId, OAuthRedirectUrlPort);
            var oldSmtpSettingVm = new SmtpSettingViewModel(service, smtpSettings, null);

            SmtpSettingVm = new ReactiveProperty<SmtpSettingViewModel>(oldSmtpSettingVm, ReactivePropertyMode.Default);
            OutlookSettingsVm = new ReactiveProperty<OAuthSettingsViewModel>(_oldOAuthSettingsVm, ReactivePropertyMode.Default);

            // ReactiveProperty's default mode raises the current value on subscribe, so this
            // handler runs once during construction. That overrides the initial values set just
            // above with the pair matching the starting method.
            AuthenticationMethod = new ReactiveProperty<EmailServerAuthenticationMethod>(emailServerSettings.AuthenticationMethod);
            AuthenticationMethod.Subscribe(authenticationMethod =>
            {
                // Each change replaces the shared section with a new object that carries only the
                // method.
                ShareApplicationSettings.SectionEmailServerSettings.Value = new ConfigurationSectionEmailServerSettings
                {
                    AuthenticationMethod = authenticationMethod
                };

                // Authentication Method 変わるたびにビューモデルを更新
                if (authenticationMethod != EmailServerAuthenticationMethod.SMTP)
                {
                    SmtpSettingVm.Value = defaultSmtpSettingVm;
                    OutlookSettingsVm.Value = _oldOAuthSettingsVm;
                }
                else
                {
                    SmtpSettingVm.Value = oldSmtpSettingVm;
                    OutlookSettingsVm.Value = defaultOAuthSettingsVm;
                }
            });

            // 最新更新されたProxyの設定を初期化する
            SectionProxy.Subscribe((x) =>
            {
                _oldOAuthSettingsVm.SectionProxy = x;
            });

            // The badge appears only when a non-SMTP method is chosen and the OAuth view model
            // reports an error. For example, SMTP with error Visible yields Collapsed.
            ErrorBadgeShow = AuthenticationMethod.CombineLatest(_oldOAuthSettingsVm.ErrorStatus, (authenticationMethod, errorStatus) =>
            {
                if (authenticationMethod != EmailServerAuthenticationMethod.SMTP && errorStatus == Visibility.Visible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }).ToReactiveProperty();

            // Sign-in state is moved onto the UI dispatcher because its handler drives the
            // progress dialog.
            SignInState = _oldOAuthSettingsVm.SignInState
                .ObserveOnUIDispatcher()
                .ToReactiveProperty();
            SignInState.Subscribe((signInState) =>
            {
                // Success and any unrecognised state close the dialog as successful. A timeout
                // reports false with a message. The subject is then cleared, so only the first
                // state after Signing reaches the dialog.
                switch (signInState)
                {
                    case OAuthState.AUTHORIZE_SUCCESS:
                        NavigateSubject?.OnNext((true, string.Empty));
                        break;
                    case OAuthState.AUTHORIZE_TIMEOUT:
                        NavigateSubject?.OnNext((false, Properties.Resources.Email_Sever_Settings_Time_Out));
                        break;
                    default:
                        Logger.Warn(LogCategory.ApplicationError, $"signInState: {signInState}");
                        NavigateSubject?.OnNext((true, string.Empty));
                        break;
                }
                NavigateSubject = null;
            });

            CurrentSignStep = _oldOAuthSettingsVm.CurrentSignStep
                .ObserveOnUIDispatcher()
                .ToReactiveProperty();
            CurrentSignStep.Subscribe((currentSignStep) =>
            {
                if (currentSignStep == OAuthSettingsViewModel.SignStep.Signing)
                {
                    // A fresh subject per sign-in attempt. The dialog uses CancelAuthorize as its
                    // cancel action and closes on what the sign-in state handler pushes.
                    NavigateSubject = new Subject<(bool,string)>();
                    var navigation = new InterruptibleProcessPageService(null);
                    navigation.ShowDialogWithNoSuccessPage(Properties.Resources.ApplicationSettingsDlg_Title, Properties.Resources.OAUTH_SETTINGS_SIGNING_IN, CancelAuthorize, NavigateSubject);
                }
            });
        }

        /// <summary>
        /// Deletes the stored OAuth data only when SMTP is currently selected. Failures are only
        /// logged, and because the method is async void, callers cannot await its completion.
        /// </summary>
        public async void IfSaveWithSmtpSelectDeleteOAuthData()
        {
            try
            {
                if (AuthenticationMethod.Value == EmailServerAuthenticationMethod.SMTP)
                {
                    await PlatformAccess.Instance.DeleteOAuthData().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.ApplicationError, e.Message);
            }
        }
        /// <summary>
        /// Deletes the stored OAuth data when the original method was SMTP, or when the sign-in
        /// flag or account name now differs from the construction snapshot. For example, a user
        /// originally signed in as one account who signs in as another during the dialog gets the
        /// data deleted.
        /// </summary>
        public async void CancelToRecoverOAuthData()
        {
            try
            {
                if(EmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.SMTP
                || _oldOAuthSettingsVm.OAuthData.IsSignIn != _latestOAuthData.IsSignIn
                || _oldOAuthSettingsVm.OAuthData.AccountName != _latestOAuthData.AccountName)
                {
                    await PlatformAccess.Instance.DeleteOAuthData().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.ApplicationError, e.Message);
            }
        }
        /// <summary>
        /// ダイアログを閉じました際に、設定の変更がなければVmが継続することを確認してから、移行するための比較方法
        /// </summary>
        /// <returns> true: 設定が変更がない false someone change the setting </returns>
        public bool CompareSetting()
        {
            if(_latestOAuthData == null)
            {
                return false;
            }

            // While SMTP is selected, the exposed OAuth view model is the blank placeholder, so
            // its data is what gets compared here.
            if(OutlookSettingsVm.Value.OAuthData.IsSignIn != _latestOAuthData.IsSignIn)
            {
                return false; 
            }
            if(OutlookSettingsVm.Value.OAuthData.AccountName != _latestOAuthData.AccountName)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stops any in-progress authorization and resets the OAuth view model. Exceptions are
        /// logged so the dialog's cancel action does not throw.
        /// </summary>
        public void CancelAuthorize()
        {
            try
            {
                _oldOAuthSettingsVm.CancelAuthorize();
                _oldOAuthSettingsVm.InitializationValue();
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.ApplicationError, e.Message);
            }
        }

        public (ConfigurationSectionEmailServerSettings ess, ConfigurationSectionSmtpSettings ss) GetSetting()
        {
            // After this write, CancelToRecoverOAuthData sees the current choice instead of the
            // original one.
            EmailServerSettings.AuthenticationMethod = AuthenticationMethod.Value;

            // The SMTP part comes from whichever SMTP view model is exposed, which is the blank
            // one when a non-SMTP method is selected.
            return (EmailServerSettings, SmtpSettingVm.Value.GetSetting().Item2);
        }
    }
}
