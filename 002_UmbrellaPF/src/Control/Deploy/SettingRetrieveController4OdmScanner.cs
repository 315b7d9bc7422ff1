/*
 * Retrieves a scanner's settings backup: it refreshes and checks the device profile, sends a
 * binary backup request naming the setting categories listed in a JSON setting file, waits for a
 * framed reply, checks and strips its header and footer, decrypts the body with the device
 * password and optionally saves it to a file. Execute drives this sequence, calling
 * CreateBackupCommand, then SendData with the frame-complete predicate, then ParseResponse.
 * Failures become an Error RetrieveResult carrying SettingErrorInfo entries instead of exceptions,
 * and cancellation becomes Canceled. Progress goes to the callback as Started, Retrieving and
 * Finished, and Execute sets the target device's port before sending.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.PF.Control.Send;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Retrieve controller for the scanner backup exchange; the common base controller supplies
    /// _targetDevice, _retrieveOptions and WriteDebugLog used throughout.
    /// </summary>
    public class SettingRetrieveController4OdmScanner : SettingRetrieveCommonController
    {
        /// <summary>
        /// The setting file whose "settings" categories and device-specific flag decide what the
        /// backup request asks for; only CreateBackupCommand reads it.
        /// </summary>
        protected readonly SettingFileData _baseSettingFileData;

        public SettingRetrieveController4OdmScanner(DeviceProfile device, SettingFileData baseSettingFileData, RetrieveOptions options) : base(device, options)
        {
            _baseSettingFileData = baseSettingFileData;
        }
        /// <summary>
        /// Builds the predicate the send layer uses to decide that a reply frame is complete. A
        /// frame counts as complete only when at least 8 bytes have arrived, the 4-byte size read
        /// at offset 2 (host byte order via BitConverter) equals the number of bytes received, and
        /// the last two bytes are 0xF0 0xF0. Example: 12 bytes whose size field reads 12 and which
        /// end in F0 F0 give true; the same frame with only 11 bytes so far gives false, so reading
        /// continues.
        /// </summary>
        private Func<byte[], byte[], bool> ReadDataEndCheckFuncForAds4Cds3()
        {
            return (byte[] received, byte[] sent) =>
            {
                // Fewer than 8 bytes cannot yet hold the 2-byte start, the 4-byte size and the
                // 2-byte end marker, and reading the size at offset 2 could run past the array.
                if (received.Length < 8) // End marker is not coming yet.
                    return false;
                // Read data size, of which format is binary(uint : 4bytes) and is shown by reserved backup data order.
                // If data size is invalid, FYI, force request lost data is not possible.
                uint data_size = BitConverter.ToUInt32(received, 2);
                // Requiring the size to equal the received length keeps a partial frame returning
                // false until every byte has arrived, and it keeps the end-marker indices below
                // inside the array.
                if (data_size != received.Length)
                    return false;
                if (received[data_size - 2] == 0xF0 && received[data_size - 1] == 0xF0)
                    return true;
                else
                    return false;
            };
        }

        /// <summary>
        /// Serialises the backup request as a 4-byte start marker, a 4-byte total length, one ID
        /// byte per requested settings category, and a 2-byte 0xF0 0xF0 end marker. The setting
        /// file's Contents are decoded as ASCII and parsed as a JSON object; a parse failure throws
        /// and ends up as an Error result in Execute's outer catch.
        /// </summary>
        private static byte[] CreateBackupCommand(SettingFileData settingFileData)
        {
            JToken jsonFile = JObject.Parse(Encoding.ASCII.GetString(settingFileData.Contents));

            // Get a list of profile to be backed up from the EDPF.
            var settingsTokenList = jsonFile.SelectToken("$.settings")?.Children();

            // IDs keep the order in which the categories appear under "settings"; property names
            // not handled by the switch are skipped.
            List<byte> deviceSettingsIdList = new List<byte>{};
            if (settingsTokenList != null){
                // The children of the settings object are its properties, so each Path has the
                // form "settings.<name>"; when "settings" is absent nothing is added here.
                foreach (var settingToken in settingsTokenList.Value)
                {
                    switch (settingToken.Path)
                    {
                        case "settings.general":
                            deviceSettingsIdList.Add(0x01);
                            break;
                        case "settings.addressbook":
                            deviceSettingsIdList.Add(0x02);
                            break;
                        case "settings.display":
                            deviceSettingsIdList.Add(0x03);
                            break;
                        case "settings.printer":
                            deviceSettingsIdList.Add(0x04);
                            break;
                        case "settings.scan":
                            deviceSettingsIdList.Add(0x05);
                            break;
                        case "settings.copy":
                            deviceSettingsIdList.Add(0x06);
                            break;
                        case "settings.fax":
                            deviceSettingsIdList.Add(0x07);
                            break;
                        case "settings.administrator":
                            deviceSettingsIdList.Add(0x08);
                            break;
                        case "settings.network":
                            deviceSettingsIdList.Add(0x09);
                            break;
                        default:
                            break;
                    }
                }
            }
            
            // 0x10 is appended after the category IDs, so when present it is always the last body
            // byte.
            if (settingFileData.OdmNotExcludeDeviceSpecificSettings)// Not exclude device specific settings.
                deviceSettingsIdList.Add(0x10);

            List<byte> bufferList = new List<byte>();

            // Start Marker : 4 bytes
            byte[] startMarker = new byte[] { 0x42, 0x41, 0x43, 0x4B };
            // Data Size : uint (4 bytes)
            byte[] dataSize = new byte[4];
            // Body
            byte[] bodyDataList = new byte[0];
            // End Marker : 2 bytes
            byte[] endMarker = new byte[0];

            // With exactly nine IDs the request carries neither body nor end marker, so it is just
            // the start marker plus a size field reading 8. Nine is reached with all nine
            // categories and the flag off, or eight categories plus 0x10. Any other count, zero
            // included, sends the IDs followed by F0 F0.
            if (deviceSettingsIdList.Count != 9)
            {
                bodyDataList = new byte[deviceSettingsIdList.Count];
                for (int i = 0; i < deviceSettingsIdList.Count; i++)
                    bodyDataList[i] = deviceSettingsIdList[i];
                endMarker = new byte[] { 0xF0, 0xF0 };
            }

            // The size counts the whole command, markers and the size field itself included.
            // GetBytes gives host order and Reverse flips it, which is big-endian on a
            // little-endian host. Example: general and scan with the flag off give body 01 05 and
            // size 4+4+2+2 = 12, sent as 00 00 00 0C.
            dataSize = BitConverter.GetBytes(startMarker.Length + dataSize.Length + bodyDataList.Length + endMarker.Length).Reverse().ToArray();
            
            // Wire order is start marker, size, body, end marker.
            bufferList.AddRange(startMarker);
            bufferList.AddRange(dataSize);
            bufferList.AddRange(bodyDataList);
            bufferList.AddRange(endMarker);
            
            byte[] command =  bufferList.ToArray();
            bufferList.Clear();

            return command;
        }
        /// <summary>
        /// Sends the request to the target device and waits for the reply, with a 10-second receive
        /// timeout, a 3-second response wait and the frame-complete predicate above. A non-success
        /// result, a null reply or an empty reply all come back with a null byte array and the
        /// original result code, so callers test the result code before touching the bytes.
        /// </summary>
        private async System.Threading.Tasks.Task<(CallbackResult, byte[])> SendData(byte[] sendBuf, DataType dataType)
        {
            (CallbackResult, byte[]) response = await new Umbrella.PF.Control.Send.Send().SendBytesAndReadResponseAsync(
                device: _targetDevice.ToDeviceData(),
                buffer: sendBuf,
                dataType: dataType,
                config: SnmpApplicationSettings.SnmpConfig,
                useNetworkStreamChallenge: false,
                useByteCatCheck: true,
                receiveTimeoutSec: 10,
                waitResponseSec: 3,
                isContinuousHandshake: false,
                readingEndChecker: ReadDataEndCheckFuncForAds4Cds3(),
                needEmulationMode: false
                ).ConfigureAwait(false);

            // Communication Error or Did not return response.
            if (response.Item1 != CallbackResult.Success || response.Item2 == null || response.Item2.Length == 0)
                return (response.Item1, null);

            // On success the tuple holds the whole raw frame, header and footer included, for
            // ParseResponse.
            return response;
        }
        /// <summary>
        /// Splits a reply frame into a 6-byte header, a body and a 2-byte footer, returning either
        /// the body with a null error or a null body with an error type and message. The first byte
        /// must be 2, the second is a status code (0x00 success, 0x90 busy, 0x91 memory full), and
        /// the size field read in host byte order must equal the frame length. The footer bytes are
        /// not compared here; the receive predicate has already required F0 F0.
        /// </summary>
        private (byte[], (SettingErrorInfo.ErrorType, string)?) ParseResponse(byte[] response)
        {
            // Start Marker : 2 bytes
            byte SOH = response[0];
            byte STX = response[1];
            // Data Size : 4 bytes
            // If you don't know theresponse message format, refer to the OSP backup response message format in "ODM Scanner Backup/Restore SPEC.pdf".
            byte[] dataSize = response.ToList().GetRange(2, 4).ToArray();
            // Temporarily combine the header.
            List<byte> buf = new List<byte> { SOH, STX };
            // header is these six bytes in order, so header[0] is response[0], header[1] is
            // response[1], and header.Length is 6 for the removals below.
            buf.AddRange(dataSize);
            byte[] header = buf.ToArray();
            buf.Clear();

            // Header check.
            // Start Marker : SOH check
            // If you don't know theresponse message format, refer to the OSP backup response message format in "ODM Scanner Backup/Restore SPEC.pdf".
            if (header[0] != 2)
            {
                return (null, (SettingErrorInfo.ErrorType.Other, "Retrieved data is invalid."));
            }

            // Any nonzero status ends parsing before the body is examined, so a busy or
            // memory-full reply is reported even when it carries no body.
            if (header[1] != 0x00) // Command check
            {
                switch (header[1])
                {
                    case 0x90:
                        return (null, (SettingErrorInfo.ErrorType.DeviceBusy, "Device is busy."));
                    case 0x91:
                        return (null, (SettingErrorInfo.ErrorType.DeviceInternalError, "Device memory is full."));
                    // Unknown status codes are reported the same way as a wrong first byte.
                    default:
                        return (null, (SettingErrorInfo.ErrorType.Other, "Retrieved data is invalid."));
                }
            }

            // End Marker : 2 bytes
            byte[] footer = response.ToList().GetRange(response.Length - 2, 2).ToArray();

            // Remove Header & Footer
            List<byte> bufList = response.ToList();
            // The footer goes first so that its offset, counted from the end, still points at it;
            // removing the six header bytes afterwards leaves exactly the body.
            bufList.RemoveRange(bufList.Count - footer.Length, footer.Length); //Remove Footer
            bufList.RemoveRange(0, header.Length); //Remove Header

            // Body
            byte[] body = bufList.ToArray();
            // An 8-byte frame, header plus footer only, ends here.
            if (body.Length == 0)
            {
                return (null, (SettingErrorInfo.ErrorType.Other, "No body data."));
            }

            // Data size in Header check.
            // In the first place, we will not receive data in this way if the size is incorrect.
            if (BitConverter.ToInt32(dataSize.ToArray(), 0) != header.Length + body.Length + footer.Length)
            {
                // Reached when the size field differs from 6 + body + 2; for example a 20-byte
                // frame whose size field reads anything other than 20.
                return (null, (SettingErrorInfo.ErrorType.Other, "Data size is incorrect."));
            }

            return (body, null);
        }

        /// <summary>
        /// Runs the retrieve on a thread-pool task and returns a RetrieveResult instead of
        /// throwing: Done with the decrypted data, Error with the collected errors, or Canceled.
        /// stateCallback must be non-null; a null callback throws at the first Invoke and, being
        /// inside the try, yields an Error result.
        /// </summary>
        public override async System.Threading.Tasks.Task<RetrieveResult> Execute(Action<RetrieveProgress> stateCallback, CancellationToken ct, bool needUserDataProcess = false)
        {
            return await System.Threading.Tasks.Task.Run(async () =>
            {
                await WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Retrieve ****").ConfigureAwait(false);

                // retrieveResult is assigned on every path before the final return: by an early
                // exit, by the success branch or in one of the catches.
                RetrieveResult retrieveResult = default(RetrieveResult);
                List<SettingErrorInfo> errors = new List<SettingErrorInfo>();

                // Logs the message, adds it to the shared errors list and builds an Error result
                // with no data; each early exit below calls it once and returns what it gives.
                async System.Threading.Tasks.Task<RetrieveResult> ExceptionHandling(SettingErrorInfo.ErrorType type, string category, string msg)
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Debug, "[" + category + "]" + msg).ConfigureAwait(false);
                    errors.Add(new SettingErrorInfo(type, msg));
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                }

                // Apart from the token passed to UpdateDeviceProfile, cancellation is observed
                // only at the ThrowIfCancellationRequested checkpoints before the update, before
                // sending and after saving; their exception lands in the first catch.
                try
                {
                    #region 実際の処理
                    stateCallback.Invoke(new RetrieveProgress(RetrieveProgress.RetrieveState.Started));

                    // Check the cancel token.
                    ct.ThrowIfCancellationRequested();

                    // Device profile Update.
                    var updateResult_and_error = SettingUtils.UpdateDeviceProfile(this._targetDevice, out DeviceProfile updatedDevice, ct);
                    // Item1 tells how the update went; Item2 is the error handed to the message
                    // lookup when no updated profile came back.
                    var updateResult = updateResult_and_error.Item1;
                    var updateError = updateResult_and_error.Item2;

                    // NoSearchKey
                    if (updateResult == SettingUtils.UpdateResult.NoSearchKey)
                    {
                        retrieveResult = await ExceptionHandling(
                        type: SettingErrorInfo.ErrorType.Other,
                        category: "DeviceProfile Update",
                        msg: "No search key." + _targetDevice?.ToString()
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    // Device profile update has failed.
                    if (updatedDevice == null)
                    {
                        // Maps the update error to an error type and message; the device's string
                        // form is appended to that message.
                        var updateErrorInfo = Umbrella.PF.Control.Deploy.Utility.ErrorTypeToMessage.GetUpdateDeviceCommonErrorTypeAndMessage(updateError);
                        retrieveResult = await ExceptionHandling(
                        type: updateErrorInfo.Item1,
                        category: "DeviceProfile Update",
                        msg: updateErrorInfo.Item2 + _targetDevice?.ToString()
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    // Check whether the manufacturer is other or not.
                    if (string.IsNullOrEmpty(updatedDevice.Manufacturer)
                     || (!updatedDevice.Manufacturer.Contains("Brother") 
                         && !VendorInfoManager.IsDeploySupportedOemDevice(updatedDevice.Manufacturer, updatedDevice.JsonSchemaVersion)))
                    {
                        // Rejected when the refreshed manufacturer is empty, or when it neither
                        // contains the expected vendor name nor counts as a supported OEM for its
                        // JSON schema version.
                        retrieveResult = await ExceptionHandling(
                        type: SettingErrorInfo.ErrorType.InvalidDevice,
                        category: "DeviceProfile Update",
                        msg: "Other manufacturer."
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    // The serial number of the updated DeviceProfile and the _targetDevice are different.
                    if (updatedDevice.SerialNumber != _targetDevice.SerialNumber)
                    {
                        // The comparison uses the refreshed profile, so a different device
                        // answering at the stored address is refused before any backup request is
                        // sent.
                        retrieveResult = await ExceptionHandling(
                        type: SettingErrorInfo.ErrorType.MismatchSerialNumber,
                        category: "DeviceProfile Update",
                        msg: "Mismatch serial number : updatedDevice.SerialNumber = " + updatedDevice.SerialNumber + ", _targetDevice.SerialNumber = " + _targetDevice.SerialNumber
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    // Overwrite the CommunicationPort of the original Device with PrintPort.
                    // Because this information is not held in the UserSettings.
                    _targetDevice.Interface.CommunicationPort = SettingCommunicationPort.PrintPort;

                    //************** Prepare to retrieve data **************

                    // Create backup command.
                    byte[] command = CreateBackupCommand(_baseSettingFileData);

                    // The PrintPort assignment above changes the shared _targetDevice and stays in
                    // place on every later path, including failures.
                    await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Data Retrieve] Start data retrieving...").ConfigureAwait(false);

                    // Check the cancel token.
                    ct.ThrowIfCancellationRequested();

                    // Retrieving is reported only once all profile checks pass; an earlier failure
                    // leaves Started as the last state sent.
                    stateCallback.Invoke(new RetrieveProgress(RetrieveProgress.RetrieveState.Retrieving));

                    // Sending command and receive backup data.
                    (CallbackResult result, byte[] bytes) sendResult = await this.SendData(command, DataType.Other).ConfigureAwait(false);

                    // Failed to send the command.
                    if (sendResult.result != CallbackResult.Success)
                    {
                        // SendData returns a null array for every failure, so this logged length
                        // comes out empty.
                        await WriteDebugLog(SettingLogger.LogLevel.Debug, string.Format("[Data Retrieve] Retrieve Data Length : {0}", sendResult.bytes?.Length)).ConfigureAwait(false);
                        // A Cancel result from the send layer becomes UserCanceled inside an Error
                        // result, not a Canceled result, because no OperationCanceledException is
                        // thrown on this path.
                        retrieveResult = await ExceptionHandling(
                        type: sendResult.result == CallbackResult.Cancel ? SettingErrorInfo.ErrorType.UserCanceled : SettingErrorInfo.ErrorType.FileSendFailed,
                        category: "Data Retrieve",
                        msg: "SettingCommunicator.SendFileToDeviceEx has failed."
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Retrieve Result Conversion] Start converting...").ConfigureAwait(false);

                    // Parsing response data.
                    (byte[] body, (SettingErrorInfo.ErrorType, string)? parseError) = this.ParseResponse(sendResult.bytes);

                    // Parsing the response has failed.
                    if (body == null)
                    {
                        // ParseResponse pairs every null body with a non-null error, so Value
                        // holds the error type and message here.
                        var info = parseError.Value;
                        retrieveResult = await ExceptionHandling(
                        type: info.Item1,
                        category: "Data Retrieve",
                        msg: info.Item2
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    await WriteDebugLog(SettingLogger.LogLevel.Debug, string.Format("[Data Retrieve] Backup Response Body : {0}", body)).ConfigureAwait(false);

                    // The body is decrypted with the stored device password using the Ads4_Cds3
                    // packaging model.
                    FilePackager.EncryptInfo encryptInfo = new FilePackager.EncryptInfo(FilePackager.Model.Ads4_Cds3)
                    {
                        Password = _targetDevice.DevicePassword,
                    };
                    byte[] retrivedEdpkData = FilePackager.DecryptEdpkData(body, encryptInfo);

                    // Check whether the password match or not. If the password does not match, retrivedEdpkData is null.
                    if (retrivedEdpkData == null)
                    {
                        retrieveResult = await ExceptionHandling(
                        type: SettingErrorInfo.ErrorType.AuthenticationError,
                        category: "Data Retrieve",
                        msg: "Password Incorrect"
                        ).ConfigureAwait(false);
                        return retrieveResult;
                    }

                    //************** Save the retrieved data **************

                    // Check whether to save the retrieved data.
                    if (!string.IsNullOrEmpty(_retrieveOptions.OutputFile) && _retrieveOptions.NeedOutputFile)
                    {
                        // Saving happens only with a non-empty path and NeedOutputFile set; a path
                        // given with NeedOutputFile false skips saving without a log entry.
                        await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Result Save] Start saving...").ConfigureAwait(false);

                        // Save the retrieved data to a file.
                        var outputFile = new System.IO.FileInfo(_retrieveOptions.OutputFile);
                        // Existence is recorded before writing so that a failed write deletes only
                        // a file this call created, not one that was already there.
                        var isExists = outputFile.Exists;
                        System.IO.DirectoryInfo dirInfo = outputFile.Directory;

                        try
                        {
                            // Missing parent directories are created first; directories created
                            // here stay in place if the write then fails.
                            if (dirInfo != null && !dirInfo.Exists)
                                dirInfo.Create();

                            await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Result Save] Output data is saved as is.").ConfigureAwait(false);
                            Umbrella.Common.Util.FileUtil.WriteAllBytes(_retrieveOptions.OutputFile, retrivedEdpkData);
                        }
                        catch (Exception)
                        {
                            // Refresh is needed because FileInfo keeps the state it read earlier
                            // and would not see a file created by the failed write.
                            outputFile.Refresh();
                            if (!isExists && outputFile.Exists)
                                outputFile.Delete();
                            // Rethrowing hands the failure to the outer catch, which turns it into
                            // an Error result with the exception message.
                            throw;
                        }

                        await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Result Save] Complete").ConfigureAwait(false);
                        outputFile = null;
                    }
                    else if (string.IsNullOrEmpty(_retrieveOptions.OutputFile))
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Result Save] Output file path is not specified.").ConfigureAwait(false);
                    }

                    // Check the cancel token.
                    ct.ThrowIfCancellationRequested();

                    // Finished follows the save and the last cancellation check, so a cancel at
                    // that check returns Canceled even though the output file may already be
                    // written.
                    stateCallback.Invoke(new RetrieveProgress(RetrieveProgress.RetrieveState.Finished));

                    await WriteDebugLog(SettingLogger.LogLevel.Information, "Retrieve has successfully completed.").ConfigureAwait(false);
                    // errors is empty on this path, since every error above returns early.
                    retrieveResult = new RetrieveResult(retrivedEdpkData, null, RetrieveResult.ResultType.Done, errors, _retrieveOptions);
                    #endregion
                }
                catch (OperationCanceledException oce)
                {
                    // Any OperationCanceledException, including subclasses such as
                    // TaskCanceledException, yields Canceled with no data.
                    await WriteDebugLog(SettingLogger.LogLevel.Error, string.Format("[{0}] {1}", oce.GetType(), oce)).ConfigureAwait(false);
                    retrieveResult = new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, errors, _retrieveOptions);
                }
                catch (Exception ex)
                {
                    // An AggregateException is flattened so each nested inner exception is logged
                    // and recorded as its own Other error; any other exception adds a single
                    // entry.
                    if (ex is AggregateException ae)
                    {
                        foreach (Exception ie in ae.Flatten().InnerExceptions)
                        {
                            await WriteDebugLog(SettingLogger.LogLevel.Error, string.Format("[{0}] {1}", ie.GetType(), ie)).ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ie.Message));
                        }
                    }
                    else
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Error, string.Format("[{0}] {1}", ex.GetType(), ex)).ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ex.Message));
                    }

                    retrieveResult = new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                }
                finally
                {
                    // The end line is logged on every path, including the early returns inside the
                    // try.
                    await WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Retrieve ****").ConfigureAwait(false);
                }

                return retrieveResult;
            }).ConfigureAwait(false);
        }
    }
}
