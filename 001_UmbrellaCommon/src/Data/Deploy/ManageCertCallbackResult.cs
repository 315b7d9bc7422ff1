using System.Text.Json;
using System.Text.Json.Serialization;

namespace Umbrella.Common.Data.Deploy
{
    /// <summary>
    /// A device's result of a certificate task, with the device and its certificates.
    /// </summary>
    public class ManageCertCallbackResult : Result.UmbrellaCallbackResult
    {
        public Device.DeviceData DeviceData { get; set; }

        public System.Collections.Generic.List<CertificationInfoToDeploy> CertInfoToDeployList { get; set; }
    }
}
