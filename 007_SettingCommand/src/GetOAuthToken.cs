using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommandLine;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using UmbrellaUIModules.ApplicationSettings.Services.OAuth;
using System.IO;

namespace SettingCommand
{
    /// <summary>
    /// The representation of the Get OAuth token outcomes.
    /// </summary>
    internal class GetOAuthToken
    {
        /// <summary>
        /// Shared static state for one run. Execute fills these before any helper reads them, and
        /// every helper depends on them being set.
        /// </summary>
        private static AuthorizeServices _authorizeServices = null;

        /// <summary>
        /// ParserResult.
        /// </summary>
        private static ParserResult<object> ParserResult { get; set; }

        /// <summary>
        /// Configuration section proxy.
        /// </summary>
        private static ConfigurationSectionProxy SectionProxy { get; set; }

        /// <summary>
        /// OAuth data instance.
        /// </summary>
        private static OAuthData OAuthData { get; set; }

        /// <summary>
        /// OAuth authentication type value.
        /// </summary>
        private static AuthenticationType OAuthAuthenticationTypeValue { get; set; }

        /// <summary>
        /// Provider name.
        /// </summary>
        private static string ProviderName { get; set; }

        /// <summary>
        /// Execute the get OAuth token process.
        /// </summary>
        /// <param name="getOAuthTokenOptions">Getoauthtoken option instance already validated before.</param>
        /// <param name="parserResult">Parserresult instance already validated before.</param>
        /// <returns>Exit code. 0 is success, except 0 is fail.</returns>
        internal static int Execute(GetOAuthTokenOptions getOAuthTokenOptions, ParserResult<object> parserResult)
        {
            // This must be set before ValidateOptions, because a failed check prints Usage, and
            // Usage builds its help text from ParserResult.
            ParserResult = parserResult;
            // ProviderName is used for logging, for the token file path, and for choosing the
            // authentication type. It is taken before validation so the checks see the raw option.
            ProviderName = getOAuthTokenOptions.Provider;

            // Validate options
            ValidateOptions(getOAuthTokenOptions);

            // Log command start
            LogCommandStart();
            Program.logger.WriteLine("State: Start", true);

            // The token file location depends only on the provider name. The same path is used
            // both to load and to save, so a refreshed or new token replaces the old one.
            string tokenPath = OAuthTokenHelper.GetTokenFilePath(ProviderName);

            // Validation runs before this try block. Its Environment.Exit path is therefore not
            // turned into a logged exception here.
            try
            {
                // Convert provider to authentication type
                OAuthAuthenticationTypeValue = ConvertProviderToAuthenticationType(ProviderName);

                // Try to use existing token first
                if (TryRefreshExistingToken(tokenPath))
                {
                    return 0;
                }

                // Perform new authentication
                return ExecuteNewAuthentication(tokenPath);
            }
            catch (Exception e)
            {
                HandleAuthenticationError(e);
                // The exception is reported in the State and Result lines, and a nonzero exit
                // code marks the run as failed.
                return 1;
            }
        }

        /// <summary>
        /// Validate command line options.
        /// </summary>
        /// <param name="options">Getoauthtoken option instance already validated before.</param>
        private static void ValidateOptions(GetOAuthTokenOptions options)
        {
            // Checks run in list order, and the first failure ends the process. The null check
            // comes first so that IsValidOAuthProviders is only reached with a non-null provider.
            new List<(Func<bool> verifyFunc, string errorMessageText)>()
            {
                (() => options.Provider != null, "No provider option set. Specify an provider using the --provider option."),
                (() => OAuthProviders.IsValidOAuthProviders(options.Provider), "The provider of OAuth token you specified for --provider is not valid.")

            }.ForEach(VerifyOptionsAndExitIfNotEnough);
        }

        /// <summary>
        /// Log command start information.
        /// </summary>
        private static void LogCommandStart()
        {
            Logger.Inform(LogCategory.System, "========================================");
            Logger.Inform(LogCategory.System, "GetOAuthToken command execution started");
            Logger.Inform(LogCategory.System, "Provider: " + ProviderName);
            Logger.Inform(LogCategory.System, "========================================");
        }

        /// <summary>
        /// Convert provider name to AuthenticationType enum value.
        /// </summary>
        /// <param name="provider">Provider name.</param>
        /// <returns>AuthenticationType enum value.</returns>
        private static AuthenticationType ConvertProviderToAuthenticationType(string provider)
        {
            // The match is exact and case-sensitive: any other validated value becomes Google. For
            // example, "outlook" in lower case would map to Google unless IsValidOAuthProviders
            // rejects it.
            return provider == "Outlook" ? AuthenticationType.OutLook : AuthenticationType.Google;
        }

        /// <summary>
        /// Try to refresh existing token from file.
        /// </summary>
        /// <param name="tokenPath">Token file path.</param>
        /// <returns>True if the existing token was refreshed; false if new authentication is needed.</returns>
        private static bool TryRefreshExistingToken(string tokenPath)
        {
            // A missing file is not an error. It simply leads to a new browser sign-in.
            if (!File.Exists(tokenPath))
            {
                Logger.Inform(LogCategory.System, "No token file found");
                return false;
            }

            // Load token from file
            Logger.Inform(LogCategory.System, "Loading existing token...");
            // The result is stored in the shared OAuthData, so a successful refresh updates and
            // saves this same instance.
            OAuthData = OAuthTokenHelper.LoadOAuthDataFromFile(tokenPath, LogCategory.System);

            // A file saved for the other provider counts as invalid. Switching --provider
            // therefore forces a new sign-in instead of reusing a token from the other provider.
            if (OAuthData == null || OAuthData.AuthenticationType != OAuthAuthenticationTypeValue)
            {
                Logger.Warn(LogCategory.System, "Invalid token file");
                return false;
            }

            // AccountName is only read after the null check above.
            Logger.Inform(LogCategory.System, "Token loaded. Account: " + OAuthData.AccountName);

            // Check if user is signed in
            if (!OAuthData.IsSignIn)
            {
                // A token marked signed-out is not refreshed, even if it still holds a refresh
                // token.
                Logger.Inform(LogCategory.System, "User not signed in");
                return false;
            }

            // Try to refresh the token if it's expired or near expiration
            return TryRefreshToken(tokenPath);
        }

        /// <summary>
        /// Try to refresh the token if it's expired or near expiration.
        /// </summary>
        /// <param name="tokenPath">Token file path.</param>
        /// <returns>True if successfully refreshed or existing token is valid; false if need new authentication.</returns>
        private static bool TryRefreshToken(string tokenPath)
        {
            // Check if token is null or empty
            if (string.IsNullOrEmpty(OAuthData.RefreshToken))
            {
                // Without a refresh token there is nothing to exchange, so a new sign-in follows.
                LogTokenError(Resources.Resources.OAUTH_SETTINGS_TOKEN_INVAILD);
                return false;
            }

            // Token might be expired, refresh it
            Logger.Inform(LogCategory.System, "Refreshing token...");
            // A new proxy is created for each attempt. ExecuteNewAuthentication replaces it again
            // if the refresh fails.
            SectionProxy = new ConfigurationSectionProxy();

            // .Result blocks until the request finishes. Item1 is the outcome, Item2 the new
            // refresh token and Item3 the new access token, which is the order UpdateAndSaveToken
            // expects below.
            var result = (new OutlookOAuthCapability(SectionProxy, "YOUR_OUTLOOK_CLIENT_ID", "http://localhost:55850/")).RefreshTokensAsync(OAuthData.RefreshToken).Result;

            if (result.Item1 == RequestTokensResult.Success)
            {
                // The arguments are swapped on purpose to match the parameter order (accessToken,
                // refreshToken).
                UpdateAndSaveToken(tokenPath, result.Item3, result.Item2);
                LogRefreshSuccess();
                return true;
            }

            // Handle refresh token expired or invalid error specially
            if (result.Item1 == RequestTokensResult.RefreshTokenExpiredOrInvalid)
            {
                // An expired or revoked refresh token gets its own message. Every other
                // non-success result is reported as invalid. Both cases fall through to a new
                // sign-in.
                LogTokenError(Resources.Resources.OAUTH_SETTINGS_TOKEN_EXPIRED);
            }
            else
            {
                LogTokenError(Resources.Resources.OAUTH_SETTINGS_TOKEN_INVAILD);
            }

            // Refresh failed, need new authentication
            return false;
        }

        /// <summary>
        /// Log token error with standard format.
        /// </summary>
        /// <param name="errorMessage">Error message.</param>
        private static void LogTokenError(string errorMessage)
        {
            Logger.Error(LogCategory.System, errorMessage);
            // State and Result always carry the same text, so a reader of either line sees the
            // same outcome.
            Program.logger.WriteLine("State: " + errorMessage, true);
            Program.logger.WriteLine("Result: " + errorMessage, true);
        }

        /// <summary>
        /// Update token data and save to file.
        /// </summary>
        /// <param name="tokenPath">Token file path.</param>
        /// <param name="accessToken">New access token.</param>
        /// <param name="refreshToken">New refresh token.</param>
        private static void UpdateAndSaveToken(string tokenPath, string accessToken, string refreshToken)
        {
            OAuthData.AccessToken = accessToken;
            OAuthData.RefreshToken = refreshToken;
            // The flags are reset so the saved file describes the token just issued, not the state
            // it was loaded with.
            OAuthData.IsValid = true;
            OAuthData.IsExpired = false;
            // The file is written only after all four fields are updated, so it never holds a mix
            // of old and new values.
            OAuthTokenHelper.SaveOAuthDataToFile(tokenPath, OAuthData, LogCategory.System);
        }

        /// <summary>
        /// Log refresh success information.
        /// </summary>
        private static void LogRefreshSuccess()
        {
            Logger.Inform(LogCategory.System, "Token refreshed successfully");
            Logger.Inform(LogCategory.System, "========================================");
            Program.logger.WriteLine("State: Success", true);
            Program.logger.WriteLine("Result: Success", true);
        }

        /// <summary>
        /// Execute new OAuth authentication.
        /// </summary>
        /// <param name="tokenPath">Token file path.</param>
        /// <returns>Exit code 0 for success.</returns>
        private static int ExecuteNewAuthentication(string tokenPath)
        {
            // Token doesn't exist or refresh failed, perform authentication
            Logger.Inform(LogCategory.System, "Starting OAuth authentication for " + ProviderName);

            // This discards any token loaded earlier. Only the type is set here; the rest comes
            // from the authorization result.
            OAuthData = new OAuthData
            {
                AuthenticationType = OAuthAuthenticationTypeValue
            };

            // A fresh proxy keeps this sign-in independent of the one used by the failed refresh
            // attempt.
            SectionProxy = new ConfigurationSectionProxy();

            // Create authorize service
            _authorizeServices = new AuthorizeServices(
                OAuthAuthenticationTypeValue,
                SectionProxy,
                "YOUR_OUTLOOK_CLIENT_ID",
                "55950"
            );

            // Start authorization and wait for result
            OAuthState state = Task.Run(() =>
            {
                // Completion is signalled through the event, not a return value, so this source
                // bridges the event to a task that can be waited on.
                var tcs = new TaskCompletionSource<OAuthState>();
                
                // The handler is attached before StartAuthorize, so a completion raised during
                // start is not lost.
                _authorizeServices.AuthorizeCompleted += (s, e) =>
                {
                    // The result is handled and saved before the task completes. Execute therefore
                    // returns only after the file and log lines are written.
                    HandleAuthorizationResult(e.State, e.OAuthData, tokenPath);
                    
                    // Signal completion
                    tcs.TrySetResult(e.State);
                };

                _authorizeServices.StartAuthorize();

                // Task.Run unwraps this inner task, so the Result below waits until the event
                // fires, not just until StartAuthorize returns.
                return tcs.Task;
            }).Result;

            // Outcomes are reported through the log lines; only a successful sign-in exits with 0.
            return state == OAuthState.Success ? 0 : 1;
        }

        /// <summary>
        /// Handle authorization result.
        /// </summary>
        /// <param name="state">Authorization state.</param>
        /// <param name="oAuthData">OAuth data from authorization.</param>
        /// <param name="tokenPath">Token file path.</param>
        private static void HandleAuthorizationResult(OAuthState state, OAuthData oAuthData, string tokenPath)
        {
            switch (state)
            {
                case OAuthState.Success:
                    // Only this branch saves a token. Timeout, failure and cancel leave any
                    // existing file untouched.
                    HandleAuthenticationSuccess(oAuthData, tokenPath);
                    break;

                case OAuthState.TimeOut:
                    HandleAuthenticationTimeout();
                    break;

                case OAuthState.Failed:
                    HandleAuthenticationFailure();
                    break;

                case OAuthState.Cancel:
                    HandleAuthenticationCancel();
                    break;

                default:
                    // Any state not listed above is written out by its enum name.
                    HandleAuthenticationError(state);
                    break;
            }
        }

        /// <summary>
        /// Handle successful authentication.
        /// </summary>
        /// <param name="oAuthData">OAuth data from successful authentication.</param>
        /// <param name="tokenPath">Token file path.</param>
        private static void HandleAuthenticationSuccess(OAuthData oAuthData, string tokenPath)
        {
            // The result from the service replaces the placeholder created in
            // ExecuteNewAuthentication.
            OAuthData = oAuthData;
            Logger.Inform(LogCategory.System, "Authentication successful. Account: " + OAuthData.AccountName);

            // Save token to file
            OAuthTokenHelper.SaveOAuthDataToFile(tokenPath, OAuthData, LogCategory.System);

            Logger.Inform(LogCategory.System, "========================================");
            Program.logger.WriteLine("State: Success", true);
            Program.logger.WriteLine("Result: Success", true);
        }

        /// <summary>
        /// Handle authentication timeout.
        /// </summary>
        private static void HandleAuthenticationTimeout()
        {
            Logger.Error(LogCategory.System, "Authentication timed out");
            Logger.Inform(LogCategory.System, "========================================");
            Program.logger.WriteLine("State: Authentication timeout", true);
            Program.logger.WriteLine("Result: Authentication timeout", true);
        }

        /// <summary>
        /// Handle authentication failure.
        /// </summary>
        private static void HandleAuthenticationFailure()
        {
            Logger.Error(LogCategory.System, "Authentication failed");
            Logger.Inform(LogCategory.System, "========================================");
            Program.logger.WriteLine("State: Authentication failed", true);
            Program.logger.WriteLine("Result: Authentication failed", true);
        }

        /// <summary>
        /// Handle authentication cancellation.
        /// </summary>
        private static void HandleAuthenticationCancel()
        {
            Logger.Warn(LogCategory.System, "Authentication cancelled by user");
            Logger.Inform(LogCategory.System, "========================================");
            Program.logger.WriteLine("State: Cancelled by user", true);
            Program.logger.WriteLine("Result: Cancelled by user", true);
        }

        /// <summary>
        /// Handle authentication error with state.
        /// </summary>
        /// <param name="state">Authorization state.</param>
        private static void HandleAuthenticationError(OAuthState state)
        {
            Logger.Error(LogCategory.System, string.Format("Authentication error: {0}", state));
            Logger.Inform(LogCategory.System, "========================================");
            Program.logger.WriteLine(string.Format("State: {0}", state), true);
            Program.logger.WriteLine(string.Format("Result: {0}", state), true);
        }

        /// <summary>
        /// Handle authentication error with exception.
        /// </summary>
        /// <param name="e">Exception details.</param>
        private static void HandleAuthenticationError(Exception e)
        {
            Logger.Error(LogCategory.System, "Unexpected error during authentication");
            Logger.Error(LogCategory.System, "Exception: " + e.GetType().Name + " - " + e.Message);
            Logger.Inform(LogCategory.System, "========================================");
            // The exception type name is included so the State line identifies the failure without
            // the log file.
            Program.logger.WriteLine("State: " + e.GetType().Name + ": " + e.Message, true);
            Program.logger.WriteLine("Result: " + e.GetType().Name + ": " + e.Message, true);
        }

        /// <summary>
        /// Usage string.
        /// </summary>
        private static string Usage
        {
            get
        {
            // The help text is wrapped at 80 columns. The handlers passed here return their input
            // unchanged.
            return CommandLine.Text.HelpText.AutoBuild(
            ParserResult,
            (h) => { return h; },
            (e) => { return e; },
            false, 80);
            }
        }

        /// <summary>
        /// Verify options by the verifiable function set and exit the application if you want to exit.
        /// </summary>
        /// <param name="verifyFuncAndErrMsgPair">Verifiable function set.</param>
        private static void VerifyOptionsAndExitIfNotEnough((Func<bool> verifyFunc, string errorMessageText) verifyFuncAndErrMsgPair)
        {
            if (verifyFuncAndErrMsgPair.verifyFunc())
            {
                return;
            }

            // The border is as wide as the message. For example, a 40-character message gets 40
            // dashes above and below it.
            var bordLine = new string('-', verifyFuncAndErrMsgPair.errorMessageText.Length);
            Console.WriteLine(bordLine);
            Console.WriteLine(verifyFuncAndErrMsgPair.errorMessageText);
            Console.WriteLine(bordLine);
            Console.WriteLine(Usage);
            Logger.Error(LogCategory.System, "Invalid parameter: " + verifyFuncAndErrMsgPair.errorMessageText);
            Program.logger.WriteLine("State: Invalid parameter", true);
            Program.logger.WriteLine("Result: Invalid parameter", true);
            // This ends the process immediately, so the remaining checks and the command itself
            // never run after a failed option.
            Environment.Exit(ExitCode.ToExitCode(AppLayerResult.FailedOptionValue));
        }
    }
}
