using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Util;
using Xunit;
using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;

namespace BackgroundService.Tests
{
    /// <summary>What the service finds in its database when it starts again.</summary>
    public partial class ServiceTests
    {
        private void Restart()
        {
            _service.Stop();
            _service.Start();
            Assert.True(Connect());
        }

        [Fact]
        public async Task ServiceStartsAgainAfterAFailedAutoConfiguration()
        {
            // A custom UI step without its settings: the printer's run ends in an error.
            await PrinterIdAsync();
            await RunAutoConfigurationAsync("broken", new DeviceActionScenarioData { ActionTypeMainId = ActionType.DeployCustomUi, Active = true, ActionParameter = JsonUtil.Serialize(new ActionParameter()) });
            Assert.True(await Until(() => LoggedAsync(ActionType.AutoConfiguration, Umbrella.Common.Data.TaskLog.TaskStatus.Failed)));

            Restart();

            // The started service runs the next task to its end.
            var next = await RunAutoConfigurationAsync("after failure");
            Assert.True(await Until(async () => await FinishedAsync(next) != null));
        }

        [Fact]
        public async Task ACyclicLogScheduleFoundAtTheStartGetsItsBaseTime()
        {
            // Written while the service is stopped, as an import or the installer leaves it.
            _service.Stop();
            var path = System.IO.Path.Combine(_service.DataFolder, "user", "setting.ini");
            var (_, _, config) = Umbrella.Common.ServiceSetting.ServiceSettingManager.GetSettingData(path);
            var profile = new ConfigurationSectionDeviceLogProfile();
            profile.SectionDeviceLogSchedule.Add(new ConfigurationSchedule { Period = SchedulePeriod.Cyclic, CyclicHour = 24 });
            config.SectionDeviceLogProfile.Add(profile);
            Umbrella.Common.ServiceSetting.ServiceSettingManager.SetSettingData(config, path);
            _service.Start();
            Assert.True(Connect());

            // The cycle's base time is kept, so the next start counts the cycle from it.
            Assert.True(await Until(async () =>
            {
                using (var manager = new Umbrella.DataService.PlatformDataManager.PlatformDataManager(_service.DataBase))
                {
                    return await Task.FromResult(manager.GetPlatformData()?.ScheduleTaskCyclicBaseDatetimeInfoList.Any(x => x.ProfileId == profile.Id) == true);
                }
            }, 30));
        }

        /// <summary>A manual auto-configuration of the printer with the given steps, run now.</summary>
        private async Task<string> RunAutoConfigurationAsync(string name, params DeviceActionScenarioData[] steps)
        {
            Assert.True(Connect());
            var auto = new AutoConfigurationProfile { Name = name, Trigger = TriggerType.Manual };
            auto.TargetDeviceFilters.Add(new TargetDeviceFilter { Type = TargetDeviceFilterType.SerialNumber, Filter = Serial });
            auto.DeviceActionScenarioDataList.AddRange(steps);
            Assert.True(await PlatformAccess.Instance.AddAutoConfigurationProfileAsync(new List<AutoConfigurationProfile> { auto }));
            Assert.True(PlatformAccess.Instance.UpdateAutoConfigurationProfile(false));
            Assert.NotEqual(-1, await PlatformAccess.Instance.AutoConfigurationAsync(auto.ProfileId));
            return name;
        }

        private static async Task<DateTimeOffset?> FinishedAsync(string profileName)
            => (await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync())?.LastOrDefault(l => l.ProfileName == profileName)?.FinishedTime;

        [Fact]
        public async Task AnAutoConfigurationsLogKeepsItsSubAction()
        {
            var name = await RunAutoConfigurationAsync("sub action");
            Assert.True(await Until(async () => await FinishedAsync(name) != null));

            // Run now: the manual-task sub action (2), as PlatformAccess asks for it.
            Assert.Equal(2, (await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync()).Last(l => l.ProfileName == name).ActionTypeSubId);
        }

        [Fact]
        public async Task AnEndedTaskIsNotRunAgainAfterARestart()
        {
            var first = await RunAutoConfigurationAsync("ended");
            DateTimeOffset? ended = null;
            Assert.True(await Until(async () => (ended = await FinishedAsync(first)) != null));

            Restart();

            // Tasks run in turn: one run again at the start would be logged anew before this one ends.
            var second = await RunAutoConfigurationAsync("after restart");
            Assert.True(await Until(async () => await FinishedAsync(second) != null));
            Assert.Equal(ended, await FinishedAsync(first));
        }
    }
}
