/*
 * Passes setting data through without converting it. Apply returns the stored setting file bytes
 * unchanged. Retrieve and analysis return null. Content extraction hands the retrieved bytes
 * straight back. None of the methods add anything to the errors list. Each one first writes a
 * trace line for the device and blocks until that write has finished.
 */
using System;
using System.Collections.Generic;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy
{
    public class SettingBypassConverter : SettingConverter
    {
        public SettingBypassConverter(ConvertOptions convertOptions) : base(convertOptions)
        {
            // Sets ConvertOptions on this instance as well as passing it to the base constructor.
            ConvertOptions = convertOptions;
        }

        public override byte[] ConvertForApply(
            SettingData data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors)
        {
            // Wait() blocks the caller until the trace line is written, so the log entry comes
            // before the bytes are returned.
            SettingDebugger.Instance[DeviceForDebug].WriteLineAsync(SettingLogger.LogLevel.Trace, "[SettingBypassConverter] ConvertForApply is called").Wait();
            // The bytes go out exactly as stored, so the port and options have no effect on them.
            return data.SettingFileData.Contents;
        }

        public override byte[] ConvertForRetrieve(
            SettingData data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLineAsync(SettingLogger.LogLevel.Trace, "[SettingBypassConverter] ConvertForRetrieve is called").Wait();
            // No request bytes are built, so the caller gets null for a retrieve.
            return null;
        }

        public override SettingData AnalyzeAcquiredData(
            byte[] data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors,
            string password = null,
            DeployData.DataType? dataType = null)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLineAsync(SettingLogger.LogLevel.Trace, "[SettingBypassConverter] AnalyzeAcquiredData is called").Wait();
            // Acquired bytes are not parsed, so no SettingData is produced.
            return null;
        }

        public override byte[] GetContentDataFromRetrievedData(
            byte[] data,
            SettingCommunicationPort communicationPort,
            ref List<SettingErrorInfo> errors,
            string password = null)
        {
            SettingDebugger.Instance[DeviceForDebug].WriteLineAsync(SettingLogger.LogLevel.Trace, "[SettingBypassConverter] GetContentDataFromRetrievedData is called").Wait();
            return data;
        }

        /// <summary>
        /// Check if it is Received Fully when Retrieve 
        /// </summary>
        public override Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            // The returned check ignores both arrays and always answers false.
            return new Func<byte[], byte[], bool>((received, sent) => { return false; });
        }
    }
}
