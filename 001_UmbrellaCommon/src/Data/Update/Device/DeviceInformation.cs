using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Data.Update.Device
{
    /// <summary>
    /// Device information
    /// </summary>
    public class DeviceInformation
    {
        /// <summary>
        /// MachineID
        /// </summary>
        public string MachineId { get; }

        /// <summary>
        /// Machine's model name
        /// </summary>
        public string ModelName { get; }

        /// <summary>
        /// ModelType
        /// </summary>
        public ModelType ModelType { get; }

        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// The Model Name which Sent to Server
        /// </summary>
        public string ModelNameForServerRequest { get; set; }

        /// <summary>
        /// Spec
        /// </summary>
        public string Spec { get; set; }

        /// <summary>
        /// IpAddress
        /// </summary>
        public string IpAddress { get; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Limit tool display to firmware list
        /// </summary>
        public List<Firmware> Firmwares { get; }

        /// <summary>
        /// CommnicationType
        /// </summary>
        public CommunicationType CommunicationType { get; }

        /// <summary>
        /// DeviceVendor
        /// </summary>
        public DeviceMaker DeviceMaker { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceInformation(string machineId, string modelName,
                                ModelType modelType, string serialNumber,
                                CommunicationType communicationType, string ipAddress,
                                string password, IEnumerable<Firmware> firmwares, DeviceMaker deviceMaker)
        {
            // The first constructor sets every get-only identity field; the other constructors
            // leave MachineId, IpAddress, Password, ModelType, CommunicationType and DeviceMaker
            // at defaults.
            MachineId = machineId;
            ModelName = modelName;
            ModelType = modelType;
            SerialNumber = serialNumber;
            CommunicationType = communicationType;
            IpAddress = ipAddress;
            Password = password;
            // ToList copies the sequence so later changes to the caller's collection are not seen;
            // a null firmwares throws ArgumentNullException.
            Firmwares = firmwares.ToList();
            DeviceMaker = deviceMaker;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceInformation(string modelName, string serialNumber, string spec, IEnumerable<Firmware> firmwares)
        {
            // This form is for server-side lookups where only model, serial and spec are known;
            // MachineId and IpAddress stay null.
            ModelName = modelName;
            SerialNumber = serialNumber;
            Spec = spec;
            // Spec is set here and is still settable afterwards, unlike the identity fields.
            Firmwares = firmwares.ToList();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceInformation(string modelName, string serialNumber, string spec, Firmware firmVersion)
             : this(modelName, serialNumber, spec, new[] { firmVersion })
        {
        }
    }
}
