using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The device list saved with a password and loaded again, as the main window's profile menu does.</summary>
    public class ProfileExportImportTests
    {
        [Fact]
        public async Task ExportWithPasswordThenImport_GivesTheRowsBack()
        {
            // A GUID-named folder under the temp path keeps parallel or repeated runs from reading
            // each other's files.
            var folder = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var settingFile = Path.Combine(folder, "office.json");
            // The file has to exist on disk because the row holds a FileInfo for it, and the
            // import is checked to give back the same full path.
            File.WriteAllText(settingFile, "{}");
            var path = Path.Combine(folder, "devices.zip");
            var mode = new ConfigurationSectionOperationMode();
            var device = new DeviceData
            {
                ModelName = "Brother MFC-L8900CDW",
                CommunicationType = CommunicationType.Network,
                Ip = "127.0.0.7",
                Serial = "E00000001",
                DevicePassword = "initpass",
            };
            // A row as the main window adds a found device, with a setting file set on it.
            var row = new SettingProfile
            {
                DeviceInformation = device.ToDeviceProfile(),
                Profile = new DeviceSettingProfile(device, null, null),
                SettingFileData = new SettingFileData(new FileInfo(settingFile)),
            };

            // The same mode and password go to export and import; the round trip only shows they
            // agree with each other.
            await Deploy.ExportSettingProfiles(new List<SettingProfile> { row }, path, mode, "secret");
            var loaded = await Deploy.ImportSettingProfiles(path, mode, "secret");

            var profile = Assert.Single(loaded).DeviceInformation;
            // One tuple compare reports all four fields in a single failure message.
            Assert.Equal(("Brother MFC-L8900CDW", "127.0.0.7", "E00000001", "initpass"), (profile.ModelName, profile.Interface.IPAddress, profile.SerialNumber, profile.DevicePassword));
            Assert.Equal(settingFile, loaded[0].SettingFileData.FullName);
            Directory.Delete(folder, true);
        }
    }
}
