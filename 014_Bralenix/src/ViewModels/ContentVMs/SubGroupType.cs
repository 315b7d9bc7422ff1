/*
 * Sub group kinds, numbered from Client at zero to None at five.
 */
namespace Bralenix.ViewModels.ContentVMs
{
    public enum SubGroupType
    {
        Client = 0,

        Device = 1,

        Deleted = 2,

        MasterDeleted = 3,

        ClientCloudDeleted = 4,

        None = 5,
    }
}
