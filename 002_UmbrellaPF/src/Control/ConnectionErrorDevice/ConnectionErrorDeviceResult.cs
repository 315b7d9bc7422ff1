/*
 * Holds the outcome of a connection-error run: Result starts as Success and is overwritten on
 * failure, and SmtpResult maps each recipient address to its send result.
 */
using System.Collections.Generic;
using Umbrella.Common.Data.ConnectionErrorDevice;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Protocol.Smtp;

namespace Umbrella.PF.Control.ConnectionErrorDevice
{
    public class ConnectionErrorDeviceResult
    {
        public CallbackResult Result;
        public Dictionary<string, SmtpWrapperResult> SmtpResult;

        public ConnectionErrorDeviceResult()
        {
            Result = CallbackResult.Success;
            SmtpResult = new Dictionary<string, SmtpWrapperResult>();
        }
    }
}
