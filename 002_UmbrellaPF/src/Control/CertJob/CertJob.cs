/*
 * Runs certificate jobs against many devices in parallel and returns one result per device; the
 * jobs are CSR creation, certificate installation and self-signed certificate creation.
 * CertJobAsync limits concurrency with a semaphore. For each device it checks cancellation,
 * capability, the SNMP serial match and the input file, then builds and validates the JSON and
 * sends it through SendCertJobJsonAsync. That call turns the HTTP status, the response "status"
 * field or a thrown exception into a CallbackResult through the Convert* helpers. A successful CSR
 * job writes the returned body to a .pem file beside the input. Each outcome is passed to the
 * optional callback and also returned with a text detail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;
using Umbrella.PF.Control.Phoenix;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Phoenix;
using Umbrella.PF.Protocol.Phoenix.Phoenix;

namespace Umbrella.PF.Control.CertJob
{
    /// <summary>
    /// Holds no fields, so one instance can run several CertJobAsync calls at once; each call
    /// creates its own semaphore.
    /// </summary>
    public class CertJob
    {
        /// <summary>
        /// Wraps the raw file text as the "body" of a job object with id 0. JObject escapes the
        /// text, so a multi-line PEM becomes a single JSON string, giving
        /// {"id":0,"body":"-----BEGIN...\n..."}.
        /// </summary>
        private static string CreateInstallCertJson(string certBody)
        {
            var jobJson = new JObject
            {
                ["id"] = 0,
                ["body"] = certBody
            };
            return jobJson.ToString(Formatting.None);
        }

        /// <summary>
        /// Every early exit in CertJobAsync goes through here, so a device's result reaches the
        /// callback exactly once and the returned tuple matches what the callback saw.
        /// </summary>
        private static (UmbrellaCallbackResult, string) CreateResultAndInvokeCallback(
            string machineId, 
            CallbackResult result, 
            Action<UmbrellaCallbackResult> callbackAction,
            string customDetail = null)
        {
            var umbrellaCallbackResult = new UmbrellaCallbackResult
            {
                MachineId = machineId,
                Result = result
            };
            callbackAction?.Invoke(umbrellaCallbackResult);
            // A custom detail, such as the saved CSR path, replaces the standard text, so a
            // successful CSR reports the file name instead of "OK".
            var resultDetail = customDetail ?? (ConvertCertJobResultToResultDetail(result) ?? string.Empty);
            return (umbrellaCallbackResult, resultDetail);
        }

        /// <summary>
        /// Returns results in the same order as deviceAndFileList, because Task.WhenAll keeps input
        /// order; an empty list gives an empty array. Each device's value is the path of its JSON
        /// or certificate file. Failures inside a job are mapped to CallbackResult values. The call
        /// itself only faults on cancellation, an unknown job type or an exception not caught
        /// below.
        /// </summary>
        public async Task<(UmbrellaCallbackResult, string)[]> CertJobAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<KeyValuePair<DeviceData, string>> deviceAndFileList, SnmpConfig config, CancellationToken cancelToken, CertJobType certJobType, bool bUseNodeName = true, bool needStartNotification = false, int connectionMax = 1000, bool useIpv6 = false)
        {
            // At most connectionMax jobs run between WaitAsync and Release at any time.
            // SemaphoreSlim rejects a maximum of zero or less with ArgumentOutOfRangeException, so
            // connectionMax must be at least 1.
            var semaphore = new SemaphoreSlim(connectionMax, connectionMax);

            // Select is lazy; WhenAll enumerates it once and so starts every lambda, and the
            // semaphore then holds back all but connectionMax of them.
            return await Task.WhenAll(deviceAndFileList.Select(async deviceAndFile =>
            {
                // If cancellation is requested while waiting here, OperationCanceledException
                // propagates and Task.WhenAll faults; no slot was taken, so none is released.
                await semaphore.WaitAsync(cancelToken).ConfigureAwait(false);
                // The finally below releases the slot taken by WaitAsync on every path, including
                // early returns and thrown exceptions, so later devices are never starved.
                try
                {

                    var deviceData = deviceAndFile.Key;
                    var filePath = deviceAndFile.Value;
                    var machineId = deviceData.MachineId;

                    // Makes each job yield once before doing work. A cancellation that arrives
                    // during this delay throws TaskCanceledException rather than producing a
                    // Cancelled result.
                    await Task.Delay(1, cancelToken).ConfigureAwait(false);

                    // Catches a cancellation requested after the delay completed and reports it
                    // per device as Cancelled instead of throwing.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.Cancelled, callbackAction);
                    }

                    // The Running notice goes only to the callback; the returned array holds just
                    // the final result for each device.
                    if (needStartNotification)
                    {
                        callbackAction?.Invoke(new UmbrellaCallbackResult { MachineId = machineId, Result = CallbackResult.Running });
                    }

                    // && binds tighter than ||, so each job type is tested only against its own
                    // capability flag. For example, an InstallCert job on a device whose
                    // InstallCsrCert is not Supported returns NotSupported before any network
                    // traffic.
                    if (certJobType == CertJobType.CreateCsr &&
                            deviceData.PhoenixCapability.CreateCsr != PhoenixCapability.CapabilityStatus.Supported ||
                        certJobType == CertJobType.InstallCert &&
                            deviceData.PhoenixCapability.InstallCsrCert != PhoenixCapability.CapabilityStatus.Supported ||
                        certJobType == CertJobType.CreateSelfSignedCert &&
                            deviceData.PhoenixCapability.CreateSelfSignedCert != PhoenixCapability.CapabilityStatus.Supported)
                    {
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.NotSupported, callbackAction);
                    }

                    var address = IpUtil.ResolveName(deviceData, bUseNodeName, useIpv6);

                    // The tuple holds a match flag and a status code; only the code explains a
                    // failure, and the switch below maps it.
                    var isDeviceSerialMatchResult = await SnmpApplication.IsDeviceSerialMatchAsync(address, deviceData.Serial, config).ConfigureAwait(false);

                    if (!isDeviceSerialMatchResult.Item1)
                    {
                        CallbackResult result;
                        switch (isDeviceSerialMatchResult.Item2)
                        {
                            // These negative codes are grouped as SNMPv3 security failures, -1 as
                            // a connection failure and 0 as a real serial mismatch; any other code
                            // falls back to SnmpError without a log entry.
                            case -107:
                            case -106:
                            case -105:
                            case -103:
                            case -101:
                                result = CallbackResult.Snmpv3SecurityError;
                                Logger.Error(LogCategory.Printer, "SNMPv3 security error : Model Name : " + deviceData.ModelName + ", Serial Number : " + deviceData.Serial);
                                break;
                            case -1:
                                result = CallbackResult.ConnectionFailed;
                                Logger.Error(LogCategory.Printer, "Connection error : Model Name : " + deviceData.ModelName + ", Serial Number : " + deviceData.Serial);
                                break;
                            case 0:
                                result = CallbackResult.SerialNumberMismatch;
                                Logger.Error(LogCategory.Printer, "Serial number mismatch : Model Name : " + deviceData.ModelName + ", Serial Number : " + deviceData.Serial);
                                break;
                            default:
                                result = CallbackResult.SnmpError;
                                break;
                        }
                        return CreateResultAndInvokeCallback(machineId, result, callbackAction);
                    }

                    // CheckFile only confirms that the path exists and can be opened. Read errors
                    // that happen after it passes are still caught just below and reported as
                    // InternalError.
                    var fileCheckResult = CheckFile(filePath, address);
                    if (fileCheckResult != CallbackResult.Success)
                    {
                        return CreateResultAndInvokeCallback(machineId, fileCheckResult, callbackAction);
                    }

                    string fileContent;
                    try
                    {
                        fileContent = File.ReadAllText(filePath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogCategory.CertJob, ex.Message);
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.InternalError, callbackAction);
                    }
                    
                    // A file holding only whitespace is rejected here, so InstallCert never sends
                    // an empty "body".
                    if (string.IsNullOrWhiteSpace(fileContent))
                    {
                        Logger.Error(LogCategory.CertJob, "File is empty: " + filePath);
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                    }

                    string jsonData;
                    // CSR and self-signed jobs send the file as a complete JSON document. Install
                    // jobs treat the file as the certificate text and wrap it with
                    // CreateInstallCertJson.
                    switch (certJobType)
                    {
                        case CertJobType.CreateCsr:
                            jsonData = fileContent;
                            break;
                        case CertJobType.InstallCert:
                            jsonData = CreateInstallCertJson(fileContent);
                            break;
                        case CertJobType.CreateSelfSignedCert:
                            jsonData = fileContent;
                            break;
                        default:
                            // Thrown inside the per-device task, so it faults the whole WhenAll;
                            // the finally still releases the slot.
                            throw new ArgumentException($"Unknown CertJobType: {certJobType}", nameof(certJobType));
                    }

                    var json = jsonData;
                    if (string.IsNullOrEmpty(json))
                    {
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                    }

                    try
                    {
                        // Validation happens locally so that a malformed file is reported as
                        // InvalidFileError without contacting the device.
                        var jsonObj = JObject.Parse(json);
                        switch (certJobType)
                        {
                            case CertJobType.CreateCsr:
                            case CertJobType.CreateSelfSignedCert:
                                // "common_name" only has to be present; its value is not checked.
                                if (jsonObj["common_name"] == null)
                                {
                                    return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                                }
                                
                                if (certJobType == CertJobType.CreateSelfSignedCert)
                                {
                                    try
                                    {
                                        // The parsed date is discarded; the call only proves that
                                        // "valid_date" exists and is a date. A missing field
                                        // passes null, which throws and is caught, so it is
                                        // rejected. RoundtripKind keeps a "Z" or offset suffix, as
                                        // in "2030-01-01T00:00:00Z".
                                        DateTime.Parse(jsonObj["valid_date"]?.ToString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
                                    }
                                    catch
                                    {
                                        return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                                    }
                                }
                                break;

                            case CertJobType.InstallCert:
                                // For InstallCert the JSON was built here from non-blank text, so
                                // this check applies the same rule to every job type rather than
                                // catching bad user input.
                                if (string.IsNullOrEmpty(jsonObj["body"]?.ToString()))
                                {
                                    return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                                }
                                break;
                        }
                    }
                    catch (JsonReaderException ex)
                    {
                        Logger.Error(LogCategory.CertJob, "JSON parse error for device " + deviceData.MachineId + ": " + ex.Message);
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LogCategory.CertJob, "Unexpected error parsing JSON for device " + deviceData.MachineId + ": " + ex.Message);
                        return CreateResultAndInvokeCallback(machineId, CallbackResult.InternalError, callbackAction);
                    }

                    // SendCertJobJsonAsync catches its own exceptions, so this await never throws;
                    // on failure responseJson is null.
                    var (jobResult, responseJson) = await SendCertJobJsonAsync(json, address, deviceData.DevicePassword, certJobType).ConfigureAwait(false);

                    // Only a successful CSR job produces a file. Every other job type, and any
                    // failure, goes straight to the generic result at the end.
                    if (certJobType == CertJobType.CreateCsr && jobResult == CallbackResult.Success)
                    {
                        var fileInfo = new FileInfo(filePath);
                        var directory = fileInfo.DirectoryName;
                        // When DirectoryName is null no file is written, and the job falls through
                        // to report jobResult with the plain "OK" detail.
                        if (directory != null)
                        {
                            // The input file name without its extension is joined with the serial.
                            // For example, request.json on a device with serial ABC123 gives
                            // request_ABC123.pem in the same directory.
                            var filename = Path.GetFileNameWithoutExtension(fileInfo.Name) + "_" + deviceData.Serial + ".pem";
                            var outputFilePath = Path.Combine(directory, filename);
                            
                            try 
                            {
                                // The device reported success but sent no body, so the device is
                                // blamed rather than the input file.
                                if (string.IsNullOrEmpty(responseJson))
                                {
                                    Logger.Error(LogCategory.CertJob, "Response JSON is empty");
                                    return CreateResultAndInvokeCallback(machineId, CallbackResult.DeviceInternalError, callbackAction);
                                }

                                var responseJsonObj = JObject.Parse(responseJson);
                                var csrBody = responseJsonObj["body"]?.ToString();
                                
                                if (string.IsNullOrEmpty(csrBody))
                                {
                                    Logger.Error(LogCategory.CertJob, "CSR body is empty or missing in response. JSON: " + responseJson);
                                    return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                                }

                                // Overwrites any file with the same name, so running the job again
                                // on the same device replaces the earlier CSR.
                                File.WriteAllText(outputFilePath, csrBody);
                                Logger.Inform(LogCategory.CertJob, "CSR saved to: " + outputFilePath);
                                return CreateResultAndInvokeCallback(machineId, CallbackResult.Success, callbackAction, outputFilePath + " is saved.");
                            }
                            catch (JsonReaderException ex)
                            {
                                Logger.Error(LogCategory.CertJob, "Failed to parse CSR response JSON: " + ex.Message + ", JSON: " + responseJson);
                                return CreateResultAndInvokeCallback(machineId, CallbackResult.InvalidFileError, callbackAction);
                            }
                            catch (IOException ex)
                            {
                                Logger.Error(LogCategory.CertJob, "Failed to save CSR file: " + ex.Message);
                                return CreateResultAndInvokeCallback(machineId, CallbackResult.PermissionError, callbackAction);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LogCategory.CertJob, "Unexpected error processing CSR: " + ex.Message);
                                return CreateResultAndInvokeCallback(machineId, CallbackResult.InternalError, callbackAction);
                            }
                        }
                    }

                    // Shared final path for results that were not already returned above: install,
                    // self-signed and failed CSR jobs.
                    var umbrellaCallbackResult = new UmbrellaCallbackResult { MachineId = machineId, Result = jobResult };
                    callbackAction?.Invoke(umbrellaCallbackResult);

                    var resultDetail = ConvertCertJobResultToResultDetail(jobResult);
                    return (umbrellaCallbackResult, resultDetail);
                }
                finally
                {
                    semaphore.Release();
                }
            })).ConfigureAwait(false);
        }

        /// <summary>
        /// Every branch returns a non-null string. Values not listed, including InternalError
        /// itself, get "Internal error.".
        /// </summary>
        public static string ConvertCertJobResultToResultDetail(CallbackResult result)
        {
            switch (result)
            {
                // Running has its own text even though CertJobAsync only sends Running through the
                // callback.
                case CallbackResult.Running:
                    return "Start";

                case CallbackResult.Success:
                    return "OK";

                case CallbackResult.Cancelled:
                    return "Cancelled";

                case CallbackResult.InsufficientMemory:
                    return "Insufficient memory";

                case CallbackResult.JsonParseError:
                    return "JSON parse error";

                case CallbackResult.OutputBufferFull:
                    return "Output buffer full";

                case CallbackResult.UnsupportedParameter:
                    return "Invalid configuration value";

                case CallbackResult.IllegalFormatError:
                    return "Inappropriate data format";

                case CallbackResult.UnsupportedSpecParameter:
                    return "Unsupported parameter specified";

                case CallbackResult.InitPasswordError:
                    return "Refusal to execute due to initial password not changed";

                case CallbackResult.CertSizeError:
                    return "Certificate or key data size too large";

                case CallbackResult.CertMaxOver:
                    return "Cannot register because certificate registration limit exceeded";

                case CallbackResult.KeyCertMatchingError:
                    return "Secret key and certificate do not match";

                case CallbackResult.PrivateKeyNotFoundError:
                    return "Secret key does not exist";

                case CallbackResult.CertOtherError:
                    return "Other errors detected by certificate manager";

                case CallbackResult.OtherError:
                    return "Other error";

                case CallbackResult.NotFoundError:
                    return "Specified certificate not found";

                case CallbackResult.NotSupported:
                    return "Not supported.";

                case CallbackResult.SerialNumberMismatch:
                    return "Serial number mismatch.";

                case CallbackResult.ConnectionFailed:
                    return "Connection error.";

                case CallbackResult.SnmpError:
                    return "SNMP error.";

                case CallbackResult.Snmpv3SecurityError:
                    return "SNMPv3 security error.";

                case CallbackResult.NotFound:
                    return "File not found.";

                case CallbackResult.PermissionError:
                    return "Permission error.";

                case CallbackResult.InvalidFileError:
                    return "Invalid file error.";

                case CallbackResult.IncorrentPassword:
                    return "Password incorrect.";

                case CallbackResult.Locked:
                    return "Admin account locked.";

                case CallbackResult.Busy:
                    return "Device is busy.";

                case CallbackResult.DeviceInternalError:
                    return "Device internal error.";

                default:
                    return "Internal error.";
            }
        }

        /// <summary>
        /// Returns NotFound for an empty path or a missing file, PermissionError when access is
        /// denied, InternalError for any other exception, and Success otherwise. The ip argument is
        /// used only in log messages.
        /// </summary>
        private CallbackResult CheckFile(string file, string ip)
        {
            if (string.IsNullOrEmpty(file))
            {
                Logger.Error(LogCategory.CertJob, "FilePath Error : " + file + " Target Address : " + ip);
                return CallbackResult.NotFound;
            }

            try
            {
                // A FileInfo for a path that does not exist reports Exists as false instead of
                // throwing, so a missing file is logged here with the target address.
                if (!new FileInfo(file).Exists)
                {
                    Logger.Error(LogCategory.CertJob, "File not found: " + file + ". Target Address: " + ip);
                    return CallbackResult.NotFound;
                }

                // Opens the file for reading and disposes it at once, only to prove read access.
                // FileShare.ReadWrite lets the check pass even while another process has the file
                // open for writing.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.Error(LogCategory.CertJob, ex.Message);
                return CallbackResult.PermissionError;
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error(LogCategory.CertJob, ex.Message);
                return CallbackResult.NotFound;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.CertJob, ex.Message);
                return CallbackResult.InternalError;
            }

            return CallbackResult.Success;
        }

        /// <summary>
        /// Returns the CallbackResult together with the raw response text. The text is null
        /// whenever the address is rejected or an exception is thrown.
        /// </summary>
        private static async Task<(CallbackResult, string)> SendCertJobJsonAsync(string json, string ip, string password, CertJobType certJobType)
        {
            try
            {
                // Rejects an unusable address before any HTTPS request is made. The second
                // argument tells the validator whether the address looks like IPv6.
                if (!IpUtil.IsValidIpAddress(ip, IpUtil.IsValidIpv6Address(ip)))
                {
                    return (CallbackResult.ConnectionFailed, null);
                }

                Logger.Debug(LogCategory.CertJob, $"Send CertJob Json with HTTPS: {ip}");
                WriteSecureCommunicationDataLog("JSON: " + json);

                var result = await PhoenixFunction.SendCertJobJsonAsync(json, ip, password, certJobType).ConfigureAwait(false);
                // The HTTP status and the JSON status are both considered; see
                // ConvertCertJobResultToCallbackResult.
                var callbackResult = ConvertCertJobResultToCallbackResult(result);
                
                Logger.Debug(LogCategory.CertJob, $"Send CertJob Json with HTTPS: {ip} - status: {callbackResult}");
                // The raw response is returned even when callbackResult is a failure, but
                // CertJobAsync only reads it for a successful CSR.
                return (callbackResult, result.Item1);
            }
            catch (Exception ex)
            {
                // Covers network, protocol and device errors thrown by PhoenixFunction; the
                // exception type decides the result.
                return (ConvertExceptionToCallbackResult(ex), null);
            }
        }

        /// <summary>
        /// Works in layers. A non-Success HTTP mapping is returned as is and the body is never
        /// read. A successful HTTP status with an empty body, no "status" field, or unparsable JSON
        /// or number gives OtherError. Otherwise the numeric status decides.
        /// </summary>
        private static CallbackResult ConvertCertJobResultToCallbackResult((string, HttpStatusCode) sendCertJobJsonResult)
        {
            var result = PhoenixClientBase.ConvertResult(sendCertJobJsonResult.Item2);
            if (result != CallbackResult.Success)
            {
                return result;
            }

            if (string.IsNullOrEmpty(sendCertJobJsonResult.Item1))
            {
                return CallbackResult.OtherError;
            }

            try
            {
                var jsonObj = JObject.Parse(sendCertJobJsonResult.Item1);
                var status = jsonObj["status"];
                if (status == null)
                {
                    Logger.Error(LogCategory.CertJob, "Response JSON does not contain 'status' field: " + sendCertJobJsonResult.Item1);
                    return CallbackResult.OtherError;
                }

                // An empty status becomes "99", which falls to the default case and gives
                // OtherError. A status of 3 gives OutputBufferFull. A non-numeric value such as
                // "ok" throws FormatException and also ends as OtherError.
                return ConvertCertJobStatusToCallbackResult(int.Parse(string.IsNullOrEmpty(status.ToString()) ? "99" : status.ToString()));
            }
            catch (JsonReaderException ex)
            {
                Logger.Error(LogCategory.CertJob, "Failed to parse response JSON: " + ex.Message + ", JSON: " + sendCertJobJsonResult.Item1);
                return CallbackResult.OtherError;
            }
            catch (FormatException ex)
            {
                Logger.Error(LogCategory.CertJob, "Failed to parse status code as integer: " + ex.Message);
                return CallbackResult.OtherError;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.CertJob, "Unexpected error parsing response JSON: " + ex.Message);
                return CallbackResult.OtherError;
            }
        }

        /// <summary>
        /// Internal so it can be used outside this class within the assembly. Codes 13 to 19, any
        /// negative code and anything above 20 give OtherError.
        /// </summary>
        internal static CallbackResult ConvertCertJobStatusToCallbackResult(int certJobStatusCodeInteger)
        {
            switch (certJobStatusCodeInteger)
            {
                case 0:
                    return CallbackResult.Success;

                case 1:
                    return CallbackResult.InsufficientMemory;

                case 2:
                    return CallbackResult.JsonParseError;

                case 3:
                    return CallbackResult.OutputBufferFull;

                case 4:
                    return CallbackResult.UnsupportedParameter;

                case 5:
                    return CallbackResult.IllegalFormatError;

                case 6:
                    return CallbackResult.UnsupportedSpecParameter;

                case 7:
                    return CallbackResult.InitPasswordError;

                case 8:
                    return CallbackResult.CertSizeError;

                case 9:
                    return CallbackResult.CertMaxOver;

                case 10:
                    return CallbackResult.KeyCertMatchingError;

                case 11:
                    return CallbackResult.PrivateKeyNotFoundError;

                case 12:
                    return CallbackResult.NotFoundError;

                case 20:
                    return CallbackResult.CertOtherError;

                default:
                    return CallbackResult.OtherError;
            }
        }

        /// <summary>
        /// Only BrSerioIOException carries a device error type worth mapping. Any other
        /// AggregateException becomes InternalError, and any other plain exception becomes
        /// ConnectionFailed.
        /// </summary>
        private static CallbackResult ConvertExceptionToCallbackResult(Exception exc)
        {
            if (exc is AggregateException aggregateException)
            {
                // Flatten unwraps nested aggregates. Only the last inner exception is examined, so
                // an earlier BrSerioIOException in the list is ignored.
                var innerException = aggregateException.Flatten().InnerExceptions.LastOrDefault();

                if (innerException is BrSerioIOException exception)
                {
                    Logger.Debug(LogCategory.CertJob, $"Error - Code: {exception.getErrorCode()}, Message: {exception.Message}");
                    return ConvertSerioIoExceptionToCallbackResult(exception);
                }

                if (innerException != null)
                {
                    Logger.Debug(LogCategory.CertJob, $"Error - Message: {innerException.Message}");
                }
                else
                {
                    Logger.Debug(LogCategory.CertJob, $"Error - Message: {aggregateException.Message}");
                }

                return CallbackResult.InternalError;
            }

            if (exc is BrSerioIOException ex)
            {
                Logger.Debug(LogCategory.CertJob, $"Error - Code: {ex.getErrorCode()}, Message: {ex.Message}");
                return ConvertSerioIoExceptionToCallbackResult(ex);
            }

            Logger.Debug(LogCategory.CertJob, $"Error - Message: {exc.Message}");
            return CallbackResult.ConnectionFailed;
        }

        /// <summary>
        /// Maps HTTP-style failures to user-facing results: bad request to InvalidFileError,
        /// unauthorized to IncorrentPassword, forbidden to Locked, and both 500 and 503 to Busy.
        /// Other and unknown types become ConnectionFailed.
        /// </summary>
        private static CallbackResult ConvertSerioIoExceptionToCallbackResult(BrSerioIOException exc)
        {
            switch (exc.getErrorType())
            {
                case BrSerioIOException.ErrorType.BadRequest:
                    return CallbackResult.InvalidFileError;

                case BrSerioIOException.ErrorType.Unauthorized:
                    return CallbackResult.IncorrentPassword;

                case BrSerioIOException.ErrorType.Forbidden:
                    return CallbackResult.Locked;

                case BrSerioIOException.ErrorType.InternalServerError:
                case BrSerioIOException.ErrorType.ServiceUnavailable:
                    return CallbackResult.Busy;

                case BrSerioIOException.ErrorType.Other:
                    return CallbackResult.ConnectionFailed;

                default:
                    return CallbackResult.ConnectionFailed;
            }
        }

        private static void WriteSecureCommunicationDataLog(string message)
        {
        }
    }
}
