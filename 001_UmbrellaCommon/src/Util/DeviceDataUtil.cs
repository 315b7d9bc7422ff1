/*
 * Converts raw device data into display values: formatted dates, a status colour and a GUID-shaped
 * machine ID. GetDeviceStatusColor routes by maker either to a mapping that uses only the device
 * status or to one that also weighs printer status and the detected error state.
 * GetDeviceStatusColorByStatusCode first folds some codes onto others through
 * ConvertUStatusWithColor, then checks explicit code lists before numeric ranges.
 * DateTimeFormatStringOs is shared static state read by ConvertDateFormat.
 */
using System;
using System.Globalization;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util.Security;

namespace Umbrella.Common.Util
{
    public class DeviceDataUtil
    {
        /// <summary>
        /// Printer status values checked against the parsed hrPrinterStatus. 4 turns a warning
        /// device state into ready, and 5 turns a down state into ready.
        /// </summary>
        private const int PrinterStatusPrinting = 4;
        private const int PrinterStatusWarmup = 5;

        /// <summary>
        /// Public mutable format used by ConvertDateFormat when no format is passed. If it is still
        /// null there, DateTimeOffset.ToString uses its default general format.
        /// </summary>
        public static string DateTimeFormatStringOs;

        /// <summary>
        /// Returns an empty string for the default DateTimeOffset value. Otherwise it formats with
        /// en-US names and separators whatever the current culture is.
        /// </summary>
        public string ChangeDateFormat(DateTimeOffset dateTime, string formatString)
        {
            DateTimeFormatInfo dateTimeFormatInfo = CultureInfo.GetCultureInfo("en-US").DateTimeFormat;
            return dateTime.CompareTo(default(DateTimeOffset)) == 0 ? string.Empty : dateTime.ToString(formatString, dateTimeFormatInfo);
        }

        /// <summary>
        /// Uses the supplied format, else DateTimeFormatStringOs, with invariant culture. An
        /// invalid format throws FormatException, which is logged to the Gui category; the
        /// invariant default format is then used instead.
        /// </summary>
        public static string ConvertDateFormat(DateTimeOffset dateTime, string formatString = null)
        {
            try
            {
                return dateTime.ToString(string.IsNullOrEmpty(formatString) ? DateTimeFormatStringOs : formatString,
                    CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Gui, ex.Message);
                return dateTime.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static DeviceStatusColor GetDeviceStatusColor(DeviceMaker maker, string hrDeviceStatus,
            string hrPrinterStatus, string hrPrinterDetectedErrorState)
        {
            // Makers with a dedicated case use only hrDeviceStatus; every other maker also
            // considers printer status and the detected error state.
            switch (maker)
            {
                case DeviceMaker.Brother:
                    return GetErrorStatusBro(hrDeviceStatus);
                default:
                    return GetErrorStatusOther(hrDeviceStatus, hrPrinterStatus, hrPrinterDetectedErrorState);
            }
        }

        /// <summary>
        /// Empty or non-integer input gives NoColor. NoSuch and Running map to ready and Warning to
        /// warning. Every other value, including numbers outside the enum, maps to error.
        /// </summary>
        public static DeviceStatusColor GetErrorStatusBro(string hrDeviceStatus)
        {
            DeviceStatusColor deviceStatusColor = DeviceStatusColor.NoColor;
            int deviceStatusValue;

            if (string.IsNullOrEmpty(hrDeviceStatus) ||
                !int.TryParse(hrDeviceStatus, out deviceStatusValue))
            {
                return deviceStatusColor;
            }
            switch ((HrDeviceStatus)deviceStatusValue)
            {
                case HrDeviceStatus.NoSuch:
                case HrDeviceStatus.Running:
                    deviceStatusColor = DeviceStatusColor.ReadyColor;
                    break;
                case HrDeviceStatus.Warning:
                    deviceStatusColor = DeviceStatusColor.WarningColor;
                    break;
                case HrDeviceStatus.Down:
                case HrDeviceStatus.Unknown:
                case HrDeviceStatus.Testing:
                default:
                    deviceStatusColor = DeviceStatusColor.ErrorColor;
                    break;
            }
            return deviceStatusColor;
        }

        private static DeviceStatusColor GetErrorStatusOther(string hrDeviceStatus, string hrPrinterStatus,
            string hrPrinterDetectedErrorState)
        {
            // Refines a fallback colour using the error-state string, parsed as hexadecimal. A
            // failed parse leaves 0, which is then matched like any other value. The listed fault
            // states force error, TonerLow forces warning, and anything else keeps devColor.
            DeviceStatusColor OtherDeviceColor(DeviceStatusColor devColor)
            {
                int printerDetectedErrorStateValue;
                int.TryParse(hrPrinterDetectedErrorState, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out printerDetectedErrorStateValue);
                switch ((HrPrinterDetectedErrorStateValue)printerDetectedErrorStateValue)
                {
                    case HrPrinterDetectedErrorStateValue.ServiceCall:
                    case HrPrinterDetectedErrorStateValue.Jam:
                    case HrPrinterDetectedErrorStateValue.CoverOpen:
                    case HrPrinterDetectedErrorStateValue.NoToner:
                    case HrPrinterDetectedErrorStateValue.NoPaper:
                        return DeviceStatusColor.ErrorColor;
                    case HrPrinterDetectedErrorStateValue.TonerLow:
                        return DeviceStatusColor.WarningColor;
                    default:
                        return devColor;
                }
            }

            int deviceStatusValue;
            // Unlike GetErrorStatusBro, all three strings must be non-empty, though only
            // hrDeviceStatus has to parse; otherwise the result is NoColor.
            if (string.IsNullOrEmpty(hrDeviceStatus) ||
                string.IsNullOrEmpty(hrPrinterStatus) ||
                string.IsNullOrEmpty(hrPrinterDetectedErrorState) ||
                !int.TryParse(hrDeviceStatus, out deviceStatusValue))
            {
                return DeviceStatusColor.NoColor;
            }

            int printerStatusValue;
            // A non-numeric printer status becomes 0. That equals neither printer constant, so it
            // never turns a warning or down state into ready.
            _ = int.TryParse(hrPrinterStatus, out printerStatusValue);
            switch ((HrDeviceStatus)deviceStatusValue)
            {
                case HrDeviceStatus.NoSuch:
                case HrDeviceStatus.Running:
                    return DeviceStatusColor.ReadyColor;
                case HrDeviceStatus.Warning:
                    // Example: a Warning device with printer status 4 shows ready. With any other
                    // printer status, the error state decides, and the colour stays warning if no
                    // listed state is found.
                    return printerStatusValue == PrinterStatusPrinting
                        ? DeviceStatusColor.ReadyColor
                        : OtherDeviceColor(DeviceStatusColor.WarningColor);
                case HrDeviceStatus.Down:
                    return printerStatusValue == PrinterStatusWarmup
                        ? DeviceStatusColor.ReadyColor
                        : OtherDeviceColor(DeviceStatusColor.ErrorColor);
                // Testing, Unknown and out-of-range device statuses are errors without looking at
                // the error state.
                default:
                    return DeviceStatusColor.ErrorColor;
            }
        }
        /// <summary>
        /// Null, empty or non-integer codes show as ready.
        /// </summary>
        public static DeviceStatusColor GetDeviceStatusColorByStatusCode(string uStatus)
        {
            if (string.IsNullOrEmpty(uStatus))
            {
                return DeviceStatusColor.ReadyColor;
            }

            int dwStsCode;
            if (!int.TryParse(uStatus, out dwStsCode))
            {
                return DeviceStatusColor.ReadyColor;
            }
            // Some codes are remapped before classification. For example, 10209 becomes 10006,
            // which then lands in the explicit warning list.
            dwStsCode = ConvertUStatusWithColor(dwStsCode);
            DeviceStatusColor deviceColor;
            // Order matters because the explicit lists override the ranges below. So 64002 is
            // error although 64000 and up is otherwise ready, and 40000 is ready although 40000
            // and up is otherwise error.
            if (dwStsCode == 0 || dwStsCode == 1001)
            {
                deviceColor = DeviceStatusColor.ErrorColor;
            }
            else if (dwStsCode == 40000 || dwStsCode == 10003 || dwStsCode == 60003 ||
                     dwStsCode >= 35042 && dwStsCode <= 35045 ||
                     dwStsCode >= 60164 && dwStsCode <= 60167)
            {
                deviceColor = DeviceStatusColor.ReadyColor;
            }
            else if (dwStsCode == 1 || dwStsCode == 64002 || dwStsCode == 64004 || dwStsCode == 64008 ||
                     dwStsCode == 64256 || dwStsCode == 15000 || dwStsCode == 15010 || dwStsCode == 15020 ||
                     dwStsCode == 15021)
            {
                deviceColor = DeviceStatusColor.ErrorColor;
            }
            else if (dwStsCode == 2 || dwStsCode == 10006 || dwStsCode == 10010 || dwStsCode == 70001 ||
                     dwStsCode == 70007 || dwStsCode == 70050 || dwStsCode == 70054 || dwStsCode == 70060 ||
                     dwStsCode == 70900)
            {
                deviceColor = DeviceStatusColor.WarningColor;
            }
            else if (dwStsCode >= 65000)
            {
                deviceColor = DeviceStatusColor.ErrorColor;
            }
            else if (dwStsCode >= 64000)
            {
                deviceColor = DeviceStatusColor.ReadyColor;
            }
            else if (dwStsCode >= 62000)
            {
                deviceColor = DeviceStatusColor.WarningColor;
            }
            else if (dwStsCode >= 40000)
            {
                deviceColor = DeviceStatusColor.ErrorColor;
            }
            else if (dwStsCode >= 35000)
            {
                deviceColor = DeviceStatusColor.WarningColor;
            }
            else if (dwStsCode >= 30000)
            {
                deviceColor = DeviceStatusColor.ErrorColor;
            }
            else if (dwStsCode >= 20000)
            {
                deviceColor = DeviceStatusColor.WarningColor;
            }
            else
            {
                deviceColor = DeviceStatusColor.ReadyColor;
            }

            return deviceColor;
        }

        /// <summary>
        /// Folds groups of four consecutive codes onto one code; all other codes pass through
        /// unchanged. For example, 40305 becomes 60156, which no explicit list contains, so the
        /// range checks make it an error.
        /// </summary>
        private static int ConvertUStatusWithColor(int dwStsCode)
        {
            switch (dwStsCode)
            {
                case 40309:
                case 40310:
                case 40311:
                case 40312:
                    dwStsCode = 40038;
                    break;
                case 10209:
                case 10210:
                case 10211:
                case 10212:
                    dwStsCode = 10006;
                    break;
                case 10205:
                case 10206:
                case 10207:
                case 10208:
                    dwStsCode = 62003;
                    break;
                case 10305:
                case 10306:
                case 10307:
                case 10308:
                    dwStsCode = 62119;
                    break;
                case 40305:
                case 40306:
                case 40307:
                case 40308:
                    dwStsCode = 60156;
                    break;
            }

            return dwStsCode;
        }

        /// <summary>
        /// Lowercases serial and model and joins them with no separator before hashing, so inputs
        /// that differ only in case give the same ID. The hex text is split into 8-4-4-4-rest
        /// groups, a GUID-like layout. A null argument throws, and a hash shorter than 20
        /// characters makes Substring throw.
        /// </summary>
        public static string MakeMachineId(string serial, string model)
        {
            var id = SecurityUtils.GetMd5Hexa(serial.ToLowerInvariant() + model.ToLowerInvariant());
            return string.Concat(id.Substring(0, 8), "-", id.Substring(8, 4), "-", id.Substring(12, 4), "-",
                id.Substring(16, 4), "-", id.Substring(20));
        }
    }
}
