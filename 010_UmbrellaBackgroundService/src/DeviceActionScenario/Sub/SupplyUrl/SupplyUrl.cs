/*
 * Refreshes supply URL information for every device stored in the local database. It opens the
 * device and platform data stores on the same database path and picks a region-language pair from
 * the saved platform data or the current system culture. It then passes the device list, that pair
 * and a proxy built from the proxy configuration section to the supply URL service, and writes the
 * list back only when the service reports success.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.PlatformData;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Log;
using Umbrella.Common.SupplyUrlService;
using Umbrella.DataService.DeviceManager;
using Umbrella.DataService.PlatformDataManager;

namespace Umbrella.BackgroundService.DeviceActionScenario.Sub.SupplyUrl
{
    public class SupplyUrl
    {
        public static async Task UpdateSupplyUrlInfo(ConfigurationControl config
            , string dbPath)
        {
            using (DeviceManager deviceManager = new DeviceManager(dbPath))
            {
                List<DeviceData> devList = deviceManager.GetDeviceList();
                using (PlatformDataManager platformDataMng = new PlatformDataManager(dbPath))
                {
                    // Procedure to determine OS Language
                    PlatformData platformData = platformDataMng.GetPlatformData();
                    // A missing platform record is replaced by a new object so the property reads
                    // below do not fail on null.
                    if (platformData == null)
                    {
                        platformData = new PlatformData();
                    }
                    string region = platformData.PcRegion;
                    string language = platformData.PcLanguage;
                    // If either saved value is empty, both are taken from the current system
                    // culture, so the pair never mixes sources; for example region "US" and
                    // language "en" give "US-en".
                    if ((string.IsNullOrEmpty(region) == true)
                        || (string.IsNullOrEmpty(language) == true))
                    {
                        region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                        language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    }

                    // Create proxy
                    IWebProxy proxy = ProxyHelper.CreateWebProxy(config.SectionProxy);

                    var (bCheck, otherInfo) = await SupplyUrlService.UpdateSupplyUrlInfoOnDeviceData(devList, proxy, region + "-" + language).ConfigureAwait(false);
                    // The same list object handed to the service is persisted, and only when it
                    // returns true; otherwise the database is left untouched.
                    if (bCheck == true)
                    {
                        deviceManager.UpdateDevice(devList, new List<string> { "DeviceLogProfilesString", "DeviceLogId", "NotificationProfilesString", "DeviceMasterSettingsProfileId", "ManageCertificateProfileId" }, true);
                    }
                }
            }
        }
    }
}
