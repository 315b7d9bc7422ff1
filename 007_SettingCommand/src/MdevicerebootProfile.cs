using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand
{
    /// <summary>
    /// Profile row of the devicereboot command: the device and the password to reboot it with.
    /// </summary>
    public class MdevicerebootProfile : McommonProfile
    {
        public string Password { get; set; } = "";

        public MdevicerebootProfile(string[] values = null) : base(values)
        {
        }
    }

    /// <summary>
    /// Adds no fields to the common result.
    /// </summary>
    public class MdevicerebootResultObject : McommonResultObject
    {
    }
}
