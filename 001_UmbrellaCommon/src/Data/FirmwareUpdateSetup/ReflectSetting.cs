namespace Umbrella.Common.Data.FirmwareUpdateSetup
{
    /// <summary>
    /// Value of the reflect-setting key: On makes the device apply the firmware update keys sent
    /// before it.
    /// </summary>
    public enum ReflectSetting
    {
        Off = 0,
        On = 1
    }
}
