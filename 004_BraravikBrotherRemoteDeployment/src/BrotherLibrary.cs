/*
 * Runs a settings round-trip against a device addressed by IP. It retrieves the device's settings
 * package into a temporary .edpk file, unpacks it into the temp directory as Setting.json, edits
 * that JSON to add or clear one application menu entry and one shortcut entry, and applies the
 * edited file back. Each step is built as a verb-style argument array and sent through the
 * command-line parser in ApplySettings, which routes it to RetrieveAsync, Unpack or ApplyAsync.
 * Instance fields carry state between these calls: temp paths, the registration flag and
 * certificate path read during apply, and the configuration that InitializeAsync creates and that
 * must exist first. CheckECCExist runs the same retrieve and unpack steps and then only reads the
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util.Deploy;
using Umbrella.Common.Util.Http;
using Umbrella.Common.Log;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.UsbControl;
using Umbrella.PF.Control.Deploy;
using static Umbrella.PF.Control.Deploy.PhoenixSessionManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Util;
using System.Diagnostics;

namespace Braravik.Brother.RemoteDeployment
{
    /// <summary>
    /// Calls on one instance share the path fields and the registration flag, so two operations
    /// running at the same time on one instance would overwrite each other's temp paths and flag.
    /// </summary>
    public class BrotherLibrary   {
        /// <summary>
        /// Created by InitializeAsync and passed to every device search, deploy, retrieve and
        /// certificate call below.
        /// </summary>
        private ConfigurationControl _configuration;
        /// <summary>
        /// Holds the outcome of the latest parse in ApplySettings and is replaced on each call.
        /// </summary>
        private ParserResult<object> _parserResult;
        /// <summary>
        /// Passed as --file to the retrieve verb, so RetrieveAsync reads it as a path relative to
        /// the current directory.
        /// </summary>
        private readonly string _brotherConfigFile;
        /// <summary>
        /// Temp path ending in .edpk: the retrieve verb writes the package here and the unpack verb
        /// reads it back.
        /// </summary>
        private string _edpkFile;
        /// <summary>
        /// Holds the temp directory while unpacking, then is switched to the Setting.json path
        /// inside that directory for editing and applying.
        /// </summary>
        private string _settingsFile;
        /// <summary>
        /// Stays null unless the constructor received true; every log call uses the
        /// null-conditional operator, so logging is simply skipped without it.
        /// </summary>
        private readonly AppLogger _logger;
        /// <summary>
        /// Set only after InitializeAsync finishes without error; ApplySettings throws while this
        /// is false.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Read inside ApplyAsync to choose between certificate deployment and settings deployment;
        /// Register sets it to true and Deregister to false.
        /// </summary>
        private bool _isRegistering = false;
        /// <summary>
        /// Written into and matched against the application_id field of menu entries in
        /// Setting.json.
        /// </summary>
        private string _certPath = string.Empty;
        private static readonly string ApplicationId = "ECC";
        /// <summary>
        /// Matched against menu display_name values and shortcut name values, and written into both
        /// when registering.
        /// </summary>
        private static readonly string ApplicationName = "Braravik Cloud Capture";
        
        /// <summary>
        /// Chooses which JSON edit ProcessSettings performs between unpacking and applying.
        /// </summary>
        public enum SettingOperation
        {
            Deploy,
            Undeploy
        }
        
        /// <summary>
        /// With withLogging false no logger is created and all progress and error messages are
        /// dropped; failures still surface as exceptions.
        /// </summary>
        public BrotherLibrary(bool withLogging = false)
        {
            _brotherConfigFile = "brother_settings.json";
            if (withLogging)
            {
              _logger = new AppLogger();
            }
        }

        /// <summary>
        /// Must be called to initialize library state.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task InitializeAsync()
        {
            try
            {
                _isRegistering = false;
                // GetTempFileName creates an empty .tmp file; ChangeExtension only changes the
                // path string, so the .edpk file first appears when retrieve writes it.
                _edpkFile = Path.GetTempFileName();
                _edpkFile = Path.ChangeExtension(_edpkFile, ".edpk");
                // Temporary value; ProcessSettings and CheckECCExist reset this field themselves
                // before each unpack.
                _settingsFile = Path.GetTempPath();
                ProtocolSetup.SetTlsVersion();
                SettingUtils.RegisterLicense();
                var appSettingsManager = new AppSettingsManager();
                // The settings file is looked up beside the executing assembly, and its Debug
                // value configures debugging for the CORE and APP log categories.
                await appSettingsManager.Load(GetAppSettingsJsonPath());
                SettingDebugger.Setup(appSettingsManager.AppSettings.Debug,
                    LogCategory.CORE | LogCategory.APP);
                _configuration = new ConfigurationControl();
                _initialized = true;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is wrapped here, and _initialized stays false, so
                // later operations throw in ApplySettings.
                throw new InvalidOperationException($"Initialization failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The flag and certificate path are stored before ProcessSettings so that ApplyAsync,
        /// reached during the apply step, sees them.
        /// </summary>
        public async Task Register(string ipAddress, string password, string url, string certPath)
        {
          _isRegistering = true;
          _certPath = certPath;

          await ProcessSettings(SettingOperation.Deploy, ipAddress, password, url);
        }
        
        /// <summary>
        /// No URL is passed, so ProcessSettings uses its empty default, which the undeploy edit
        /// does not read; clearing the flag sends apply down the settings-deploy branch even though
        /// _certPath keeps its old value.
        /// </summary>
        public async Task Deregister(string ipAddress, string password)
        {
          _isRegistering = false;
          
          await ProcessSettings(SettingOperation.Undeploy, ipAddress, password);
        }

        /// <summary>
        /// Runs retrieve, unpack, edit and apply strictly in order; each awaited step either
        /// completes or throws, and an exception stops the remaining steps.
        /// </summary>
        public async Task ProcessSettings(SettingOperation operation, string ipAddress, string password, string url = "")
        {
            // Resets the field because a previous call left it pointing at Setting.json; without
            // this the unpack directory would become a path under that file.
            _settingsFile = Path.GetTempPath();
            string[] retrieveArguments = new string[]
            {
                "retrieve",
                $"--ip", ipAddress,
                $"--file", _brotherConfigFile,
                $"--output", _edpkFile,
                $"--password", password,
            };
            // Downloads the device's settings package for the fixed config file into the .edpk
            // temp path, using the same password for the device and the package.
            await ApplySettings(retrieveArguments);

            string[] unpackArguments = new string[]
            {
                "unpack",
                $"--file", _edpkFile,
                $"--unpackdir", _settingsFile,
                $"--password", password,
            };
            // Extracts every packaged entry into the temp directory; Unpack's integer result is
            // not inspected by ApplySettings, so only an exception stops the sequence here.
            await ApplySettings(unpackArguments);
          
            // The path is joined onto the temp directory in place; each ProcessSettings or
            // CheckECCExist call resets the field to the temp directory before unpacking.
            _settingsFile = Path.Combine(_settingsFile, "Setting.json");
            // Built before the edit because the edit rewrites Setting.json in place and the path
            // stays the same.
            string[] applyArguments = new string[]
            {
                "apply",
                $"--ip", ipAddress,
                $"--file", _settingsFile,
                $"--password", password,
            };
            // Either edit rewrites the same file, then the shared apply arguments send it back to
            // the device.
            switch (operation)
            {
                case SettingOperation.Deploy:
                    await UpdateDeploySettingFileAsync(_settingsFile, url);
                    await ApplySettings(applyArguments);
                    break;
                case SettingOperation.Undeploy:
                    await UpdateUnDeploySettingFileAsync(_settingsFile);
                    await ApplySettings(applyArguments);
                    break;
                default:
                    // Reached only for enum values outside Deploy and Undeploy, such as an integer
                    // cast to SettingOperation.
                    throw new ArgumentException($"Unknown operation: {operation}");
            }
        }
        
        /// <summary>
        /// Returns true only when Setting.json has a menu entry with the application id and also a
        /// shortcut with the application name; an unreadable or malformed file gives false instead
        /// of throwing.
        /// </summary>
        public async Task<bool> CheckECCExist(string ipAddress, string password)
        {
            _settingsFile = Path.GetTempPath();
            string[] retrieveArguments = new string[]
            {
                "retrieve",
                $"--ip", ipAddress,
                $"--file", _brotherConfigFile,
                $"--output", _edpkFile,
                $"--password", password,
            };
            await ApplySettings(retrieveArguments);

            string[] unpackArguments = new string[]
            {
                "unpack",
                $"--file", _edpkFile,
                $"--unpackdir", _settingsFile,
                $"--password", password,
            };
            await ApplySettings(unpackArguments);

            _settingsFile = Path.Combine(_settingsFile, "Setting.json");

            return MenuItemExists(_settingsFile) && ShortcutExists(_settingsFile);
        }

        /// <summary>
        /// The first array element names the verb, so the parser produces exactly one of the three
        /// option types and only the matching handler below runs.
        /// </summary>
        private async Task ApplySettings(string[] args)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("Library not initialized");
            }

            /*
             * Parse the incoming parameters
             */
            _parserResult = Parser.Default.ParseArguments(
              args,
              new[] { typeof(ApplyCommandOptions), typeof(UnpackCommandOptions), typeof(RetrieveCommandOptions) }
            );

            /*
             * Handle each verb separately
             */
            await _parserResult.WithParsedAsync<UnpackCommandOptions>(async options => await Unpack(options));
            // RetrieveAsync also waits on the device call synchronously, so this await finishes
            // only after the download ends.
            await _parserResult.WithParsedAsync<RetrieveCommandOptions>(async options => await RetrieveAsync(options));
            // ApplyAsync reads _isRegistering and _certPath, so Register and Deregister must set
            // them before this point.
            await _parserResult.WithParsedAsync<ApplyCommandOptions>(async options => await ApplyAsync(options));

            // Unknown verbs or missing required options make the parser report errors, and this
            // turns them into an exception for the caller.
            _parserResult.WithNotParsed(errors =>
            {
                throw new ArgumentException("Failed to parse command line arguments");
            });
        }

        /// <summary>
        /// Sends a new certificate from the given directory to one device, logs each state
        /// callback, and throws when no result comes back or the last one is not Success.
        /// </summary>
        public async Task DeployWebServiceCertificateAsync(DeviceData device, string password, string certificateDirectory,
          CancellationToken token)
        {
          var manageCertCmdOps = new ManageCertificateCommandOptions
          {
              Password = password,
              InputDir = certificateDirectory,
              AddNewCertificate = true,
              Period = 10
          };

          Action<ManageCertCallbackResult> callback = r =>
          {
              _logger?.WriteLine($"Cert state: {r.Result.GetDeclaredName()}", true);
          };

          // The call returns a list of callback results; only its last entry decides success or
          // failure.
          var result = (await new Deploy().ManageCertificateAsync(
              callback,
              new List<DeviceData>() { device },
              manageCertCmdOps,
              _configuration,
              new List<ManageCertCallbackResult>(),
              token)).LastOrDefault();

          // A null result makes the message end with an empty name, because the null-conditional
          // operator yields null inside the interpolation.
          if (result == null || result.Result != CallbackResult.Success)
            throw new Exception($"Certificate deployment failed: {result?.Result.GetDeclaredName()}");
        }

        /// <summary>
        /// Each validation failure below logs a message and returns without throwing, since the
        /// ExitCode.ToExitCode value is discarded; only device search, certificate and deploy
        /// failures surface as exceptions.
        /// </summary>
        private async Task ApplyAsync(ApplyCommandOptions applyCommandOption)
        {
            // The extension check is case-insensitive, so Setting.JSON passes as well as
            // Setting.json.
            var ext = Path.GetExtension(applyCommandOption.FilePath);
            if (
                !ext.Equals(".json", StringComparison.InvariantCultureIgnoreCase) &&
                !ext.Equals(".dpk", StringComparison.InvariantCultureIgnoreCase) &&
                !ext.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase)
            )
            {
                _logger?.WriteLine("YOU_MUST_SPECIFY_A_SETTINGS_FILE", true);
                ExitCode.ToExitCode(CallbackResult.PARAMETER_NOT_SET);
                return;
            }

            // Only .edpk packages are encrypted; they need either a password or a deploy key file
            // before going further.
            var encrypted = ext.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase);
            if (
                encrypted &&
                applyCommandOption.Password == null && applyCommandOption.DkeyFilePath == null)
            {
                _logger?.WriteLine("MAKE_SURE_YOU_SPECIFIED_THE_CORRECT_PASSWORD", true);
                ExitCode.ToExitCode(AppLayerResult.InvalidParameter);
                return;
            }

            // A null FilePath throws here rather than producing a FileInfo with no path.
            var settingFileData = new SettingFileData(
                new FileInfo(applyCommandOption.FilePath ?? throw new InvalidOperationException()), null);

            // The mode is stored as an int and cast back to the enum when the session maintainer
            // is created.
            var communicationMode = (int)SettingCommunicationMode.NOT_OPEN_SESSION;

            // When a deploy key file is given, it must carry an edpk password for encrypted input,
            // and its device password later replaces the one found on the device.
            var specifiedDeployKeyInfo = DeployKey.Open(applyCommandOption);
            if (encrypted && specifiedDeployKeyInfo != null && specifiedDeployKeyInfo.EdpkPassword == null)
            {
                _logger?.WriteLine("THE_SPECIFIED_DEPLOY_KEY_FILE_DID_NOT_HAVE_AN_EDPK_PASSWORD", true);
                ExitCode.ToExitCode(AppLayerResult.InvalidParameter);
                return;
            }


            // Throws when no device answers or the model is unsupported, so deviceData is non-null
            // from here on.
            var (deviceData, isUsbDevice) = await SearchDeviceAndExitIfFailedAsync(applyCommandOption, _configuration);

            if (specifiedDeployKeyInfo != null)
            {
                // The key file's device password wins over any password set on the device data
                // during search.
                deviceData.DevicePassword = specifiedDeployKeyInfo.DevicePassword;
            }
            
            /*
             * Option check (file)
             */
            if (!IsPnsSettingFile(applyCommandOption.FilePath, deviceData.DevicePassword))
            {
                // Reached when the file cannot be read or decrypted, or its attributes.software_id
                // is not pns_firmware; apply then returns without contacting the device again.
                _logger?.WriteLine("YOU_MUST_SPECIFY_A_SETTINGS_FILE", true);
                ExitCode.ToExitCode(CallbackResult.PARAMETER_NOT_SET);
                return;
            }

            // Output deployment specified file.
            DeploySpecifiedFileOutput(applyCommandOption.FilePath, "apply_specified_file.bin", deviceData);

            // With a certificate path set during Register, this call deploys only the certificate,
            // and DeployAsync in the other branch is not reached.
            if (_isRegistering && !string.IsNullOrEmpty(_certPath))
            {
                try
                {
                  await DeployWebServiceCertificateAsync(deviceData, applyCommandOption.Password, _certPath, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    // Keeps the inner exception and its message so callers see why certificate
                    // deployment failed.
                    throw new Exception("Certificate deployment failed: " + ex.Message, ex);
                }
            }
            else
            {
                DeployResult deployResult;
                // Nothing cancels this source; it only supplies a token to DeployAsync and is
                // disposed once the deploy ends.
                using (var tokener = new CancellationTokenSource())
                {
                    // The using block keeps the session maintainer alive only for the deploy call
                    // and disposes it right after.
                    using (new PhoenixSessionManagerMaintainer((SettingCommunicationMode)communicationMode))
                    {
                        // Execute Deploy
                        Action<DeployResult> callback =
                            result => { _logger?.WriteLine("State: " + result.Result.GetDeclaredName(), true); };

                        // The option password is passed twice, once as the device password
                        // argument and once as the settings package password.
                        var results = (await new Deploy().DeployAsync(
                            callback,
                            new List<DeviceData> { deviceData },
                            applyCommandOption.Password,
                            settingFileData,
                            _configuration,
                            tokener.Token,
                            isUsbDevice,
                            applyCommandOption.Password,
                            GetDeployOptions(applyCommandOption),
                            deviceSpecificSettings: null
                        ));

                        // One device is sent, so the first result is that device's outcome.
                        deployResult = results[0];
                    }
                }

                // Logs the result and throws unless it is Success.
                PostProcess(deployResult);
            }
        }

        /// <summary>
        /// Wraps the device search so callers get an exception instead of a null device or an
        /// unsupported model.
        /// </summary>
        private async Task<(DeviceData, bool)> SearchDeviceAndExitIfFailedAsync(DeviceIdentificationOption options, ConfigurationControl configuration)
        {
            var (deviceData, isUsbDevice) = await new DeviceDataCreator().SearchDeviceAsync(options, configuration);

            if (deviceData == null)
            {
                throw new Exception("Connection error: Device not found");
            }

            /*
             * Device check.
             * ODM device is not supported.
             */
            if (deviceData.IsSupportOdmTypeDeployment || deviceData.ModelType == ModelType.Workplace)
            {
                // Devices that take ODM-type deployment, or whose model type is Workplace, are
                // rejected by model type before any settings are sent.
                throw new Exception($"Device not supported: {deviceData.MachineId}");
            }

            return (deviceData, isUsbDevice);
        }

        private string GetAppSettingsJsonPath()
        {
            // Directory can be null for a root-level location, which the check below turns into an
            // exception.
            var thisLibDirectory = (new FileInfo(Assembly.GetExecutingAssembly().Location).Directory)?.FullName;
            if (thisLibDirectory == null)
            {
                throw new InvalidOperationException();
            }
            return System.IO.Path.Combine(thisLibDirectory, "app_settings.json");
        }
        /// <summary>
        /// When no message is given, the text comes from the result code; any non-Success result is
        /// logged with its machine id and then thrown.
        /// </summary>
        private void PostProcess(UmbrellaCallbackResult result, string message = null)
        {
            /*
             * Result output
             */
            if (string.IsNullOrEmpty(message))
            {
                message = McommonProfile.ConvertResultToMessage(result.Result);
            }

            _logger?.WriteLine("Result: " + message, true);

            if (result.Result != CallbackResult.Success)
            {
                /*
                  * If there is an error outside the deploy module.
                  */
                _logger?.WriteLine("errors:", true);
                _logger?.WriteLine($"  machineId: {result.MachineId}, message: {message}", true);

                /*
                  * If it is an error of DeployResult.
                  */
                if (result is DeployResult deployResult)
                {
                    (deployResult).ToErrorDetails().ToList().ForEach(s => _logger?.WriteLine("    " + s, true));
                }

                // Thrown after logging, so a caller without a logger still gets the message text
                // in the exception.
                throw new Exception($"Operation failed: {message}");
            }

        }

        /// <summary>
        /// A .json file is read as text; any other extension is treated as a package, decrypted
        /// with AES and the password when it is .edpk, and only its first entry is checked.
        /// </summary>
        private bool IsPnsSettingFile(string filePath, string password)
        {
            var ext = Path.GetExtension(filePath);

            // GetExtension returns null only for a null path; a file with no extension returns an
            // empty string and goes down the package branch.
            if (ext == null)
            {
                return false;
            }

            try
            {
                string contentsString = string.Empty;

                if (ext.Equals(".json", StringComparison.InvariantCultureIgnoreCase))
                {
                    contentsString = File.ReadAllText(filePath);
                }
                else
                {
                    FilePackager.EncryptInfo encryptInfo = null;
                    if (ext.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase))
                    {
                        encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.AES)
                        {
                            Password = password
                        };
                    }

                    // An empty package leaves contentsString empty, and IsPnsJson then returns
                    // false because parsing fails.
                    var settingFileData = FilePackager
                        .ExtractDpkData(File.ReadAllBytes(filePath), encryptInfo)
                        .FirstOrDefault();

                    if (settingFileData != null)
                    {
                        contentsString = Encoding.UTF8.GetString(settingFileData.Contents);
                    }
                }

                return IsPnsJson(contentsString);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only for a JSON object whose attributes.software_id is exactly
        /// pns_firmware, for example {"attributes":{"software_id":"pns_firmware"}}; a missing key,
        /// a different value or a top-level array gives false.
        /// </summary>
        private bool IsPnsJson(string json)
        {
            try
            {
                var attributes = JObject.Parse(json)["attributes"];
                return ((string)attributes?["software_id"]) == "pns_firmware";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the given file into every text-log directory, named timestamp_target_fileName,
        /// but only when the DeploySpecifiedFileOutput app setting is true.
        /// </summary>
        private void DeploySpecifiedFileOutput(string filePath, string fileName, DeviceData deviceData)
        {
            if (!GetDeploySpecifiedFileOutput() || string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var now = DateTime.Now;
            // Logs the full command line of the host process, joined with spaces, before the copy
            // is written.
            _logger?.WriteLine($"[{now}] {Environment.GetCommandLineArgs().Aggregate((a, b) => a + " " + b)}", false);

            byte[] file;
            try
            {
                file = File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                throw new IOException($"Failed to read file '{filePath}': {ex.Message}", ex);
            }

            string target;
            // IP devices use their address in the file name, USB devices use USB, and any other
            // type leaves that part empty.
            switch (deviceData.CommunicationType)
            {
                case CommunicationType.IP:
                    target = deviceData.Ip;
                    break;
                case CommunicationType.USB:
                    target = "USB";
                    break;
                default:
                    target = String.Empty;
                    break;
            }

            // Several log file paths can share one directory; collecting the directories in a set
            // writes one copy per directory.
            var textLogFileDirectoryPathHashSet = new HashSet<string>();

            try
            {
                // A log path with no parent directory yields null here, which later combines with
                // an empty string and lands in the working directory.
                var allTextLogFileDirectoryPaths =
                    Logger.GetTextLogFilePath()
                        .Select(textLogFilePath => new FileInfo(textLogFilePath).Directory?.FullName)
                        .ToHashSet();

                foreach (var textLogFileDirectoryPath in allTextLogFileDirectoryPaths
                             .Where(textLogFileDirectoryPath => !textLogFileDirectoryPathHashSet.Contains(textLogFileDirectoryPath)))
                {
                    textLogFileDirectoryPathHashSet.Add(textLogFileDirectoryPath);
                }


                // Builds a character class of every invalid file-name and path character, escaped
                // so characters like ] or \ are matched literally.
                var invalidRegStr = $"[{Regex.Escape(
                                          new string(Path.GetInvalidFileNameChars()) +
                                          new string(Path.GetInvalidPathChars()))
                                      }]";

                var regDelInvalidChar = new Regex(invalidRegStr);

                // The invariant date-time text has its separators removed (on Windows both / and :
                // are in the invalid set) and its space turned into an underscore, giving digits
                // split by one underscore.
                var nowString = regDelInvalidChar.Replace(now.ToString(CultureInfo.InvariantCulture), "")
                    .Replace(" ", "_");

                // Each target path combines directory, cleaned timestamp, device target and the
                // caller's file name, for example an IP target adds its dotted address between two
                // underscores.
                var outpuFilePath = textLogFileDirectoryPathHashSet.Select(textLogFileDirectoryPath =>
                    Path.Combine(textLogFileDirectoryPath ?? "", nowString + "_" + target + "_" + fileName));
                foreach (var path in outpuFilePath)
                {
                    _logger?.WriteLine($"TargetDevice: {target}, Data: {path}", false);
                    FileUtil.WriteAllBytes(path, file);
                }
            }
            catch (Exception ex)
            {
                // Any failure while resolving directories or writing a copy is rethrown as an
                // IOException with the inner exception kept.
                throw new IOException($"Failed to save deployed file to log directories: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// A missing or unparsable setting makes TryParse leave the value false, so the copy is off
        /// by default.
        /// </summary>
        private bool GetDeploySpecifiedFileOutput()
        {
            bool.TryParse(ConfigurationManager.AppSettings["DeploySpecifiedFileOutput"], out var isWriteInLogDirectory);
            return isWriteInLogDirectory;
        }

        /// <summary>
        /// Chooses the HTTP or HTTPS port from ForceHttps; conversion and verify settings are added
        /// only for option types that carry apply settings.
        /// </summary>
        private DeployOptions GetDeployOptions(IDeploySubOptions option)
        {
            var result = new DeployOptions()
            {
                // Enables encrypted communication using HTTPS.
                // DeployOptions.Port value: 80 (if Not ForceHttps) (default), 443 (if ForceHttps)
                Port = option.ForceHttps ? DeployOptions.CommunicationPort.Https : DeployOptions.CommunicationPort.Http,
            };

            // SkipVerify and the conversion files come from any IApplyCommonOption, while
            // SkipValidate is copied only from ApplyCommandOptions.
            if (option is IApplyCommonOption applyOption)
            {
                if (option is ApplyCommandOptions applySpecificOption)
                {
                    result.SkipValidate = applySpecificOption.SkipValidate;
                }

                // Used for both mapply and PRE deploy.
                result.SkipVerify = applyOption.SkipVerify;

                result.ConvertOptions = new DeployOptions.ConvertSettingOptions()
                {
                    Schema = applyOption.SchemaPath != null ? new FileInfo(applyOption.SchemaPath) : null,
                    PjlTable = applyOption.PjlTablePath != null ? new FileInfo(applyOption.PjlTablePath) : null,
                    EnumTable = applyOption.EnumTablePath != null ? new FileInfo(applyOption.EnumTablePath) : null,
                    Format = DeployOptions.ConvertSettingOptions.SettingFormat.Json,
                    IgnorePjlConvertError = applyOption.IgnorePjlError
                };
            }

            return result;
        }

        private async Task RetrieveAsync(RetrieveCommandOptions retrieveOption)
        {
            // Predicates run in list order, and the first that fails throws an ArgumentException
            // with its message.
            new List<(Func<bool>, string)>
            {
                (() => retrieveOption.IsSpecifyingTargetDevice(), "You must specify a target device."),
                (() => retrieveOption.OutputFilePath != null, "No output option set. Specify an output path using the --output option."),
            }.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            // A null FilePath gives a null extension, which skips both checks below and leads to
            // the whole-device retrieve branch.
            var ext = Path.GetExtension(retrieveOption.FilePath);
            if (
                ext != null &&
                !ext.Equals(".json", StringComparison.InvariantCultureIgnoreCase) &&
                !ext.Equals(".dpk", StringComparison.InvariantCultureIgnoreCase) &&
                !ext.Equals(".edpk", StringComparison.InvariantCultureIgnoreCase)
            )
            {
                _logger?.WriteLine("YOU_MUST_SPECIFY_A_SETTINGS_FILE", true);
                ExitCode.ToExitCode(CallbackResult.PARAMETER_NOT_SET);
                return;
            }

            // In ProcessSettings this reads brother_settings.json from the current directory; if
            // it is missing or not a PNS settings file, retrieve returns without downloading
            // anything.
            if (ext != null && !IsPnsSettingFile(retrieveOption.FilePath, retrieveOption.Password))
            {
                _logger?.WriteLine("YOU_MUST_SPECIFY_A_SETTINGS_FILE", true);
                ExitCode.ToExitCode(CallbackResult.PARAMETER_NOT_SET);
                return;
            }

            // The extension is upper-cased for the comparison; .ldpk and .eldpk are accepted too,
            // although the message names only .dpk and .edpk.
            var specifiedRetrievedFileExt = Path.GetExtension(retrieveOption.OutputFilePath!).ToUpperInvariant();
            if (!new List<string> { ".DPK", ".EDPK", ".LDPK", ".ELDPK" }.Contains(specifiedRetrievedFileExt))
            {
                _logger?.WriteLine("Specify the file whose extension is .dpk or .edpk for --output.", true);
                ExitCode.ToExitCode(AppLayerResult.InvalidParameter);
                return;
            }

            var communicationMode = (int)SettingCommunicationMode.NOT_OPEN_SESSION;

            var (deviceData, isUsbDevice) = await SearchDeviceAndExitIfFailedAsync(retrieveOption, _configuration);

            // Output deployment specified file.
            DeploySpecifiedFileOutput(retrieveOption.FilePath, "retrieve_specified_file.bin", deviceData);

            string outputFilePath = retrieveOption.OutputFilePath!;
            if (retrieveOption.OutputFilePath != null)
            {
                // Replaces everything after the last dot with the lower-cased extension, so an
                // output of abc.EDPK becomes abc.edpk; the extension check above guarantees a dot
                // exists.
                string dkeyPath = outputFilePath?.Substring(0, retrieveOption.OutputFilePath.LastIndexOf('.')) +
                                  specifiedRetrievedFileExt.ToLowerInvariant();

                using (var tokener = new CancellationTokenSource())
                {
                    using (new PhoenixSessionManagerMaintainer((SettingCommunicationMode)communicationMode))
                    {
                        var deployCtrl = new Deploy();
                        Action<(UmbrellaCallbackResult, RetrieveResult)> callback =
                            param => { _logger?.WriteLine("State: " + param.Item1.Result.GetDeclaredName(), true); };

                        var deployOptions = GetDeployOptions(retrieveOption);

                        // With a settings file, only the settings it names are packed into the
                        // output; without one, the device's full settings are retrieved into a
                        // package.
                        if (retrieveOption.FilePath != null)
                            /*
                                * Select packaged file download with settings
                                */
                        {
                            /*
                              * Retrieve packaged file
                              */
                            var outputFileInfo = new DeviceRetrieveProfile.OutputFileInfo(
                                DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath,
                                Path.GetFullPath(dkeyPath), "", false);
                            var retrieveProfile = new DeviceRetrieveProfile(
                                deviceData,
                                new SettingFileData(new FileInfo(retrieveOption.FilePath), null),
                                outputFileInfo,
                                retrieveOption.Password);
                            // Any existing file at the output path is deleted before the retrieve
                            // writes a new one.
                            if (File.Exists(dkeyPath))
                            {
                                File.Delete(dkeyPath);
                            }
                            // The task is waited on through Result inside this async method, so
                            // the thread blocks until the download finishes.
                            var results = deployCtrl.RetrieveAsync(
                                callback,
                                new List<DeviceRetrieveProfile>() { retrieveProfile },
                                _configuration,
                                tokener.Token,
                                isUsbDevice,
                                fullRetrieveEnabled: true,
                                options: deployOptions).Result;

                            // PostProcess throws for any result other than Success, so the status
                            // write below runs only after a successful retrieve.
                            PostProcess(results[0]);
                            if (results[0].Result != CallbackResult.Cancelled)
                            {
                                PjlUtil.ExecuteWriteStatus(retrieveProfile.Device,
                                    LogCategory.CORE | LogCategory.APP | LogCategory.PROCESSOR);
                            }
                        }
                        else
                            /*
                                * Select all retrieve with dpk saved
                                */
                        {
                            /*
                              * Retrieve dpk
                              */
                            var results = deployCtrl.RetrieveAsync(
                                callback,
                                new List<DeviceData> { deviceData }!,
                                DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath,
                                dkeyPath,
                                _configuration,
                                tokener.Token,
                                isUsbDevice,
                                null,
                                retrieveOption.Password,
                                false,
                                deployOptions,
                                null,
                                true).Result;
                            // Same result handling as the settings-file branch: a non-Success
                            // result throws before the status write.
                            PostProcess(results[0]);
                            if (results[0].Result != CallbackResult.Cancelled)
                            {
                                PjlUtil.ExecuteWriteStatus(deviceData,
                                    LogCategory.CORE | LogCategory.APP | LogCategory.PROCESSOR);
                            }
                        }
                    }
                }

                // Logged only after both using blocks have closed, once the retrieve has
                // succeeded.
                _logger?.WriteLine("The retrieved file was saved to: " + dkeyPath, true);
            }
        }

        /// <summary>
        /// Validates <paramref name="verifyFuncAndErrMsgPair"/>; if the predicate fails, throws an
        /// <see cref="ArgumentException"/> carrying the pair's error message.
        /// </summary>
        /// <param name="verifyFuncAndErrMsgPair"></param>
        internal static void VerifyOptionsAndExitIfNotEnough((Func<bool> predicate, string errorMessage) verifyFuncAndErrMsgPair)
        {
            // Used as a precondition check: a false predicate stops the verb by throwing instead
            // of returning an exit code.
            if (!verifyFuncAndErrMsgPair.predicate())
            {
                throw new ArgumentException(verifyFuncAndErrMsgPair.errorMessage);
            }
        }

        /// <summary>
        /// Returns 0 on success and a converted exit code on failure; no password means the package
        /// is read unencrypted, and every extracted entry is written under its own name into the
        /// target directory.
        /// </summary>
        private Task<int> Unpack(UnpackCommandOptions unpackOption)
        {
            new List<(Func<bool>, string)>()
            {
                (() => unpackOption.FilePath != null, "\"file\" option is not set. Specify a packed file using the --file option."),
                (() => unpackOption.UnpackTargetDir != null, "\"unpackdir\" option is not set. Specify a path to extract using the --unpackdir option."),
            }.ForEach(e => VerifyOptionsAndExitIfNotEnough(e));

            var directoryToWriteOut = new DirectoryInfo(unpackOption.UnpackTargetDir!);
            var fileToBeRead = new FileInfo(unpackOption.FilePath!);

            if (!fileToBeRead.Exists)
            {
                _logger?.WriteLine("Make sure the file you want exists: " + fileToBeRead.FullName, true);
                // A missing input file ends the verb with a code instead of an exception, so
                // ProcessSettings continues to the edit step.
                return Task.FromResult(ExitCode.ToExitCode(CallbackResult.FileNotFound));
            }

            // Get FilePackager.EncryptInfo
            FilePackager.EncryptInfo? encryptInfo = null;

            // An empty password is treated like no password, so encrypted packages then fail
            // during extraction.
            if (!string.IsNullOrEmpty(unpackOption.Password))
            {
                encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.AES);
                encryptInfo.Password = unpackOption.Password;
            }

            var outFiles = new List<FileInfo>();

            /*
                * Unpack
                */
            try
            {
                // The target directory is created when absent; in ProcessSettings it is the temp
                // directory, which normally already exists.
                if (!directoryToWriteOut.Exists)
                {
                    directoryToWriteOut.Create();
                }

                FilePackager
                    .ExtractDpkData(
                        new SettingFileData(fileToBeRead).Contents,
                        encryptInfo!)
                    .ForEach(settingFileData =>
                    {
                        // Existing files with the same name, such as a Setting.json from an
                        // earlier run, are overwritten by FileUtil.WriteAllBytes.
                        string path = Path.Combine(directoryToWriteOut.FullName, settingFileData.Name);
                        /*
                          * Write
                          */
                        FileUtil.WriteAllBytes(path, settingFileData.Contents);

                        outFiles.Add(new FileInfo(path));
                    });
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                _logger?.WriteLine("Package extraction error. Make sure you specified the correct password.", true);
                // A cryptographic failure during extraction is reported as a wrong password rather
                // than a general extraction error.
                return Task.FromResult(ExitCode.ToExitCode(CallbackResult.PasswordIncorrect));
            }
            catch (Exception)
            {
                _logger?.WriteLine("Package extraction error.  Please check if access to specified pass is properly authorized.", true);
                return Task.FromResult(ExitCode.ToExitCode(CallbackResult.PACKAGE_EXTRACTION_FAILED));
            }

            /* Success Check */
            bool isSuccess = true;
            // Every written file is checked for existence; an empty package leaves the list empty
            // and still counts as success.
            foreach (var outFile in outFiles)
            {
                if (outFile != null && !outFile.Exists)
                {
                    isSuccess = false;
                    break;
                }
            }
            if (isSuccess)
            {
                _logger?.WriteLine("The package file was extracted to: " + directoryToWriteOut.FullName, true);
                _logger?.WriteLine("Result: Done", true);
                return Task.FromResult(0);
            }

            /* Error */
            _logger?.WriteLine("Cannot extract the package file.", true);
            _logger?.WriteLine("Result: Error", true);
            return Task.FromResult(ExitCode.ToExitCode(AppLayerResult.FailedToExtractPackage));
        }

        /// <summary>
        /// Points one menu slot and one shortcut at the application and saves the file in place.
        /// The menu slot is the entry already carrying the application id, else the first entry
        /// with an empty display name; its menu_id feeds the shortcut's solution app as menu plus
        /// that number.
        /// </summary>
        private Task<int> UpdateDeploySettingFileAsync(string fileName, string url)
        {
            try
            {
                // Read the JSON file into a JObject
                JObject jsonObj = JObject.Parse(File.ReadAllText(fileName));

                // Access the "menu" array
                JArray menuArray = (JArray)jsonObj["settings"]?["administrator"]?["solutions"]?["solutions_application_entry"]?["menu"];

                // Stays 0 when no menu slot is found, which makes the shortcut below point at
                // menu0.
                int menuId = 0;
                // Safely handle cases where menuArray might be null
                JObject existingMenuItem = menuArray != null
                    ? menuArray.Cast<JObject>().FirstOrDefault(m => m["application_id"]?.ToString() == ApplicationId)
                    : null;

                if (existingMenuItem != null)
                {
                    // A missing menu_id gives 0, while a non-numeric one makes Value<int> throw,
                    // which the catch turns into an ArgumentException.
                    menuId = existingMenuItem["menu_id"]?.Value<int>() ?? 0;
                    existingMenuItem["display_name"] = ApplicationName;
                    existingMenuItem["url"] = url;
                }
                else
                {
                    // Display name and URL are written into the first free slot, along with the
                    // application id so later runs find it as an existing entry.
                    JObject emptyMenuItem = menuArray != null
                        ? menuArray.Cast<JObject>().FirstOrDefault(m => string.IsNullOrEmpty(m["display_name"]?.ToString()))
                        : null;

                    if (emptyMenuItem != null)
                    {
                        menuId = emptyMenuItem["menu_id"]?.Value<int>() ?? 0;
                        emptyMenuItem["display_name"] = ApplicationName;
                        emptyMenuItem["application_id"] = ApplicationId;
                        emptyMenuItem["url"] = url;
                    }
                }

                // Access the "shortcuts" array
                JArray shortcutsArray = (JArray)jsonObj["settings"]?["display"]?["shortcuts"];

                // Locate the shortcut named after the application
                JObject existingShortcut = shortcutsArray != null
                    ? shortcutsArray.Cast<JObject>().FirstOrDefault(s => s["name"]?.ToString() == ApplicationName)
                    : null;

                // A shortcut already named after the application is updated in place, so repeated
                // registration does not claim a second shortcut.
                if (existingShortcut != null)
                {
                    if (existingShortcut["app_setting"] is JObject appSetting)
                    {
                        appSetting["app_type"] = "solution";
                        
                        if (appSetting["app_type_option"] is JObject appTypeOption)
                        {
                            if (appTypeOption["app"] is JObject appObject)
                            {
                                appObject["kind"] = "copy";
                            }
                            
                            if (appTypeOption["solution"] is JObject solutionOption)
                            {
                                solutionOption["app"] = $"menu{menuId}";
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the first shortcut whose app_type is none is taken over; if none
                    // has that value, no shortcut changes but the file is still written.
                    JObject insertShortcut = shortcutsArray != null
                        ? shortcutsArray.Cast<JObject>().FirstOrDefault(s => s["app_setting"]?["app_type"]?.ToString() == "none")
                        : null;

                    if (insertShortcut != null)
                    {
                        if (insertShortcut["app_setting"] is JObject appSetting)
                        {
                            // The name is set only when app_setting is an object, so a shortcut
                            // without it stays unclaimed.
                            insertShortcut["name"] = ApplicationName;
                            appSetting["app_type"] = "solution";
                            
                            if (appSetting["app_type_option"] is JObject appTypeOption)
                            {
                                if (appTypeOption["app"] is JObject appObject)
                                {
                                    appObject["kind"] = "copy";
                                }
                                
                                if (appTypeOption["solution"] is JObject solutionOption)
                                {
                                    solutionOption["app"] = $"menu{menuId}";
                                }
                            }
                        }
                    }
                }

                // Rewrites the unpacked Setting.json as indented JSON; the apply step then sends
                // this file.
                File.WriteAllText(fileName, jsonObj.ToString(Formatting.Indented));
                return Task.FromResult(0);
            }
            catch (Exception ex)
            {
                // A missing file, invalid JSON, or a menu or shortcut array holding a non-object
                // element all end up here as one ArgumentException.
                throw new ArgumentException($"Error updating JSON: {ex.Message}");
            }
        }

        /// <summary>
        /// Clears every menu entry matching the application by name or id, and resets every
        /// shortcut named after the application to type none pointing at menu1, then saves the file
        /// in place. Entries are blanked rather than removed, so the arrays keep their length.
        /// </summary>
        private Task<int> UpdateUnDeploySettingFileAsync(string fileName)
        {
            try
            {
                // Read the JSON file into a JObject
                JObject jsonObj = JObject.Parse(File.ReadAllText(fileName));

                // Access the "menu" array
                JArray menuArray = (JArray)jsonObj["settings"]?["administrator"]?["solutions"]?["solutions_application_entry"]?["menu"];

                // Safely handle cases where menuArray might be null
                if (menuArray != null)
                {
                    // Locate the item(s) that belong to the application
                    var menuItems = menuArray.Cast<JObject>()
                        .Where(m => m["display_name"]?.ToString() == ApplicationName || m["application_id"]?.ToString() == ApplicationId)
                        .ToList();

                    // Blanking all three fields makes the slot look free to the deploy edit, which
                    // looks for an empty display name.
                    menuItems.ForEach(item => 
                    {
                        item["display_name"] = string.Empty;
                        item["application_id"] = string.Empty;
                        item["url"] = string.Empty;
                    });
                }

                // Access the "shortcuts" array
                JArray shortcutsArray = (JArray)jsonObj["settings"]?["display"]?["shortcuts"];
                if (shortcutsArray != null)
                {
                    // Locate the shortcut(s) named after the application
                    var shortcutItems = shortcutsArray.Cast<JObject>()
                        .Where(s => s["name"]?.ToString() == ApplicationName)
                        .ToList();

                    shortcutItems.ForEach(shortcut => 
                    {
                        // An empty name means MenuItemExists and ShortcutExists, and a later
                        // deploy, no longer match this shortcut.
                        shortcut["name"] = string.Empty;

                        if (shortcut["app_setting"] is JObject appSetting)
                        {
                            appSetting["app_type"] = "none";
                            if (appSetting["app_type_option"] is JObject appTypeOption)
                            {
                                if (appTypeOption["app"] is JObject appObject)
                                {
                                    appObject["kind"] = "copy";
                                }
                                
                                if (appTypeOption["solution"] is JObject solutionOption)
                                {
                                    // Cleared shortcuts point at menu1 whatever menu they used
                                    // before.
                                    solutionOption["app"] = "menu1";
                                }
                            }
                        }
                    });
                }

                File.WriteAllText(fileName, jsonObj.ToString(Formatting.Indented));
                return Task.FromResult(0);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Error removing ECC from JSON: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns true when any menu entry has the application id; a missing file, bad JSON or
        /// missing menu path gives false.
        /// </summary>
        private bool MenuItemExists(string fileName)
        {
            try
            {
                // Read and parse JSON
                var jsonContent = File.ReadAllText(fileName);
                var json = JObject.Parse(jsonContent);

                // Navigate to the menu array
                var menuArray = (JArray)json["settings"]?["administrator"]?["solutions"]?["solutions_application_entry"]?["menu"];
                if (menuArray == null)
                {
                    return false;
                }

                // Check if any menu item has application_id = "ECC"
                return menuArray.Cast<JObject>().Any(m => m["application_id"]?.ToString() == ApplicationId);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when any shortcut carries the application name; any read or parse failure
        /// gives false, as does a missing shortcuts path.
        /// </summary>
        private bool ShortcutExists(string fileName)
        {
            try
            {
                // Read and parse JSON
                var jsonContent = File.ReadAllText(fileName);
                var json = JObject.Parse(jsonContent);

                // Navigate to the shortcuts array
                var shortcutsArray = (JArray)json["settings"]?["display"]?["shortcuts"];
                if (shortcutsArray == null)
                {
                    return false;
                }

                // Check if any shortcut has name = "Braravik Cloud Capture"
                return shortcutsArray.Cast<JObject>().Any(m => m["name"]?.ToString() == ApplicationName);
            }
            catch
            {
                return false;
            }
        }
    }
}
