using System;
using System.Collections.Generic;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Base of the setting converters (SettingNativeConverter, SettingBypassConverter): what is
    /// sent to a device's port for an apply or a retrieve, and how its answer is read.
    /// </summary>
    public abstract class SettingConverter
    {
        /// <summary>What a PML frame asks or answers (DmInfoParam; the USB side's static SettingConverter names the same).</summary>
        public enum CommandType
        {
            Get,
            Set,
            ReplyGet,
            ReplySet,
        }

        protected SettingConverter(ConvertOptions convertOptions)
        {
            ConvertOptions = convertOptions;
        }

        public ConvertOptions ConvertOptions { get; set; }

        /// <summary>JSON paths left out of the read-back comparison.</summary>
        public List<string> NoVerifyPaths { get; set; } = new List<string>();

        /// <summary>The device whose debug log the converter writes to.</summary>
        public DeviceProfile DeviceForDebug { get; set; }

        public abstract byte[] ConvertForApply(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors);

        public abstract byte[] ConvertForRetrieve(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors);

        public abstract SettingData AnalyzeAcquiredData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null, DeployData.DataType? dataType = null);

        public abstract byte[] GetContentDataFromRetrievedData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null);

        public abstract Func<byte[], byte[], bool> ReadDataEndCheckFunc();
    }
}
