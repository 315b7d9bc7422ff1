/*
 * Describes one device for firmware update: its identity, connection details and current
 * firmwares, plus an optional model name and spec to send to the update server and optional
 * Phoenix capabilities. The nine-argument constructor sets the common fields, and the longer
 * overloads chain to it before adding capabilities or server-request values. The four- and
 * five-argument constructors set only model name, serial number, spec and firmwares. Get-only
 * properties can be set only in a constructor, while ModelNameForServerRequest, Spec and Firmwares
 * stay writable afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;

namespace Umbrella.Common.Data.Update.Device
{
    public class FirmInformation
    {
        public string MachineId { get; }

        public string ModelName { get; }

        /// <summary>
        /// for Firm
        /// </summary>
        public string ModelNameForServerRequest { get; set; }

        public ModelType ModelType { get; }

        public string SerialNumber { get; }

        public string Spec { get; set; }

        public string IpAddress { get; }
        
        public string Password { get; }

        public List<Firmware> Firmwares { get; set; }

        public CommunicationType CommunicationType { get; }

        public DeviceMaker DeviceMaker { get; }

        public PhoenixCapability PhoenixCapability { get; }
        
        /// <summary>
        /// True only when a server-request model name is set and at least one firmware is listed.
        /// Objects built by constructors without modelNameForServerRequest return false until that
        /// property is assigned.
        /// </summary>
        public bool ContainsFirmDetail()
        {
            return !string.IsNullOrEmpty(ModelNameForServerRequest) && Firmwares != null && Firmwares.Any();
        }

        public FirmInformation(string machineId,
           string modelName,
           ModelType modelType, string serialNumber,
           CommunicationType communicationType,
           string ipAddress, string password,
           IEnumerable<Firmware> firmwares,
           DeviceMaker deviceMaker)
        {
            MachineId = machineId;
            ModelName = modelName;
            ModelType = modelType;
            SerialNumber = serialNumber;
            CommunicationType = communicationType;
            IpAddress = ipAddress;
            Password = password;
            // Copies the sequence into a new list; a null firmwares argument throws
            // ArgumentNullException.
            Firmwares = firmwares.ToList();
            DeviceMaker = deviceMaker;
        }

        public FirmInformation(string machineId,
            string modelName,
            ModelType modelType, string serialNumber,
            CommunicationType communicationType,
            string ipAddress, string password,
            IEnumerable<Firmware> firmwares,
            DeviceMaker deviceMaker,
            PhoenixCapability phoenixCapability) : this(machineId, modelName, modelType, serialNumber,
            communicationType, ipAddress, password, firmwares, deviceMaker)
        {
            // Constructors without this parameter leave PhoenixCapability null.
            PhoenixCapability = phoenixCapability;
        }

        public FirmInformation(
            string machineId,
            string modelName,
            ModelType modelType,
            string serialNumber,
            CommunicationType communicationType,
            string ipAddress, string password,
            IEnumerable<Firmware> firmwares,
            DeviceMaker deviceMaker,
            string modelNameForServerRequest,
            string spec) : 
            this(machineId, modelName, modelType, serialNumber,communicationType, ipAddress, password, firmwares, deviceMaker)
        {
            ModelNameForServerRequest = modelNameForServerRequest;
            Spec = spec;
        }

        public FirmInformation(
            string machineId,
            string modelName,
            ModelType modelType,
            string serialNumber,
            CommunicationType communicationType,
            string ipAddress,
            string password,
            IEnumerable<Firmware> firmwares,
            DeviceMaker deviceMaker,
            PhoenixCapability phoenixCapability,
            string modelNameForServerRequest,
            string spec) : this(machineId, modelName, modelType, serialNumber, communicationType, ipAddress, password, firmwares,
            deviceMaker)
        {
            PhoenixCapability = phoenixCapability;
            ModelNameForServerRequest = modelNameForServerRequest;
            Spec = spec;
        }


        /// <summary>
        /// Leaves MachineId, IpAddress, Password, ModelType, CommunicationType, DeviceMaker and
        /// PhoenixCapability at their defaults.
        /// </summary>
        public FirmInformation(string modelName, string serialNumber, string spec, IEnumerable<Firmware> firmwares)
        {
            ModelName = modelName;
            SerialNumber = serialNumber;
            Spec = spec;
            Firmwares = firmwares.ToList();
        }

        /// <summary>
        /// Wraps the single firmware in a one-element array; a null firmVersion gives a list
        /// holding one null entry.
        /// </summary>
        public FirmInformation(string modelName, string serialNumber, string spec, Firmware firmVersion) : this(
            modelName,
            serialNumber, spec, new[] { firmVersion })
        {

        }

        /// <summary>
        /// Leaves every property at its default, including a null Firmwares, for which
        /// ContainsFirmDetail returns false.
        /// </summary>
        public FirmInformation()
        {
        }
    }

}
