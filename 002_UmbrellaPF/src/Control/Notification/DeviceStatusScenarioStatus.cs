namespace Umbrella.PF.Control.Notification
{
    /// <summary>
    /// The status of DeviceStatus interactive scenario result.
    /// </summary>
    public enum DeviceStatusScenarioStatus
    {
        /// <summary>
        /// The Status of the Scenario result is Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// DeviceStatus connection error.
        /// </summary> 
        ConnectionError,

        /// <summary>
        /// The Status of the Scenario result is Timeout
        /// </summary>
        Timeout,

        /// <summary>
        /// Internal error is occured when using mib.
        /// </summary>
        InternalErrorMibStatus,

        /// <summary>
        /// Internal error is occured.
        /// </summary>
        InternalErrorUnknown,
    }
}
