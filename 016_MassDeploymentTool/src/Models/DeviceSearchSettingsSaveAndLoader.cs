/*
 * Stores DeviceSearchSettings in the DeviceSearchSetting user setting as XML text produced by
 * SerializeHelper, and reads it back. Load falls back to settings built from five null arguments
 * both when nothing is stored and when deserializing the stored text throws.
 */
using UmbrellaUIModules.Models;

namespace MassDeploymentTool.Models
{
    internal class DeviceSearchSettingsSaveAndLoader
    {
        public static DeviceSearchSettings Load()
        {
            var data = Properties.Settings.Default.DeviceSearchSetting;
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return new DeviceSearchSettings(
                        null,
                        null,
                        null,
                        null,
                        null);
                }
                return SerializeHelper.Deserialize<DeviceSearchSettings>(data);
            }
            catch
            {
                return new DeviceSearchSettings(
                        null,
                        null,
                        null,
                        null,
                        null);
            }
        }

        public static void Save(DeviceSearchSettings settings)
        {
            var save = SerializeHelper.Serialize(settings);
            Properties.Settings.Default.DeviceSearchSetting = save;
            // Without this call the new value would stay in memory for this run only; a null
            // settings argument never gets here because Serialize throws first.
            Properties.Settings.Default.Save();
        }
    }
}
