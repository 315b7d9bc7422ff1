/*
 * Builds the settings file path by appending user\setting.ini to the process's current working
 * directory.
 */
using System;

namespace Umbrella.DataService.ServiceSetting
{
    public class ServiceSettingManager
    {
        public ServiceSettingManager()
        {

        }

        public string GetSettingDataPath()
        {
            return Environment.CurrentDirectory + @"\user\setting.ini";
        }
    }
}
