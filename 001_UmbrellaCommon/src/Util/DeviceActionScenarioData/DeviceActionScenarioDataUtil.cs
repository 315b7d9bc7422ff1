/*
 * Decides whether a device action scenario is scheduled and processed: DeviceLog, Notification and
 * ExportDeviceList qualify only with sub-id 1, while Discover qualifies when none of its schedule
 * entries is one-time.
 */
using System.Linq;

namespace Umbrella.Common.Util.DeviceActionScenarioData
{
	using Umbrella.Common.Data.DeviceActionScenario;

	public class DeviceActionScenarioDataUtil
	{
		/// <summary>
		/// Judge if it's a Scenario to be scheduled and processed.
		/// </summary>
		public static bool JudgeScheduleTask(DeviceActionScenarioData scenario)
		{
			if ((scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.DeviceLog) && (scenario.ActionTypeSubId == 1))
			{
				return true;
			}
			if ((scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.Notification) && (scenario.ActionTypeSubId == 1))
			{
				return true;
			}
			if ((scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.ExportDeviceList) && (scenario.ActionTypeSubId == 1))
			{
				return true;
			}
			// All returns true on an empty list, so a Discover scenario with no schedule
			// parameters counts as scheduled whatever its sub-id.
			if ((scenario.ActionTypeMainId == DeviceActionScenarioData.ActionType.Discover) && (scenario.ScheduleParameterList.All(x => x.Frequency != FrequencyType.OneTime)))
			{
				return true;
			}
			return false;
		}
	}
}
