/*
 * Drives an OAuth sign-in panel: reactive properties expose the provider's image and name, the
 * account, the error text and a button caption, and OAuthCommand acts according to the current
 * SignStep. In SignOut it deletes the stored OAuth data and resets the panel. In SignIn it deletes
 * the stored data, moves to Signing and starts an AuthorizeServices attempt, whose
 * AuthorizeCompleted handler saves the data on success and returns to SignIn otherwise.
 * InitializationValue derives the displayed step, account and error state from OAuthData and is
 * rerun after each change to that data.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using UmbrellaUIModules.ApplicationSettings.Services.OAuth;
using UmbrellaUIModules.Properties;

namespace UmbrellaUIModules.ApplicationSettings.ViewModels
{
    public class OAuthSettingsViewModel : ViewModel
    {
        #region SignStep enum

        /// <summary>
        /// SignIn and SignOut decide what the command does; Signing marks an attempt in progress,
        /// during which the command only logs a warning.
        /// </summary>
        public enum SignStep
        {
            SignIn,
            Signing,
            SignOut
        }

        #endregion

        public ReactiveProperty<string> OAuthImage { get; } = new(string.Empty);

        public ReactiveProperty<string> OAuthName { get; } = new(string.Empty);

        /// <summary>
        /// Assigned in the constructor from CurrentSignStep so the caption follows the step;
        /// ObserveOnDispatcher binds to the dispatcher of the thread running the constructor, so
        /// the view model must be created on the UI thread.
        /// </summary>
        public ReactiveProperty<string> OAuthSignInStateMessage { get; }

        public ReactiveProperty<string> AccountName { get; } = new(Resources.OAUTH_SETTINGS_NO_ACCOUNT);

        public ReactiveProperty<string> OAuthErrorMessage { get; } = new(string.Empty);

        public ReactiveProperty<Visibility> ErrorStatus { get; } = new(Visibility.Collapsed);

        /// <summary>
        /// 本体設定
        /// </summary>
        public ConfigurationSectionProxy SectionProxy;

        private AsyncReactiveCommand _oAuthCommand = new();

        public AsyncReactiveCommand OAuthCommand => _oAuthCommand;

        /// <summary>
        /// Replaced by each sign-in attempt; CancelAuthorize acts only on the latest one.
        /// </summary>
        private AuthorizeServices? _authorizeServices;

        /// <summary>
        /// Working copy of the data: the constructor deep-copies the caller's object, and sign-in
        /// and sign-out replace it with new objects instead of changing the caller's.
        /// </summary>
        public OAuthData OAuthData { get; set; }

        public ReactiveProperty<AuthenticationType> OAuthAuthenticationType { get; } = new ReactiveProperty<AuthenticationType>(AuthenticationType.Unknown);

        public ReactiveProperty<SignStep> CurrentSignStep { get; } = new(SignStep.SignIn);

        /// <summary>
        /// State from the last AuthorizeCompleted event, reset to Other when a sign-in starts.
        /// </summary>
        public ReactiveProperty<OAuthState> SignInState { get; } = new ReactiveProperty<OAuthState>(OAuthState.Other);

        public OAuthSettingsViewModel(OAuthData oAuthData, ConfigurationSectionProxy sectionProxy
            , string clientId, string redirectUrlPort = "55850")
        {
            SectionProxy = sectionProxy;
            OAuthData = oAuthData.DeepCopyTo();
            OAuthSignInStateMessage = CurrentSignStep.ObserveOnDispatcher()
            .Select((currentSignStep) =>
            {
                return currentSignStep switch
                {
                    SignStep.SignIn => Resources.OAUTH_SETTINGS_SIGN_IN,
                    SignStep.SignOut => Resources.OAUTH_SETTINGS_SIGN_OUT,
                    SignStep.Signing => Resources.OAUTH_SETTINGS_SIGNING_IN,
                    _ => Resources.OAUTH_SETTINGS_SIGN_IN,
                };
            })
            .ToReactiveProperty()!;

            OAuthAuthenticationType.Value = oAuthData.AuthenticationType;

            // Only the OutLook type is supported. For any other type the constructor logs and
            // returns early, so OAuthCommand gets no handler, InitializationValue is not run and
            // the initial defaults remain.
            if (oAuthData.AuthenticationType == AuthenticationType.OutLook)
            {
                OAuthImage.Value = $"pack://application:,,,/UIModules;component/Resources/Images/outlook.png";

                OAuthName.Value = Resources.OAUTH_SETTINGS_OUTLOOK;
            }
            else
            {
                Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, "AuthenticationType error");
                return;
            }

            // AsyncReactiveCommand disables itself while this handler's task runs. DoAuthorize
            // returns as soon as the attempt has started, so the button is usable again during
            // Signing, and the Signing case keeps it from starting a second attempt.
            _oAuthCommand.Subscribe(async () =>
            {
                switch (CurrentSignStep.Value)
                {
                    case SignStep.SignOut:
                        //退出
                        Umbrella.Common.Log.Logger.Inform(LogCategory.UIModules_OAuthSettings, "SignOut");
                        try
                        {
                            // If deleting the stored data fails, the sign-out stops here and the
                            // current OAuthData and step are kept.
                            await PlatformAccess.Instance.DeleteOAuthData().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, "SignOut Error:" + ex.Message);
                            break;
                        }

                        // Keeps only the authentication type, so after InitializationValue the
                        // panel shows no account and the SignIn step.
                        OAuthData = new OAuthData
                        {
                            AuthenticationType = oAuthData.AuthenticationType
                        };

                        InitializationValue();
                        break;
                    case SignStep.SignIn:
                        //OAuth认证登录
                        await DoAuthorize(SectionProxy, clientId, redirectUrlPort).ConfigureAwait(false);
                        break;
                    case SignStep.Signing:
                        //正在登录
                        Umbrella.Common.Log.Logger.Warn(LogCategory.UIModules_OAuthSettings, "SignStep Signing");
                        break;
                    default:
                        Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, $"SignStep:{CurrentSignStep.Value}");
                        break;
                }
            });

            InitializationValue();
        }

        /// <summary>
        /// Stored OAuth data is deleted before a new attempt, so a failed or cancelled sign-in
        /// leaves nothing stored.
        /// </summary>
        private async Task DoAuthorize(ConfigurationSectionProxy sectionProxy
            , string clientId, string redirectUrlPort = "55850")
        {
            try
            {
                Umbrella.Common.Log.Logger.Inform(LogCategory.UIModules_OAuthSettings, "SignIn Start");

                //删除数据文件
                await PlatformAccess.Instance.DeleteOAuthData().ConfigureAwait(false);

                OAuthData = new OAuthData
                {
                    AuthenticationType = OAuthData.AuthenticationType
                };

                //初始化登录状态
                SignInState.Value = OAuthState.Other;

                // Runs before the step is set to Signing, because InitializationValue itself sets
                // the step back to SignIn.
                InitializationValue();

                //正在登录
                CurrentSignStep.Value = SignStep.Signing;

                _authorizeServices = new AuthorizeServices(OAuthAuthenticationType.Value, sectionProxy, clientId, redirectUrlPort);

                // Runs on the thread that finishes the attempt, not on the UI thread; step changes
                // made here reach the caption through the dispatcher-bound
                // OAuthSignInStateMessage.
                _authorizeServices.AuthorizeCompleted += async (s, e) =>
                {
                    SignInState.Value = e.State;
                    switch (e.State)
                    {
                        case OAuthState.Success:
                            // On success the service's data object is stored and saved; a failed
                            // save is only logged, and InitializationValue still derives the step
                            // and account display from the new data.
                            OAuthData = e.OAuthData;

                            //加入文件
                            try
                            {
                                await PlatformAccess.Instance.AddOAuthData(OAuthData).ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, "SignIn Save Error:" + ex.Message);
                            }

                            InitializationValue();
                            Umbrella.Common.Log.Logger.Inform(LogCategory.UIModules_OAuthSettings, "SignIn Success");
                            break;
                        // Timeout, failure and cancel all return to SignIn and leave OAuthData as
                        // the empty object that was set when the attempt started.
                        case OAuthState.TimeOut:
                            CurrentSignStep.Value = SignStep.SignIn;
                            Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, $"SignIn Time Out:");
                            break;
                        default:
                            CurrentSignStep.Value = SignStep.SignIn;
                            Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, $"SignIn Error Or Cancel: {e.State}");
                            break;
                    }
                };

                _authorizeServices.StartAuthorize();
            }
            catch (Exception ex)
            {
                // An error before or during the start puts the panel back to SignIn and closes any
                // listener held by the current service.
                CurrentSignStep.Value = SignStep.SignIn;
                CancelAuthorize();
                Umbrella.Common.Log.Logger.Error(LogCategory.UIModules_OAuthSettings, "SignIn Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Stops the current attempt's listener without raising AuthorizeCompleted, so
        /// CurrentSignStep stays Signing unless the caller resets it.
        /// </summary>
        public void CancelAuthorize()
        {
            _authorizeServices?.CancelAuthorize();
        }

        /// <summary>
        /// Derives the display from OAuthData. Not signed in gives no account and SignIn. Signed in
        /// and valid shows the account name, with SignOut if the token has not expired, or SignIn
        /// plus the expired message if it has. Signed in but invalid shows an empty name, SignIn
        /// and the invalid message.
        /// </summary>
        public void InitializationValue()
        {
            AccountName.Value = Resources.OAUTH_SETTINGS_NO_ACCOUNT;
            CurrentSignStep.Value = SignStep.SignIn;
            OAuthErrorMessage.Value = string.Empty;
            ErrorStatus.Value = Visibility.Collapsed;

            if (OAuthData.IsSignIn)
            {
                if (OAuthData.IsValid)
                {
                    AccountName.Value = OAuthData.AccountName!;
                    if (!OAuthData.IsExpired)
                    {
                        CurrentSignStep.Value = SignStep.SignOut;
                    }
                    else
                    {
                        OAuthErrorMessage.Value = Resources.OAUTH_SETTINGS_TOKEN_EXPIRED;
                        ErrorStatus.Value = Visibility.Visible;
                    }
                }
                else
                {
                    AccountName.Value = string.Empty;
                    OAuthErrorMessage.Value = Resources.OAUTH_SETTINGS_TOKEN_INVALID;
                    ErrorStatus.Value = Visibility.Visible;
                }
            }
        }

        public bool IsSigning()
        {
            return CurrentSignStep.Value == SignStep.Signing;
        }
    }
}
