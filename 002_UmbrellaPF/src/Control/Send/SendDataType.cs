using System;
using System.IO;
using Umbrella.Common.Data.Phoenix;

namespace Umbrella.PF.Control.Send
{
    /// <summary>
    /// Tells the kind of a file from its extension, and whether a device's web API takes it.
    /// </summary>
    public static class SendDataType
    {
        /// <summary>
        /// Only the extension counts, case-insensitively, and a null name or a name without an
        /// extension gives Other.
        /// </summary>
        public static DataType GetDataType(string file)
        {
            switch (Path.GetExtension(file ?? string.Empty).ToLowerInvariant())
            {
                case ".pjl":
                    return DataType.Pjl;
                case ".pjlf":
                    return DataType.Pjlf;
                case ".pclf":
                    return DataType.Pclf;
                case ".djf":
                case ".blf":
                case ".pjf":
                    return DataType.Firmware;
                case ".ssf":
                    return DataType.Ssf;
                default:
                    return DataType.Other;
            }
        }

        /// <summary>
        /// Filter files (PJLF, PCLF) go out as PJL through the web API; the other kinds keep
        /// their own.
        /// </summary>
        public static DataType GetDataTypeForSendPhoenix(string file)
        {
            var type = GetDataType(file);
            // Other is sent as PJL too, so any file with an unknown extension goes out as PJL
            // data.
            return type == DataType.Pjlf || type == DataType.Pclf || type == DataType.Other ? DataType.Pjl : type;
        }

        /// <summary>
        /// This is judged by extension alone, and Ssf or Other files are never supported.
        /// </summary>
        public static bool IsDevicePhoenixSupportedFile(PhoenixCapability capability, string file)
        {
            return IsDevicePhoenixSupportedDataType(capability, GetDataType(file));
        }

        public static bool IsDevicePhoenixSupportedDataType(PhoenixCapability capability, DataType dataType)
        {
            // A device whose capabilities are unknown (null) supports nothing.
            if (capability == null)
            {
                return false;
            }
            switch (dataType)
            {
                // Filter files count as PJL because they are sent through the PJL endpoint.
                case DataType.Pjl:
                case DataType.Pjlf:
                case DataType.Pclf:
                    return capability.Pjl == PhoenixCapability.CapabilityStatus.Supported;
                case DataType.Firmware:
                    return capability.Firmware == PhoenixCapability.CapabilityStatus.Supported;
                default:
                    return false;
            }
        }
    }
}
