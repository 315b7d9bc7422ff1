/*
 * Lists registration states with explicit values 0 to 6, which keep their numbers even if the
 * names are reordered.
 */
namespace Umbrella.Common.Data.Device
{
    public enum ZenleVikRegistrationStatus
    {
        Unregistered = 0,

        GettingUserCode = 1,

        WaitingUserCode = 2,

        Registering = 3,

        Registered = 4,

        Error = 5,

        Deleting = 6
    }
}
