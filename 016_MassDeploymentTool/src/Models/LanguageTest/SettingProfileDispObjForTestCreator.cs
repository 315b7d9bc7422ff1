/*
 * Generates setting-profile display objects filled with synthetic printer data for exercising the
 * UI. CreateObjects first makes one special object per case: one left as built, one per ResultType
 * with that result set on every given mode, one with a foreign model name, and one with no
 * profile. It then adds 100 plain objects. Each object draws the next number from a static
 * counter, and that seed derives its serial, names, MAC and IP text, so objects stay distinct even
 * across calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MassDeploymentTool.ViewModels;
using Umbrella.Common.Data.Device;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models.LanguageTest
{
    internal class SettingProfileDispObjForTestCreator
    {
        /// <summary>
        /// Shared by all calls and never reset, so a second CreateObjects call continues numbering
        /// where the first stopped.
        /// </summary>
        private static int SeedNum = 0;

        public static IEnumerable<SettingProfileDispObj> CreateObjects(IEnumerable<IMode> modeList)
        {
            // Candidate order is no-op, each ResultType in enum order, unsupported, then
            // not-found; with 4 ResultType values the first call yields 7 objects with seeds 0 to
            // 6.
            var resultCandidates = Enum.GetValues(typeof(ResultType)).OfType<ResultType>()
                .Select(r => new Action<SettingProfileDispObj>(obj => RenewResultType(obj, modeList, r)))
                .Prepend(new Action<SettingProfileDispObj>(_ => { }))
                .Append(new Action<SettingProfileDispObj>(obj => RenewNotificationToUnSupported(obj)))
                .Append(new Action<SettingProfileDispObj>(obj => RenewNotificationToNotFound(obj)))
                .ToList()
                .Select(c => CreateObject(GetSeed(), c))
                .ToList();
            // Plain objects with no customisation take the seeds that follow the candidates.
            var resultRemains = Enumerable.Range(0, 100).Select(_ => CreateObject(GetSeed(), null)).ToList();
            return resultCandidates.Concat(resultRemains).ToList();
        }

        private static int GetSeed()
        {
            return SeedNum++;
        }

        /// <summary>
        /// A null action returns the base object untouched.
        /// </summary>
        public static SettingProfileDispObj CreateObject(int seed, Action<SettingProfileDispObj> customDispAction)
        {
            var result = CreateBaseObject(seed);
            customDispAction?.Invoke(result);
            return result;
        }

        /// <summary>
        /// Clears the whole profile, so later code reading Profile.Device sees null;
        /// ModeSendFilesForTest skips such entries.
        /// </summary>
        private static void RenewNotificationToNotFound(SettingProfileDispObj dispObj)
        {
            dispObj.SettingProfile.Profile = null;
        }

        /// <summary>
        /// Only the device model name changes; DeviceInformation keeps its Northwind model name.
        /// </summary>
        private static void RenewNotificationToUnSupported(SettingProfileDispObj dispObj)
        {
            dispObj.SettingProfile.Profile.Device.ModelName = "Other companies' model";
        }

        /// <summary>
        /// A null mode list leaves the object unchanged; otherwise every mode receives the same
        /// result.
        /// </summary>
        private static void RenewResultType(SettingProfileDispObj dispObj, IEnumerable<IMode> modeList, ResultType resultType)
        {
            if (modeList != null)
                modeList.ToList().ForEach(m => dispObj.SetResultByMode(m, resultType));
        }

        private static SettingProfileDispObj CreateBaseObject(int seed)
        {
            // For seed 7, Serial and MacAddress are "7" and ModelName is "Northwind NX-0007
            // Printer"; D4 pads but does not truncate, so seed 12345 gives "NX-12345".
            var device = new DeviceData
            {
                Serial = seed.ToString(CultureInfo.InvariantCulture),
                ModelName = "Northwind NX-" + string.Format(CultureInfo.InvariantCulture, "{0:D4}", seed) + " Printer",
                MacAddress = seed.ToString(CultureInfo.InvariantCulture),
                DeviceMaker = DeviceMaker.Brother,
                ModelType = ModelType.Printer,
                CustomUiSupport = true,
                CryptPjlSupport = true,
                LightSolutionSupport = true
            };
            var profile = new DeviceSettingProfile(device, null, null);
            var settingProfile = new SettingProfile()
            {
                Profile = profile,
                DeviceInformation = CreateDeviceProfile(seed),
            };
            return new SettingProfileDispObj(settingProfile);
        }

        /// <summary>
        /// SerialNumber is zero-padded to eight digits, for example seed 7 gives "00000007", while
        /// ModelName matches the device's.
        /// </summary>
        private static DeviceProfile CreateDeviceProfile(int seed)
        {
            return new DeviceProfile()
            {
                ModelName = "Northwind NX-" + string.Format(CultureInfo.InvariantCulture, "{0:D4}", seed) + " Printer",
                Manufacturer = "Northwind",
                ModelType = ModelType.Printer,
                SerialNumber = string.Format(CultureInfo.InvariantCulture, "{0:D8}", seed),
                Interface = CreateDeviceInterface(seed),
                JsonSchemaVersion = 1
            };
        }

        private static DeviceInterface CreateDeviceInterface(int seed)
        {
            return new DeviceInterface
            {
                Connection = DeviceInterface.ConnectionType.NativeStateMonitor,
                CommunicationPort = SettingCommunicationPort.Https,
                PhoenixAvailable = true,
                IPAddress = new System.Net.IPAddress(seed).ToString(),
                NodeName = "Node_" + new System.Net.IPAddress(seed).ToString(),
                MACAddress = new System.Net.IPAddress(seed).ToString(),
                ProductID = 0,
                VendorID = 0,
                DataControlSupport = true
            };
        }
    }
}
