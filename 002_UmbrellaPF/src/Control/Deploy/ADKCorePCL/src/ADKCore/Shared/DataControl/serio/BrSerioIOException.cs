namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio {

    using System;

    /**
 * A subclass of @see BrHttpIOException. A general class of exceptions produced by failed or interrupted I/O operations over SERIO port.
 */
    public class BrSerioIOException : BrHttpIOException
    {

        /**
         * Error codes for the error message returned from the target MFP.
         */
        public enum ErrorType
        {
            /**
             * Bad Request
             */
            BadRequest,

            /**
             * Unauthorized
             */
            Unauthorized,

            /**
             * Forbidden
             */
            Forbidden,

            /**
             * Internal Server Error
             */
            InternalServerError,

            /**
             * Service Unavailable
             */
            ServiceUnavailable,

            /**
             * Other
             */
            Other
        }

        /// <summary>
        /// Status code reported by the target device; getErrorType maps it to an ErrorType.
        /// </summary>
        private readonly int _errorCode;

        /// <summary>
        /// Leaves the code at 0, which getErrorType reports as Other.
        /// </summary>
        public BrSerioIOException()
        {
        }

        public int getErrorCode()
        {
            return _errorCode;
        }

        /// <summary>
        /// Only 400, 401, 403 and 500 get their own type. Any other code maps to Other.
        /// </summary>
        public ErrorType getErrorType()
        {
            switch (getErrorCode())
            {
                case 400:
                    return ErrorType.BadRequest;
                case 401:
                    return ErrorType.Unauthorized;
                case 403:
                    return ErrorType.Forbidden;
                case 500:
                    return ErrorType.InternalServerError;
                default:
                    return ErrorType.Other;
            }
        }

        public BrSerioIOException(string message, Exception cause, int errorCode) : base(message, cause)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Without a status code, the exception carries BrSerioControlUtility.INVALID.
        /// </summary>
        public BrSerioIOException(string message, Exception cause) : this(message, cause, BrSerioControlUtility.INVALID)
        {
        }

        public BrSerioIOException(string message) : this(message, null, BrSerioControlUtility.INVALID)
        {
        }
    }
}
