using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.Control.Deploy.Extensions;

namespace SettingCommand
{
    /// <summary>
    /// Entry point of the exportprofile command: discovers the devices that the export profile
    /// settings file (--file, the network settings the search uses) names and writes them as a
    /// deployment profile, a CSV whose columns are the ones the multi-device commands read. The
    /// password and file columns are left empty for the user to fill in. With --profilepassword
    /// the CSV is put into a password protected .zip instead.
    /// </summary>
    internal static class ExportProfile
    {
        /// <summary>
        /// The order must match the values built for each device below. The last three columns are
        /// left empty.
        /// </summary>
        static readonly string[] Headers = { "IP Address", "Node Name", "MAC Address/Vendor ID", "Serial Number", "Password", "File Path", "Package Password" };

        internal static int Execute(ExportProfileCommandOptions option)
        {
            Program.VerifyOptionsAndExitIfNotEnough((() => !string.IsNullOrEmpty(option.OutputFilePath), Resources.Resources.YOU_MUST_SPECIFY_AN_OUTPUT_FILE));

            // --file is optional. Without it, discovery uses the network settings already loaded.
            if (!string.IsNullOrEmpty(option.FilePath))
            {
                if (!File.Exists(option.FilePath))
                {
                    Console.WriteLine(Resources.Resources.SPECIFIED_FILE_DOES_NOT_EXIST);
                    return ExitCode.ToExitCode(Umbrella.Common.Data.Result.CallbackResult.PathNotFound);
                }

                // Any non-zero return from GetFileForMdt means the settings file could not be
                // loaded.
                if (Program.configuration.GetFileForMdt(option.FilePath) != 0)
                {
                    Console.WriteLine(Resources.Resources.FAILED_TO_READ_THE_NETWORK_SETTING_FILE);
                    return ExitCode.ToExitCode(AppLayerResult.FailedToReadNetworkSettingFile);
                }
            }

            Program.logger.WriteLine("State: Started");
            var devices = new List<DeviceData>();
            using (var cancellation = new CancellationTokenSource())
            {
                Console.Write(Resources.Resources.DISCOVERING);
                // The callback may run while other replies arrive, so devices is locked when added
                // to. Devices not valid for MDT are skipped.
                new Discovery().DiscoverDeviceAsync(deviceData =>
                {
                    if (!deviceData.IsValidForMdt())
                    {
                        return;
                    }

                    Console.Write(".");
                    lock (devices)
                    {
                        devices.Add(deviceData);
                    }
                }, Program.configuration, cancellation.Token).Wait();
                // Ends the line of progress dots.
                Console.WriteLine(string.Empty);
            }

            Program.logger.WriteLine($"{devices.Count} devices have been discovered.");

            var lines = new List<string[]> { Headers };
            lines.AddRange(devices.Select(d => new[] { d.Ip, d.NodeName, d.MacAddress, d.Serial, "", "", "" }));
            string csvText = CsvUtil.StringsToCsvText(lines);

            bool encrypt = !string.IsNullOrEmpty(option.ProfilePassword);
            // The extension is replaced or added to suit the format: "out.txt" becomes "out.zip"
            // with a password, else "out.csv".
            string outputPath = Path.ChangeExtension(option.OutputFilePath, encrypt ? ".zip" : ".csv");
            try
            {
                // GetFullPath makes a bare file name resolve to the current directory instead of
                // an empty directory name, which CreateDirectory rejects.
                string dir = Path.GetDirectoryName(Path.GetFullPath(outputPath));
                Directory.CreateDirectory(dir);
                if (encrypt)
                {
                    using (var zip = new ZipFile())
                    {
                        zip.Password = option.ProfilePassword;
                        // The entry takes the output file's name: "devices.zip" holds
                        // "devices.csv".
                        zip.AddEntry(Path.GetFileNameWithoutExtension(outputPath) + ".csv", Encoding.UTF8.GetBytes(csvText));
                        zip.Save(outputPath);
                    }
                }
                else
                {
                    File.WriteAllText(outputPath, csvText, Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                Program.logger.WriteLine(e.Message);
                Program.logger.WriteLine("Result: Error");
                return ExitCode.ToExitCode(AppLayerResult.InvalidArgs);
            }

            Program.logger.WriteLine("Exported: " + outputPath);
            Program.logger.WriteLine("Result: Done");
            return ExitCode.Success;
        }
    }
}
