/*
 * Fetches a device's certificate information over the network and saves it to a file, for one
 * device named by options or for many listed in a profile. Execute rejects USB connections, then
 * runs ExecuteMultiDevice when a profile is given and ExecuteSingleDevice otherwise. The single
 * path resolves the password, checks the device's capability, calls
 * CertificationInfoTask.GetCertInfoAsync, maps the first reported error through
 * MapSettingErrorToCallbackResult and writes the content to the output file. Each outcome goes
 * through Program.PostProcess and becomes the exit code. The multi path parses the profile into
 * GetDevCertInfoProfile rows, prepares the result file and runs GetDevCertInfoManager over them.
 */
using System;
using System.Linq;
using System.IO;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.CertificationInfo;
using Umbrella.PF.Control.Deploy;
using static Umbrella.Common.Deployment.EnumExtensions;


namespace SettingCommand
{
    internal class GetDevCertInfoResultObject : McommonResultObject { }

    internal class GetDevCertInfoProfile : McommonProfile
    {
        internal string Password { get; set; } = "";

        internal GetDevCertInfoProfile(string[] values = null) : base(values) { }

        /// <summary>
        /// Saves ResultDetail before the base call. If the base returns true, that result passes
        /// straight through. Otherwise the saved detail is put back when it was non-empty, and true
        /// is returned, so a false from the base never reaches the caller.
        /// </summary>
        public override bool OnNotify(CallbackResult result, bool isRecordedTime)
        {
            string res = ResultObject.ResultDetail;
            bool rst = base.OnNotify(result, isRecordedTime);
            if (rst)
            {
                return rst;
            }

            if (!string.IsNullOrEmpty(res))
            {
                ResultObject.ResultDetail = res;
            }

            return true;
        }
    }

    internal class GetDevCertInfo
    {
        internal static int Execute(GetDevCertInfoCommandOptions option)
        {
            if (option.Usb)
            {
                Program.logger.WriteLine("USB connection is not supported for this command.", true);
                return ExitCode.ToExitCode(AppLayerResult.NotSupported);
            }

            if (option.IsSpecifyingProfile())
            {
                return ExecuteMultiDevice(option);
            }
            return ExecuteSingleDevice(option);
        }

        /// <summary>
        /// Only the six listed error types get specific results; any other type maps to Error.
        /// </summary>
        internal static CallbackResult MapSettingErrorToCallbackResult(SettingErrorInfo.ErrorType errorType)
        {
            switch (errorType)
            {
                case SettingErrorInfo.ErrorType.ERR_PAGE_NOT_AVAILABLE:
                    return CallbackResult.WebPageUnavailable;
                case SettingErrorInfo.ErrorType.ERR_DEVICE_NETWORK_UNREACHABLE:
                    return CallbackResult.StatusModemCouldNotBeFound;
                case SettingErrorInfo.ErrorType.ERR_AUTHENTICATE_FAILED:
                    return CallbackResult.AuthError;
                case SettingErrorInfo.ErrorType.ERR_UNSUPPORTED_SETTING_FUNCTION:
                    return CallbackResult.Unsupported;
                case SettingErrorInfo.ErrorType.ERR_INTERNAL_APP:
                    return CallbackResult.DeviceError;
                case SettingErrorInfo.ErrorType.ERR_COMMUNICATION_PHOENIX:
                    return CallbackResult.DeviceCommunicationError;
                default:
                    return CallbackResult.Error;
            }
        }

        private static int ExecuteSingleDevice(GetDevCertInfoCommandOptions option)
        {
            Program.logger.WriteLine("State: Start", true);

            // Checked before the deploy key is opened.
            Program.ExitIfOptionValueMissing(option.Password, "--password");

            var dekey = DeployKey.Open(option);
            // A password from the deploy key takes precedence; otherwise the --password value is
            // used.
            var password = dekey?.DevicePassword ?? option.Password;

            new (Func<bool> isValid, string msg)[]
            {
                (() => option.IsSpecifyingTargetDevice(), "You must specify a target device or profile."),
                (() => !string.IsNullOrEmpty(option.OutputFilePath), "You must specify an output file by --output."),
                (() => !string.IsNullOrEmpty(password), "You must specify the device password by --password or provide it via --dkeyfile.")
            }.ToList().ForEach(Program.VerifyOptionsAndExitIfNotEnough);

            var (device, useIpV6) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);

            // Devices that do not report support are answered as Unsupported without calling
            // GetCertInfoAsync.
            if (device.PhoenixCapability.CertificationInfo != Umbrella.Common.Data.Phoenix.PhoenixCapability.CapabilityStatus.Supported)
            {
                Program.PostProcess(new UmbrellaCallbackResult() { ClientId = device.ClientId, MachineId = device.MachineId, Result = CallbackResult.Unsupported }, null);

                return ExitCode.ToExitCode(CallbackResult.Unsupported);
            }

            // Blocks synchronously on the request, which returns the content and a list of errors.
            var (content, errors) = CertificationInfoTask.GetCertInfoAsync(device.Ip, password).GetAwaiter().GetResult();

            // Null entries are skipped, and only the first non-null error decides the result; for
            // example, [null, ERR_AUTHENTICATE_FAILED] yields AuthError.
            if (errors != null && errors.Any(e => e != null))
            {
                var callbackResult = MapSettingErrorToCallbackResult(errors.First(e => e != null).Type);
                Program.PostProcess(new UmbrellaCallbackResult() { ClientId = device.ClientId, MachineId = device.MachineId, Result = callbackResult }, null);

                return ExitCode.ToExitCode(callbackResult);
            }

            // Empty content with no errors is still reported as Error.
            if (string.IsNullOrEmpty(content))
            {
                Program.logger.WriteLine("Failed to get device certificate information: empty response.", true);
                Program.PostProcess(new UmbrellaCallbackResult() { ClientId = device.ClientId, MachineId = device.MachineId, Result = CallbackResult.Error }, null);

                return ExitCode.ToExitCode(CallbackResult.Error);
            }

            try
            {
                // The output folder is ensured first; any failure to create it or write the file
                // is reported as DeviceAccessError.
                Util.MakeSureFolderPath(option.OutputFilePath);
                File.WriteAllText(option.OutputFilePath, content);
            }
            catch (Exception fileException)
            {
                Program.logger.WriteLine($"Failed to write output file: {fileException.Message}", true);
                Program.PostProcess(new UmbrellaCallbackResult() { ClientId = device.ClientId, MachineId = device.MachineId, Result = CallbackResult.DeviceAccessError }, null);

                return ExitCode.ToExitCode(CallbackResult.DeviceAccessError);
            }

            Program.logger.WriteLine("State: Done", true);
            Program.PostProcess(new UmbrellaCallbackResult() { ClientId = device.ClientId, MachineId = device.MachineId, Result = CallbackResult.Success }, null);

            return ExitCode.ToExitCode(CallbackResult.Success);
        }

        /// <summary>
        /// Loads and validates the profile, then runs every row through GetDevCertInfoManager and
        /// returns IncompleteProcess if any row had an error.
        /// </summary>
        private static int ExecuteMultiDevice(GetDevCertInfoCommandOptions option)
        {
            Program.ExitIfInvalidOption(option);

            GetDevCertInfoProfileManager profileManager;
            try
            {
                // A decryption failure of the profile maps to ProfileParseFailedException, and any
                // other load failure maps to InvalidOptionException; the specific catch must stay
                // first.
                profileManager = new GetDevCertInfoProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Program.logger.WriteLine("Failed to decrypt profile: " + e.Message, true);
                return ExitCode.ToExitCode(AppLayerResult.ProfileParseFailedException);
            }
            catch (Exception e)
            {
                Program.logger.WriteLine("Failed to load profile: " + e.GetType().Name + ": " + e.Message, true);
                return ExitCode.ToExitCode(AppLayerResult.InvalidOptionException);
            }

            var (valid, msg) = profileManager.IsValidProfile(option);
            if (!valid)
            {
                Program.logger.WriteLine(msg, true);
                return ExitCode.ToExitCode(AppLayerResult.InvalidOptionException);
            }

            var (profiles, error) = profileManager.CreateProfiles();
            if (profiles == null)
            {
                Program.logger.WriteLine(error, true);
                return ExitCode.ToExitCode(AppLayerResult.InvalidOptionException);
            }

            // The as cast gives null for any profile that is not a GetDevCertInfoProfile.
            var getDevCertInfoProfiles = profiles.Select(p => p as GetDevCertInfoProfile).ToList();
            bool hasError;
            using (var manager = new GetDevCertInfoManager())
            {
                // The result file must be prepared before any device runs; on failure its messages
                // are logged and NotSupported is returned.
                var (initialized, errors) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                if (!initialized)
                {
                    errors.ForEach(m => Program.logger.WriteLine(m, true));
                    return ExitCode.ToExitCode(AppLayerResult.NotSupported);
                }

                // Blocks until every profile has been processed, using the IPv6 choice from the
                // options.
                manager.ExecuteAsync(getDevCertInfoProfiles, option.UseIpv6).GetAwaiter().GetResult();

                hasError = manager.HasError;
            }

            Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"), true);
            return ExitCode.ToExitCode(hasError ? AppLayerResult.IncompleteProcess : AppLayerResult.Success);
        }
    }
}
