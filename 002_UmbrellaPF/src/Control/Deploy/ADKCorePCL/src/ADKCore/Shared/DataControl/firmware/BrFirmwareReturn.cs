using System.Runtime.Serialization;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.firmware
{
    public enum BrFirmwareResponseStatus
    {
        Unknown,
        Done,
    }

    /// <summary>The device's answer to firmware data sent to /firmware.</summary>
    [DataContract]
    public class BrFirmwareReturn
    {
        [DataMember(Name = "response")]
        public BrFirmwareResponse Response { get; set; }
    }

    [DataContract]
    public class BrFirmwareResponse
    {
        [DataMember(Name = "status")]
        private string _status;

        /// <summary>
        /// The match is exact and case-sensitive. "Done", a null, or a missing status all read as
        /// Unknown.
        /// </summary>
        public BrFirmwareResponseStatus Status => _status == "done" ? BrFirmwareResponseStatus.Done : BrFirmwareResponseStatus.Unknown;
    }
}
