/*
 * Data types for a registration step. The options hold a session id and a package password. A
 * progress report wraps a single state value. The result pairs a callback outcome with an optional
 * error and the options that were requested.
 */
using System;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;

namespace Umbrella.PF.Control.Deploy
{
    public class MupRegisterOptions
    {
        /// <summary>
        /// Each options instance gets a freshly generated GUID string, unless the caller assigns a
        /// different value.
        /// </summary>
        public string PhoenixSessionId { get; set; } = Guid.NewGuid().ToString();
        public string SourcePackagePassword { get; set; }
    }

    public class MupRegisterProgress
    {
        public enum MupRegisterState
        {
            Started,
            Connected,
            GotApprovalToken,
            Requested,
            Polling,
            Registered,
            DeletedJobId,
            DeletedApprovalToken,
            Finished
        }


        public MupRegisterProgress(MupRegisterState state)
        {
            State = state;
        }

        public MupRegisterState State { get; }
    }

    public class MupRegisterResult
    {
        public MupRegisterResult(CallbackResult result, MupRegisterOptions options = null)
        {
            Result = result;
            RequestedOptions = options;
        }

        /// <summary>
        /// This constructor always sets Result to CallbackResult.Error. The other constructor
        /// leaves Error at its default.
        /// </summary>
        public MupRegisterResult(ZenleVikRegistrationError error, MupRegisterOptions options = null)
        {
            Result = CallbackResult.Error;
            Error = error;
            RequestedOptions = options;
        }

        public CallbackResult Result { get; }

        public ZenleVikRegistrationError Error { get; }

        /// <summary>
        /// Unlike Result and Error, this property has a setter, so the options can be attached
        /// after the result is built.
        /// </summary>
        public MupRegisterOptions RequestedOptions { get; set; }
    }
}
