using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Entry point of the applyup command: registers Microsoft Universal Print on every device of
    /// the profile. Each row names the device, its password, the registration package (.edpk,
    /// "File Path") and the package password; a deploy key may supply both passwords.
    /// </summary>
    internal static class ApplyMup
    {
        internal class MmupProfile : McommonProfile
        {
            internal string Password { get; set; } = "";
            internal string FilePath { get; set; } = "";
            internal string PackagePassword { get; set; } = "";

            internal MmupProfile(string[] values = null) : base(values)
            {
            }
        }

        internal class MmupProfileManager : McommonProfileManager
        {
            private readonly IDeployKeyOption _deployKeyOption;
            private readonly bool _register;

            internal MmupProfileManager(MultiCommonOption option, string delim, bool register)
                : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
            {
                _deployKeyOption = option as IDeployKeyOption;
                _register = register;
            }

            protected override List<DeployProfileHeader> RequiredHeaders
                => _register
                    ? new List<DeployProfileHeader>() { DeployProfileHeader.DevicePassword, DeployProfileHeader.SettingFilePath }
                    : new List<DeployProfileHeader>();

            protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
            {
                var header = csvs.First();
                var ipAddressIdx = Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
                var nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
                if (nodeNameIdx == -1)
                {
                    nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
                }
                var serialNumberIdx = Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
                var passwordIdx = Array.IndexOf(header, DeployProfileHeader.DevicePassword.GetString());
                var filePathIdx = Array.IndexOf(header, DeployProfileHeader.SettingFilePath.GetString());
                var packagePasswordIdx = Array.IndexOf(header, DeployProfileHeader.SettingFilePassword.GetString());

                var deployKey = _deployKeyOption == null ? null : DeployKey.Open(_deployKeyOption);

                return csvs.Skip(1).Select(values => new MmupProfile(values)
                {
                    IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx],
                    NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx],
                    SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx],
                    Password = deployKey?.DevicePassword ?? (passwordIdx == -1 ? "" : values[passwordIdx]),
                    FilePath = filePathIdx == -1 ? "" : values[filePathIdx],
                    PackagePassword = deployKey?.EdpkPassword ?? (packagePasswordIdx == -1 ? "" : values[packagePasswordIdx]),
                    ResultObject = new MupResultObject()
                }).Select(p => (McommonProfile)p).ToList();
            }
        }

        internal class MmupManager : McommonManager
        {
            protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt)
            {
                return false;
            }

            /// <summary>
            /// Finds the device of each row; rows whose device is not found are written to the
            /// result file by SearchDevice and left out.
            /// </summary>
            internal List<(MmupProfile profile, DeviceData device, bool useNodeName)> SearchDevices(List<MmupProfile> profiles)
            {
                var found = new List<(MmupProfile, DeviceData, bool)>();
                profiles.ForEach(profile =>
                {
                    var (isFound, (device, useNodeName)) = SearchDevice(profile, Program.configuration);
                    if (isFound)
                    {
                        device.DevicePassword = profile.Password;
                        found.Add((profile, device, useNodeName));
                    }
                });
                ExitIfDuplicateDevices(found.Select(f => f.Item2).ToList());
                return found;
            }

            internal void Register(List<MmupProfile> profiles)
            {
                var targets = SearchDevices(profiles);
                var mupProfiles = targets.Select(t => (t.profile, new MupRegisterProfile(t.device, new SettingFileData(new FileInfo(t.profile.FilePath)), t.profile.PackagePassword, t.useNodeName))).ToList();

                using (var cancellation = new CancellationTokenSource())
                {
                    // The returned pairs hold each device's final result (the callback also
                    // reports progress).
                    var results = new MicrosoftUniversalPrint().RegisterAsync(
                        null, mupProfiles.Select(m => m.Item2), Program.configuration, cancellation.Token).Result;
                    foreach (var (machineId, result) in results)
                    {
                        var profile = targets.First(t => t.device.MachineId == machineId).profile;
                        var resultObject = (MupResultObject)profile.ResultObject;
                        resultObject.Error = result.Error;
                        if (result.Error != ZenleVikRegistrationError.NoError)
                        {
                            WriteResultAction(profile, resultObject.GetErrorString());
                            continue;
                        }

                        OnNotify(profile, result.Result);
                    }
                }
            }

            /// <summary>
            /// Confirms each row: its device reports itself registered (SearchDevice writes the rows
            /// whose device is not found); otherwise the row gives the state, or for an unregistered
            /// device the error of its last registration.
            /// </summary>
            internal void Confirm(List<MmupProfile> profiles)
            {
                var mup = new MicrosoftUniversalPrint();
                SearchDevices(profiles).ForEach(t =>
                {
                    var (result, status, error) = mup.GetRegistrationStatusAsync(t.device, t.useNodeName).Result;
                    var resultObject = (MupResultObject)t.profile.ResultObject;
                    resultObject.Error = error;
                    if (result != CallbackResult.Success || status == ZenleVikRegistrationStatus.Registered)
                    {
                        OnNotify(t.profile, result);
                        return;
                    }

                    WriteResultAction(t.profile, status == ZenleVikRegistrationStatus.Unregistered ? resultObject.GetErrorString() : status.ToString());
                });
            }
        }

        internal static int Execute(ApplyMupCommandOptions option)
        {
            return Run(option, true);
        }

        /// <summary>
        /// The profile steps both applyup and confirmup take; register chooses the work done on
        /// the devices found.
        /// </summary>
        internal static int Run(MultiCommonOption option, bool register)
        {
            Program.ExitIfInvalidOption(option);

            MmupProfileManager profileManager;
            try
            {
                profileManager = new MmupProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter), register);
            }
            catch (Exception)
            {
                return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
            }

            var (valid, message) = profileManager.IsValidProfile(option as IDeployKeyOption);
            if (!valid)
            {
                Program.logger.WriteLine(message);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            var (profiles, error) = profileManager.CreateProfiles();
            if (profiles == null)
            {
                Program.logger.WriteLine(error);
                return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
            }

            bool hasError;
            using (var manager = new MmupManager())
            {
                var (prepared, messages) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                if (!prepared)
                {
                    messages.ForEach(m => Program.logger.WriteLine(m));
                    return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                }

                var mupProfiles = profiles.Select(p => p as MmupProfile).ToList();
                if (register)
                {
                    manager.Register(mupProfiles);
                }
                else
                {
                    manager.Confirm(mupProfiles);
                }

                hasError = manager.HasError;
            }

            Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
            return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
        }
    }

    /// <summary>
    /// Entry point of the confirmup command: checks the devices of the profile for Universal Print
    /// registration (the state each device reports), writing one result row each.
    /// </summary>
    internal static class ConfirmMup
    {
        internal static int Execute(ConfirmMupCommandOptions option)
        {
            return ApplyMup.Run(option, false);
        }
    }
}
