/*
 * Holds one discovered device's identity, network details, activation fields and the outcome of an
 * operation on it. UmbrellaResult starts at Start and is read back as display text through
 * GetResultString. UpdateUmbrellaResultIfNeed lowers a Success to LsPartiallyComplete when the
 * device's function reports show unfinished work. LsActivationSupported is worked out from four of
 * the string fields each time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.Result;
using CallbackResult = Umbrella.Common.Data.Result.CallbackResult;

namespace Umbrella.Common.Data.LightSolutionDeviceData
{
    public class LsDevice
    {
        public CommunicationType ConnectIf;
        public ModelType ModelType { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }

        /// <summary>
        /// This is true only when all four strings are non-null and non-empty. Each defaults to
        /// string.Empty, so a new device reports false until all four have been filled in.
        /// </summary>
        public bool LsActivationSupported => !string.IsNullOrEmpty(LsActivationVersion)
                                             && !string.IsNullOrEmpty(DeviceValidationId)
                                             && !string.IsNullOrEmpty(LsActivationModelName)
                                             && !string.IsNullOrEmpty(SolutionSwitchAllStatus);

        /// <summary>
        /// Each listed result maps to fixed display text. Any other value falls through to the
        /// default case and shows its number, so an unlisted value 42 reads "Internal Error (error
        /// code 42)".
        /// </summary>
        private static string GetStatusString(CallbackResult callback)
        {
            switch (callback)
            {
                case CallbackResult.Waiting:
                    return "Waiting";
                case CallbackResult.Success:
                    return "Success";
                case CallbackResult.Start:
                    return "Start";
                case CallbackResult.SerialNumberMismatch:
                    return "Serial Number Mismatch";
                case CallbackResult.DefaultSerialNumberError:
                    return "Default Serial Number Error";
                case CallbackResult.ConnectionError:
                    return "Connection Error";
                case CallbackResult.ServerConnectionError:
                    return "Server Connection Error";
                case CallbackResult.LsSessionTimeout:
                    return "Session Timeout";
                case CallbackResult.LsUnauthorizedAccessError:
                    return "Access Error";
                case CallbackResult.LsLicenseError:
                    return "License Error";
                case CallbackResult.LsAlreadyActivated:
                    return "Machine Already Activated";
                case CallbackResult.DeviceIsBusy:
                    return "Device is busy";
                case CallbackResult.PasswordIncorrect:
                    return "Incorrect Password";
                case CallbackResult.InternalError:
                    return "Internal Error";
                case CallbackResult.NotSupported:
                    return "Not Supported";
                case CallbackResult.LsPartiallyComplete:
                    return "Partially Complete";
                default:
                    return $"Internal Error (error code {(int)callback})";
            }
        }

        /// <summary>
        /// This is computed on every read, so it follows later changes to UmbrellaResult, including
        /// the downgrade made by UpdateUmbrellaResultIfNeed.
        /// </summary>
        public string GetResultString => GetStatusString(UmbrellaResult);

        public static List<LsDevice> UpdateUmbrellaResultIfNeed(List<LsDevice> lsDevices, List<LsFunctionReport> lsReports)
        {
            // Only devices whose result is Success are examined, and all other results are left as
            // they are. ToList materialises the filter so that List.ForEach can run over it. A
            // null lsDevices throws from Where.
            lsDevices.Where(x => x.UmbrellaResult == CallbackResult.Success).ToList().ForEach(lsDev =>
            {
                // The first report whose DeviceId matches is used. A device with no matching
                // report keeps Success.
                var targetRepo = lsReports.FirstOrDefault(rep => rep.DeviceId == lsDev.DeviceId);
                if (targetRepo != null)
                {
                    // A device stays at Success only if every function's ActivateStatus equals
                    // "Complete" exactly, with case counting. For example, statuses "Complete" and
                    // "Error" downgrade it. An empty FunctionReports list has no entry that
                    // differs, so such a device stays at Success.
                    if (targetRepo.FunctionReports.Select(funcRep => funcRep.ActivateStatus).Any(status => status != "Complete"))
                    {
                        lsDev.UmbrellaResult = CallbackResult.LsPartiallyComplete;
                    }
                }
            });
            // The same list object is returned, with its devices changed in place, so callers see
            // the change whether or not they use the return value.
            return lsDevices;
        }
        /// <summary>
        /// Until it is set, GetResultString shows "Start" for this value.
        /// </summary>
        public CallbackResult UmbrellaResult { get; set; } = CallbackResult.Start;  // Umbrella scan result
        public string SendingResultMessage { get; set; } = string.Empty;  // Umbrella sending configuration result
        public string DeviceId { get; set; } = string.Empty;  // IP address or USB ID
        public string ModelName { get; set; } = string.Empty;
        public string NodeName { get; set; } = string.Empty;  // device name that user could see on panel
        public string IpAddress { get; set; } = string.Empty;
        public string MacAddress { get; set; } = string.Empty;
        public string Serial { get; set; } = string.Empty;
        public string Location { get; set; } = string.Empty;
        public string Contact { get; set; } = string.Empty;
        public string PjlChallengeKey { get; set; } = string.Empty;

        // LIGHT SOLUTION
        public string SolutionSwitchAllStatus { get; set; } = string.Empty;
        public string LsActivationVersion { get; set; } = string.Empty; //This machine support light solution
        public string LsActivationEnable { get; set; } = string.Empty;
        public string LsActivationModelName { get; set; } = string.Empty;
        public string DeviceValidationId { get; set; } = string.Empty;
        public string SolutionSwitchAllCapability { get; set; } = string.Empty;

        public string MacAddress2 { get; set; } = string.Empty;


        /// <summary>
        /// Starts as an empty list rather than null, so callers can add ids without a null check.
        /// </summary>
        public List<string> CommandIds { get; set; } = new List<string>();

        public string CommandId { get; set; } = string.Empty;
        public string TempId { get; set; } = string.Empty;

        public string ActiveFunctions { get; set; } = string.Empty;
        
        public string DeviceNetworkPassword { get; set; } = string.Empty;
    }
}
