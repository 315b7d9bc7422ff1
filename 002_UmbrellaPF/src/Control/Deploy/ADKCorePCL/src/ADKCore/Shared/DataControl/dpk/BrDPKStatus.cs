using System.IO;
using System.Runtime.Serialization;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk
{
    /// <summary>The form of a setting package: plain JSON, a zipped .dpk or an encrypted .edpk.</summary>
    public enum BrDPKSettingType
    {
        JSON,
        DPK,
        EDPK,
    }

    public class BrDPKSettingData
    {
        public BrDPKSettingType SettingType { get; set; }
        public Stream SettingData { get; set; }
    }

    public enum BrDPKStatusType
    {
        Unknown,
        Processing,
        Done,
    }

    /// <summary>The device's answer to /dpk/status: where the last package stands and its result code.</summary>
    [DataContract]
    public class BrDPKStatus
    {
        [DataMember(Name = "status")]
        private string _status;

        [DataMember(Name = "code")]
        public int Code { get; set; }

        public BrDPKStatusType Status
        {
            get
            {
                switch (_status)
                {
                    case "processing":
                        return BrDPKStatusType.Processing;
                    case "done":
                        return BrDPKStatusType.Done;
                    default:
                        return BrDPKStatusType.Unknown;
                }
            }
        }
    }
}
