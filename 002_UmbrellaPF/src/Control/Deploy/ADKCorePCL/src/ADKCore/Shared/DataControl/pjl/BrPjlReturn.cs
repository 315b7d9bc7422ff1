using System.Runtime.Serialization;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.pjl
{
    public enum BrPjlResponseStatusType
    {
        Unknown,
        Done,
    }

    /// <summary>The device's answer to a PJL job sent to /pjl: its status and the PJL it answered.</summary>
    [DataContract]
    public class BrPjlReturn
    {
        [DataMember(Name = "response")]
        public BrPjlResponse Response { get; set; }
    }

    [DataContract]
    public class BrPjlResponse
    {
        [DataMember(Name = "status")]
        private string _status;

        [DataMember(Name = "body")]
        public byte[] Body { get; set; }

        public BrPjlResponseStatusType Status => _status == "done" ? BrPjlResponseStatusType.Done : BrPjlResponseStatusType.Unknown;
    }
}
