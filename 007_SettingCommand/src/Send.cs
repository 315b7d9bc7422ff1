/*
 * Runs the send command in one of two modes. With a profile, it validates the options and the
 * profile, builds the MsendProfile rows, and prepares the result file. It then lets MsendManager
 * send to every device, returning ProcessingError if the manager reports any error. Without a
 * profile, it requires a target device and an existing settings file, then finds a single device.
 * It applies the deploy key's password if a key opens, sends the file, and passes the only result
 * to Program.PostProcess. Each early failure is mapped to an exit code through
 * ExitCode.ToExitCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand {
    internal class Send {
        internal static int Execute(SendCommandOptions option) {
            if(option.IsSpecifyingProfile()) {
                Program.ExitIfInvalidOption(option);
                MsendProfileManager profileManager;
                try {
                    profileManager = new MsendProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
                }
                catch(Exception) {
                    // Any exception from constructing the profile manager, whatever its cause, is
                    // reported as a deploy-profile format error.
                    return ExitCode.ToExitCode(AppLayerResult.FileFormatError_DeployProfile);
                }
                (bool check, string message) = profileManager.IsValidProfile(option);
                // On a failed check, the returned message is logged and the command stops before
                // any profile rows are built.
                if(!check) {
                    Program.logger.WriteLine(message, true);
                    return ExitCode.ToExitCode(AppLayerResult.ApiExecutionError_InvalidArgument);
                }
                (List<McommonProfile> profiles, string errorMessages) = profileManager.CreateProfiles(false);
                // A null list signals failure, and errorMessages then holds the text that is
                // logged.
                if(profiles == null) {
                    Program.logger.WriteLine(errorMessages, true);
                    return ExitCode.ToExitCode(AppLayerResult.ApiExecutionError_InvalidArgument);
                }
                // 型をProfile型にキャスト
                List<MsendProfile> preparedProfiles = profiles.Select(p => p as MsendProfile).ToList();
                bool hasError;
                // The profiles from CreateProfiles are cast with as, so any element that is not an
                // MsendProfile would reach Execute as null.
                using(MsendManager manager = new MsendManager()) {
                    (bool check2, List<string> messages) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                    // The result file must be ready before sending, so a failure here stops the
                    // command before any device is contacted.
                    if(!check2) {
                        messages.ForEach(m => { Program.logger.WriteLine(m, true); });
                        return ExitCode.ToExitCode(AppLayerResult.DeviceSpecificFileError);
                    }
                    manager.Execute(preparedProfiles, option.UseIpv6);
                    // HasError is read inside the using block, before the manager is disposed.
                    hasError = manager.HasError;
                }
                Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"), true);
                // The success path passes 0 to ToExitCode rather than an AppLayerResult member.
                return ExitCode.ToExitCode(hasError ? AppLayerResult.ProcessingError : 0);
            }

            // 引数が足りているかチェックする
            new List<(Func<bool>, string)>() {
                (() => option.IsSpecifyingTargetDevice(), "You must specify a target device or profile."),
                (() => option.IsSpecifyingSettingFile(), "You must specify a settings file.")
            }.ForEach(e => {Program.VerifyOptionsAndExitIfNotEnough(e);});

            // The file is checked before the device search, so a missing file exits without
            // searching for any device.
            if(!File.Exists(option.FilePath)) {
                Console.WriteLine(Resources.Resources.SPECIFIED_FILE_DOES_NOT_EXIST);
                return ExitCode.ToExitCode(CallbackResult.FileNotFound);
            }
            DeployKey deployKey = DeployKey.Open(option);

            using(CancellationTokenSource cancelTokenSource = new CancellationTokenSource()) {
                (DeviceData device, bool isNodeName) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);
                // Without a deploy key, the device keeps the password it came back with from the
                // search.
                if(deployKey != null) {
                    device.DevicePassword = deployKey.DevicePassword;
                }
                List<KeyValuePair<DeviceData, string>> param = new List<KeyValuePair<DeviceData, string>> {
                    new KeyValuePair<DeviceData, string>(device, option.FilePath)
                };
                // SendFile gets a one-item list, so Result blocks until the send finishes, and
                // index 0 is its only result. The callback only logs each state message.
                Program.PostProcess(new Umbrella.PF.BusinessLogic.Send.Send().SendFile(res => {
                                                                Program.logger.WriteLine("State: " + McommonProfile.ConvertResultToMessage(res.Result), true);
                                                            },
                                                                                         param,
                                                                                         Program.configuration.SectionSnmp.ConvertToSnmpConfig(),
                                                                                         cancelTokenSource.Token,
                                                                                         isNodeName,
                                                                                         1000,
                                                                                         option.UseIpv6).Result[0]);
            }
            // Reached only after PostProcess returns. This method itself then returns 0 whatever
            // the send result was.
            return 0;
        }
    }
}
