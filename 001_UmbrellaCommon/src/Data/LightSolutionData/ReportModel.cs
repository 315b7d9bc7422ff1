/*
 * Two sets of string constants for solution report outcomes: one whose values equal their
 * identifiers, and one with spaced sentence-case wording for CSV cells. The sets are not one for
 * one: only the first has CanBeActivated, and only the second has SolutionNotSupported and
 * Supported.
 */
namespace Umbrella.Common.Data.LightSolutionData
{
    /// <summary>
    /// Specify the possible results in the report csv file after functions such as IFax operation are performed on the printer
    /// </summary>
    public class LsFunctionReportConst
    {
        /// <summary>
        /// Each value in this class is the same text as its identifier.
        /// </summary>
        public const string Complete = "Complete";
        public const string NotSupported = "NotSupported";
        public const string AlreadyActivated = "AlreadyActivated";
        public const string CanBeActivated = "CanBeActivated";

        /// <summary>
        /// The constants from here on name failure kinds, and each has a same-named counterpart in
        /// LsFunctionCsvReportConst.
        /// </summary>
        public const string OtherError = "OtherError";
        public const string LicenseError = "LicenseError";
        public const string LsSessionTimeout = "LsSessionTimeout";
        public const string UnauthorizedAccessError = "UnauthorizedAccessError";
        public const string PasswordIncorrect = "PasswordIncorrect";
        public const string DefaultSerialNumberError = "DefaultSerialNumberError";
        public const string DeviceIsBusy = "DeviceIsBusy";
        public const string AdminAccountLocked = "AdminAccountLocked";
        public const string FileNotFound = "FileNotFound";
        public const string PermissionError = "PermissionError";
        public const string ServerCommunicationError = "ServerCommunicationError";
        public const string ConnectionError = "ConnectionError";
        public const string SerialNumberMismatch = "SerialNumberMismatch";
    }

    public class LsFunctionCsvReportConst
    {
        public const string Complete = "Complete";
        /// <summary>
        /// SolutionNotSupported, Supported and NotSupported are three distinct texts; among them
        /// only NotSupported shares a name with LsFunctionReportConst.
        /// </summary>
        public const string SolutionNotSupported = "Solution not supported";
        public const string Supported = "Supported";
        public const string NotSupported = "Not supported";
        public const string AlreadyActivated = "Already activated";

        public const string LicenseError = "License error";
        /// <summary>
        /// The text drops the Ls prefix and reads "Session timeout".
        /// </summary>
        public const string LsSessionTimeout = "Session timeout";
        public const string DefaultSerialNumberError = "Default serial number error";
        public const string OtherError = "Other error";
        public const string UnauthorizedAccessError = "Unauthorized access error";
        public const string PasswordIncorrect = "Password incorrect";
        public const string DeviceIsBusy = "Device is busy";
        public const string AdminAccountLocked = "Admin account locked";
        public const string FileNotFound = "File not found";
        public const string PermissionError = "Permission error";
        public const string ServerCommunicationError = "Server communication error";
        public const string ConnectionError = "Connection error";
        public const string SerialNumberMismatch = "Serial number mismatch";
    }
}
