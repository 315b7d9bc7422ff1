/*
 * Holds one profile row: its raw cells, the fields that identify a device, and a result object
 * that derived profiles may replace. Callback results become result text and start or finish
 * times, and the row is laid out as result-file cells. SearchDevice uses the identification
 * options built here, and ResultFileWriter uses the header and data sequences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public class McommonProfile
    {
        /// <summary>
        /// Wraps the row array as given, or an empty one when values is null. Each result row
        /// repeats these cells first, in their original column order.
        /// </summary>
        public Collection<string> RawDatas { get; }
        public string IpAddress { get; set; } = "";
        public string NodeName { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        /// <summary>
        /// Not set by this class. It must be assigned before OnNotify or GetResultFileData runs, as
        /// MapplyProfileManager does.
        /// </summary>
        public virtual McommonResultObject ResultObject { get; set; }

        public override string ToString() => $"{NodeName} [{IpAddress}]";

        public McommonProfile(string[] values = null)
        {
            RawDatas = new Collection<string>(values ?? Array.Empty<string>());
        }

        /// <summary>
        /// Start and Proceeding (the start notices) only stamp the start time and return true; every other result stamps the
        /// finish time and sets Result/Detail. FirmwareIsUpToDate counts as success, and
        /// its detail is "Success" rather than its message text.
        /// </summary>
        public virtual bool OnNotify(CallbackResult result, bool isRecoredTime)
        {
            if (result == CallbackResult.Start || result == CallbackResult.Proceeding)
            {
                if (isRecoredTime) { ResultObject.StartDateTime = DateTime.Now; }
                return true;
            }
            if (isRecoredTime) { ResultObject.FinishDateTime = DateTime.Now; }
            var isSuccess = result == CallbackResult.Success || result == CallbackResult.FirmwareIsUpToDate;
            ResultObject.Result = isSuccess ? "Success" : "Error";
            ResultObject.ResultDetail = isSuccess ? "Success" : ConvertResultToMessage(result);
            return false;
        }
        /// <summary>
        /// Result codes without a listed text fall back to the name the value was first declared under.
        /// </summary>
        public static string ConvertResultToMessage(CallbackResult result)
        {
            switch (result)
            {
                case CallbackResult.LOG_NOT_SET: return "No filter applied.";
                case CallbackResult.LOG_DETECTION_DATA_NOT_FOUND: return "Failed to detect data.";
                case CallbackResult.LOG_HEADER_DATA_READ_ERROR: return "Failed to read the print data header information.";
                case CallbackResult.LOG_BODY_DATA_READ_ERROR: return "Failed to read the print data body information.";
                case CallbackResult.LOG_ITEM_COUNT_ERROR: return "The number of header rules does not match the number of body rules.";
                case CallbackResult.LOG_DEVICE_MEMORY_FULL_ERROR: return "Device memory full.";
                case CallbackResult.LOG_FILE_ACCESS_ERROR: return "File access error.";
                case CallbackResult.LOG_INVALID_DATA_RECEIVED: return "Invalid data received. ";
                case CallbackResult.DEVICE_NOT_FOUND: return "Target device not found";
                case CallbackResult.Fail_PasswordInconsistency: return "Password incorrect";
                case CallbackResult.Deploy_ResultMismatch: return "Deploy results mismatch";
                case CallbackResult.Fail_Busy: return "Device is busy";
                case CallbackResult.NoSupport_OperationNotPermitted: return "Not supported";
                case CallbackResult.Fail_NotAdminMode: return "Not Admin Mode";
                case CallbackResult.Fail_CertificateNotFound: return "Specified certificate not found";
                case CallbackResult.FirmwareIsUpToDate: return "Already registered";
                default: return result.GetDeclaredName();
            }
        }

        /// <summary>
        /// Gives the node-name option before the IP option, each only when set. SearchDevice tries
        /// them in this order, and an empty array means there is nothing to search by.
        /// </summary>
        public DeviceIdentificationOption[] CreateDeviceIdentificationOption()
        {
            var profileIndexes = new List<DeviceIdentificationOption>();
            if (!string.IsNullOrEmpty(NodeName))
            {
                profileIndexes.Add(new DeviceIdentificationOption { NodeName = NodeName, IpAddress = "" });
            }
            if (!string.IsNullOrEmpty(IpAddress))
            {
                profileIndexes.Add(new DeviceIdentificationOption { NodeName = "", IpAddress = IpAddress });
            }
            return profileIndexes.ToArray();
        }

        /// <summary>
        /// The base version ignores withOutput. These four names follow the profile's own columns
        /// in the result file header.
        /// </summary>
        public virtual IEnumerable<string> GetResultFileHeader(bool withOutput)
        {
            foreach (var v in new string[] { "Result", "Detail", "Start time", "Finish time", })
            {
                yield return v;
            }
        }

        /// <summary>
        /// Yields the raw cells followed by four result cells, matching the order of
        /// GetResultFileHeader. A time never recorded still equals default(DateTime) and is written
        /// as an empty cell.
        /// </summary>
        public virtual IEnumerable<string> GetResultFileData(bool withOutput)
        {
            foreach (var v in RawDatas)
            {
                yield return v;
            }
            // default(DateTime) acts as the "not recorded" marker for both times.
            var t = default(DateTime);
            foreach (var v in new string[]
            {
                ResultObject.Result,
                ResultObject.ResultDetail,
                (ResultObject.StartDateTime.CompareTo(t) != 0 ? ResultObject.StartDateTime.ToString(CultureInfo.CurrentCulture) : string.Empty),
                (ResultObject.FinishDateTime.CompareTo(t) != 0 ? ResultObject.FinishDateTime.ToString(CultureInfo.CurrentCulture) : string.Empty),
            })
            { yield return v; }
        }
    }
}
