using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.CustomUiDeploy;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Entry point of the cuilock and cuiunlock commands: turns the Custom UI data write
    /// protection on (cuilock) or off (cuiunlock) for one device, or for every device of a
    /// profile, whose rows carry the device password and the CUI lock password.
    /// </summary>
    internal class CuiLockUnlock
    {
        /// <summary>
        /// One profile row. Both passwords default to "" so a missing column never leaves them
        /// null.
        /// </summary>
        internal class McuiLockProfile : McommonProfile
        {
            internal string Password { get; set; } = "";
            internal string CuiLockPassword { get; set; } = "";

            internal McuiLockProfile(string[] values = null) : base(values)
            {
            }
        }

        internal class McuiLockResultObject : McommonResultObject { }

        internal class McuiLockProfileManager : McommonProfileManager
        {
            private readonly CustomUILockUnlockCommandOptions _option;

            /// <summary>
            /// The null-conditionals let a null option reach the base instead of throwing here. The
            /// deploy key is then opened from _option when the rows are built.
            /// </summary>
            internal McuiLockProfileManager(CustomUILockUnlockCommandOptions option, string delim)
                : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
            {
                _option = option;
            }

            /// <summary>
            /// A profile must have both columns, since every row needs a device password and a CUI
            /// lock password.
            /// </summary>
            protected override List<DeployProfileHeader> RequiredHeaders
                => new List<DeployProfileHeader>() { DeployProfileHeader.DevicePassword, DeployProfileHeader.CuiLockPassword };

            /// <summary>
            /// The first CSV row is the header. Every later row is one device, and the column
            /// indexes are looked up by header name.
            /// </summary>
            protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
            {
                var header = csvs.First();
                var ipAddressIdx = Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
                var nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
                // Older profiles name the column NodeNameOrProductID; it is used only when
                // NodeName is absent.
                if (nodeNameIdx == -1)
                {
                    nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
                }
                var serialNumberIdx = Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
                var passwordIdx = Array.IndexOf(header, DeployProfileHeader.DevicePassword.GetString());
                var cuiLockPasswordIdx = Array.IndexOf(header, DeployProfileHeader.CuiLockPassword.GetString());

                var deployKey = DeployKey.Open(_option);

                // An absent column gives "". A row shorter than the header's column indexes makes
                // the indexing throw.
                return csvs.Skip(1).Select(values => new McuiLockProfile(values)
                {
                    IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx],
                    NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx],
                    SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx],
                    Password = deployKey?.DevicePassword ?? (passwordIdx == -1 ? "" : values[passwordIdx]),
                    CuiLockPassword = cuiLockPasswordIdx == -1 ? "" : values[cuiLockPasswordIdx],
                    ResultObject = new McuiLockResultObject()
                }).Select(p => (McommonProfile)p).ToList();
            }
        }

        internal class McuiLockManager : McommonManager
        {
            /// <summary>
            /// This command writes no output directory, so the result file setup never asks for
            /// one.
            /// </summary>
            protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt)
            {
                return false;
            }

            internal void Execute(List<McuiLockProfile> profiles, bool lockOn, SnmpConfig snmpConfig)
            {
                var pairs = new List<(McommonProfile, DeviceData, string, bool)>();
                profiles.ForEach(profile =>
                {
                    // A row whose device is not found gets no pair and is never sent.
                    var (found, (device, useHttp)) = SearchDevice(profile, Program.configuration);
                    if (!found)
                    {
                        return;
                    }

                    // The row's password goes on the device data because SetCustomUiDataWriteLock
                    // receives no separate device password.
                    device.DevicePassword = profile.Password;
                    pairs.Add((profile, device, profile.CuiLockPassword, useHttp));
                });

                // Runs before any device is contacted, so two rows naming one device stop the run
                // with nothing changed.
                ExitIfDuplicateDevices(pairs.Select(p => p.Item2).ToList());

                using (var cancellation = new CancellationTokenSource())
                {
                    // One call for each device, as each row has its own CUI lock password; the row
                    // gets the final result.
                    pairs.ForEach(pair =>
                    {
                        // No progress callback is passed; the row's result comes only from
                        // OnNotify below.
                        var results = CustomUiDeploy.SetCustomUiDataWriteLock(
                            null, new List<DeviceData> { pair.Item2 }, lockOn, pair.Item3, true, snmpConfig, cancellation.Token, pair.Item4).Result;
                        OnNotify(pair.Item1, results[0].Result);
                    });
                }
            }
        }

        internal static int Execute(CustomUILockUnlockCommandOptions option)
        {
            // Only the cuilock options type turns the lock on; any other options type of this
            // command unlocks.
            bool lockOn = option is CustomUILockCommandOptions;
            SnmpConfig snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();

            if (option.IsSpecifyingProfile())
            {
                Program.ExitIfInvalidOption(option);

                McuiLockProfileManager profileManager;
                // Any failure to read or decrypt the profile file is reported as a CSV parse
                // error.
                try
                {
                    profileManager = new McuiLockProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
                }
                catch (Exception)
                {
                    return ExitCode.ToExitCode(AppLayerResult.CsvParseError);
                }

                // Checks that the header has the required columns before any row is built.
                var (valid, message) = profileManager.IsValidProfile(option);
                if (!valid)
                {
                    Program.logger.WriteLine(message);
                    return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
                }

                var (profiles, error) = profileManager.CreateProfiles();
                // A null list means the rows could not be built; error holds the reason.
                if (profiles == null)
                {
                    Program.logger.WriteLine(error);
                    return ExitCode.ToExitCode(AppLayerResult.CsvNoMatchKey);
                }

                bool hasError;
                using (var manager = new McuiLockManager())
                {
                    // The result file is prepared before any device is contacted. If that fails,
                    // the exit code is InvalidArgs.
                    var (prepared, messages) = manager.PrepareResultFile(option, profileManager.GetProfileHeaders());
                    if (!prepared)
                    {
                        messages.ForEach(m => Program.logger.WriteLine(m));
                        return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
                    }

                    // The rows come from McuiLockProfileManager, whose CreateProfiles builds only
                    // McuiLockProfile, so the as-cast gives no nulls.
                    manager.Execute(profiles.Select(p => p as McuiLockProfile).ToList(), lockOn, snmpConfig);
                    hasError = manager.HasError;
                }

                Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"));
                return ExitCode.ToExitCode(hasError ? AppLayerResult.MapplyCompletedWithExceptions : AppLayerResult.Success);
            }

            // The single-device path needs both passwords on the command line.
            Program.ExitIfAnyOptionValueMissing((option.Password, "--password"), (option.CuiLockPassword, "--cuilockpassword"));
            Program.VerifyOptionsAndExitIfNotEnough((() => option.IsSpecifyingTargetDevice(), "You must specify a target device or profile."));
            Program.VerifyOptionsAndExitIfNotEnough((() => !string.IsNullOrEmpty(option.CuiLockPassword), "Specify the Custom UI lock password for --cuilockpassword."));

            var deployKey = DeployKey.Open(option);
            var (deviceData, useHttp) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);
            // As in the profile path, the deploy key's password wins; with neither, the empty
            // string is used.
            deviceData.DevicePassword = deployKey?.DevicePassword ?? option.Password ?? "";

            using (var cancellation = new CancellationTokenSource())
            {
                Program.PostProcess(CustomUiDeploy.SetCustomUiDataWriteLock(
                    result => Program.logger.WriteLine("State: " + result.Result.GetDeclaredName()),
                    new List<DeviceData> { deviceData }, lockOn, option.CuiLockPassword, true, snmpConfig, cancellation.Token, useHttp).Result[0]);
            }

            return 0;
        }
    }
}
