/*
 * Builds the per-device, per-function activation report rows that end up in a CSV.
 * AddDeviceToLsFunctionReport creates one report per device from the ok and failed device lists,
 * and UpdateFunctionReport attaches the function entries from the server reply. The two status
 * updaters then turn pending entries, or reports without entries, into result codes, and
 * CopyFunctionReportsToCreateCsv finally flattens each report into one row per function. Status
 * codes are stored as short identifiers such as "LicenseError" and are only turned into display
 * text when Status is read. The update methods change the passed reports in place and return the
 * same list.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.LightSolutionDeviceData;
using ResultCallbackResult = Umbrella.Common.Data.Result.CallbackResult;

namespace Umbrella.Common.Data.LightSolutionData
{
    public class LsFunctionReport
    {
        public string DeviceId { get; set; } = string.Empty;

        public string ModelName { get; set; } = string.Empty;

        public string Ip { get; set; } = string.Empty;

        public string Serial { get; set; } = string.Empty;

        public LsSupport LsSupport { get; set; }

        /// <summary>
        /// Filled by UpdateFunctionReport; a report with no entries is written as a single row
        /// carrying its own Status.
        /// </summary>
        public List<FunctionReport> FunctionReports { get; set; } = new List<FunctionReport>();

        public string FunctionName { get; set; } = string.Empty;

        private string _status = string.Empty;

        public string LsSupportString => LsFunctionReport.GetLsSupportString(LsSupport);

        /// <summary>
        /// The getter returns display text, not the stored code, so copying Status from one report
        /// to another converts twice: "LicenseError" reads as "License error", which then reads as
        /// "Other error". A null code also reads as "Other error", since the switch sends null to
        /// default.
        /// </summary>
        public string Status
        {
            get { return ConvertLsFunctionReportConstToLsFunctionCsvReportConst(_status); }
            set { _status = value; }
        }

        /// <summary>
        /// Each function entry becomes a new row with the device fields copied and the entry's raw
        /// ActivateStatus as its code; a device without entries is added as the same instance, not
        /// a copy. Example: a device with two entries gives two rows, and one without entries gives
        /// one row.
        /// </summary>
        public static List<LsFunctionReport> CopyFunctionReportsToCreateCsv(List<LsFunctionReport> lsFunctionReports)
        {
            List<LsFunctionReport> retReports = new List<LsFunctionReport>();

            lsFunctionReports.ForEach(lsRep =>
            {
                if (lsRep.FunctionReports.Any())
                {
                    lsRep.FunctionReports.ForEach(funcRep =>
                    {
                        retReports.Add(new LsFunctionReport
                        {
                            DeviceId = lsRep.DeviceId,
                            ModelName = lsRep.ModelName,
                            Ip = lsRep.Ip,
                            Serial = lsRep.Serial,
                            LsSupport = lsRep.LsSupport,
                            FunctionName = funcRep.FunctionName,
                            Status = funcRep.ActivateStatus
                        });
                    });
                }
                else
                {
                    retReports.Add(lsRep);
                }
            });

            return retReports;
        }

        public static List<LsFunctionReport> AddDeviceToLsFunctionReport(List<LsDevice> okDevices, List<LsDevice> ngDevices)
        {
            List<LsFunctionReport> lsReports = new List<LsFunctionReport>();

            // Ok devices come first in the result, each marked Supported and with an empty status.
            okDevices.ForEach(x => lsReports.Add(new LsFunctionReport()
            {
                DeviceId = x.DeviceId,
                ModelName = x.ModelName,
                Serial = x.Serial,
                Ip = x.IpAddress,
                LsSupport = LsSupport.Supported
            }));

            ngDevices.ForEach(x =>
            {
                LsFunctionReport lfr = new LsFunctionReport
                {
                    DeviceId = x.DeviceId,
                    ModelName = x.ModelName,
                    Serial = x.Serial,
                    Ip = x.IpAddress
                };

                // A NotSupported result only sets LsSupport and leaves the status empty; any other
                // failure leaves LsSupport unset and stores the converted result code instead.
                if (x.UmbrellaResult == ResultCallbackResult.NotSupported)
                {
                    lfr.LsSupport = LsSupport.NotSupported;
                }
                else
                {
                    lfr.Status = ConvertCallbackResultToLsFunctionReportConst(x.UmbrellaResult);
                }

                lsReports.Add(lfr);
            });

            return lsReports;
        }

        /// <summary>
        /// Each reply device is matched to a local device by TempId and then to a report by
        /// DeviceId, taking the first match each time; unmatched reply devices are skipped, and a
        /// null reply list returns the reports unchanged.
        /// </summary>
        public static List<LsFunctionReport> UpdateFunctionReport(List<ResponseDevice> responseDevices, List<LsDevice> lsDevices, List<LsFunctionReport> lsReports, int serverControllerStatus)
        {
            responseDevices?.ForEach(x =>
            {
                LsDevice targetLsDev = lsDevices.FirstOrDefault(y => y.TempId == x.TempId);

                if (targetLsDev != null)
                {
                    LsFunctionReport lsReport = lsReports.FirstOrDefault(y => y.DeviceId == targetLsDev.DeviceId);
                    lsReport?.FunctionReports.AddRange(x.FunctionReport);

                    // A nonzero server status turns every "CanBeActivated" entry of the report
                    // into "LicenseError", including entries appended by earlier calls.
                    if (serverControllerStatus != 0 && lsReport != null)
                    {
                        lsReport.FunctionReports.Where(y => y.ActivateStatus == "CanBeActivated").ToList().ForEach(y =>
                        {
                            y.ActivateStatus = "LicenseError";
                        });
                    }
                }
            });

            return lsReports;
        }

        /// <summary>
        /// Only "CanBeActivated" entries change: they become "Complete" when the matching device's
        /// result is Success, its converted result code otherwise, and "OtherError" when no device
        /// has the report's DeviceId; other statuses are kept.
        /// </summary>
        public static List<LsFunctionReport> UpdateFunctionReportStatus(List<LsFunctionReport> lsReports, List<LsDevice> lsDevices)
        {
            lsReports.ForEach(lsRep =>
            {
                LsDevice targetLsDev = lsDevices.FirstOrDefault(dev => dev.DeviceId == lsRep.DeviceId);
                lsRep.FunctionReports.ForEach(funcRep =>
                {
                    if (funcRep.ActivateStatus == "CanBeActivated")
                    {
                        funcRep.ActivateStatus = targetLsDev?.UmbrellaResult == ResultCallbackResult.Success
                        ? "Complete"
                        : targetLsDev != null ? ConvertCallbackResultToLsFunctionReportConst(targetLsDev.UmbrellaResult) : "OtherError";
                    }
                });
            });

            return lsReports;
        }

        /// <summary>
        /// Sets the report's own Status only for reports with no function entries and a device with
        /// the same DeviceId; other reports are left as they are.
        /// </summary>
        public static List<LsFunctionReport> UpdateFunctionReportStatusIfNoReport(List<LsFunctionReport> lsReports, List<LsDevice> lsDevices)
        {
            lsReports.ForEach(lsRep =>
            {
                if (!lsRep.FunctionReports.Any())
                {
                    LsDevice targetLsDev = lsDevices.FirstOrDefault(lsDev => lsDev.DeviceId == lsRep.DeviceId);

                    if (targetLsDev != null)
                    {
                        lsRep.Status = ConvertCallbackResultToLsFunctionReportConst(targetLsDev.UmbrellaResult);
                    }
                }
            });

            return lsReports;
        }

        /// <summary>UpdateFunctionReportStatus with each device's last callback result.</summary>
        public static List<LsFunctionReport> UpdateFunctionReportStatus(List<LsFunctionReport> lsReports, List<Result.UmbrellaCallbackResult> results)
        {
            return UpdateFunctionReportStatus(lsReports, ToLsDevices(results));
        }

        /// <summary>UpdateFunctionReportStatusIfNoReport with each device's last callback result.</summary>
        public static List<LsFunctionReport> UpdateFunctionReportStatusIfNoReport(List<LsFunctionReport> lsReports, List<Result.UmbrellaCallbackResult> results)
        {
            return UpdateFunctionReportStatusIfNoReport(lsReports, ToLsDevices(results));
        }

        /// <summary>
        /// Skips null results and groups the rest by MachineId in list order, keeping the last
        /// result per machine; e.g. results DeviceIsBusy then Success for one machine give one
        /// LsDevice with Success. Only DeviceId and UmbrellaResult are set.
        /// </summary>
        private static List<LsDevice> ToLsDevices(List<Result.UmbrellaCallbackResult> results)
        {
            return results.Where(r => r != null).GroupBy(r => r.MachineId)
                .Select(g => new LsDevice { DeviceId = g.Key, UmbrellaResult = g.Last().Result }).ToList();
        }

        /// <summary>
        /// Produces the codes that ConvertLsFunctionReportConstToLsFunctionCsvReportConst
        /// understands. Success, NotSupported and any other unlisted result become "OtherError",
        /// and two results are renamed: ServerConnectionError to "ServerCommunicationError" and
        /// LsUnauthorizedAccessError to "UnauthorizedAccessError".
        /// </summary>
        public static string ConvertCallbackResultToLsFunctionReportConst(ResultCallbackResult callbackResult)
        {
            switch (callbackResult)
            {
                case ResultCallbackResult.DefaultSerialNumberError:
                    return "DefaultSerialNumberError";
                case ResultCallbackResult.LsUnauthorizedAccessError:
                    return "UnauthorizedAccessError";
                case ResultCallbackResult.LsSessionTimeout:
                    return "LsSessionTimeout";
                case ResultCallbackResult.LsLicenseError:
                    return "LicenseError";
                case ResultCallbackResult.LsAlreadyActivated:
                    return "AlreadyActivated";
                case ResultCallbackResult.PasswordIncorrect:
                    return "PasswordIncorrect";
                case ResultCallbackResult.DeviceIsBusy:
                    return "DeviceIsBusy";
                case ResultCallbackResult.AdminAccountLocked:
                    return "AdminAccountLocked";
                case ResultCallbackResult.FileNotFound:
                    return "FileNotFound";
                case ResultCallbackResult.PermissionError:
                    return "PermissionError";
                case ResultCallbackResult.ServerConnectionError:
                    return "ServerCommunicationError";
                case ResultCallbackResult.ConnectionError:
                    return "ConnectionError";
                case ResultCallbackResult.SerialNumberMismatch:
                    return "SerialNumberMismatch";
                default:
                    return "OtherError";
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; an empty code stays empty, while null,
        /// "CanBeActivated" or any unlisted code gives "Other error".
        /// </summary>
        public static string ConvertLsFunctionReportConstToLsFunctionCsvReportConst(string status)
        {
            switch (status)
            {
                case "NotSupported":
                    return "Solution not supported";
                case "AlreadyActivated":
                    return "Already activated";
                case "Complete":
                    return "Complete";
                case "UnauthorizedAccessError":
                    return "Unauthorized access error";
                case "":
                    return string.Empty;
                case "LicenseError":
                    return "License error";
                case "PasswordIncorrect":
                    return "Password incorrect";
                case "DefaultSerialNumberError":
                    return "Default serial number error";
                case "DeviceIsBusy":
                    return "Device is busy";
                case "AdminAccountLocked":
                    return "Admin account locked";
                case "FileNotFound":
                    return "File not found";
                case "PermissionError":
                    return "Permission error";
                case "ServerCommunicationError":
                    return "Server communication error";
                case "ConnectionError":
                    return "Connection error";
                case "SerialNumberMismatch":
                    return "Serial number mismatch";
                default:
                    return "Other error";
            }
        }

        /// <summary>
        /// Values other than Supported and NotSupported give an empty string.
        /// </summary>
        public static string GetLsSupportString(LsSupport lsSupport)
        {
            switch (lsSupport)
            {
                case LsSupport.Supported:
                    return "Supported";
                case LsSupport.NotSupported:
                    return "Not supported";
                default:
                    return string.Empty;
            }
        }
    }
}
