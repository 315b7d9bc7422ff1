/*
 * Builds a retrieve-deployment profile that passes the device, setting file and optional password
 * to the base Profile and also records where the retrieve result should be written. OutputFileInfo
 * captures the destination type, destination and naming options once in its constructor.
 * GetOutputFilePath later turns them into a concrete path for a given device profile. It either
 * returns the stored path unchanged or builds a file name from the device and joins it to the
 * stored directory.
 */
using System.IO;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    public class DeviceRetrieveProfile 
        : Profile
    {
        /// <summary>
        /// Output to type.
        /// </summary>
        public OutputFileInfo OutputFile { get; }


        public DeviceRetrieveProfile(DeviceData device, SettingFileData settingFileData, OutputFileInfo outputFile, string edpkPassword = null)
        : base(device, settingFileData, edpkPassword)
        {
            // The output settings are kept only for callers to read; nothing else in this class
            // uses them.
            OutputFile = outputFile;
        }

        public class OutputFileInfo
        {

            private readonly DestinationType _type;
            private readonly string _destination;
            private readonly string _extension;
            private readonly bool _addWriteToOutput;
            /// <summary>
            /// All settings are readonly, so a single OutputFileInfo gives the same naming rule for
            /// every device it is asked about.
            /// </summary>
            private readonly bool _nodeNameOutput;

            /// <summary>
            /// OutputFileInfo ctor.
            /// </summary>
            /// <param name="type">Output type.</param>
            /// <param name="destination">Destination. If <see cref="DestinationType.FilePath"/>, specify path with file name. If <see cref="DestinationType.DirectoryPath"/>, output directory specify path.</param>
            /// <param name="extension">Extension</param>
            public OutputFileInfo(DestinationType type, string destination, string extension = "", bool addWriteToOutput = false, bool nodeNameOutput = false)
            {
                _type = type;
                _destination = destination;
                _extension = extension;
                _addWriteToOutput = addWriteToOutput;
                _nodeNameOutput = nodeNameOutput;
            }

            /// <summary>
            /// outfileInfoから、「Retrieve処理のResultを格納するファイル」のパスを作成する。
            /// </summary>
            public string GetOutputFilePath(DeviceProfile device)
            {
                // For FilePath the extension, write prefix and node-name options are all ignored,
                // so every device maps to the same file.
                if (this._type == DestinationType.FilePath)
                {
                    return this._destination;
                }

                // Menu名+[ModelName]＋[Serial number]＋拡張子[extension]

                var outFileName = _addWriteToOutput ? "write_" : string.Empty;

                // Parts are appended in a fixed order: optional prefix, model name plus
                // underscore, identifier, then a dot and the extension.
                outFileName += $"{device.ModelName}_";
                // The node name replaces the serial number only when nodeNameOutput was set; for
                // example, prefix on, model "M1", serial "S9", extension "txt" gives
                // "write_M1_S9.txt" inside the destination directory.
                outFileName += _nodeNameOutput ? device.Interface.NodeName : device.SerialNumber;
                outFileName += $".{_extension}";

                // Path.Combine joins the directory and file name with a separator.
                return Path.Combine(this._destination, outFileName);
            }

            /// <summary>
            /// Enum indicating that "Destination" is FilePath or DirectoryPath.
            /// </summary>
            public enum DestinationType
            {
                FilePath,
                DirectoryPath,
            }
        }
    }
}
