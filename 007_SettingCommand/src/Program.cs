/*
 * Runs a command-line tool that works on device setting files and on devices: merging schemas,
 * converting, packing, applying, retrieving, rebooting, setting passwords, certificates and more.
 * Main checks binary signatures, loads app settings and log rotation, then hands the arguments to
 * CommandLineParser with every verb options type. The WithParsed callbacks run in chain order on
 * the parsed object: first shared checks for any verb (missing option values, log path, IPv6 flag,
 * network setting file, SNMP community names, EULA), then exactly the verb handler whose type
 * matches, which stores its result in exitCode. The handlers share the static configuration,
 * logger and parserResult. Many helpers end the process with Environment.Exit instead of
 * returning, so the code after a failed check never runs.
 */
using CommandLine;
using CommandLine.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SettingCommand.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.UpdateSchema;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Deploy;
using Umbrella.Common.Util.Http;
using Umbrella.BackgroundService.Signature;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.LightSolution;
using Umbrella.PF.BusinessLogic.Password;
using Umbrella.PF.BusinessLogic.Reboot;
using Umbrella.PF.BusinessLogic.Send;
using Umbrella.PF.Control.Deploy;
using static Umbrella.PF.Control.Deploy.PhoenixSessionManager;
using Umbrella.PF.Control.NetworkControl;

namespace SettingCommand
{
    /// <summary>
    /// Static entry class; all state lives in static fields set up by Main before any verb handler
    /// runs, so the helpers below assume Main has already initialised configuration, _myAppDir and
    /// parserResult.
    /// </summary>
    class Program
    {
        #region Message
        const string MY_APP_NAME = "SettingCommand";
        const string _appSettingsFile = "app_settings.json";
        /// <summary>
        /// Per-user application directory, set in Main before parsing; IsEulaAgreed and AgreeEula
        /// build the EULA marker path from it, so they only work after Main has assigned it.
        /// </summary>
        static string _myAppDir;
        /// <summary>
        /// Shared configuration that callbacks fill in (network setting file, SNMP community names)
        /// before the verb handler passes it on to the deploy, retrieve, reboot and password
        /// operations.
        /// </summary>
        internal static ConfigurationControl configuration;
        /// <summary>
        /// Shared output sink for status lines; Main can redirect it with LogPath when a verb
        /// carries a log option.
        /// </summary>
        internal static AppLogger logger = new AppLogger();
        /// <summary>
        /// Name of the marker file that records EULA agreement, made from a SHA-256 hash of the
        /// current EULA text, so a changed EULA text gives a new name and an older marker no longer
        /// counts as agreement.
        /// </summary>
        private static string EULA_AGREED_FILE
        {
            get
            {
                using var hashAlgorithm = new SHA256CryptoServiceProvider();
                var csvByteArray = Encoding.UTF8.GetBytes(Resources.Resources.EULA);
                var hashByteArray = hashAlgorithm.ComputeHash(csvByteArray);
                // Each hash byte becomes lowercase hex with the "x" format, which does not pad, so
                // byte 0x0A gives "a" and byte 0xAB gives "ab"; the pieces are joined in order to
                // form the suffix.
                var hashStr = hashByteArray.Select(b => b.ToString("x", CultureInfo.InvariantCulture)).Aggregate((a, b) => a + b);
                return "eula_agreed_" + hashStr;
            }
        }
        /// <summary>
        /// Used by JoinCommandLineArgsForLog to hide option values in the logged command line; the
        /// leading space makes " --password" match only a whole option, so an accumulated line
        /// ending in "--newpassword" does not also match the " --password" entry.
        /// </summary>
        private static readonly string[] SensitiveOptionSuffixes = new string[] { " --password", " --newpassword", " --cuilockpassword", " --devicepassword", " --edpkpassword", " --dkeypassword", " --devcertpassword" };
        #endregion

        /// <summary>
        /// Returns the process exit code; paths that end early through Environment.Exit inside
        /// helpers or callbacks never reach the final return.
        /// </summary>
        static int Main(string[] args)
        {
            // The signature check on the current folder and its subfolders comes before anything
            // else; if it throws, the tool stops with UnknownError and prints nothing.
            try
            {
                WinVerifyTrustClass.VerifySignatureCurrentFolderAndSubFolder();
            }
            catch (Exception)
            {
                return ExitCode.ToExitCode(CallbackResult.UnknownError);
            }

            // Starts at 0 and is overwritten by whichever verb handler or WithNotParsed branch
            // runs; the eula and license verbs leave it unchanged, so they exit with 0.
            int exitCode = 0;

            try
            {
                // TLS setup and license registration come before any network or library work that
                // later handlers perform.
                ProtocolSetup.SetTlsVersion();

                SettingUtils.RegisterLicense();

                // Must be set before parsing, because the EULA checks inside the callbacks combine
                // this directory with the marker file name.
                _myAppDir = SettingUtils.GetMyLocalAppDirectory(MY_APP_NAME);

                // Load is awaited synchronously with Wait so the debug settings exist before
                // SettingDebugger.Setup reads them.
                var appSettingsManager = new AppSettingsManager();
                appSettingsManager.Load(GetAppSettingsJsonPath()).Wait();
                SettingDebugger.Setup(appSettingsManager.AppSettings.Debug, LogCategory.SettingCommand);

                // Starts from the default rotation values; each config value below replaces a
                // default only if it parses as an integer and is in range.
                var logRotationSettings = new LogRotationSettings();

                // Only a positive size is taken: "0", "-5" or a missing key keep the default
                // maximum file size.
                if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["LogRotation_MaximumFileSizeMB"], out int maxSize) && maxSize > 0)
                {
                    logRotationSettings.MaximumFileSizeMB = maxSize;
                }

                // Zero backups is allowed here, unlike the size check above, so "0" replaces the
                // default while "-1" does not.
                if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["LogRotation_MaxBackupCount"], out int maxBackup) && maxBackup >= 0)
                {
                    logRotationSettings.MaxBackupCount = maxBackup;
                }

                SettingDebugger.ApplyLogRotationSettings(logRotationSettings);

                // Created fresh for each run; the callbacks below change it before it reaches the
                // verb handlers.
                configuration = new ConfigurationControl();

                // The "InvalidCommand" setting is a comma-separated list of verbs to disable, for
                // example "pack,unpack".
                string[] invalidCommand = System.Configuration.ConfigurationManager.AppSettings["InvalidCommand"]?.Split(',');
                // Only the first argument, the verb, is checked, with exact case-sensitive
                // matching; with the list "pack,unpack", "pack" is refused with InvalidArgs before
                // parsing while "Pack" is not matched here.
                if (invalidCommand != null && invalidCommand.Contains(args.FirstOrDefault()))
                {
                    Console.WriteLine(Resources.Resources.SPECIFYING_AN_INVALID_COMMAND);
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                // Kept in a static field because Usage builds help text from it and some handlers
                // (GetOAuthToken, ManageCertificate) receive it directly.
                parserResult = Parser.Default.ParseArguments(args,
                    typeof(MergeSchemaOptions),
                    typeof(UpdateSchemaOptions),
                    typeof(ConvertSettingOptions),
                    typeof(ExportProfileCommandOptions),
                    typeof(ApplyCommandOptions),
                    typeof(MapplyCommandOptions),
                    typeof(ApplyMupCommandOptions),
                    typeof(ConfirmMupCommandOptions),
                    typeof(RetrieveCommandOptions),
                    typeof(ActivateCommandOptions),
                    typeof(ListActiveFuncCommandOptions),
                    typeof(MlistActiveFuncCommandOption),
                    typeof(ListFilterCommandOptions),
                    typeof(GetOAuthTokenOptions),
                    typeof(ManageCertificateCommandOptions),
                    typeof(ManageDeviceCertificateCommandOptions),
                    typeof(SetPasswordCommandOption),
                    typeof(MsetPasswordCommandOption),
                    typeof(PackCommandOptions),
                    typeof(UnpackCommandOptions),
                    typeof(DkeyCreateCommandOptions),
                    typeof(SendCommandOptions),
                    typeof(CreateCsrCommandOptions),
                    typeof(InstallCsrCertCommandOptions),
                    typeof(CreateSelfSignedCertCommandOptions),
                    typeof(GetEmptyCaCertIdsCommandOptions),
                    typeof(GetEmptyDevCertIdsCommandOptions),
                    typeof(GetDevCertInfoCommandOptions),
                    typeof(ExportDevCertCommandOptions),
                    typeof(ReadCommandOptions),
                    typeof(CpSendCommandOptions),
                    typeof(CustomUILockCommandOptions),
                    typeof(CustomUIUnlockCommandOptions),
                    typeof(DeviceRebootCommandOptions),
                    typeof(EulaOptions),
                    typeof(LicenseOptions)
                    );
                // CommandLineParser runs each WithParsed callback whose type parameter matches the
                // parsed object, in the order chained here, so the common checks placed first
                // always run before the verb handler further down.
                parserResult
                    .WithParsed<object>((parsed) =>
                    {
                        // Runs for every parsed verb, rejecting an option from the fixed list when
                        // its value is missing before any other work.
                        ValidateMissingSubOptionsFromArgs();
                        SettingDebugger.StartTime = DateTime.Now;

                        // When the verb has a log option, the log path's directory is created if
                        // needed and becomes the base for the logger, the per-command debug logs
                        // and all file log paths.
                        if (parsed is ILogOption logOption)
                        {
                            string logPath = logOption.LogPath;
                            if (!string.IsNullOrEmpty(logPath))
                            {
                                var logFileInfo = new FileInfo(logPath);
                                // A path whose directory cannot be resolved is ignored, and
                                // logging stays at its default location.
                                if (logFileInfo.Directory != null)
                                {
                                    if (!logFileInfo.Directory.Exists)
                                    {
                                        logFileInfo.Directory.Create();
                                    }

                                    logger.LogPath = logPath;
                                    SettingDebugger.IndividualDebugLogBaseDir = logFileInfo.Directory.FullName;
                                    LogHelper.SetAllFileLogPaths(logFileInfo.Directory.FullName);
                                }
                            }
                        }

                        // The logged command line has its sensitive option values masked by
                        // JoinCommandLineArgsForLog; false is passed as the second argument, as in
                        // the other raw log lines.
                        logger.WriteLine("[" + DateTime.Now.ToString() + "] " + JoinCommandLineArgsForLog(), false);
                        Utility.LogStartupBanner(null);
                    })
                    .WithParsed<DeviceIdentificationOption>((option) =>
                    {
                        // An empty model name counts as not given; a non-empty one needs at least
                        // three characters, so "AB" ends the process with InvalidArgs while "ABC"
                        // passes.
                        if (!string.IsNullOrEmpty(option.ModelName) && option.ModelName.Length < 3)
                        {
                            Console.WriteLine(Resources.Resources.MODEL_NAME_ERROR);
                            Environment.Exit(ExitCode.ToExitCode(AppLayerResult.InvalidArgs));
                        }
                    })
                    .WithParsed<ApplyCommandOptions>((option) =>
                    {
                        // These callbacks force IPv6 on for each device-facing verb before its
                        // handler runs; GetDeployOptions and Read later copy the flag into the
                        // device operations.
                        option.UseIpv6 = true;
                    })
                    .WithParsed<MapplyCommandOptions>(option =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<RetrieveCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<SendCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<CreateCsrCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<InstallCsrCertCommandOptions>((option) => 
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<CreateSelfSignedCertCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<GetEmptyCaCertIdsCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<GetEmptyDevCertIdsCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<ReadCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<ManageCertificateCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<ManageDeviceCertificateCommandOptions>((option) => 
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<GetDevCertInfoCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<ExportDevCertCommandOptions>((option) =>
                    {
                        option.UseIpv6 = true;
                    })
                    .WithParsed<INetworkSettingPathOption>((option) =>
                    {
                        // Only runs when the option is present: the file must exist (PathNotFound
                        // otherwise) and must load into the shared configuration through
                        // GetFileForMdt, where any non-zero return ends with
                        // FailedToReadNetworkSettingFile.
                        if (option.NetworkSettingPath != null) 
                        {
                            string networkSettingPath = option.NetworkSettingPath;
                            if (!File.Exists(networkSettingPath))
                            {
                                Console.WriteLine(Resources.Resources.SPECIFIED_NETWORKSETTINGPATH_DOES_NOT_EXIST);
                                Environment.Exit(ExitCode.ToExitCode(CallbackResult.PathNotFound));
                            }

                            if (configuration.GetFileForMdt(networkSettingPath) != 0)
                            {
                                Console.WriteLine(Resources.Resources.FAILED_TO_READ_THE_NETWORK_SETTING_FILE);
                                Environment.Exit(ExitCode.ToExitCode(AppLayerResult.FailedToReadNetworkSettingFile));
                            }
                        }
                    })
                    .WithParsed<ICommunityNameGetAndSetOption>((option) =>
                    {
                        // The SNMP read and write community names are each written into the shared
                        // configuration only when given, so a value that is not supplied keeps
                        // what the configuration already holds.
                        if (option.CommunityNameGet != null)
                        {
                            ConfigurationPropertySetHelper.CheckAndSet(configuration.SectionSnmp, s => s.Snmpv1ReadCommunityName, option.CommunityNameGet);
                        }

                        if (option.CommunityNameSet != null)
                        {
                            ConfigurationPropertySetHelper.CheckAndSet(configuration.SectionSnmp, s => s.Snmpv1WriteCommunityName, option.CommunityNameSet);
                        }
                    })
                    .WithParsed<INeedEulaAgreed>((_) =>
                    {
                        // When "eula" is listed as a disabled command, the agreement check is
                        // skipped, since the verb that records agreement cannot be run.
                        if (invalidCommand != null && invalidCommand.Contains("eula"))
                        {
                            return;
                        }

                        // Commands that need agreement stop with NoEulaAgreement until the marker
                        // file for the current EULA text exists.
                        if (!IsEulaAgreed())
                        {
                            Console.WriteLine(Resources.Resources.EULA_AGREE_REQUIRED);
                            Environment.Exit(ExitCode.ToExitCode(AppLayerResult.NoEulaAgreement));
                        }
                    })

                    .WithParsed<MergeSchemaOptions>((options) =>
                    {
                        // From here on each callback sets the debugger verb tag and then runs
                        // exactly one handler; the handler's return value becomes the process exit
                        // code.
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScMergeSchema;
                        exitCode = MergeSchema(options);
                    })
                    .WithParsed<UpdateSchemaOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.None;
                        exitCode = UpdateSchemaService.Execute();
                    })
                    .WithParsed<ConvertSettingOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScConvertSetting;
                        exitCode = ConvertSetting(options);
                    })
                    .WithParsed<ExportProfileCommandOptions>(options =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScExportProfile;
                        exitCode = ExportProfile.Execute(options);
                    })
                    .WithParsed<ApplyCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScApply;
                        exitCode = Apply(options);
                    })
                    .WithParsed<MapplyCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScApply;
                        exitCode = Mapply(options);
                    })
                    .WithParsed<ApplyMupCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScApplyMup;
                        exitCode = ApplyMup.Execute(options);
                    })
                    .WithParsed<ConfirmMupCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScConfirmMup;
                        exitCode = ConfirmMup.Execute(options);
                    })
                    .WithParsed<RetrieveCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScRetrieve;
                        exitCode = Retrieve(options);
                    })
                    .WithParsed<ActivateCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScActivate;
                        exitCode = Activate.Execute(options);
                    })
                    .WithParsed<ListActiveFuncCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScListActiveFunc;
                        exitCode = ListActivateFunc(options);
                    })
                    .WithParsed<MlistActiveFuncCommandOption>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScListActiveFunc;
                        exitCode = MlistActiveFunc(options);
                    })
                    .WithParsed<ListFilterCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScListFilter;
                        exitCode = ListFilter.Execute(options);
                    })
                    .WithParsed<GetOAuthTokenOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.None;
                        exitCode = GetOAuthToken.Execute(options, parserResult);
                    })
                    .WithParsed<ManageCertificateCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScManageCertificate;
                        // The device variant is detected by a type test on the parsed options,
                        // picking a Device or CaSigned certificate type for the same
                        // ManageCertificate routine.
                        bool isInstallingDevCert = options is ManageDeviceCertificateCommandOptions;
                        exitCode = isInstallingDevCert
                            ? ManageCertificate.Execute(options, parserResult, CertificateType.Device)
                            : ManageCertificate.Execute(options, parserResult, CertificateType.CaSigned);
                    })
                    .WithParsed<SetPasswordCommandOption>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScSetPassword;
                        exitCode = SetPassword(options);
                    })
                    .WithParsed<MsetPasswordCommandOption>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScSetPassword;
                        exitCode = MsetPassword(options);
                    })
                    .WithParsed<PackCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScPack;
                        exitCode = Pack(options);
                    })
                    .WithParsed<UnpackCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScUnpack;
                        exitCode = Unpack(options);
                    })
                    .WithParsed<DkeyCreateCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScDkeyCreate;
                        exitCode = DkeyCreate(options);
                    })
                    .WithParsed<SendCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScSendCommand;
                        exitCode = Send.Execute(options);
                    })
                    .WithParsed<CertJobGroupCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.None;
                        // Picks the certificate job from the concrete subtype; any other subtype
                        // of the group keeps the current exitCode unchanged.
                        exitCode = options switch
                        {
                            // 1. csr
                            CreateCsrCommandOptions => CertJob.Execute(options, CertJobType.Csr),
                            // 2. installcsrcert
                            InstallCsrCertCommandOptions => CertJob.Execute(options, CertJobType.InstallCert),
                            // 3. createselfsignedcert
                            CreateSelfSignedCertCommandOptions => CertJob.Execute(options, CertJobType.SelfSignedCert),
                            _ => exitCode,
                        };
                    })
                    .WithParsed<GetEmptyCertIdsGroupCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.None;
                        // Same pattern as the certificate management verb: a type test selects
                        // Device or CaSigned for one shared routine.
                        exitCode = options is GetEmptyDevCertIdsCommandOptions
                            ? GetEmptyCertIds.Execute(options, CertificateType.Device)
                            : GetEmptyCertIds.Execute(options, CertificateType.CaSigned);
                    })
                    .WithParsed<GetDevCertInfoCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.None;
                        exitCode = GetDevCertInfo.Execute(options);
                    })
                    .WithParsed<ExportDevCertCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.None;
                        exitCode = ExportDevCert.Execute(options);
                    })
                    .WithParsed<ReadCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScRead;
                        exitCode = Read(options);
                    })
                    .WithParsed<CpSendCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScCpSend;
                        exitCode = CpSend.Execute(options);
                    })
                    .WithParsed<CustomUILockUnlockCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScCUILock;
                        exitCode = CuiLockUnlock.Execute(options);
                    })
                    .WithParsed<DeviceRebootCommandOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScReboot;
                        exitCode = DeviceReboot(options);

                    })
                    .WithParsed<EulaOptions>((options) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScEula;
                        // Eula does not return a code, so the process ends with the initial 0
                        // whether or not the user agreed.
                        Eula(options);
                    })
                    .WithParsed<LicenseOptions>((_) =>
                    {
                        SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScLicense;
                        Console.WriteLine(Resources.Resources.LICENSE);
                    })
                    // Help or wrong command
                    .WithNotParsed((options) =>
                    {
                        // CommandLineParser has already written the version or help text by this
                        // point; asking for either counts as success, and any other parse failure
                        // gives InvalidArgs.
                        if (options.IsVersion())
                        {
                            SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScVersion;
                            exitCode = ExitCode.ToExitCode(AppLayerResult.Success);
                        }
                        else if (options.IsHelp())
                        {
                            SettingDebugger.Verb = SettingDebugger.CommandVerbs.ScHelp;
                            exitCode = ExitCode.ToExitCode(AppLayerResult.Success);
                        }
                        else
                        {
                            exitCode = ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                        }
                    });
            }
            catch (Exception e)
            {
                // Any exception thrown during setup or inside a handler lands here, prints its
                // message and maps to UnknownError; calls to Environment.Exit end the process
                // before reaching this.
                Console.WriteLine("Result: Error " + e.Message);
                return ExitCode.ToExitCode(CallbackResult.UnknownError);
            }

            return exitCode;
        }

        /// <summary>
        /// Rebuilt on each read from the stored parse result, so it reflects the verb that was
        /// actually parsed; it needs parserResult to have been assigned in Main.
        /// </summary>
        private static string Usage
        {
            get { return HelpText.AutoBuild(parserResult, h => h, e => e); }
        }

        /// <summary>
        /// Null until Main parses the arguments; Usage and the handlers that take the result depend
        /// on that assignment.
        /// </summary>
        private static ParserResult<object> parserResult = null;
        /// <summary>
        /// Checks the arguments in a fixed order (main, sub, output given; files exist; .json
        /// extensions), parses every file, then merges each qualifying sub-schema into the main
        /// schema and writes the result; returns 0 on success.
        /// </summary>
        private static int MergeSchema(MergeSchemaOptions mergeSchemaOptionsOptions)
        {
            string mainSchemaPath = mergeSchemaOptionsOptions.MainSchemaPath;
            if (string.IsNullOrEmpty(mainSchemaPath))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_MAIN_SCHEMA_FILE);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            string subSchemasParam = mergeSchemaOptionsOptions.SubSchemaPath;
            if (string.IsNullOrEmpty(subSchemasParam))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_SUB_SCHEMA_FILES);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            string outputFilePath = mergeSchemaOptionsOptions.OutputFilePath;
            if (string.IsNullOrEmpty(outputFilePath))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_AN_OUTPUT_FILE);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            if (!File.Exists(mainSchemaPath))
            {
                Console.WriteLine(Resources.Resources.SPECIFIED_MAIN_SCHEMA_DOES_NOT_EXIST);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(CallbackResult.PathNotFound);
            }

            // Sub-schemas come as one comma-separated value, such as "a.json,b.json"; each entry
            // must exist before any extension is checked.
            var subSchemaPathList = subSchemasParam.Split(',').ToList();
            foreach (string subSchemaPath in subSchemaPathList)
            {
                if (!File.Exists(subSchemaPath))
                {
                    Console.WriteLine(Resources.Resources.SPECIFIED_SUB_SCHEMA_DOES_NOT_EXIST);
                    Console.WriteLine(Usage);
                    return ExitCode.ToExitCode(CallbackResult.PathNotFound);
                }
            }

            // The extension check ignores case, so "MAIN.JSON" is accepted.
            if (!Path.GetExtension(mainSchemaPath).Equals(".json", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine(Resources.Resources.SPECIFY_JSON_FILE_FOR_MAIN_SCHEMA);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            foreach (string subSchemaPath in subSchemaPathList)
            {
                if (!Path.GetExtension(subSchemaPath).Equals(".json", StringComparison.InvariantCultureIgnoreCase))
                {
                    Console.WriteLine(Resources.Resources.SPECIFY_JSON_FILE_FOR_SUB_SCHEMA);
                    Console.WriteLine(Usage);
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }
            }

            string mainContent = File.ReadAllText(mainSchemaPath);
            JObject mainJObject = null;
            var subJObjectList = new List<JObject>();
            try
            {
                // All files are parsed before any merge starts, so one malformed sub-schema stops
                // the command with InvalidSchema and nothing is written.
                mainJObject = JsonUtil.ParseToJObjectWoTimeZoneConversion(mainContent);

                foreach (string subSchemaPath in subSchemaPathList)
                {
                    subJObjectList.Add(JsonUtil.ParseToJObjectWoTimeZoneConversion(File.ReadAllText(subSchemaPath)));
                }
            }
            catch (JsonReaderException)
            {
                Console.WriteLine(Resources.Resources.PARSE_ERROR);
                return ExitCode.ToExitCode(AppLayerResult.InvalidSchema);
            }

            // mainObj and mainJObject refer to the same object, so each merge changes the main
            // schema in place and the revision read in the loop comes from that merged object.
            var mainObj = mainJObject;
            try
            {
                foreach (JObject subObj in subJObjectList)
                {
                    // A missing path makes SelectToken return null and ToObject then throw, which
                    // the catch below turns into MergeSchemaFailed.
                    int schemaRevision = mainJObject.SelectToken("properties.attributes.properties.schema_revision.default").ToObject<int>();
                    int minimumRevision = subObj.SelectToken("properties.attributes.properties.sub_schema_infomation.items[0].properties.minimum_revision.default").ToObject<int>();

                    // A sub-schema is merged only if the main revision reaches its minimum: with
                    // main revision 5, a sub-schema with minimum 6 is skipped and one with minimum
                    // 5 is merged.
                    if (schemaRevision < minimumRevision)
                        continue;

                    // Works on a copy so the minimum_revision property can be removed before
                    // merging; without the removal that property would be copied into the main
                    // schema.
                    var tmp = subObj.DeepClone();
                    tmp.SelectToken("properties.attributes.properties.sub_schema_infomation.items[0].properties.minimum_revision").Parent.Remove();
                    // Union array handling appends array items not already present, so equal
                    // entries from main and sub-schema appear once.
                    mainObj.Merge(tmp, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Union });
                }
            }
            catch
            {
                // Any failure inside the merge loop, including missing schema properties, is
                // reported as MergeSchemaFailed and no output file is written.
                Console.WriteLine(Resources.Resources.FAILED_TO_MERGE_SCHEMA_FILES);
                return ExitCode.ToExitCode(AppLayerResult.MergeSchemaFailed);
            }

            // The output folder is prepared before writing, so a path into a folder that does not
            // exist yet can be used.
            Umbrella.PF.BusinessLogic.Deploy.Mapply.Util.MakeSureFolderPath(outputFilePath);
            FileUtil.WriteAllText(outputFilePath, mainObj.ToString());

            return 0;
        }

        /// <summary>
        /// Converts a setting file to a target schema revision: plain JSON is converted directly,
        /// while .dpk and .edpk packages are unpacked, their first JSON entry converted, and the
        /// whole set repacked.
        /// </summary>
        private static int ConvertSetting(ConvertSettingOptions convertSettingOptions)
        {
            string source = convertSettingOptions.Source;
            if (string.IsNullOrEmpty(source))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_SOURCE_FILE);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }
            string destination = convertSettingOptions.Destination;
            if (string.IsNullOrEmpty(destination))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_DESTINATION_FILE);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }
            if (!File.Exists(source))
            {
                Console.WriteLine(Resources.Resources.SPECIFIED_SOURCE_DOES_NOT_EXIST);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(CallbackResult.PathNotFound);
            }
            string sourceExt = Path.GetExtension(source).ToUpperInvariant();
            if (sourceExt != ".JSON" && sourceExt != ".DPK" && sourceExt != ".EDPK")
            {
                Console.WriteLine(Resources.Resources.SPECIFY_FILE_FOR_SOURCE);
                Console.WriteLine(Usage);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            // A revision of 0 means the option was not given, so the highest revision known to
            // SettingUtils is used.
            int revision = convertSettingOptions.Revision == 0 ? SettingUtils.GetSchemaRevisionMax() : convertSettingOptions.Revision;

            var password = convertSettingOptions.Password;

            // The destination folder is made before either branch writes to it.
            Umbrella.PF.BusinessLogic.Deploy.Mapply.Util.MakeSureFolderPath(destination);

            switch (sourceExt)
            {
                // A negative first value from the converter signals failure; otherwise the
                // converted text goes to the destination as written.
                case ".JSON":
                    {
                        logger.WriteLine("State: Started");

                        var (converted, convertedJson) = ConvertSettingLib.SettingVersionConverter.ConvertSetting(File.ReadAllText(source), revision);
                        if (converted < 0)
                        {
                            logger.WriteLine("Result: Error");
                            return ExitCode.ToExitCode(AppLayerResult.FailedToConvertSetting);
                        }
                        FileUtil.WriteAllText(destination, convertedJson);

                        logger.WriteLine("Result: Done");
                        return ExitCode.Success;
                    }
                // Both package kinds share one path; whether the input is decrypted depends only
                // on whether a password was given, not on the extension.
                case ".DPK":
                case ".EDPK":
                    {
                        logger.WriteLine("State: Started");

                        // Inside this try block every failure sets ret and then throws an empty
                        // Exception. The catch below logs, and if ret was not assigned it reports
                        // FailedToConvertSetting.
                        var ret = 0;
                        try
                        {
                            logger.WriteLine("Unpack: Started");
                            var packageFileInfo = new FileInfo(source);
                            if (!packageFileInfo.Exists)
                            {
                                logger.WriteLine("Unpack: Make sure the file you want exists: " + packageFileInfo.FullName);
                                ret = ExitCode.ToExitCode(CallbackResult.PathNotFound);
                                throw new Exception();
                            }
                            // Without a password the package is read unencrypted, so an encrypted
                            // .edpk given with no password produces an empty or failed extraction.
                            FilePackager.EncryptInfo encryptInfo = null;
                            if (!string.IsNullOrEmpty(password))
                            {
                                encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.DkeyPassword)
                                {
                                    Password = password
                                };
                            }
                            var packedSettingFileList = FilePackager.ExtractDpkData(new SettingFileData(packageFileInfo)
                                .Contents, encryptInfo);
                            // An empty result is taken as a wrong password and reported as
                            // DeployKeyFileDataMismatch.
                            if (packedSettingFileList == null || !packedSettingFileList.Any())
                            {
                                logger.WriteLine("Unpack: Package extraction error. Make sure you specified the correct password.");
                                ret = ExitCode.ToExitCode(CallbackResult.DeployKeyFileDataMismatch);
                                throw new Exception();
                            }
                            // Every extracted entry must report Exists before the conversion step
                            // goes on.
                            var allFileExists = true;
                            foreach (var settingFileData in packedSettingFileList)
                            {
                                if (!settingFileData.Exists)
                                {
                                    allFileExists = false;
                                    break;
                                }
                            }
                            if (!allFileExists)
                            {
                                logger.WriteLine("Unpack: Cannot extract the package file.");
                                ret = ExitCode.ToExitCode(AppLayerResult.FailedToExtractPackage);
                                throw new Exception();
                            }
                            logger.WriteLine("Unpack: Finished");

                            logger.WriteLine("Convert: Started");
                            // Only the first entry whose name ends in .json, ignoring case, is
                            // converted; any other entries are repacked unchanged.
                            SettingFileData settingFileToConvert = null;
                            foreach (SettingFileData fileData in packedSettingFileList)
                            {
                                if (fileData.Name.EndsWith(".JSON", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    settingFileToConvert = fileData;
                                    break;
                                }
                            }

                            // If the package has no JSON entry, settingFileToConvert is null and
                            // this call throws. The catch then reports FailedToConvertSetting.
                            var (converted, convertedJson) = ConvertSettingLib.SettingVersionConverter.ConvertSetting(settingFileToConvert.ReadAllText(), revision);
                            if (converted < 0)
                            {
                                logger.WriteLine("Convert: Cannot convert the setting file.");
                                ret = ExitCode.ToExitCode(AppLayerResult.FailedToConvertSetting);
                                throw new Exception();
                            }
                            // The converted text replaces the entry's data in place, so the list
                            // passed to the archiver below already holds the new content.
                            settingFileToConvert.SetStringData(convertedJson);
                            logger.WriteLine("Convert: Finished");

                            logger.WriteLine("Pack: Started");
                            foreach (SettingFileData fileData in packedSettingFileList)
                            {
                                if (!fileData.Exists)
                                {
                                    logger.WriteLine("Pack: Make sure the file you want exists: " +
                                                     fileData.FullName);
                                    ret = ExitCode.ToExitCode(CallbackResult.PathNotFound);
                                    throw new Exception();
                                }
                            }
                            // The output name keeps the destination's folder and base name but its
                            // extension comes from the password: "out/set.json" becomes
                            // "out/set.edpk" with a password and "out/set.dpk" without one.
                            var outputPackageFileInfo = new FileInfo(destination);
                            var outFileName = Path.GetFileNameWithoutExtension(outputPackageFileInfo.FullName);
                            var dirInfo = outputPackageFileInfo.Directory;
                            StringBuilder fileNameBuf = new StringBuilder();
                            fileNameBuf.Append(outFileName);

                            // The encryption info is built again from the same password so the
                            // repacked archive is encrypted the same way as the extraction used.
                            if (!string.IsNullOrEmpty(password))
                            {
                                encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.DkeyPassword)
                                {
                                    Password = password
                                };
                                fileNameBuf.Append(".edpk");
                            }
                            else
                            {
                                fileNameBuf.Append(".dpk");
                            }
                            // A destination with no resolvable directory combines with an empty
                            // folder part.
                            var outFile = Path.Combine(dirInfo?.FullName ?? "", fileNameBuf.ToString());
                            FileUtil.WriteAllBytes(outFile, FilePackager.ArchiveToDpkData(packedSettingFileList, encryptInfo));
                            if (!File.Exists(outFile))
                            {
                                logger.WriteLine("Pack: Cannot create the package file.");
                                ret = ExitCode.ToExitCode(AppLayerResult.FailedToOutputPackage);
                                throw new Exception();
                            }
                            logger.WriteLine("Pack: The package file was created.: " + outFile);
                            logger.WriteLine("Pack: Finished");
                            logger.WriteLine("Result: Done");

                            ret = ExitCode.Success;
                        }
                        catch (CryptographicException)
                        {
                            // A decryption failure anywhere in the block is treated as a wrong
                            // password.
                            logger.WriteLine("Unpack: Package extraction error. Make sure you specified the correct password.");
                            logger.WriteLine("Result: Error");
                            ret = ExitCode.ToExitCode(CallbackResult.DeployKeyFileDataMismatch);
                        }
                        catch (Exception)
                        {
                            logger.WriteLine("Result: Error");
                            // A ret of 0 here means the exception did not come from one of the
                            // explicit failure points, such as the null JSON entry case, so it is
                            // reported as a conversion failure.
                            if (ret == 0)
                            {
                                ret = ExitCode.ToExitCode(AppLayerResult.FailedToConvertSetting);
                            }
                        }

                        return ret;
                    }

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Single-device apply; with a profile it hands off to Mapply instead, otherwise it checks
        /// options, resolves the device and deploy key, runs one deploy and reports it through
        /// PostProcess, which ends the process on failure, so reaching return 0 means success.
        /// </summary>
        private static int Apply(ApplyCommandOptions applyCommandOption)
        {
            if (applyCommandOption.IsSpecifyingProfile())
            {
                return Mapply(applyCommandOption);
            }

            // Each check ends the process with the message and usage text if it fails, so the code
            // below can assume a target device and setting file were given.
            VerifyOptionsAndExitIfNotEnough(
                (() => applyCommandOption.IsSpecifyingTargetDevice(), Resources.Resources.YOU_MUST_SPECIFY_A_TARGET_DEVICE_OR_PROFILE));

            VerifyOptionsAndExitIfNotEnough(
                (() => applyCommandOption.IsSpecifyingSettingFile(), Resources.Resources.YOU_MUST_SPECIFY_A_SETTINGS_FILE));

            if (applyCommandOption.PjlTablePath != null)
            {
                var (valid, errorMessage, errorCode) = IsValidPjlTablePath(applyCommandOption.PjlTablePath);
                if (!valid)
                {
                    Console.WriteLine(errorMessage);
                    Console.WriteLine(Usage);
                    return errorCode;
                }
            }

            if (applyCommandOption.EnumTablePath != null)
            {
                var (valid, errorMessage, errorCode) = IsValidEnumTablePath(applyCommandOption.EnumTablePath);
                if (!valid)
                {
                    Console.WriteLine(errorMessage);
                    Console.WriteLine(Usage);
                    return errorCode;
                }
            }

            // The setting file must be .json, .dpk or .edpk, ignoring case; anything else is an
            // InvalidFile result.
            string fileExt = Path.GetExtension(applyCommandOption.FilePath);
            if (!fileExt.Equals(".json", StringComparison.InvariantCultureIgnoreCase) &&
                !fileExt.Equals(".dpk", StringComparison.InvariantCultureIgnoreCase) &&
                !fileExt.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_SETTINGS_FILE);
                return ExitCode.ToExitCode(CallbackResult.InvalidFile);
            }

            // An encrypted package needs either a password or a deploy key file to supply one;
            // with neither the command stops before the device search.
            var isEdpk = fileExt.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase);
            if (isEdpk && applyCommandOption.Password == null &&
                applyCommandOption.DkeyFilePath == null)
            {
                Console.WriteLine(Resources.Resources.MAKE_SURE_YOU_SPECIFIED_THE_CORRECT_PASSWORD);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            var settingFileData = new SettingFileData(new FileInfo(applyCommandOption.FilePath));
            var communicationMode = SettingCommunicationMode.PhoenixSessionManagerMode;
            // A deploy key file can supply both the device password and the package password; when
            // present its values take priority over --password.
            var deployKey = DeployKey.Open(applyCommandOption);
            if (isEdpk && deployKey != null && deployKey.EdpkPassword == null)
            {
                Console.WriteLine(Resources.Resources.THE_SPECIFIED_DEPLOY_KEY_FILE_DID_NOT_HAVE_AN_EDPK_PASSWORD);
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            // Returns only when a device was found and its model is not read-only; otherwise the
            // process has already exited.
            var (deviceData, useHttp) = SearchDeviceAndExitIfFailed(applyCommandOption, configuration);
            if (deployKey != null)
                deviceData.DevicePassword = deployKey.DevicePassword;

            // The file must be a setting file whose JSON has software_id "pns_firmware"; an
            // encrypted package is opened with the deploy key's package password if there is one,
            // else --password.
            if (!IsPnsSettingFile(applyCommandOption.FilePath, deployKey?.EdpkPassword ?? applyCommandOption.Password))
            {
                Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_SETTINGS_FILE);
                return ExitCode.ToExitCode(CallbackResult.InvalidFile);
            }

            // When the app setting enables it, a copy of the input file is saved next to the text
            // logs before the deploy starts.
            DeploySpecifiedFileOutput(applyCommandOption.FilePath, "apply_specified_file.bin", deviceData);

            DeployResult result = null;

            // The session manager maintainer stays alive for the duration of the deploy and is
            // disposed after it; the token is never cancelled here.
            using var cancellation = new CancellationTokenSource();
            using var sessionManagerMaintainer = new PhoenixSessionManagerMaintainer(communicationMode);
            {
                var deploy = new Umbrella.PF.BusinessLogic.Deploy.Deploy();
                // Blocks on the async deploy with Result and takes the first entry, matching the
                // single-device list; the callback logs each intermediate state name.
                result = deploy.DeployAsync(r =>
                    {
                        logger.WriteLine("State: " + r.Result.GetDeclaredName());
                    },
                    new List<DeviceData> { deviceData },
                    deployKey?.DevicePassword ?? applyCommandOption.Password,
                    settingFileData,
                    configuration,
                    cancellation.Token,
                    useHttp,
                    deployKey?.EdpkPassword ?? applyCommandOption.Password,
                    GetDeployOptions(applyCommandOption)
                ).Result[0];
            }
            // A non-success result ends the process inside PostProcess with the matching exit
            // code.
            PostProcess(result);

            return 0;
        }

        /// <summary>
        /// Builds deploy options shared by apply, mapply and retrieve: port from ForceHttps, reboot
        /// and IPv6 flags, plus conversion settings only for options that implement
        /// IApplyCommonOption.
        /// </summary>
        public static DeployOptions GetDeployOptions(IDeploySubOptions option)
        {
            // ForceHttps selects the HTTPS port; otherwise HTTP is used.
            var options = new DeployOptions
            {
                Port = option.ForceHttps ? DeployOptions.CommunicationPort.Https : DeployOptions.CommunicationPort.Http,
                NoReboot = option.NoReboot,
                UseIpv6 = option.UseIpv6,
            };

            // Retrieve options do not carry the apply settings, so they get only the basic port,
            // reboot and IPv6 values.
            if (option is IApplyCommonOption applyOption)
            {
                if (option is ApplyCommandOptions applyCommandOption)
                {
                    options.SkipValidate = applyCommandOption.SkipValidate;
                    options.NoReboot = applyCommandOption.NoReboot;
                }

                options.SkipVerify = applyOption.SkipVerify;
                // Each table or schema path becomes a FileInfo only when given; the format is
                // always Kmjson.
                options.ConvertOptions = new DeployOptions.ConvertSettingOptions
                {
                    Schema = applyOption.SchemaPath != null ? new FileInfo(applyOption.SchemaPath) : null,
                    PjlTable = applyOption.PjlTablePath != null ? new FileInfo(applyOption.PjlTablePath) : null,
                    EnumTable = applyOption.EnumTablePath != null ? new FileInfo(applyOption.EnumTablePath) : null,
                    Format = DeployOptions.ConvertSettingOptions.SettingFormat.Kmjson,
                    IgnorePjlConvertError = applyOption.IgnorePjlError,
                };
            }

            return options;
        }

        /// <summary>
        /// Multi-device apply driven by a CSV profile: validates tables and options, builds
        /// profiles, prepares the result file, drops invalid rows, optionally copies files to an
        /// output folder, then deploys unless only files are wanted.
        /// </summary>
        private static int Mapply(MapplyCommandOptions mapplyCommandOption)
        {
            if (mapplyCommandOption.PjlTablePath != null)
            {
                var (valid, errorMessage, errorCode) = IsValidPjlTablePath(mapplyCommandOption.PjlTablePath);
                if (!valid)
                {
                    logger.WriteLine(errorMessage);
                    logger.WriteLine(Usage);
                    return errorCode;
                }
            }

            if (mapplyCommandOption.EnumTablePath != null)
            {
                var (valid, errorMessage, errorCode) = IsValidEnumTablePath(mapplyCommandOption.EnumTablePath);
                if (!valid)
                {
                    logger.WriteLine(errorMessage);
                    logger.WriteLine(Usage);
                    return errorCode;
                }
            }

            bool hasError = false;

            // The manager is disposed when the block ends; HasError is read inside the block and
            // carried out for the final exit code.
            using (MapplyManager mapplyManager = new MapplyManager())
            {

                // Usage is added to the log only when the problem is one of invalid arguments;
                // other validation codes just log their message.
                var (isValidOption, validationErrorMessage, validationErrorCode) = MapplyManager.IsValidSubOptions(mapplyCommandOption);
                if (!isValidOption)
                {
                    logger.WriteLine(validationErrorMessage);

                    if (validationErrorCode == AppLayerResult.InvalidArgs)
                    {
                        logger.WriteLine(Usage);
                    }

                    return ExitCode.ToExitCode(validationErrorCode);
                }

                MapplyProfileManager mapplyProfileManager;
                try
                {
                    // Any exception while reading the profile, such as a bad delimiter or
                    // unreadable CSV, becomes CsvParseError.
                    mapplyProfileManager = new MapplyProfileManager(mapplyCommandOption, CsvDelims.ConvertSubOptionValueToCsvDelimiter(mapplyCommandOption.CsvDelimiter));
                }
                catch (Exception)
                {
                    return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
                }


                // Both a profile that fails validation and one that produces no profile list are
                // reported as CsvNoMatchKey.
                var (isValidProfile, profileValidationErrorMessage) =
                    mapplyProfileManager.IsValidProfile(mapplyCommandOption);
                if (!isValidProfile)
                {
                    logger.WriteLine(profileValidationErrorMessage);
                    return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
                }

                var (profileList, profileCreationErrorMessage) = mapplyProfileManager.CreateProfiles();
                if (profileList == null)
                {
                    logger.WriteLine(profileCreationErrorMessage);
                    return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
                }

                // Each generic profile is cast to the mapply type; a profile of another type
                // becomes null in this sequence.
                var convertedProfileList = profileList.Select(p => p as MapplyProfile);
                var (creatingResultFileSucceeded, prepareResultMessages) = mapplyManager.PrepareResultFile(mapplyCommandOption, mapplyProfileManager.GetProfileHeaders());
                if (!creatingResultFileSucceeded)
                {
                    foreach (string prepareResultMessage in prepareResultMessages)
                    {
                        logger.WriteLine(prepareResultMessage);
                    }

                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                // Rows failing validation are removed here; if none are left the command stops,
                // pointing the user to the result file for details.
                var validatedProfileList = mapplyManager.RemoveInValidProfiles(convertedProfileList);

                if (validatedProfileList.Count == 0)
                {
                    logger.WriteLine("There is no valid data in the profile you specified.\nSee the result file.");
                    return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
                }

                // With an output folder, the distinct files the profiles refer to are copied there
                // first; a failure lists the messages returned and stops.
                if (mapplyCommandOption.OutputDirPath != null)
                {
                    var (createdIntermediateFileSucceeded, intermediateFiles) =
                        mapplyManager.CopyUniqueFileToOutputDir(validatedProfileList,
                            mapplyCommandOption.OutputDirPath);
                    if (!createdIntermediateFileSucceeded)
                    {
                        logger.WriteLine("Fail to create Intermediate file. Make sure you specified correct directory path.");
                        intermediateFiles.ForEach(s =>
                        {
                            logger.WriteLine(s);
                        });

                        return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
                    }
                }

                // With CreateFileOnly, only the result and intermediate files are produced and no
                // device is contacted.
                if (!mapplyCommandOption.CreateFileOnly)
                {
                    mapplyManager.Execute(validatedProfileList, GetDeployOptions(mapplyCommandOption), configuration);
                }

                hasError = mapplyManager.HasError;
            }

            // Errors on some devices do not stop the run; they give MapplyCompletedWithExceptions
            // instead of Success.
            logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
            return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
        }

        /// <summary>
        /// Reads the settings from one device into a package file; an optional setting file limits
        /// what is retrieved, and the result is reported through PostProcess, which exits on
        /// failure.
        /// </summary>
        private static int Retrieve(RetrieveCommandOptions retrieveOption)
        {
            var isValidCriteria = new List<(Func<bool> judgeIsValid, string messageIfInvalid)>
            {
                (() => retrieveOption.IsSpecifyingTargetDevice(), "You must specify a target device."),
                (() => retrieveOption.OutputFilePath != null, "No output option set. Specify an output path using the --output option.")
            };

            // The checks run in list order, so a missing target device is reported before a
            // missing output path.
            isValidCriteria.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            if (retrieveOption.FilePath != null)
            {
                var fileExt = Path.GetExtension(retrieveOption.FilePath);
                if (fileExt != null && !fileExt.Equals(".json", StringComparison.InvariantCultureIgnoreCase) && !fileExt.Equals(".dpk", StringComparison.InvariantCultureIgnoreCase) && !fileExt.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase))
                {
                    Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_SETTINGS_FILE);
                    return ExitCode.ToExitCode(CallbackResult.InvalidFile);
                }

                // A given filter file must be a valid setting file, opened with --password when it
                // is encrypted.
                if (fileExt != null && !IsPnsSettingFile(retrieveOption.FilePath, retrieveOption.Password))
                {
                    Console.WriteLine(Resources.Resources.YOU_MUST_SPECIFY_A_SETTINGS_FILE);
                    return ExitCode.ToExitCode(CallbackResult.InvalidFile);
                }
            }

            // The output must end in .dpk, .edpk, .ldpk or .eldpk, ignoring case.
            string outputFileExtension = Path.GetExtension(retrieveOption.OutputFilePath).ToUpperInvariant();
            if (outputFileExtension != ".DPK" && outputFileExtension != ".EDPK" && outputFileExtension != ".LDPK" && outputFileExtension != ".ELDPK")
            {
                logger.WriteLine("Specify the file whose extension is .dpk or .edpk for --output.");
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            var communicationMode = SettingCommunicationMode.PhoenixSessionManagerMode;

            var (deviceData, useHttp) = SearchDeviceAndExitIfFailed(retrieveOption, configuration);

            DeploySpecifiedFileOutput(retrieveOption.FilePath, "retrieve_specified_file.bin", deviceData);

            // The output extension is lowercased while the rest of the path is kept:
            // "Out\Data.EDPK" becomes "Out\Data.edpk".
            var packageFilePath = retrieveOption.OutputFilePath?.Substring(0, retrieveOption.OutputFilePath.LastIndexOf('.')) + outputFileExtension.ToLowerInvariant();

            using var cancellation = new CancellationTokenSource();

            using var sessionManagerMaintainer = new PhoenixSessionManagerMaintainer(communicationMode);
            {
                var deploy = new Umbrella.PF.BusinessLogic.Deploy.Deploy();
                var deployOptions = GetDeployOptions(retrieveOption);

                if (retrieveOption.FilePath != null)
                {
                    // With a filter file the retrieve runs with a profile that names the full
                    // output path, and an existing file at that path is deleted first.
                    var outputFileInfo = new DeviceRetrieveProfile.OutputFileInfo(DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath, Path.GetFullPath(packageFilePath));
                    var retrieveProfile = new DeviceRetrieveProfile(deviceData, new SettingFileData(new FileInfo(retrieveOption.FilePath)), outputFileInfo, retrieveOption.Password);
                    // The delete happens before the retrieve, so a failed retrieve leaves no
                    // earlier file at the path.
                    if (File.Exists(packageFilePath))
                        File.Delete(packageFilePath);

                    PostProcess(deploy.RetrieveAsync(
                        (param) => { logger.WriteLine("State: " + param.Item1.Result.GetDeclaredName()); },
                        new List<DeviceRetrieveProfile>() { retrieveProfile },
                        configuration,
                        cancellation.Token,
                        useHttp,
                        options: deployOptions,
                        deviceSpecificSettings: retrieveOption.RemoveDeviceSpecificSettings ? new Deploy.DeviceSpecificSettings(null) : null
                    ).Result[0]);
                }
                else
                {
                    // Without a filter file the device-list overload is used, with the output path
                    // given directly; removing device-specific settings passes a settings object
                    // built from null in both branches.
                    PostProcess(deploy.RetrieveAsync(
                        (umbrellaCallbackResult) =>
                        {
                            logger.WriteLine("State: " + umbrellaCallbackResult.Item1.Result.GetDeclaredName());
                        },
                        new List<DeviceData>() { deviceData },
                        DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath,
                        packageFilePath,
                        configuration,
                        cancellation.Token,
                        useHttp,
                        null,
                        retrieveOption.Password,
                        false,
                        deployOptions,
                        retrieveOption.RemoveDeviceSpecificSettings ? new Deploy.DeviceSpecificSettings(null) : null
                    ).Result[0]);
                }
            }

            logger.WriteLine("The retrieved file was saved to: " + packageFilePath);

            return 0;
        }

        /// <summary>
        /// True only when the file, or the last .json entry inside a .dpk or .edpk package, holds
        /// JSON marked with software_id "pns_firmware"; a null path, unreadable file, wrong
        /// password or parse error all give false.
        /// </summary>
        static bool IsPnsSettingFile(string filePath, string password)
        {
            var ext = Path.GetExtension(filePath);
            if (ext == null)
            {
                return false;
            }

            try
            {
                var json = string.Empty;

                // The extension test ignores case; every extension other than .json is treated as
                // a package.
                if (ext.Equals(".json", StringComparison.InvariantCultureIgnoreCase))
                {
                    json = File.ReadAllText(filePath);
                }
                else
                {
                    // Only .edpk is decrypted with the password; a .dpk is extracted without one
                    // even if a password was given.
                    FilePackager.EncryptInfo encryptInfo = null;
                    if (ext.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase))
                    {
                        encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.DkeyPassword) { Password = password };
                    }
                    var list = FilePackager.ExtractDpkData(File.ReadAllBytes(filePath), encryptInfo);
                    // If several .json entries exist, the last one overwrites json; a package
                    // without any leaves json empty, which IsPnsJson rejects.
                    foreach (var settingFileData in list.Where(settingFileData =>
                        settingFileData.Extension.ToLower() == ".json"))
                    {
                        json = Encoding.UTF8.GetString(settingFileData.Contents);
                    }
                }

                return IsPnsJson(json);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parse errors, including empty input, return false instead of throwing.
        /// </summary>
        static bool IsPnsJson(string json)
        {
            try
            {
                JObject kmjson = JObject.Parse(json);
                // A missing "attributes" object yields null through the null-conditional, which
                // does not equal the marker, so the result is false.
                return (string)kmjson["attributes"]?["software_id"] == "pns_firmware";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists activated functions on one device, or hands off to MlistActiveFunc when a profile
        /// is given.
        /// </summary>
        private static int ListActivateFunc(ListActiveFuncCommandOptions listActiveFuncOption)
        {
            if (listActiveFuncOption.IsSpecifyingProfile())
            {
                return MlistActiveFunc(listActiveFuncOption);
            }

            VerifyOptionsAndExitIfNotEnough((() => listActiveFuncOption.IsSpecifyingTargetDevice(), "You must specify a target device or profile."));

            var (deviceData, useHttp) = SearchDeviceAndExitIfFailed(listActiveFuncOption, configuration);

            // Blocks on the async call; the device list has one entry, so only the first result is
            // printed.
            var (isSuccess, devices) = GetLightSolutionMain().GetActivatedLightSolutionFunction(new List<DeviceData>() { deviceData }, configuration).Result;

            if (isSuccess && devices.Any())
            {
                logger.WriteLine(devices[0].ActivatedFunctions ?? Resources.Resources.NO_FUNCTIONS_ACTIVATED);
            }

            // A failed query is reported as PartialDeviceReport, which ends the process inside
            // PostProcess.
            PostProcess(new UmbrellaCallbackResult { Result = isSuccess ? CallbackResult.Success : CallbackResult.PartialDeviceReport, MachineId = deviceData.MachineId });

            return 0;
        }

        /// <summary>
        /// Profile-driven version of the activated-function list: checks options, builds profiles
        /// from the CSV, prepares the result file and runs the manager, returning a combined exit
        /// code.
        /// </summary>
        private static int MlistActiveFunc(MlistActiveFuncCommandOption option)
        {
            ExitIfInvalidOption(option);

            MlistActiveFuncProfileManager profileManager;
            try
            {
                profileManager = new MlistActiveFuncProfileManager(option.ProfileFilePath, option.ProfilePassword, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
            }
            catch (Exception)
            {
                return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
            }

            // Passes null for the options, unlike the other profile managers, which receive the
            // command options.
            var (isValidProfile, profileValidationErrorMessage) = profileManager.IsValidProfile(null);
            if (!isValidProfile)
            {
                logger.WriteLine(profileValidationErrorMessage);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            var (profileList, profileCreationErrorMessage) = profileManager.CreateProfiles();
            if (profileList == null)
            {
                logger.WriteLine(profileCreationErrorMessage);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            List<MlistActiveFuncProfile> convertedProfileList = profileList.Select(p => p as MlistActiveFuncProfile).ToList();

            bool hasError = false;
            using (MlistActiveFuncManager mlistActiveFuncManager = new MlistActiveFuncManager())
            {
                var (creatingResultFileSucceeded, prepareResultMessages) = mlistActiveFuncManager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                if (!creatingResultFileSucceeded)
                {
                    prepareResultMessages.ForEach(m =>
                    {
                        logger.WriteLine(m);
                    });
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                mlistActiveFuncManager.Execute(convertedProfileList, GetLightSolutionMain());

                hasError = mlistActiveFuncManager.HasError;
            }

            logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
            return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
        }

        /// <summary>
        /// Reboots one device, or hands off to MdeviceReboot with a profile; the SNMP settings are
        /// pushed into the application settings first so both paths use them.
        /// </summary>
        private static int DeviceReboot(DeviceRebootCommandOptions deviceRebootOption)
        {
            // Without a configuration a default SnmpConfig is used.
            var snmpConfig = configuration?.SectionSnmp.ConvertToSnmpConfig() ?? new SnmpConfig();
            SnmpApplicationSettings.UpdateSnmpConfig(snmpConfig);

            if (deviceRebootOption.IsSpecifyingProfile())
            {
                return MdeviceReboot(deviceRebootOption);
            }

            VerifyOptionsAndExitIfNotEnough((() => deviceRebootOption.IsSpecifyingTargetDevice(), "You must specify a target device or profile."));

            var (deviceData, useHttp) = SearchDeviceAndExitIfFailed(deviceRebootOption, configuration);

            // The password comes from the deploy key file, else --password, else an empty string.
            string password = DeployKey.Open(deviceRebootOption)?.DevicePassword ?? deviceRebootOption.Password ?? "";

            using (CancellationTokenSource cancellation = new CancellationTokenSource())
            {
                PostProcess(Reboot.DeviceRebootAsync(
                    (umbrellaCallbackResult) =>
                    {
                        logger.WriteLine("State: " + umbrellaCallbackResult.Result.GetDeclaredName());
                    },
                    new List<DeviceData>() { deviceData },
                    password,
                    configuration?.SectionSnmp.ConvertToSnmpConfig() ?? new SnmpConfig(),
                    cancellation.Token,
                    useHttp
                ).Result[0]);
            }

            return 0;
        }

        /// <summary>
        /// Profile-driven reboot using the same pattern as the other multi commands: validate,
        /// build profiles, prepare the result file, execute, then map HasError to the exit code.
        /// </summary>
        private static int MdeviceReboot(DeviceRebootCommandOptions option)
        {
            ExitIfInvalidOption(option);

            MdevicerebootProfileManager profileManager;
            try
            {
                profileManager = new MdevicerebootProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
            }
            catch (Exception)
            {
                return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
            }

            var (isValidProfile, profileValidationErrorMessage) = profileManager.IsValidProfile(option);
            if (!isValidProfile)
            {
                logger.WriteLine(profileValidationErrorMessage);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            var (profileList, profileCreationErrorMessage) = profileManager.CreateProfiles();
            if (profileList == null)
            {
                logger.WriteLine(profileCreationErrorMessage);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            List<MdevicerebootProfile> convertedProfileList = profileList.Select(p => p as MdevicerebootProfile).ToList();

            bool hasError = false;
            using (MdevicerebootManager manager = new MdevicerebootManager())
            {
                var (creatingResultFileSucceeded, prepareResultMessages) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                if (!creatingResultFileSucceeded)
                {
                    prepareResultMessages.ForEach(m =>
                    {
                        logger.WriteLine(m);
                    });
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                manager.Execute(convertedProfileList);

                hasError = manager.HasError;
            }

            logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
            return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
        }

        /// <summary>
        /// Changes the initial password on one device after checking the new password, or hands off
        /// to MsetPassword with a profile.
        /// </summary>
        private static int SetPassword(SetPasswordCommandOption setpasswordOption)
        {
            if (setpasswordOption.IsSpecifyingProfile())
            {
                return MsetPassword(setpasswordOption);
            }

            // Catches "--newpassword" given with no value before the general checks run.
            ExitIfOptionValueMissing(setpasswordOption.NewPassword, "--newpassword");

            var isValidCriteria = new List<(Func<bool> judgeIsValid, string messageIfInvalid)>
            {
                (() => setpasswordOption.IsSpecifyingTargetDevice(), "You must specify a target device or profile."),
                (() => setpasswordOption.NewPassword != null || setpasswordOption.DkeyFilePath != null, "Specify new password of the device for --newpassword.")
            };

            isValidCriteria.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            // A password from the deploy key file takes priority over --newpassword.
            var targetPassword = DeployKey.Open(setpasswordOption)?.DevicePassword ?? setpasswordOption.NewPassword;
            // Accepted lengths run from 8 to 32 inclusive: 7 or 33 characters give
            // InvalidNewPasswordLength.
            if (targetPassword.Length < 8 || 32 < targetPassword.Length)
            {
                logger.WriteLine(Resources.Resources.PASSWORD_LENGTH_ERROR);
                return ExitCode.ToExitCode(AppLayerResult.InvalidNewPasswordLength);
            }

            // The weak-password check runs before the prohibited-password check, so a password
            // matching both is reported as weak.
            if (StringUtil.IsMatchWithWeakPassword(targetPassword))
            {
                logger.WriteLine(Resources.Resources.PASSWORD_WEAK_ERROR);
                return ExitCode.ToExitCode(AppLayerResult.DetectedWeakPassword);
            }

            if (StringUtil.IsProhibitedPassword(targetPassword))
            {
                logger.WriteLine(Resources.Resources.PASSWORD_PROHIBITED_ERROR);
                return ExitCode.ToExitCode(AppLayerResult.DetectedDeprecatedPassword);
            }

            // The device is searched only after the password passes, so a bad password never
            // contacts a device.
            var (deviceData, useHttp) = SearchDeviceAndExitIfFailed(setpasswordOption, configuration);

            using (CancellationTokenSource cancellation = new CancellationTokenSource())
            {
                PostProcess(PasswordManage.ChangeInitialPasswordAsync(
                    (umbrellaCallbackResult) =>
                    {
                        logger.WriteLine("State: " + umbrellaCallbackResult.Result.GetDeclaredName());
                    },
                    new List<DeviceData>() { deviceData },
                    targetPassword,
                    configuration,
                    cancellation.Token,
                    useHttp
                ).Result[0]);
            }

            return 0;
        }

        /// <summary>
        /// Profile-driven password change following the same validate, build, prepare and execute
        /// steps as the other multi commands.
        /// </summary>
        private static int MsetPassword(MsetPasswordCommandOption option)
        {
            ExitIfInvalidOption(option);

            MsetpasswordProfileManager profileManager;
            try
            {
                profileManager = new MsetpasswordProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
            }
            catch (Exception)
            {
                return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
            }

            var (isValidProfile, profileValidationErrorMessage) = profileManager.IsValidProfile(option);
            if (!isValidProfile)
            {
                logger.WriteLine(profileValidationErrorMessage);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            var (profileList, profileCreationErrorMessage) = profileManager.CreateProfiles();
            if (profileList == null)
            {
                logger.WriteLine(profileCreationErrorMessage);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            List<MsetpasswordProfile> convertedProfileList = profileList.Select(p => p as MsetpasswordProfile).ToList();

            bool hasError = false;
            using (MsetpasswordManager manager = new MsetpasswordManager())
            {
                var (creatingResultFileSucceeded, prepareResultMessages) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                if (!creatingResultFileSucceeded)
                {
                    prepareResultMessages.ForEach(m =>
                    {
                        logger.WriteLine(m);
                    });
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                manager.Execute(convertedProfileList);

                hasError = manager.HasError;
            }

            logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
            return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
        }

        /// <summary>
        /// Packs the listed files into one package at the output path, encrypted when a password is
        /// given; returns 0 once the file exists.
        /// </summary>
        private static int Pack(PackCommandOptions packOption)
        {
            var isValidCriteria = new List<(Func<bool> judgeIsValid, string messageIfInvalid)>
            {
                (() => packOption.OutputFilePath != null, "No output option set. Specify an output path using the --output option."),
                (() => packOption.PackTargetFilePath != null, "\"packfiles\" option is not set. Specify the files you want to pack using the --packfiles option.")
            };

            isValidCriteria.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            // Each path becomes a setting file entry; a null Contents is treated as a missing file
            // and stops the command with PathNotFound.
            var packedFileList = packOption.PackTargetFilePath.ToList().ConvertAll((x) => new SettingFileData(new FileInfo(x)));
            foreach (var packedData in packedFileList)
            {
                if (packedData.Contents == null)
                {
                    logger.WriteLine("Make sure the file you want exists: " + packedData.FullName);
                    return ExitCode.ToExitCode(CallbackResult.PathNotFound);
                }
            }

            var outputPackageFileInfo = new FileInfo(packOption.OutputFilePath);
            var outFileName = Path.GetFileNameWithoutExtension(outputPackageFileInfo.FullName);
            var dirInfo = outputPackageFileInfo.Directory;
            StringBuilder fileNameBuf = new StringBuilder();
            fileNameBuf.Append(outFileName);
            FilePackager.EncryptInfo encryptInfo = null;
            if (!string.IsNullOrEmpty(packOption.Password))
            {
                encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.DkeyPassword)
                {
                    Password = packOption.Password
                };
            }

            // Unlike ConvertSetting, the output keeps the extension given in --output whether or
            // not a password is set.
            fileNameBuf.Append(outputPackageFileInfo.Extension);
            var outFile = Path.Combine(dirInfo?.FullName, fileNameBuf.ToString());

            // The output folder is created if needed before the archive is written.
            if (!Directory.Exists(dirInfo.FullName))
                Directory.CreateDirectory(dirInfo.FullName);

            // The archive is built in memory and written in one call; the existence check after it
            // decides between Done and FailedToOutputPackage.
            var archive = FilePackager.ArchiveToDpkData(packedFileList, encryptInfo);
            FileUtil.WriteAllBytes(outFile, archive);

            if (File.Exists(outFile))
            {
                logger.WriteLine("The package file was created.: " + outFile);
                logger.WriteLine("Result: Done");
            }
            else
            {
                logger.WriteLine("Result: Error");
                return ExitCode.ToExitCode(AppLayerResult.FailedToOutputPackage);
            }

            return 0;
        }

        /// <summary>
        /// Extracts a package into a folder, decrypting with --password if one is given; every
        /// entry must land inside that folder.
        /// </summary>
        private static int Unpack(UnpackCommandOptions unpackOption)
        {
            var isValidCriteria = new List<(Func<bool> judgeIsValid, string messageIfInvalid)>
            {
                (() => unpackOption.FilePath != null, "\"file\" option is not set. Specify a packed file using the --file option."),
                (() => unpackOption.UnpackTargetDir != null, "\"unpackdir\" option is not set. Specify a path to extract using the --unpackdir option.")
            };

            isValidCriteria.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            var outputDir = new DirectoryInfo(unpackOption.UnpackTargetDir);
            var packageFileInfo = new FileInfo(unpackOption.FilePath);
            if (!packageFileInfo.Exists)
            {
                logger.WriteLine("Make sure the file you want exists: " + packageFileInfo.FullName);
                return ExitCode.ToExitCode(CallbackResult.PathNotFound);
            }
            FilePackager.EncryptInfo encryptInfo = null;
            if (!string.IsNullOrEmpty(unpackOption.Password))
            {
                encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.DkeyPassword)
                {
                    Password = unpackOption.Password
                };
            }
            // Collects the written files so the existence check after extraction can confirm each
            // one.
            List<FileInfo> outFiles = new List<FileInfo>();
            try
            {
                if (!outputDir.Exists)
                {
                    outputDir.Create();
                }
                FilePackager.ExtractDpkData(new SettingFileData(packageFileInfo).Contents, encryptInfo).ForEach(settingFileData =>
                {
                    // Entry names are resolved against the output folder and must stay inside it;
                    // a name such as "..\x.json" resolves outside and stops extraction with an
                    // IOException.
                    var outPath = Path.GetFullPath(Path.Combine(outputDir.FullName, settingFileData.Name));
                    if (!IsPathInsideDirectory(outPath, outputDir.FullName))
                    {
                        throw new IOException("Invalid entry name in package: " + settingFileData.Name);
                    }
                    FileUtil.WriteAllBytes(outPath, settingFileData.Contents);
                    outFiles.Add(new FileInfo(outPath));
                });
                // An extraction that writes nothing is treated like a decryption failure, so it is
                // reported as a wrong password.
                if (!outFiles.Any())
                {
                    throw new CryptographicException();
                }
            }
            catch (CryptographicException)
            {
                logger.WriteLine("Package extraction error. Make sure you specified the correct password.");
                return ExitCode.ToExitCode(CallbackResult.DeployKeyFileDataMismatch);
            }
            catch (Exception)
            {
                // Any other failure, including an entry name outside the folder or a write error,
                // is reported as AuthenticationRequired.
                logger.WriteLine("Package extraction error.  Please check if access to specified pass is properly authorized.");
                return ExitCode.ToExitCode(CallbackResult.AuthenticationRequired);
            }
            // Each file written must exist afterwards; if one is missing the command ends with
            // FailedToExtractPackage.
            var allFileExists = true;
            foreach (var outFile in outFiles)
            {
                if (!outFile.Exists)
                {
                    allFileExists = false;
                    break;
                }
            }
            if (allFileExists)
            {
                logger.WriteLine("The package file was extracted to: " + outputDir.FullName);
                logger.WriteLine("Result: Done");
            }
            else
            {
                logger.WriteLine("Cannot extract the package file.");
                logger.WriteLine("Result: Error");
                return ExitCode.ToExitCode(AppLayerResult.FailedToExtractPackage);
            }

            return 0;
        }

        /// <summary>
        /// Tests whether a full path lies under a directory by prefix, ignoring case.
        /// </summary>
        private static bool IsPathInsideDirectory(string fullPath, string directory)
        {
            var basePath = Path.GetFullPath(directory);
            // A trailing separator is added so a sibling with a longer name does not match: with
            // base "C:\out", "C:\outside\a" fails while "C:\out\a" passes.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends a PJL request file to one device and either prints the response bytes or writes
        /// them to the output file.
        /// </summary>
        private static int Read(ReadCommandOptions readOption)
        {
            // The checks run in order; the extension check reads the file path, so it comes after
            // the setting file check.
            var isValidCriteria = new List<(Func<bool> judgeIsValid, string messageIfInvalid)>
            {
                (() => readOption.IsSpecifyingTargetDevice(), "You must specify a target device."),
                (() => readOption.IsSpecifyingSettingFile(), "You must specify a settings file."),
                (() => Path.GetExtension(readOption.FilePath).ToUpperInvariant() == ".PJL", "Specify the file whose extension is .pjl for --file."),
            };

            isValidCriteria.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            var deployKey = DeployKey.Open(readOption);

            var (deviceData, useHttp) = SearchDeviceAndExitIfFailed(readOption, configuration);
            if (deployKey != null)
                deviceData.DevicePassword = deployKey.DevicePassword;

            // The whole file is sent as the request bytes.
            byte[] request = File.ReadAllBytes(readOption.FilePath);

            // The SNMP settings from the shared configuration go with the request; the IPv6 flag
            // was set to true by the callback in Main.
            SnmpConfig snmpConfig = configuration.SectionSnmp.ConvertToSnmpConfig();

            (CallbackResult result, byte[] response) = new Umbrella.PF.BusinessLogic.Send.Send().ReadPjl(deviceData, request, snmpConfig, 3, 3, useHttp, true, null, readOption.UseIpv6).Result;
            if (result != CallbackResult.Success)
            {
                logger.WriteLine("Result: " + result.GetDeclaredName());
                return ExitCode.ToExitCode(result);
            }
            else if (string.IsNullOrEmpty(readOption.OutputFilePath))
            {
                // Without an output file the response is logged as two-digit uppercase hex pairs
                // separated by spaces, for example bytes 27 and 37 print as "1B 25".
                logger.WriteLine(string.Join(" ", response.Select(e => e.ToString("X02", CultureInfo.CurrentCulture))));
                logger.WriteLine("Result: " + result.GetDeclaredName());
                return ExitCode.Success;
            }
            else
            {
                // With an output file the folder is created if needed and the raw bytes are
                // written; the result line after this branch is logged once.
                logger.WriteLine("writing response data (" + response.Length + " bytes) to: " + readOption.OutputFilePath);
                string dir = new FileInfo(readOption.OutputFilePath).DirectoryName;
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                FileUtil.WriteAllBytes(readOption.OutputFilePath, response);
            }

            logger.WriteLine("Result: " + result.GetDeclaredName());
            return 0;
        }

        /// <summary>
        /// Writes a deploy key file holding a device password and an optional package password,
        /// protected by its own password.
        /// </summary>
        private static int DkeyCreate(DkeyCreateCommandOptions option)
        {
            // Each of the three options, when given, must carry a value; only the device and key
            // passwords are required below, so the package password may be left out.
            ExitIfAnyOptionValueMissing(
                (option.DevicePassword, "--devicepassword"),
                (option.EdpkPassword, "--edpkpassword"),
                (option.DkeyPassword, "--dkeypassword"));

            var isValidCriteria = new List<(Func<bool> judgeIsValid, string messageIfInvalid)>
            {
                (() => Path.GetExtension(option.OutputFilePath)?.ToUpperInvariant() == ".DKEY", "Specify the file whose extension is .dkey for --output."),
                (() => option.DevicePassword != null, "Specify the device password for --devicepassword."),
                (() => option.DkeyPassword != null, "Specify the password of the deploy key file for --dkeypassword.")
            };

            isValidCriteria.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            // Only the device and package passwords go into the key; the key file password is used
            // when saving.
            var deployKey = new DeployKey(option.DevicePassword, option.EdpkPassword);
            deployKey.Save(option.OutputFilePath, option.DkeyPassword);
            logger.WriteLine("The deploy key file was created to: " + option.OutputFilePath);
            logger.WriteLine("Result: Done");
            return 0;
        }

        /// <summary>
        /// With --agree the marker is written without showing the text; otherwise the EULA is
        /// printed and, if not yet agreed, the user is prompted.
        /// </summary>
        private static void Eula(EulaOptions eulaOptions)
        {
            if (eulaOptions.Agree)
            {
                AgreeEula();
                return;
            }

            Console.WriteLine(Resources.Resources.EULA);

            if (!IsEulaAgreed())
            {
                // Repeats the question until the trimmed, upper-cased answer is "Y" or "N"; any
                // other input asks again.
                while (true)
                {
                    Console.Write(Resources.Resources.EULA_ASK_AGREE);

                    // Trimming and upper-casing make " y " count as "Y".
                    var ans = Console.ReadLine().Trim().ToUpper(CultureInfo.CurrentCulture);

                    if (ans == "Y")
                    {
                        AgreeEula();
                        break;
                    }

                    if (ans == "N")
                    {
                        Console.WriteLine(Resources.Resources.EULA_AGREE_REQUIRED);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// TryParse leaves false when the setting is missing or not a boolean, so output is off
        /// unless the setting says true.
        /// </summary>
        private static bool GetDeploySpecifiedFileOutput()
        {
            Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["DeploySpecifiedFileOutput"], out Boolean deploySpecifiedFileOutput);
            return deploySpecifiedFileOutput;
        }

        /// <summary>
        /// When the app setting enables it, logs the masked command line and copies the given input
        /// file into each distinct text log folder; any error is only logged and never fails the
        /// command.
        /// </summary>
        private static void DeploySpecifiedFileOutput(string filePath, string fileName, DeviceData deviceData)
        {

            if (!GetDeploySpecifiedFileOutput())
            {
                return;
            }

            // The same timestamp is used for the log line and the file names.
            DateTime nowDateTime = DateTime.Now;
            logger.WriteLine("[" + nowDateTime.ToString() + "] " + JoinCommandLineArgsForLog(), false);

            // With no input file, only the command line is logged.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                var data = File.ReadAllBytes(filePath);

                // Files are tagged with the device IP for network devices, "USB" for USB devices,
                // and nothing otherwise.
                var target = deviceData.CommunicationType switch
                {
                    CommunicationType.Network => deviceData.Ip,
                    CommunicationType.Usb => "USB",
                    _ => string.Empty,
                };

                // Collects each distinct log folder once, so two log files in the same folder
                // produce one copy.
                var textLogFileDirectoryPathHashSet = new HashSet<string>();
                foreach (var textLogFileDirectoryPath in Logger.GetTextLogFilePath().Select(textLogFilePath => new FileInfo(textLogFilePath).Directory?.FullName).ToHashSet().Where(textLogFileDirectoryPath => !textLogFileDirectoryPathHashSet.Contains(textLogFileDirectoryPath)))
                {
                    textLogFileDirectoryPathHashSet.Add(textLogFileDirectoryPath);
                }

                // Builds a character class of every character not allowed in file or path names on
                // the running platform.
                Regex regex = new($"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))}]");

                // The invariant-culture timestamp has disallowed characters such as '/' and ':'
                // removed on Windows, and spaces become underscores, giving a name like
                // nowString_target_apply_specified_file.bin.
                var nowString = regex.Replace(nowDateTime.ToString(CultureInfo.InvariantCulture), "").Replace(" ", "_");

                foreach (var outFile in textLogFileDirectoryPathHashSet.Select(textLogFileDirectoryPath => Path.Combine(textLogFileDirectoryPath ?? "", nowString + "_" + target + "_" + fileName)))
                {
                    logger.WriteLine("TargetDevice: " + target + ", Data: " + outFile, false);
                    FileUtil.WriteAllBytes(outFile, data);
                }
            }
            catch (Exception e)
            {
                logger.WriteLine(e.Message, false);
            }
        }

        /// <summary>
        /// Joins the command-line arguments with spaces, replacing the value after a listed option,
        /// or after "option=", with "****" so passwords never reach the log.
        /// </summary>
        private static string JoinCommandLineArgsForLog()
        {
            return Environment.GetCommandLineArgs().Aggregate((a, b) =>
            {
                // Each incoming argument b is checked against every listed option using the
                // accumulated text a.
                foreach (string suffix in SensitiveOptionSuffixes)
                {
                    // If the text so far ends with " --password", b is that option's value and is
                    // masked: "prog --password secret" logs as "prog --password ****".
                    if (a.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        b = "****";
                    }
                    else if (b.StartsWith(suffix.Trim() + "=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // For the "--password=secret" form the whole argument becomes
                        // "--password=****".
                        b = suffix.Trim() + "=****";
                    }
                }
                return a + " " + b;
            });
        }

        /// <summary>
        /// Checks the enum table option: the file must exist (PathNotFound otherwise) and end in
        /// .csv or .bin, ignoring case (InvalidArgs otherwise).
        /// </summary>
        private static (bool Valid, string ErrorMessage, int ErrorCode) IsValidEnumTablePath(string enumTablePath)
        {
            if (!File.Exists(enumTablePath))
            {
                return (false, "The file you specified for --enumtable does not exist.", ExitCode.ToExitCode(CallbackResult.PathNotFound));
            }

            var ext = Path.GetExtension(enumTablePath).ToUpperInvariant();
            if (ext != ".CSV" && ext != ".BIN")
            {
                return (false, "Specify the file whose extension is .csv or .bin for --enumtable.", ExitCode.ToExitCode(AppLayerResult.InvalidArgs));
            }

            return (true, null, ExitCode.ToExitCode(AppLayerResult.Success));
        }

        /// <summary>
        /// Same existence and .csv or .bin checks as the enum table, for --pjltable.
        /// </summary>
        private static (bool Valid, string ErrorMessage, int ErrorCode) IsValidPjlTablePath(string pjlTablePath)
        {
            if (!File.Exists(pjlTablePath))
            {
                return (false, "The file you specified for --pjltable does not exist.", ExitCode.ToExitCode(CallbackResult.PathNotFound));
            }

            var ext = Path.GetExtension(pjlTablePath).ToUpperInvariant();
            if (ext != ".CSV" && ext != ".BIN")
            {
                return (false, "Specify the file whose extension is .csv or .bin for --pjltable.", ExitCode.ToExitCode(AppLayerResult.InvalidArgs));
            }

            return (true, null, ExitCode.ToExitCode(AppLayerResult.Success));
        }

        /// <summary>
        /// Evaluates one check; on failure prints the message, the usage text and ends the process
        /// with InvalidArgs, so it returns only on success.
        /// </summary>
        internal static void VerifyOptionsAndExitIfNotEnough((Func<bool> verifyFunc, string errStr) verifyFuncAndErrMsgPair)
        {
            bool verificationSucceeded = verifyFuncAndErrMsgPair.verifyFunc();
            if (verificationSucceeded)
                return;


            // The local function is called before Exit so the output is written before the process
            // ends.
            LogErrorMessageForOptionHandling();

            Environment.Exit(exitCode: ExitCode.ToExitCode(AppLayerResult.InvalidArgs));

            void LogErrorMessageForOptionHandling()
            {
                // The message is framed above and below by dashes matching its length.
                var underline = new string('-', verifyFuncAndErrMsgPair.errStr.Length);
                Console.WriteLine(underline);
                Console.WriteLine(verifyFuncAndErrMsgPair.errStr);
                Console.WriteLine(underline);

                Console.WriteLine(Usage);
            }
        }

        /// <summary>
        /// Cannot distinguish CommandLine.NameInfo.LongName string from actual value
        /// So write these verification logic by ourselves
        /// </summary>
        /// <param name="value"></param>
        /// <param name="optionName"></param>
        internal static void ExitIfOptionValueMissing(string value, string optionName)
        {
            // Looks at the raw arguments after the program name, because the parsed value alone
            // cannot show whether the option was given without a value.
            var args = Environment.GetCommandLineArgs();
            var argsWoProgramName = args.Skip(1);
            var containsOption = argsWoProgramName.Any(a => string.Equals(a, optionName, StringComparison.InvariantCultureIgnoreCase))
                || argsWoProgramName.Any(a => a.StartsWith(optionName + "=", StringComparison.InvariantCultureIgnoreCase));

            if (!containsOption)
                return;

            // The "--option=value" form always carries its value, so no further check is needed.
            var authOption = argsWoProgramName.Where(a => a.StartsWith(optionName + "=", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (authOption != null)
                return;

            // A value that is empty or starts with "--" means the parser took the next option as
            // this option's value: "--newpassword --ip" ends the process with InvalidArgs.
            if (string.IsNullOrEmpty(value) || value.StartsWith("--"))
            {
                var annotationLine = optionName + " option specified but value is missing. Specify the value after " + optionName + ".";
                var underline = new string('-', annotationLine.Length);

                Console.WriteLine(underline);
                Console.WriteLine(annotationLine);
                Console.WriteLine(underline);
                Console.WriteLine(Usage);

                Environment.Exit(exitCode: ExitCode.ToExitCode(AppLayerResult.InvalidArgs));
            }
        }

        /// <summary>
        /// Runs the option set's own validity check and ends the process with its result code when
        /// it fails; usage text is added only for InvalidArgs.
        /// </summary>
        internal static void ExitIfInvalidOption(IMultiCommonOptionExceptResultFilePath option)
        {
            var (valid, errorMessage, appLayerResult) = option.IsValid();

            if (valid)
            {
                return;
            }

            logger.WriteLine(errorMessage);

            // Other failure codes, such as a missing file, log only the message before exiting.
            if (appLayerResult == AppLayerResult.InvalidArgs)
            {
                logger.WriteLine(Usage);
            }

            Environment.Exit(ExitCode.ToExitCode(appLayerResult));
        }

        /// <summary>
        /// Blocks on the device search and returns the device and whether HTTP is used; a missing
        /// device ends the process with PrinterNotFound.
        /// </summary>
        internal static (DeviceData matchedDevice, bool useHttp) SearchDeviceAndExitIfFailed(DeviceIdentificationOption options, ConfigurationControl configuration)
        {
            var (deviceData, useHttp) = new DeviceDataCreator().SearchDeviceAsync(options, configuration).Result;
            if (deviceData == null)
            {
                logger.WriteLine("Make sure the device is connected.");
                Environment.Exit(ExitCode.ToExitCode(CallbackResult.PrinterNotFound));
            }

            // A read-only model type is reported as ModelReadOnlyErr through PostProcess, which,
            // since that is not Success, ends the process, so callers never get such a device
            // back.
            if (deviceData.IsSupportOdmTypeDeployment || deviceData.ModelType == ModelType.OdmPaper)
            {
                PostProcess(new UmbrellaCallbackResult
                {
                    ClientId = deviceData.ClientId,
                    MachineId = deviceData.MachineId,
                    Result = CallbackResult.ModelReadOnlyErr,
                });
            }

            return (deviceData, useHttp);
        }

        /// <summary>
        /// Logs the result message and returns only on Success; any other result logs the machine
        /// id, deploy error details when available, and ends the process with the mapped exit code.
        /// </summary>
        internal static void PostProcess(UmbrellaCallbackResult result, string message = null)
        {
            if (string.IsNullOrEmpty(message))
            {
                message = McommonProfile.ConvertResultToMessage(result.Result);
            }

            logger.WriteLine("Result: " + message);

            // Only DeployResult carries detail lines; other results log just the machine id and
            // message.
            if (result.Result != CallbackResult.Success)
            {
                logger.WriteLine("errors:");
                logger.WriteLine("  machineId: " + result.MachineId + ", message: " + message);

                if (result is DeployResult deployResult)
                {
                    deployResult.ToErrorDetails().ToList().ForEach(s =>
                    {
                        logger.WriteLine("    " + s);
                    });
                }

                Environment.Exit(ExitCode.ToExitCode(result.Result));
            }
        }

        /// <summary>
        /// Builds the light solution entry point from this executable's product name and assembly
        /// version.
        /// </summary>
        internal static LightSolutionMain GetLightSolutionMain()
        {
            Assembly thisExeAssembly = Assembly.GetExecutingAssembly();
            // Expects the executable to carry an AssemblyProduct attribute; the cast reads its
            // Product text.
            string productName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(thisExeAssembly, typeof(AssemblyProductAttribute))).Product;
            string appVersion = thisExeAssembly.GetName().Version.ToString();

            return new LightSolutionMain(productName, appVersion);
        }

        /// <summary>
        /// Exit if the value of any of the specified options is missing
        /// </summary>
        /// <param name="optionValuePairs"></param>
        internal static void ExitIfAnyOptionValueMissing(params (string value, string optionName)[] optionValuePairs)
        {
            // Checks the pairs in order, so the first option without a value ends the process.
            foreach (var (value, optionName) in optionValuePairs)
            {
                ExitIfOptionValueMissing(value, optionName);
            }
        }

        /// <summary>
        /// Cannot distinguish CommandLine.NameInfo.LongName string from actual value
        /// So write these verification logic by ourselves.
        /// </summary>
        private static void ValidateMissingSubOptionsFromArgs()
        {
            // Each of these options needs a value; if one is the last argument or is followed by
            // another "--" argument, the process ends with InvalidArgs.
            var potentialMissingArgs = new string[] { "--password", "--newpassword", "--cuilockpassword", "--networksettingpath", "--devicepassword", "--edpkpassword", "--dkeypassword", "--devcertpassword", "--licensecode" };
            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                foreach (var mandatoryArg in potentialMissingArgs)
                {
                    if (string.Equals(arg, mandatoryArg, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bool isNullOrNextArgIsOption = i + 1 >= args.Length || args[i + 1].StartsWith("--");
                        if (isNullOrNextArgIsOption)
                        {
                            string annotationLine = mandatoryArg + " option specified but value is missing. Specify the value after " + mandatoryArg + ".";
                            string underline = new string('-', annotationLine.Length);

                            Console.WriteLine(underline);
                            Console.WriteLine(annotationLine);
                            Console.WriteLine(underline);
                            Console.WriteLine(Usage);

                            Environment.Exit(ExitCode.ToExitCode(AppLayerResult.InvalidArgs));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The app settings file is looked for beside the running executable, not in the working
        /// directory.
        /// </summary>
        private static string GetAppSettingsJsonPath()
        {
            var fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);

            return Path.Combine(fileInfo.Directory.FullName, _appSettingsFile);
        }

        /// <summary>
        /// Agreement is just the presence of the marker file for the current EULA text in the
        /// user's app directory.
        /// </summary>
        private static bool IsEulaAgreed()
        {
            string path = Path.Combine(_myAppDir, EULA_AGREED_FILE);
            return File.Exists(path);
        }

        /// <summary>
        /// Does nothing if the marker already exists; otherwise it creates an empty file.
        /// </summary>
        private static void AgreeEula()
        {
            string path = Path.Combine(_myAppDir, EULA_AGREED_FILE);
            if (File.Exists(path))
                return;

            // Only the file's existence matters, so it is created empty and its handle released at
            // once.
            File.Create(path).Dispose();
        }
    }
}
