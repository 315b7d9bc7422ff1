/*
 * Activates a solution license on devices, either on one device named by the options with a
 * license code, or on many devices listed in a profile CSV whose rows all share one license file
 * path. Execute first checks the required options and that the result folder can be written to,
 * then branches. With a profile, MactivateProfileManager turns the rows into MactivateProfile
 * objects, and MactivateManager resolves each one to a device, exits on duplicates and runs one
 * batch activation, routing each callback back to its profile. Without a profile, one device is
 * searched and activated with the license code, and the outcome goes to Program.PostProcess. When
 * a deploy key opens, its device password is used in both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;

using Umbrella.Common.Deployment;

using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.Deploy;
using static Umbrella.Common.Deployment.EnumExtensions;
using Umbrella.PF.BusinessLogic.LightSolution;

namespace SettingCommand
{
    internal class Activate
    {
        /// <summary>
        /// One profile row, plus the device password and license file path read from that row's
        /// columns.
        /// </summary>
        internal class MactivateProfile : McommonProfile
        {
            internal string Password { get; set; } = "";
            internal string LicenseFile { get; set; } = "";
            
            internal MactivateProfile(string[] values = null) : base(values)
            {
                
            }
        }

        internal class MactivateProfileManager : McommonProfileManager
        {
            /// <summary>
            /// Kept so that CreateProfiles can open the deploy key with the same options the
            /// manager was built from.
            /// </summary>
            private ActivateCommandOptions _option;

            internal MactivateProfileManager(ActivateCommandOptions option, string delim)
                : base(option?.ProfileFilePath, option?.ProfilePassword, delim)
            {
                _option = option;
            }

            /// <summary>
            /// Only the device password and setting file path columns are listed as required; the
            /// IP, node name and serial number columns are optional and read as empty strings when
            /// absent.
            /// </summary>
            protected override List<DeployProfileHeader> RequiredHeaders
                => new List<DeployProfileHeader>() { DeployProfileHeader.DevicePassword, DeployProfileHeader.SettingFilePath };

            /// <summary>
            /// The first CSV row is the header, and every later row becomes one MactivateProfile.
            /// Each column position is looked up once by its header text, and an index of -1
            /// (column absent) yields "" for that field.
            /// </summary>
            protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath)
            {
                var header = csvs.First();
                var ipAddressIdx = Array.IndexOf(header, DeployProfileHeader.IPAddress.GetString());
                var nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeName.GetString());
                // When the profile has no "Node Name" column, "Node Name/Product ID" fills the node
                // name; if neither exists the name stays empty.
                if (nodeNameIdx == -1)
                {
                    nodeNameIdx = Array.IndexOf(header, DeployProfileHeader.NodeNameOrProductID.GetString());
                }
                var serialNumberIdx = Array.IndexOf(header, DeployProfileHeader.SerialNumber.GetString());
                var passwordIdx = Array.IndexOf(header, DeployProfileHeader.DevicePassword.GetString());
                var filePathIdx = Array.IndexOf(header, DeployProfileHeader.SettingFilePath.GetString());

                // When a key opens, its DevicePassword overrides every row's password column; a
                // null key or a null DevicePassword falls back to the column value.
                var dekey = DeployKey.Open(_option);

                return csvs.Skip(1).Select(values => new MactivateProfile(values)
                {
                    IpAddress = (ipAddressIdx == -1 ? "" : values[ipAddressIdx]),
                    NodeName = (nodeNameIdx == -1 ? "" : values[nodeNameIdx]),
                    SerialNumber = (serialNumberIdx == -1 ? "" : values[serialNumberIdx]),
                    Password = dekey?.DevicePassword ?? (passwordIdx == -1 ? "" : values[passwordIdx]),
                    LicenseFile = (filePathIdx == -1 ? "" : values[filePathIdx]),
                    ResultObject = new MactivateResultObject()
                }).Select(p => (McommonProfile)p).ToList();
            }
        }
        internal class MactivateManager : McommonManager
        {
            /// <summary>
            /// Returns false whatever options are passed.
            /// </summary>
            protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt)
            {
                return false;
            }

            /// <summary>
            /// Searches each profile's device, skips profiles whose search fails, copies the
            /// profile password onto the device, exits on duplicate devices, then blocks on one
            /// batch activation of all the remaining devices.
            /// </summary>
            internal void Execute(List<MactivateProfile> profiles, string activateFilePath, string activateResultFolderPath)
            {
                if (profiles == null)
                {
                    throw new ArgumentNullException(nameof(profiles));
                }

                var pairs = new List<(McommonProfile, DeviceData)>();
                profiles.ForEach(profile =>
                {
                    (var success, (var device, var _)) = SearchDevice(profile, Program.configuration);
                    if (!success)
                    {
                        return;
                    }
                    device.DevicePassword = profile.Password;
                    pairs.Add((profile, device));
                });

                // Same order as pairs, so each device stays aligned with the profile it came from.
                var devices = pairs.Select(p => p.Item2).ToList();
                // duplicate device
                ExitIfDuplicateDevices(devices);

                // Wait blocks until the whole batch is done; a fault in the task surfaces here as
                // an AggregateException.
                Program.GetLightSolutionMain().DoLightSolutionActivateWithCodePathAsync(
                    result =>
                    {
                        // Routes each callback to the profile whose device has the same MachineId;
                        // First throws if no pair matches.
                        OnNotify(pairs.First(p => result.MachineId == p.Item2.MachineId).Item1, result.Result, true, null);
                    },
                    devices,
                    activateFilePath,
                    Program.configuration,
                    resultPath: activateResultFolderPath
                ).Wait();
            }
        }

        internal class MactivateResultObject : McommonResultObject { }


        /// <summary>
        /// Returns the process exit code. Each (check, message) rule goes through
        /// Program.VerifyOptionsAndExitIfNotEnough in the order listed.
        /// </summary>
        internal static int Execute(ActivateCommandOptions option)
        {
            new (Func<bool> isValid, string msg)[]
            {
                (() => option.IsSpecifyingProfile() || option.IsSpecifyingTargetDevice(), "You must specify a target device or profile."),
                (() => option.ActivateResult != null, "Specify path to a result file for --activateresult."),
                (() => option.NetworkSettingPath != null, "Specify the path to an network setting file for --networksettingpath.")
            }.ToList().ForEach(
                e => Program.VerifyOptionsAndExitIfNotEnough(
                    e
                ));

            // check result directory access
            if (!checkWritePermission(option.ActivateResult))
            {
                // An unwritable result folder maps to DeviceAccessError before any device is
                // contacted.
                return ExitCode.ToExitCode(CallbackResult.DeviceAccessError);
            }

            var configuration = Program.configuration;

            //
            // Profile processing
            //
            if (option.IsSpecifyingProfile())
            {
                Program.ExitIfInvalidOption(option);

                MactivateProfileManager profileManager;
                try
                {
                    // Any exception from building the manager, which is given the profile path and
                    // password, maps to ProfileParseFailedException.
                    profileManager = new MactivateProfileManager(option, CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter));
                }
                catch (Exception)
                {
                    return ExitCode.ToExitCode(AppLayerResult.ProfileParseFailedException);
                }

                (var valid, var msg) = profileManager.IsValidProfile(option);
                if (!valid)
                {
                    Program.logger.WriteLine(msg, true);
                    return ExitCode.ToExitCode(AppLayerResult.InvalidOptionException);
                }

                (var profiles, var error) = profileManager.CreateProfiles();
                // A null profile list signals failure, and error carries the message to log.
                if (profiles == null)
                {
                    Program.logger.WriteLine(error, true);
                    return ExitCode.ToExitCode(AppLayerResult.InvalidOptionException);
                }

                var activateProfiles = profiles.Select(p => p as MactivateProfile).ToList();

                // One license file serves the whole batch, so rows naming a.lic and b.lic give a
                // distinct count of 2 and are rejected. Rows without the file column all read ""
                // and pass.
                if (activateProfiles.Select(p => p.LicenseFile).Distinct().Count() > 1)
                {
                    Program.logger.WriteLine($"The profile you specified is incorrect format. The \"File Path\" column's values must be the same.",
                        true);
                    return ExitCode.ToExitCode(AppLayerResult.InvalidOptionException);
                }

                var hasError = false;
                using (var manager = new MactivateManager())
                {
                    // The license path comes from the first row (null when there are no rows),
                    // which is the same for every row after the distinct check.
                    manager.Execute(
                       activateProfiles,
                       activateProfiles.FirstOrDefault()?.LicenseFile,
                       option.ActivateResult
                    );

                    // Read inside the using block, before the manager is disposed.
                    hasError = manager.HasError;
                }
                Program.logger.WriteLine("Result: " + (hasError ? "Error" : "Done"), true);
                return ExitCode.ToExitCode(hasError ? AppLayerResult.IncompleteProcess : AppLayerResult.Success);
            }

            // Single-device path: the password and the license code must both be given.
            Program.ExitIfAnyOptionValueMissing(
                (option.Password, "--password"),
                (option.LicenseCode, "--licensecode")
            );
            Program.VerifyOptionsAndExitIfNotEnough(
                (() => option.LicenseCode != null, "Specify the license code to activate the solution license for --licensecode.")
            );

            var dekey = DeployKey.Open(option);

            //
            // Device processing
            //
            var device = Program.SearchDeviceAndExitIfFailed(option, configuration).Item1;
            // Only when a deploy key opened does its password replace the one found by the device
            // search.
            if(dekey != null)
            {
                device.DevicePassword = dekey.DevicePassword;
            }
            var lightSolutionMain = Program.GetLightSolutionMain();
            Action<UmbrellaCallbackResult> onNotifyFunc = (umbrellaCallbackResult) =>
            {
                Program.logger.WriteLine($"State: {umbrellaCallbackResult.Result.GetDeclaredName()}", true);
            };
            // One device and one code are passed, so [0] takes the only result; .Result blocks
            // until activation finishes.
            var result = lightSolutionMain.DoLightSolutionActivateWithCodeListAsync(
                            onNotifyFunc, new List<DeviceData> { device }, new List<string> { option.LicenseCode }, configuration, option.ActivateResult).Result[0];


            Program.PostProcess(result, null);

            // The outcome is handed to PostProcess; this path itself returns 0.
            return 0;
        }

        /// <summary>
        /// For an existing directory, creates and then deletes a randomly named file, drawing new
        /// names until one is unused; for a missing path, creates the directory. Any exception
        /// prints its message and gives false.
        /// </summary>
        private static bool checkWritePermission(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    var p = string.Empty;
                    do
                    {
                        p = Path.Combine(path, Path.GetRandomFileName());
                    } while (File.Exists(p));
                    File.Create(p).Close();
                    if (File.Exists(p))
                    {
                        File.Delete(p);
                    }
                }
                else
                {
                    Directory.CreateDirectory(path);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Result: Error" + e.Message);
                return false;
            }
        }

    }
}
