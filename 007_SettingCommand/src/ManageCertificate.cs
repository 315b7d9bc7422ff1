/*
 * Runs a certificate-management command. It checks the options, discovers devices on the network,
 * lists their certificate status, can deploy certificates, writes a CSV report and can email that
 * report. Execute drives the whole flow in order and blocks on each asynchronous call with Wait or
 * Result. It first stores the parser result in a static field, which the option checker needs to
 * print usage before it ends the process. Targets come from an optional sections file that
 * rewrites the configuration's target settings in place. The email step picks OAuth or SMTP from
 * configuration, and SendEmailViaOAuthAsync refreshes a stored token before sending one message
 * per recipient.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.CertificationInfo;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.BusinessLogic.Mail;
using Umbrella.PF.Control.Deploy.Extensions;

namespace SettingCommand
{
    /// <summary>
    /// Static command handler. Its only state is the parser result that Execute stores and
    /// VerifyOptionsAndExitIfNotEnough reads through Usage.
    /// </summary>
    class ManageCertificate
    {
        /// <summary>
        /// Set by Execute before any option check runs. Usage reads it, so an earlier check would
        /// build help text from a null result.
        /// </summary>
        private static ParserResult<object> _parserResult;
        /// <summary>
        /// Rebuilt on every access. The identity lambdas pass the generated help text and examples
        /// through unchanged.
        /// </summary>
        private static string Usage => HelpText.AutoBuild(_parserResult, h => h, e => e);

        /// <summary>
        /// Returns a process exit code. It can also end the process early through
        /// VerifyOptionsAndExitIfNotEnough when a required option is absent. The certificate type
        /// defaults to SSL and is passed to both the listing and the deployment calls.
        /// </summary>
        internal static int Execute(
            ManageCertificateCommandOptions manageCertificateCommandOptions,
            ParserResult<object> parserResult,
            CertificateType certificateType = CertificateType.SSL
        )
        {
            Program.logger.WriteLine($"State: Start");

            // Must happen before the checks below, because a failing check prints Usage from this
            // field.
            _parserResult = parserResult;

            Program.ExitIfAnyOptionValueMissing(
                (manageCertificateCommandOptions.Password, "--password"),
                (manageCertificateCommandOptions.DeviceCertificatePassword, "--devcertpassword")
            );

            // The checks run in list order, and the first failing one ends the process. So only
            // the earliest missing requirement is reported.
            new List<(Func<bool>, string)>
            {
                (() => manageCertificateCommandOptions.IsSpecifyingResultFilePath(), "You must specify a result file by --result."),
                (() => manageCertificateCommandOptions.IsSpecifyingPassword(), "You must specify a password by --password."),
                (() => manageCertificateCommandOptions.IsSpecifyingPeriod(), "You must specify a period by --period."),
                (() => manageCertificateCommandOptions.IsSpecifyingListOnlyOrInputDir(), "You must specify either --inputdir or --listonly.")
            }.ForEach(VerifyOptionsAndExitIfNotEnough);

            // These are the live configuration objects, not copies, so every change below alters
            // the settings that discovery and email read later.
            var configurationControl = Program.configuration;
            var configurationSectionDeviceTarget = configurationControl.SectionDeviceTarget;
            var configurationTargetIpRanges = configurationControl.SectionDeviceTargetIpRanges;

            // discover

            configurationSectionDeviceTarget.EnableUsb = configurationSectionDeviceTarget.EnableSolvadex = false;
            // Targets saved in configuration are cleared, so only addresses from the sections file
            // are probed. With no file, discovery falls back to broadcast alone.
            configurationSectionDeviceTarget.UnicastAddresses.Clear();
            configurationTargetIpRanges.Clear();
            configurationSectionDeviceTarget.BroadcastAddresses.Clear();
            // The single broadcast target, used only when the file yields no unicast address or
            // range (see below).
            configurationSectionDeviceTarget.BroadcastAddresses.Add("255.255.255.255");

            // Despite the name, this list holds the addresses resolved from nodename entries, not
            // the names themselves.
            List<string> nodeNamesOfSettings = new List<string>();
            List<string> macAddressesOfSettings = new List<string>();
            List<string> serialNumbersOfSettings = new List<string>();

            // Without a file, none of the three filter lists get entries, so every valid
            // discovered device is kept.
            if (manageCertificateCommandOptions.FilePath != null)
            {
                using (StreamReader sr = new StreamReader(manageCertificateCommandOptions.FilePath))
                {
                    string currentTarget = null;

                    // The file is a set of sections. A header line such as "[ip]" selects how the
                    // lines after it are read, until the next header.
                    while (sr.EndOfStream == false)
                    {
                        string line = sr.ReadLine();

                        // Blank lines are skipped in every section, including before the first
                        // header.
                        if (line == null || line.IsEmpty())
                        {
                            continue;
                        }

                        if (line.First() == '[')
                        {
                            // Takes the text between the leading '[' and the first ']'. For
                            // example, "[serial_number]" yields "serial_number". A header must
                            // contain ']' for the length to be valid.
                            currentTarget = line.Substring(1, line.IndexOf(']') - 1);
                            continue;
                        }

                        // Section names match case-sensitively. Lines before any header (null
                        // target) or under an unknown name fall through the switch and are
                        // ignored.
                        switch (currentTarget)
                        {
                            case "ip":
                                if (line.Any(c => c == '-'))
                                {
                                    string[] ips = line.Split('-');
                                    configurationTargetIpRanges.Add(new ConfigurationTargetIpRange
                                    {
                                        Start = ips[0],
                                        End = ips[1]
                                    });
                                }
                                else
                                {
                                    configurationSectionDeviceTarget.UnicastAddresses.Add(line);
                                }

                                break;

                            case "nodename":
                                // Resolves the host name to an address, in the IPv6 or IPv4 family
                                // chosen by --ipv6. The device is then probed by unicast at that
                                // address.
                                string ip = IpUtil.GetIpAddressByHost(line, manageCertificateCommandOptions.UseIpv6);
                                configurationSectionDeviceTarget.UnicastAddresses.Add(ip);
                                nodeNamesOfSettings.Add(ip);
                                break;

                            case "mac":
                                // Hyphen separators become colons before the case-insensitive
                                // comparison in the discovery callback. For example,
                                // "00-1B-2C-3D-4E-5F" is stored as "00:1B:2C:3D:4E:5F".
                                macAddressesOfSettings.Add(line.Replace('-', ':'));
                                break;

                            case "serial_number":
                                serialNumbersOfSettings.Add(line);
                                break;
                        }
                    }
                }
            }

            // Unicast is enabled when the file gave at least one address or range, and broadcast
            // is enabled only otherwise. A file holding only mac or serial_number entries still
            // discovers by broadcast and filters the replies.
            configurationSectionDeviceTarget.EnableUnicast = configurationSectionDeviceTarget.UnicastAddresses.Any() || configurationTargetIpRanges.Any();
            configurationSectionDeviceTarget.EnableBroadcast = !configurationSectionDeviceTarget.EnableUnicast;
            
            List<DeviceData> discoveredDevices = new List<DeviceData>();

            // The token source is never cancelled here, so discovery runs until
            // DiscoverDeviceAsync completes on its own. Wait blocks until then.
            using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource())
            {
                Console.Write(Resources.Resources.DISCOVERING);
                new Discovery()
                    .DiscoverDeviceAsync(
                        deviceData =>
                        {
                            // Devices that fail IsValidForMdt are dropped before any progress dot
                            // is printed.
                            if (
                                !deviceData.IsValidForMdt()
                            )
                            {
                                return;
                            }

                            Console.Write(".");

                            // MAC and serial filters combine as OR. If either list has entries, a
                            // device is kept when it matches any listed MAC or any listed serial,
                            // ignoring case. With both lists empty, no filter applies.
                            if (macAddressesOfSettings.Any() || serialNumbersOfSettings.Any())
                            {
                                var isMatchedOfMacAddress = macAddressesOfSettings.Any(
                                    macAddress => macAddress.Equals(
                                        deviceData.MacAddress,
                                        StringComparison.InvariantCultureIgnoreCase
                                    )
                                );

                                var isMatchedOfSerialNumber = serialNumbersOfSettings.Any(
                                    serialNumber => serialNumber.Equals(
                                        deviceData.Serial,
                                        StringComparison.InvariantCultureIgnoreCase
                                    )
                                );

                                if (
                                    !isMatchedOfMacAddress
                                    && !isMatchedOfSerialNumber
                                )
                                {
                                    return;
                                }
                            }

                            var isMatchedOfNodeName = nodeNamesOfSettings.Any(
                                nodeName => nodeName.Equals(
                                    deviceData.NodeName,
                                    StringComparison.InvariantCultureIgnoreCase
                                )
                            );

                            discoveredDevices.Add(deviceData);
                        },
                        configurationControl, cancellationTokenSource.Token
                    )
                    .Wait();

                // Ends the line of progress dots.
                Console.WriteLine(String.Empty);
            }

            {
                Logger.Inform(LogCategory.PF, $"{discoveredDevices.Count} devices have been discovered.");
                Console.WriteLine($"{discoveredDevices.Count} devices have been discovered.");

                // Devices whose certificate-info capability is not Supported are kept aside. They
                // are taken out of the listing and deployment input and reported later as "Not
                // supported" CSV rows.
                var unsupportedDevices = discoveredDevices
                    .Where(discoveredDevice => discoveredDevice.PhoenixCapability.CertificationInfo != PhoenixCapability.CapabilityStatus.Supported)
                    .ToList();

                foreach (var unsupportedDevice in unsupportedDevices)
                {
                    discoveredDevices.Remove(unsupportedDevice);
                }

                // Queries certificate information from each supported device, using the device
                // password and the --period value, and blocks until it finishes.
                var callbackResults = ListCertInfoManager.ListCertInfoAsync(
                    configurationControl,
                    discoveredDevices,
                    manageCertificateCommandOptions.Password,
                    manageCertificateCommandOptions.Period,
                    certificateType
                ).Result;

                var finalCallbackResults = new List<ManageCertCallbackResult>();
                // In list-only mode, every listing result goes straight to the report and nothing
                // is deployed.
                if (manageCertificateCommandOptions.ListOnly)
                {
                    finalCallbackResults.AddRange(callbackResults);
                }
                else
                {
                    // Only devices whose listing succeeded are handed to deployment. When there
                    // are none, the deployment call is skipped entirely.
                    var manageCertCallbackOKResults = callbackResults.Where(manageCertCallbackResult => manageCertCallbackResult.Result == CallbackResult.OK).ToList();
                    if (manageCertCallbackOKResults.Count != 0)
                    {
                        // The progress callback is empty, so deployment reports nothing to the
                        // console while it runs. The returned results replace the OK listing
                        // results in the report.
                        var completedResults = new Deploy().ManageCertificateAsync(
                            callbackResult =>
                            { },
                            discoveredDevices,
                            manageCertificateCommandOptions,
                            configurationControl,
                            manageCertCallbackOKResults,
                            default,
                            certificateType
                        ).Result;

                        finalCallbackResults.AddRange(completedResults);
                    }

                    // Listing failures are appended after the deployment results and echoed to the
                    // log and console. The predicate is true for non-OK results, despite its
                    // variable name.
                    finalCallbackResults.AddRange(callbackResults.Where(manageCertCallbackResult =>
                    {
                        var isSuccessOfManageCertCallbackResult = manageCertCallbackResult.Result != CallbackResult.OK;
                        if (isSuccessOfManageCertCallbackResult)
                        {
                            // An address that fails validation for the chosen IP family is shown
                            // as an empty string rather than the raw value.
                            var ip = IpUtil.IsValidIpAddress(manageCertCallbackResult.DeviceData.Ip, manageCertificateCommandOptions.UseIpv6) ? manageCertCallbackResult.DeviceData.Ip : String.Empty;
                            Logger.Inform(LogCategory.Application, $"The device {ip}: {McommonProfile.ConvertResultToMessage(manageCertCallbackResult.Result)}");
                            Console.WriteLine($"    The device {ip}: {McommonProfile.ConvertResultToMessage(manageCertCallbackResult.Result)}");
                        }

                        return isSuccessOfManageCertCallbackResult;
                    }));
                }

                // Ensures the folder for the result file is present before the CSV is written.
                Util.MakeSureFolderPath(manageCertificateCommandOptions.ResultFilePath);

                // Column order of the report. ManageCertResultForCsv supplies values for these
                // headers.
                string[] headerFieldNames = { "IpAddress", "NodeName", "CommonName", "ActionNeeded", "CurrentExpiryDate", "NewExpiryDate" };
                var resultToWriteCsv = new List<ManageCertResultForCsv>();

                // A failed device yields one row carrying the result message. A successful one
                // yields one row per entry in its CertInfoToDeployList, so a device with three
                // certificates adds three rows and one with none adds no rows.
                foreach (var manageCertCallbackResult in finalCallbackResults)
                {
                    if (manageCertCallbackResult.Result != CallbackResult.OK)
                    {
                        var ip = IpUtil.IsValidIpAddress(manageCertCallbackResult.DeviceData.Ip, manageCertificateCommandOptions.UseIpv6) ? manageCertCallbackResult.DeviceData.Ip : String.Empty;
                        resultToWriteCsv.Add(new ManageCertResultForCsv(ip, manageCertCallbackResult.DeviceData.NodeName, McommonProfile.ConvertResultToMessage(manageCertCallbackResult.Result)));
                    }
                    else
                    {
                        resultToWriteCsv.AddRange(manageCertCallbackResult.CertInfoToDeployList.Select(
                         certInfoToDeploy => new ManageCertResultForCsv(certInfoToDeploy)
                     ));
                    }
                }

                // Unsupported devices always come last in the CSV, each with ActionNeeded set to
                // "Not supported".
                resultToWriteCsv.AddRange(unsupportedDevices.Select(unsupportedDevice =>
                {
                    var ip = IpUtil.IsValidIpAddress(unsupportedDevice.Ip, manageCertificateCommandOptions.UseIpv6) ? unsupportedDevice.Ip : String.Empty;
                    Logger.Inform(LogCategory.Application, $"The device {ip}: Not supported");
                    Console.WriteLine($"    The device {ip}: Not supported");
                    return new ManageCertResultForCsv(ip, unsupportedDevice.NodeName, "Not supported");
                }));

                Console.WriteLine(String.Empty);
                Console.WriteLine(Resources.Resources.WRITING_RESULT_FILE);

                try
                {
                    ListCertInfoManager.WriteCsv(manageCertificateCommandOptions.ResultFilePath, resultToWriteCsv, headerFieldNames,       
                                                manageCertificateCommandOptions.CsvDelimiter);
                }
                catch (Exception e)
                {
                    // The inner exception's message is preferred when present, since it usually
                    // holds the specific I/O cause.
                    Logger.Error(LogCategory.Application, e.InnerException != null ? e.InnerException.Message : e.Message);
                    Console.WriteLine(e.InnerException != null ? e.InnerException.Message : e.Message);

                    Program.logger.WriteLine($"State: Error");
                    Program.logger.WriteLine($"Result: Done");

                    // A failed CSV write ends the command before any email is attempted.
                    return ExitCode.ToExitCode(CallbackResult.NG_FILE_OPERATION);
                }

                if (manageCertificateCommandOptions.EmailResult)
                {
                    Console.WriteLine(Resources.Resources.SENDING_EMAIL);

                    var needActionRequired = false;

                    // The flag becomes true if any row's ActionNeeded text lacks "No action
                    // needed.". An empty report leaves it false, so the title still gets the
                    // suffix.
                    foreach (var resultToWrite in resultToWriteCsv.Where(result => result.ActionNeeded.Contains("No action needed.") == false))
                    {
                        needActionRequired = true;
                    }

                    if (needActionRequired == false)
                    {
                        // This changes the options object itself, so the suffixed title is used
                        // for every recipient on both mail paths.
                        manageCertificateCommandOptions.EmailTitle += " (No action needed.)";
                    }

                    string fileName;
                    string fileContent;

                    try
                    {
                        // Only the bare file name, without folder, is used as the attachment name.
                        // The content is read separately and sent as text.
                        fileName = new FileInfo(manageCertificateCommandOptions.ResultFilePath).Name;
                        fileContent = File.ReadAllText(manageCertificateCommandOptions.ResultFilePath);

                    }
                    catch (Exception e)
                    {
                        Logger.Error(LogCategory.Application, e.Message);

                        Program.logger.WriteLine($"State: Error email");
                        Program.logger.WriteLine($"Result: Done");

                        // Adds a fixed offset to the file-operation code, so a read failure during
                        // emailing maps from a different value than the CSV write failure above.
                        return ExitCode.ToExitCode(CallbackResult.NG_FILE_OPERATION + 10000);
                    }

                    // Any authentication method other than OAuth goes through the SMTP branch.
                    var useOAuth = configurationControl.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth;
                    var failedEmailToAddress = new List<string>();
                    string oauthErrorMessage = null;

                    if (useOAuth)
                    {
                        // OAuth email sending
                        if (!String.IsNullOrEmpty(manageCertificateCommandOptions.EmailFrom))
                        {
                            Logger.Warn(LogCategory.Application, "--emailfrom option is ignored when using OAuth authentication.");
                            Console.WriteLine("Warning: --emailfrom option is ignored. Email will be sent from the OAuth account.");
                        }

                        // Blocks on the OAuth send. A token problem reports every recipient as
                        // failed, so the command then exits with the mail-connection code.
                        var result = SendEmailViaOAuthAsync(
                            manageCertificateCommandOptions.EmailTo,
                            manageCertificateCommandOptions.EmailTitle,
                            fileName,
                            fileContent
                        ).Result;
                        
                        var failedOAuthEmails = result.Item2;
                        oauthErrorMessage = result.Item3;
                        
                        failedEmailToAddress.AddRange(failedOAuthEmails);
                    }
                    else
                    {
                        // SMTP email sending
                        foreach (var toAddress in manageCertificateCommandOptions.EmailTo)
                        {
                            // The same configuration is rebuilt for each recipient from the SMTP
                            // settings section. Only the To address changes between sends.
                            var smtpConfig = new SmtpConfig
                            {
                                ServerName = configurationControl.SectionSmtpSettings.ServerName,
                                ServerPort = configurationControl.SectionSmtpSettings.ServerPort,
                                Auth = configurationControl.SectionSmtpSettings.Auth == SmtpSettingAuth.SmtpAuth ? SmtpConfig.SettingAuth.On : SmtpConfig.SettingAuth.Off,
                                AuthUsername = configurationControl.SectionSmtpSettings.AuthUsername,
                                AuthPassword = configurationControl.SectionSmtpSettings.AuthPassword,
                                Ssl = ((Func<SmtpConfig.SettingSsl>)(() =>
                                {
                                    // The Tls setting maps to Automatic rather than On; SSL with
                                    // the certificate ignored to On without the check; any other
                                    // value disables SSL.
                                    switch (configurationControl.SectionSmtpSettings.Ssl)
                                    {
                                        case SmtpSettingSsl.SslIgnoreCertificate:
                                        case SmtpSettingSsl.Ssl: return SmtpConfig.SettingSsl.On;
                                        case SmtpSettingSsl.Tls: return SmtpConfig.SettingSsl.Automatic;
                                        default: return SmtpConfig.SettingSsl.Off;
                                    }
                                }))(),
                                SslVerifyCertificate = configurationControl.SectionSmtpSettings.SslVerifyCertificate && configurationControl.SectionSmtpSettings.Ssl != SmtpSettingSsl.SslIgnoreCertificate
                            };

                            // Sends one message per address with an empty body and the report
                            // attached. Each send blocks before the next begins.
                            var emailCallbackResult = SendEmail.Send(
                                title: manageCertificateCommandOptions.EmailTitle,
                                message: String.Empty,
                                fromAddress: manageCertificateCommandOptions.EmailFrom,
                                toAddress: toAddress,
                                lang: Umbrella.PF.Protocol.Smtp.SmtpWrapper.BrSmtpEncoding.Base64,
                                smtpConfig: smtpConfig,
                                attachedFilePath: fileName,
                                timeout: 30,
                                fileContent: fileContent
                            ).Result;

                            // A failure is recorded and the loop carries on, so the remaining
                            // recipients are still tried.
                            if (emailCallbackResult.Result != CallbackResult.OK)
                            {
                                failedEmailToAddress.Add(toAddress);
                            }
                        }
                    }

                    // Also true when no recipients were given at all, so an empty --emailto list
                    // yields OK.
                    if (failedEmailToAddress.IsEmpty())
                    {
                        Console.WriteLine(String.Empty);

                        Program.logger.WriteLine($"State: Done");
                        Program.logger.WriteLine($"Result: Done");

                        return ExitCode.ToExitCode(CallbackResult.OK);
                    }
                    else
                    {
                        // The OAuth error text is null when only individual sends failed, so those
                        // cases log the generic message.
                        if (useOAuth && oauthErrorMessage != null)
                        {
                            Program.logger.WriteLine($"Result: " + oauthErrorMessage + " - Failed to send email to some recipients");
                        }
                        else
                        {
                            Program.logger.WriteLine($"Result: Failed to send email to some recipients");
                        }

                        return ExitCode.ToExitCode(CallbackResult.NG_MAIL_CONNECTION);
                    }
                }
                else
                {
                    // Path taken when no email was requested: the report was written and the
                    // command succeeds.
                    Console.WriteLine(String.Empty);

                    Program.logger.WriteLine($"State: Done");
                    Program.logger.WriteLine($"Result: Done");

                    return ExitCode.ToExitCode(CallbackResult.OK);
                }
            }
        }

        /// <summary>
        /// Ends the process when the predicate returns false. It prints the message between two
        /// dash lines of the same length, then the usage text. For example, "You must specify a
        /// period by --period." is 38 characters, so each dash line is 38 dashes.
        /// </summary>
        internal static void VerifyOptionsAndExitIfNotEnough((Func<bool>, string) verifyFuncAndErrMsgPair)
        {
            if (verifyFuncAndErrMsgPair.Item1.Invoke())
            {
                return;
            }

            var underlines = new string('-', verifyFuncAndErrMsgPair.Item2.Length);
            Console.WriteLine(underlines);
            Console.WriteLine(verifyFuncAndErrMsgPair.Item2);
            Console.WriteLine(underlines);

            Console.WriteLine(Usage);

            // Environment.Exit terminates the process, so Execute never resumes after a failed
            // check.
            Environment.Exit(ExitCode.ToExitCode(AppLayerResult.INVALID_PARAMETERS));
        }

        // OAuth email sending method
        private static async Task<(bool Success, List<string> FailedAddresses, string ErrorMessage)> SendEmailViaOAuthAsync(
            IEnumerable<string> emailToAddresses,
            string title,
            string fileName,
            string fileContent)
        {
            // Collects recipients whose individual send failed after a successful token refresh.
            var failedAddresses = new List<string>();

            try
            {
                // Materialized once so the count, the loop and the early returns all use the same
                // sequence.
                var toAddressesList = emailToAddresses.ToList();
                var toAddressCount = toAddressesList.Count();

                Logger.Inform(LogCategory.Application, $"Starting OAuth email send to {toAddressCount} recipient(s)");

                // Load OAuth token
                var tokenFilePath = OAuthTokenHelper.GetTokenFilePath("Outlook");


                // Each early return reports every recipient as failed, together with a short
                // reason that the caller adds to its result log line.
                if (!File.Exists(tokenFilePath))
                {
                    Logger.Error(LogCategory.Application, "OAuth token file not found. Please run 'getoauthtoken' command first.");
                    Program.logger.WriteLine($"State: Invalid token error");
                    return (false, toAddressesList, "Invalid token error");
                }

                var oauthData = OAuthTokenHelper.LoadOAuthDataFromFile(tokenFilePath, LogCategory.Application);
                if (oauthData == null)
                {
                    Logger.Error(LogCategory.Application, "OAuth token file is corrupted. Please run 'getoauthtoken' command again.");
                    Program.logger.WriteLine($"State: Invalid token error");
                    return (false, toAddressesList, "Invalid token error");
                }

                // The refresh token is what the refresh call needs, so a loaded file without one
                // cannot be used.
                if (String.IsNullOrEmpty(oauthData.RefreshToken))
                {
                    Logger.Error(LogCategory.Application, "OAuth token is invalid or expired. Please run 'getoauthtoken' command again.");
                    Program.logger.WriteLine($"State: Invalid token error");
                    return (false, toAddressesList, "Invalid token error");
                }

                Logger.Inform(LogCategory.Application, "Refreshing OAuth token...");

                // Create OAuth capability
                var oauthCapability = new Umbrella.Common.Data.OAuth.OutlookOAuthCapability(
                    Program.configuration.SectionProxy,
                    "YOUR_CLIENT_ID",  // Default Client ID for Outlook
                    "http://localhost:55850/"                 // Default Redirect URL for Outlook
                );

                // Refresh tokens
                var (refreshResult, newRefreshToken, newAccessToken) = await oauthCapability.RefreshTokensAsync(oauthData.RefreshToken).ConfigureAwait(false);

                // Expired and every other non-success result are reported apart, but both need the
                // token command to be run again.
                if (refreshResult != RequestTokensResult.Success)
                {
                    if (refreshResult == RequestTokensResult.Expired)
                    {
                        Logger.Error(LogCategory.Application, "OAuth token has expired. Please run 'getoauthtoken' command again.");
                        Program.logger.WriteLine($"State: Token expired");
                        return (false, toAddressesList, "Token expired");
                    }
                    else
                    {
                        Logger.Error(LogCategory.Application, "OAuth token is invalid. Please run 'getoauthtoken' command again.");
                        Program.logger.WriteLine($"State: Invalid token error");
                        return (false, toAddressesList, "Invalid token error");
                    }
                }

                // Handle refresh token update
                if (newRefreshToken != oauthData.RefreshToken)
                {
                    // Update OAuth data with new tokens
                    oauthData.AccessToken = newAccessToken;
                    oauthData.RefreshToken = newRefreshToken;
                    oauthData.IsValid = true;
                    oauthData.IsExpired = false;

                    // Save updated token data to file
                    OAuthTokenHelper.SaveOAuthDataToFile(tokenFilePath, oauthData, LogCategory.Application);
                    Logger.Inform(LogCategory.Application, "Refresh token updated and saved.");
                }
                else
                {
                    Logger.Inform(LogCategory.Application, "OAuth token refreshed successfully.");
                }

                // Send emails
                foreach (var toAddress in toAddressesList)
                {
                    // Every recipient uses the newly refreshed access token. The sender is the
                    // account stored with the token, which is why --emailfrom is ignored on this
                    // path.
                    var sendResult = await oauthCapability.DoSend(
                        accessToken: newAccessToken,
                        title: title,
                        messageBody: String.Empty,
                        fromAddress: oauthData.AccountName,  // Use OAuth account as sender
                        toAddress: toAddress,
                        fileName: fileName,
                        fileContent: fileContent
                    ).ConfigureAwait(false);

                    if (sendResult.Success)
                    {
                        Logger.Inform(LogCategory.Application, $"Send mail succeeded (OAuth). To Address: {toAddress}");
                    }
                    else
                    {
                        Logger.Error(LogCategory.Application, $"Send mail failed (OAuth). To Address: {toAddress}, Message: {sendResult.id}");
                        failedAddresses.Add(toAddress);
                    }
                }

                // Success means no recipient failed. The error text is null on this path, so the
                // caller falls back to its generic failure message.
                return (failedAddresses.Count == 0, failedAddresses, null);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Application, $"OAuth email send error: {ex.Message}");
                Program.logger.WriteLine($"State: OAuth email error - {ex.Message}");
                // The list built inside try is out of scope here, so the input is enumerated again
                // and every recipient is counted as failed.
                return (false, emailToAddresses.ToList(), $"OAuth email error - {ex.Message}");
            }
        }



    }
}
