/*
 * Lists registration errors from 0 to 8. The second set of names are aliases with the same
 * numbers, so either name parses to the same value, and converting such a value to text may return
 * either name.
 */
namespace Umbrella.Common.Data.Device
{
    public enum ZenleVikRegistrationError
    {
        NoError = 0,

        Internal = 1,

        TimeoutUserCode = 2,

        TimeoutConnection = 3,

        Service = 4,

        DateTime = 5,

        Dns = 6,

        Proxy = 7,

        Client = 8,

        // The names 007's MupResultObject reads, in the same order.
        InternalError = Internal,
        NoUserCodeEntered = TimeoutUserCode,
        RegistrationTimedOut = TimeoutConnection,
        ServiceTemporarilyUnavailable = Service,
        ClockNotInSync = DateTime,
        ResolveNameFailed = Dns,
        ConnectionToServerFailed = Proxy,
        RegistrationFailed = Client,
    }
}
