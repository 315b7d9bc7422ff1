using Umbrella.Common.Util;
using System;
using System.Collections.Generic;

namespace Umbrella.Common.Data.Phoenix
{
    [Serializable]
    public class PhoenixCapability
    {
        /// <summary>
        /// Per-capability status; the input carries the numbers 0, 1 and 2. Every alias below
        /// equals 1, so comparing a property with any of them is the same as comparing with
        /// Enabled; for a value with several names, Enum.ToString may return any one of them, so
        /// code should not rely on the printed name.
        /// </summary>
        public enum CapabilityStatus
        {
            Unsupported = 0,
            Enabled = 1,
            Disabled = 2,

            // Names the 002 code uses for an enabled capability.
            Supported = Enabled,
            IsSupport = Enabled,
            // used by 014
            Avaliable = Enabled,
            // Names 007 (SettingCommand) reads for an enabled capability.
            DEVICE_FUNC_YES = Enabled,
            Yes = Enabled,
            AVAILABLE = Enabled,
        }

        /// <summary>
        /// Numbering of capability keys in the parsed input: DeviceInfo is 1 and each later member
        /// counts up by one, so ExportDevCert is 17. Reordering or inserting members shifts every
        /// later number and makes the constructor assign statuses to the wrong properties.
        /// </summary>
        private enum CapabilityType
        {
            DeviceInfo = 1,
            RemoteCopy,
            AuthPublic,
            OnlineFunctions,
            Pjl,
            Firmware,
            FirmwareExtended,
            DpkSchema,
            DpkExportBody,
            MupDeployment,
            MibSet,
            CertificationInfo,
            /// <summary>
            /// ChangePassword is key 13, before CreateCsr at 14; the properties are declared in
            /// another order, but the switch matches by value, so property order does not matter.
            /// </summary>
            ChangePassword,
            CreateCsr,
            CreateSelfSignedCert,
            InstallCsrCert,
            ExportDevCert
        }

        public PhoenixCapability.CapabilityStatus DeviceInfo { get; set; }

        public PhoenixCapability.CapabilityStatus RemoteCopy { get; set; }

        public PhoenixCapability.CapabilityStatus AuthPublic { get; set; }

        public PhoenixCapability.CapabilityStatus OnlineFunctions { get; set; }

        public PhoenixCapability.CapabilityStatus Pjl { get; set; }

        public PhoenixCapability.CapabilityStatus Firmware { get; set; }

        public PhoenixCapability.CapabilityStatus FirmwareExtended { get; set; }

        public PhoenixCapability.CapabilityStatus DpkSchema { get; set; }

        public PhoenixCapability.CapabilityStatus DpkExportBody { get; set; }

        public PhoenixCapability.CapabilityStatus MupDeployment { get; set; }

        public PhoenixCapability.CapabilityStatus MibSet { get; set; }

        public PhoenixCapability.CapabilityStatus CertificationInfo { get; set; }

        public PhoenixCapability.CapabilityStatus CreateCsr { get; set; }

        public PhoenixCapability.CapabilityStatus InstallCsrCert { get; set; }

        public PhoenixCapability.CapabilityStatus CreateSelfSignedCert { get; set; }

        public PhoenixCapability.CapabilityStatus ExportDevCert { get; set; }

        public PhoenixCapability.CapabilityStatus ChangePassword { get; set; }

        public PhoenixCapability()
        {
        }
        public PhoenixCapability(string hexstring)
        {
            // A null result leaves the object with every status at Unsupported.
            var dict = LogMibParser.ConvLikeReplaceCount(hexstring);

            if (dict == null)
            {
                return;
            }

            foreach (KeyValuePair<int, string> dictValue in dict)
            {
                // Entries whose value is not an integer are skipped, so that capability keeps
                // whatever it already holds, Unsupported unless an earlier entry set it.
                if (!int.TryParse(dictValue.Value, out var intvalue))
                {
                    continue;
                }

                // The key is cast to CapabilityType without a range check. For example, key 6 with
                // value "1" sets Firmware to Enabled, while key 20 matches no case. The status
                // cast is unchecked too, so a value such as "5" is stored as an undefined
                // CapabilityStatus.
                switch ((CapabilityType)dictValue.Key)
                {
                    case CapabilityType.DeviceInfo:
                        {
                            this.DeviceInfo = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.RemoteCopy:
                        {
                            this.RemoteCopy = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.AuthPublic:
                        {
                            this.AuthPublic = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.OnlineFunctions:
                        {
                            this.OnlineFunctions = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.Pjl:
                        {
                            this.Pjl = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.Firmware:
                        {
                            this.Firmware = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.FirmwareExtended:
                        {
                            this.FirmwareExtended = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.DpkSchema:
                        {
                            this.DpkSchema = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.DpkExportBody:
                        {
                            this.DpkExportBody = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.MupDeployment:
                        {
                            this.MupDeployment = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.MibSet:
                        {
                            this.MibSet = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.CertificationInfo:
                        {
                            this.CertificationInfo = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.ChangePassword:
                        {
                            this.ChangePassword = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.CreateCsr:
                        {
                            this.CreateCsr = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.InstallCsrCert:
                        {
                            this.InstallCsrCert = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.CreateSelfSignedCert:
                        {
                            this.CreateSelfSignedCert = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    case CapabilityType.ExportDevCert:
                        {
                            this.ExportDevCert = (PhoenixCapability.CapabilityStatus)intvalue;
                            break;
                        }
                    // Keys outside 1 to 17 land here and change nothing.
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
