/*
 * Runs the GetEmptyCertIds command in one of two ways. With a profile given, it loads and checks
 * the profile file, builds the profiles, prepares the result file and lets McertIdsManager process
 * them all, mapping each failure to an exit code. Without a profile, it requires a password and a
 * target device, searches that device, takes the device password from the DPK when one opens, and
 * logs the empty certificate IDs returned for it.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// GetEmptyCertIds command
    /// </summary>
    internal class GetEmptyCertIds
    {
        /// <summary>
        /// Execute operation of GetEmptyCertIds command
        /// </summary>
        /// <param name="option">The target command options</param>
        /// <returns>Exit Code</returns>
        internal static int Execute(GetEmptyCertIdsGroupCommandOptions option, CertificateType certificateType = CertificateType.Device)
        {
            // Profile mode; the else branch handles a single device given through command-line
            // options.
            if (option.IsSpecifyingProfile())
            {
                Program.ExitIfInvalidOption(option);
                McertIdsProfileManager profileManager;
                try
                {
                    // The CSV delimiter option is converted before construction; any exception
                    // thrown during construction ends the command.
                    profileManager = new McertIdsProfileManager(
                        option,
                        CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    // Decryption failures get their own exit code; the general catch below must
                    // stay after this one, or it would take them too.
                    Program.logger.WriteLine($"Failed to decrypt profile: {ex.Message}", true);
                    return ExitCode.ToExitCode(AppLayerResult.ErrorDpkDecrypt);
                }
                catch (System.Exception)
                {
                    // Any other construction failure is reported as ErrorDpkNotFound, and nothing
                    // is logged.
                    return ExitCode.ToExitCode(AppLayerResult.ErrorDpkNotFound);
                }

                var isValidFileContents = profileManager.IsValidProfile(option);
                if (!isValidFileContents.IsValid)
                {
                    Program.logger.WriteLine(isValidFileContents.ErrorMessage, true);
                    return ExitCode.ToExitCode(AppLayerResult.ErrorDpkNotFound);
                }
                (List<McommonProfile> profiles, string createErrorMessage) = profileManager.CreateProfiles(allowAddressDuplication: false);
                // A null list signals failure, and the returned message gives the reason;
                // duplicate addresses across rows are rejected here.
                if (profiles == null)
                {
                    Program.logger.WriteLine(createErrorMessage, true);
                    return ExitCode.ToExitCode(AppLayerResult.ErrorDpkNotFound);
                }

                // Profiles of any other type become null entries through the as cast.
                var profileList = profiles.Select(p => p as McertIdsProfile).ToList();

                using (var getEmptyCertIds = new McertIdsManager())
                {
                    (bool isSucceed, List<string> messages) = getEmptyCertIds.PrepareResultFile(
                        option,
                        profileManager.GetProfileHeaders());
                    // The result file must be ready before any device is contacted.
                    if (!isSucceed)
                    {
                        // Notify error messages
                        messages.ForEach(m => Program.logger.WriteLine(m, true));
                        return ExitCode.ToExitCode(AppLayerResult.ErrorInvalidOption);
                    }

                    // Execute getting cert ids
                    getEmptyCertIds.ExecuteAsync(
                        profileList,
                        certificateType,
                        option.UseIpv6).GetAwaiter().GetResult();

                    // Return exit code
                    Program.logger.WriteLine($"Result: {(getEmptyCertIds.HasError ? "Error" : "Done")}", true);
                    // If any profile set HasError, the whole run ends with ErrorFailed.
                    return ExitCode.ToExitCode(getEmptyCertIds.HasError ? AppLayerResult.ErrorFailed : AppLayerResult.Success);
                }
            }
            else
            {
                // The password is checked first; a target device is then required.
                Program.ExitIfOptionValueMissing(option.Password, "--password");
                Program.VerifyOptionsAndExitIfNotEnough(
                    (() => option.IsSpecifyingTargetDevice(), "You must specify a target device or profile."));

                // Open the DPK
                var dpk = DeployKey.Open(option);

                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    // Search Device
                    (var device, bool isSpecifiedNodeName) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);
                    // When a DPK is opened, its device password replaces the one set during the
                    // search.
                    if (dpk != null)
                    {
                        device.DevicePassword = dpk.DevicePassword;
                    }
                    // The async API takes a list, so the single device is wrapped in one and its
                    // result is read at index 0.
                    var deviceList = new List<Umbrella.Common.Data.Device.DeviceData>() { device };
                    // SNMP settings come from the configuration, not from the command options.
                    var snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();

                    // Execute to get empty cert ids
                    var task = new Umbrella.PF.Control.GetEmptyCertIds.GetEmptyCertIds().GetEmptyCertIdsAsync(
                        (umbrellaCallbackResult) =>
                        {
                            // StateWatch
                            Program.logger.WriteLine($"State: {McommonProfile.ConvertResultToMessage(umbrellaCallbackResult.Result)}", true);
                        },
                        deviceList,
                        snmpConfig,
                        cts.Token,
                        certificateType,
                        bUseNodeName: isSpecifiedNodeName,
                        useIpv6: option.UseIpv6);

                    // Post-Process
                    Program.PostProcess(task.Result[0].Item1);

                    // Result
                    Program.logger.WriteLine($"  Empty certificate IDs for {device.Ip}: {task.Result[0].Item2}", true);
                }

                // This branch returns 0 directly instead of going through ExitCode.ToExitCode.
                return 0;
            }
        }
    }
}
