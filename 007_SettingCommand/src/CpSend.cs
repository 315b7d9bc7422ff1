using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Entry point of the cpsend command: sends an encrypted PJL file (crypt.pjl) to one device
    /// together with the solution provider id it was encrypted for. The device re-encrypts it
    /// through the crypt PJL service of the platform.
    /// </summary>
    internal static class CpSend
    {
        internal static int Execute(CpSendCommandOptions option)
        {
            // Checks that --password has a value before the other option checks run.
            Program.ExitIfAnyOptionValueMissing((option.Password, "--password"));
            new List<(Func<bool>, string)>()
            {
                (() => option.IsSpecifyingTargetDevice(), "You must specify a target device."),
                (() => option.IsSpecifyingSettingFile(), "You must specify a settings file."),
                (() => !string.IsNullOrEmpty(option.SolutionProviderId), "Specify the solution provider id for --solutionproviderid."),
            }.ForEach(e => Program.VerifyOptionsAndExitIfNotEnough(e));

            // Checked before the deploy key is opened and the device is searched, so no device is
            // contacted for a missing file.
            if (!File.Exists(option.FilePath))
            {
                Console.WriteLine(Resources.Resources.SPECIFIED_FILE_DOES_NOT_EXIST);
                return ExitCode.ToExitCode(CallbackResult.FileNotFound);
            }

            DeployKey deployKey = DeployKey.Open(option);
            var (device, isNodeName) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);
            // The deploy key's device password wins over --password. With neither, an empty string
            // is sent, never null.
            string password = deployKey?.DevicePassword ?? option.Password ?? "";

            using (var cancellation = new CancellationTokenSource())
            {
                // One result comes back per device in the list; with a single device, First() is
                // its result. Blocking on .Result keeps the token source undisposed until the send
                // ends.
                Program.PostProcess(Umbrella.PF.BusinessLogic.CryptPjl.CryptPjl.SetCryptPjlData(
                    result => Program.logger.WriteLine("State: " + result.Result.GetDeclaredName()),
                    new List<DeviceData> { device },
                    option.FilePath,
                    option.SolutionProviderId,
                    password,
                    Program.configuration.SectionSnmp.ConvertToSnmpConfig(),
                    cancellation.Token,
                    isNodeName,
                    1000).Result.First());
            }

            return 0;
        }
    }
}
