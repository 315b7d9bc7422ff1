using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Retrieves from a device the settings a setting file names: over the web API's dpk port
    /// where the device has it, else as a PJL frame over the print port. The settings come back
    /// as a package, saved to OutputFile when one is given. An apply's verification uses it too
    /// (isVerification), to read back what was sent.
    /// </summary>
    public class SettingRetrieveController : SettingRetrieveCommonController
    {
        private readonly SettingFileData _baseSettingFileData;
        /// <summary>
        /// When true, the device profile is used as it stands: it is neither refreshed nor checked
        /// for its serial number.
        /// </summary>
        private readonly bool _isVerification;

        public SettingRetrieveController(DeviceProfile device, SettingFileData baseSettingFileData, RetrieveOptions options, bool isVerification)
            : base(device, options)
        {
            _baseSettingFileData = baseSettingFileData;
            _isVerification = isVerification;
        }

        /// <summary>
        /// Failures come back as an Error result and cancellation as Canceled. stateCallback has no
        /// null guard; a null callback ends up in the general catch as an Other error.
        /// </summary>
        public override Task<RetrieveResult> Execute(Action<RetrieveProgress> stateCallback, CancellationToken ct, bool needUserDataProcess = false)
        {
            return Task.Run(async () =>
            {
                await WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Retrieve ****").ConfigureAwait(false);
                var errors = new List<SettingErrorInfo>();

                // The errors list is shared with the converter calls through ref, so a result also
                // carries entries added by earlier steps.
                async Task<RetrieveResult> Error(SettingErrorInfo.ErrorType type, string category, string msg)
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Debug, "[" + category + "] " + msg).ConfigureAwait(false);
                    errors.Add(new SettingErrorInfo(type, msg));
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                }

                try
                {
                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Started));
                    ct.ThrowIfCancellationRequested();

                    if (!_isVerification)
                    {
                        // The profile is refreshed from the device before anything is sent.
                        // NoSearchKey means the profile holds nothing to look the device up by.
                        var (updateResult, updateError) = SettingUtils.UpdateDeviceProfile(_targetDevice, out DeviceProfile updatedDevice, ct);
                        if (updateResult == SettingUtils.UpdateResult.NoSearchKey)
                        {
                            return await Error(SettingErrorInfo.ErrorType.Other, "DeviceProfile Update", "No search key." + _targetDevice).ConfigureAwait(false);
                        }
                        if (updatedDevice == null)
                        {
                            var (type, message) = Utility.ErrorTypeToMessage.GetUpdateDeviceCommonErrorTypeAndMessage(updateError);
                            return await Error(type, "DeviceProfile Update", message + _targetDevice).ConfigureAwait(false);
                        }
                        // The serial check applies only when the profile already holds a serial;
                        // with an empty one, any device found is accepted.
                        if (!string.IsNullOrEmpty(_targetDevice.SerialNumber) && updatedDevice.SerialNumber != _targetDevice.SerialNumber)
                        {
                            return await Error(SettingErrorInfo.ErrorType.MismatchSerialNumber, "DeviceProfile Update",
                                "Mismatch serial number : updatedDevice.SerialNumber = " + updatedDevice.SerialNumber + ", _targetDevice.SerialNumber = " + _targetDevice.SerialNumber).ConfigureAwait(false);
                        }
                        // The profile is updated only after every check has passed, so a
                        // mismatched device never overwrites it.
                        _targetDevice.Update(updatedDevice, false);
                    }

                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Converting));
                    var query = new SettingData();
                    // A null base file and a file SetData can't read give the same
                    // InvalidSettingFile error. Whatever SetData recorded stays in errors ahead of
                    // it.
                    if (_baseSettingFileData == null
                        || !query.SetData(_baseSettingFileData.Contents, DeployData.GetDataType(_baseSettingFileData.FullName), ref errors, _retrieveOptions.SourcePackagePassword))
                    {
                        return await Error(SettingErrorInfo.ErrorType.InvalidSettingFile, "Conversion", "The setting file that names what to retrieve can't be read.").ConfigureAwait(false);
                    }
                    var converter = new SettingNativeConverter(_retrieveOptions.ConvertOptions) { DeviceForDebug = _targetDevice };
                    query.Converter = converter;
                    var port = await SettingUtils.CheckCommunicationPort(_targetDevice, ct, _retrieveOptions.CommunicationMode).ConfigureAwait(false);
                    _targetDevice.Interface.CommunicationPort = port;
                    // Errors from ConvertForRetrieve are not checked here; they fail the retrieve
                    // at the errors.Count check after analysis.
                    var request = converter.ConvertForRetrieve(query, port, ref errors);
                    ct.ThrowIfCancellationRequested();

                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Retrieving));
                    byte[] content;
                    byte[] received;
                    DeployData.DataType? dataType = null;
                    // dataType is set only on this path. On the print port it stays null when
                    // passed to AnalyzeAcquiredData.
                    if (port == SettingCommunicationPort.PhoenixSettingPort)
                    {
                        var (phoenix, _) = await PhoenixPortController.CreatePhoenixPortController(_retrieveOptions.RetrieveID, _targetDevice).ConfigureAwait(false);
                        if (phoenix == null)
                        {
                            return await Error(SettingErrorInfo.ErrorType.AuthenticationError, "Data Retrieve", "The device's web API session could not be opened.").ConfigureAwait(false);
                        }
                        using (var retrieved = new MemoryStream())
                        {
                            var type = await phoenix.Controller.ExecuteRetrieveSetting(phoenix.SessionObject,
                                new BrDPKSettingData { SettingType = BrDPKSettingType.DPK, SettingData = new MemoryStream(request) }, retrieved).ConfigureAwait(false);
                            // The web API reply is the package itself, so the same bytes are both
                            // saved and analysed. Any type other than EDPK or DPK is taken as
                            // plain JSON.
                            content = received = retrieved.ToArray();
                            dataType = type == BrDPKSettingType.EDPK ? DeployData.DataType.EncryptedPackage
                                : type == BrDPKSettingType.DPK ? DeployData.DataType.Package : DeployData.DataType.PlainJson;
                        }
                    }
                    else
                    {
                        var reply = await new SettingCommunicator((int)_retrieveOptions.WaitMsec).Retrieve(_targetDevice, request, ct).ConfigureAwait(false);
                        if (reply.Bytes == null)
                        {
                            return await Error(SettingErrorInfo.ErrorType.TransferError, "Data Retrieve", "Communication Error").ConfigureAwait(false);
                        }
                        received = reply.Bytes;
                        // received keeps the raw reply for analysis, while content is the package
                        // taken out of it, which is what gets saved. A null content means the
                        // converter put the reason into errors.
                        content = converter.GetContentDataFromRetrievedData(reply.Bytes, port, ref errors, _retrieveOptions.RetrievedPackagePassword);
                        if (content == null)
                        {
                            return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                        }
                    }
                    var setting = converter.AnalyzeAcquiredData(received, port, ref errors, _retrieveOptions.RetrievedPackagePassword, dataType);
                    // Any entry in errors fails the retrieve, including those from SetData or
                    // ConvertForRetrieve.
                    if (setting == null || errors.Count > 0)
                    {
                        return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                    }
                    setting.Converter = converter;

                    // A file is written only when both an output path and NeedOutputFile are set.
                    if (!string.IsNullOrEmpty(_retrieveOptions.OutputFile) && _retrieveOptions.NeedOutputFile)
                    {
                        var output = new FileInfo(_retrieveOptions.OutputFile);
                        output.Directory?.Create();
                        var bytes = content;
                        // The output's extension sets its format. An edpk target gets encrypted
                        // with RetrievedPackagePassword unless the device already sent an
                        // encrypted package. Other targets get the bytes as they came.
                        if (DeployData.GetDataType(output.FullName) == DeployData.DataType.EncryptedPackage && dataType != DeployData.DataType.EncryptedPackage)
                        {
                            bytes = FilePackager.EncryptDpkData(content, new FilePackager.EncryptInfo { Password = _retrieveOptions.RetrievedPackagePassword });
                        }
                        File.WriteAllBytes(output.FullName, bytes);
                        await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Result Save] " + output.FullName).ConfigureAwait(false);
                    }
                    // A cancel seen here still leaves the written file in place, but the result is
                    // Canceled.
                    ct.ThrowIfCancellationRequested();

                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Finished));
                    await WriteDebugLog(SettingLogger.LogLevel.Information, "Retrieve has successfully completed.").ConfigureAwait(false);
                    return new RetrieveResult(content, setting, RetrieveResult.ResultType.Done, errors, _retrieveOptions);
                }
                catch (OperationCanceledException oce)
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{oce.GetType()}] {oce.Message}").ConfigureAwait(false);
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, errors, _retrieveOptions);
                }
                catch (BrSerioIOException bsioe)
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{bsioe.GetType()}] {bsioe.Message}").ConfigureAwait(false);
                    // Unauthorized maps to AuthenticationError and Forbidden to PasswordLock.
                    // Anything else maps to ERR_COMMUNICATION_PHOENIX, where an apply uses
                    // TransferError.
                    var type = bsioe.getErrorType() == BrSerioIOException.ErrorType.Unauthorized ? SettingErrorInfo.ErrorType.AuthenticationError
                        : bsioe.getErrorType() == BrSerioIOException.ErrorType.Forbidden ? SettingErrorInfo.ErrorType.PasswordLock
                        : SettingErrorInfo.ErrorType.ERR_COMMUNICATION_PHOENIX;
                    errors.Add(new SettingErrorInfo(type, bsioe.Message));
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                }
                catch (Exception ex)
                {
                    // An AggregateException is flattened so that each inner exception becomes its
                    // own error entry.
                    foreach (var e in ex is AggregateException ae ? ae.Flatten().InnerExceptions : (IEnumerable<Exception>)new[] { ex })
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e}").ConfigureAwait(false);
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                    }
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, _retrieveOptions);
                }
                finally
                {
                    // This runs on every return, the early Error returns included.
                    await WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Retrieve ****").ConfigureAwait(false);
                }
            });
        }
    }
}
