namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// SettingUtils' helpers that take a DeviceProfile (built with it).
    /// </summary>
    public static partial class SettingUtils
    {
        /// <summary>
        /// The device as the logs describe it.
        /// </summary>
        public static string MakeDeviceProfileString(DeviceProfile device)
        {
            if (device == null)
            {
                return string.Empty;
            }
            return $"Model: {device.ModelName}, Serial: {device.SerialNumber}, Address: {device.Interface?.IPAddress}, Node: {device.Interface?.NodeName}, Firmware: {device.FirmwareInformation}";
        }
    }
}
