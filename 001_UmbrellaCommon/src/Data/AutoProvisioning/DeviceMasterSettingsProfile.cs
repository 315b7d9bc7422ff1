using System.ComponentModel.DataAnnotations.Schema;
using Umbrella.Common.Data.Db;

namespace Umbrella.Common.Data.AutoProvisioning
{
    /// <summary>
    /// A device master settings profile: the settings file applied to the devices assigned to it.
    /// Kept in the DeviceMasterSettingsProfile table.
    /// </summary>
    [Table("DeviceMasterSettingsProfile")]
    public class DeviceMasterSettingsProfile
    {
        [Db(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string ProfileId { get; set; } = System.Guid.NewGuid().ToString().Replace("-", string.Empty);
    }
}
