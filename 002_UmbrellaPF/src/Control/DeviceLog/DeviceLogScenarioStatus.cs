namespace Umbrella.PF.Control.DeviceLog
{
    /// <summary>
    /// The status of DeviceLog interactive scenario result.
    /// </summary>
    public enum DeviceLogScenarioStatus
    {
        /// <summary>
        /// The Status of the Scenario result is Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// The Status of the Scenario result is Timeout
        /// </summary>
        Timeout,

        /// <summary>
        /// The Status of the Scenario result is Connection Error
        /// </summary>
        ConnectionError,

        /// <summary>
        /// The Status of the Scenario result is Internal Error from MIB
        /// </summary>
        InternalErrorMibStatus,

        /// <summary>
        /// The Status of the Scenario result is Internal Error
        /// </summary>
        InternalErrorUnknown,

        // a device of the table whose log did not come (the service's device log job)
        Err,
    }
}
