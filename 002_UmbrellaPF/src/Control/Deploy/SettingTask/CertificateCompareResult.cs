/*
 * Holds the outcome of a certificate comparison: the result kind, the error list and the retrieve
 * options that were requested. All three are set once in the constructor.
 */
namespace Umbrella.PF.Control.Deploy.SettingTask
{
    public class CertificateCompareResult
    {
        public CertificateCompareResult(ResultType result, System.Collections.Generic.List<SettingErrorInfo> errors, RetrieveOptions options)
        {
            Result = result;
            Errors = errors;
            RequestedOptions = options;
        }

        public enum ResultType
        {
            /// <summary>
            /// Match is pinned to 0, so a default ResultType reads as Match. The other values
            /// follow as 1, 2 and 3.
            /// </summary>
            Match = 0,
            Unmatch,
            Error,
            Canceled,
        }

        public ResultType Result { get; }
        public System.Collections.Generic.List<SettingErrorInfo> Errors { get; }
        public RetrieveOptions RequestedOptions { get; }
    }
}
