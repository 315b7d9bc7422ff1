/*
 * Builds ready-to-store device action scenario records for auto-configuration tasks such as device
 * passwords, firmware, license activation, file sending, custom UI deployment, online
 * registration, profiles and groups. Each static factory follows the same three steps: it makes a
 * one-time schedule starting at the current local time, wraps the task inputs in an
 * AutoConfigurationTask inside an ActionParameter, and returns a DeviceActionScenarioData. That
 * record carries the active flag, the JSON-serialized parameter, a one-element schedule list and
 * the action type ids. The methods share no state, so they can be called in any order and from any
 * thread that may use JsonUtil.
 */
using System;
using System.Collections.Generic;

namespace Umbrella.Common.Util.AutoConfiguration
{
    /// <summary>
    /// Stateless holder of static factory methods; every method returns a fresh scenario object and
    /// keeps no reference to it.
    /// </summary>
    public class AutoConfigurationSettingsUtil
    {
        /// <summary>
        /// Produces a password scenario whose task carries only the current device password and no
        /// new one; main type Snmp with the fixed sub id 7 identifies this variant.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateDevicePasswordNoChangeScenarioData(bool active, string currentDevicePassword)
        {
            // One-time schedule with fixed Day and Week values; StartTime is taken from
            // DateTime.Now at the moment of the call, so the scenario is due immediately.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // Only CurrentDevicePassword is set; every other task member stays at its default,
            // which is what separates this payload from the set-password variant.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    CurrentDevicePassword = currentDevicePassword,
                }
            };

            // The parameter is stored serialized through JsonUtil, so the task object itself is
            // not kept in the record; the schedule list always holds exactly this one entry.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.Snmp,
                ActionTypeSubId = 7
            };
        }

        /// <summary>
        /// Password scenario that sends both the current password and a replacement; uses main type
        /// Snmp with the fixed sub id 3.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateDevicePasswordSetDevicePasswordScenarioData(bool active, string currentDevicePassword, string newDevicePassword)
        {
            // Same one-time, start-now schedule as the other factories.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // Both CurrentDevicePassword and a nested SetDevicePassword holding the new value go
            // into the task, so the consumer receives the old and the new password together.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    CurrentDevicePassword = currentDevicePassword,
                    SetDevicePassword = new Data.DeviceActionScenario.SetDevicePassword
                    {
                        DevicePassword = newDevicePassword,
                    }
                }
            };

            // Sub id 3 is the only value distinguishing this record from the other Snmp password
            // scenarios built here.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.Snmp,
                ActionTypeSubId = 3
            };
        }

        /// <summary>
        /// Password scenario that supplies only the new password, without the current one; main
        /// type Snmp with the fixed sub id 6.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateDevicePasswordChangeInitialPasswordScenarioData(bool active, string newDevicePassword)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // CurrentDevicePassword is left unset here, unlike the two methods above; only
            // SetDevicePassword.DevicePassword is filled.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    SetDevicePassword = new Data.DeviceActionScenario.SetDevicePassword
                    {
                        DevicePassword = newDevicePassword,
                    }
                }
            };

            // Sub id 6 marks this password variant among the Snmp scenarios.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.Snmp,
                ActionTypeSubId = 6
            };
        }

        /// <summary>
        /// Firmware scenario whose sub id comes from the caller's FirmwareUpdateActionSubType
        /// instead of a constant; the enum's underlying integer is cast straight into
        /// ActionTypeSubId.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateFirmwareUpdateSendFirmwareScenarioData(bool active, Data.DeviceActionScenario.DeviceActionScenarioData.FirmwareUpdateActionSubType subType, List<string> firmwareFilePathList)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // The caller's list instance is assigned directly to FilePathList, not copied, before
            // serialization; a null or empty list passes through unchanged.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    FirmwareUpdate = new Data.DeviceActionScenario.AutoCheckFirmwareUpdate
                    {
                        FilePathList = firmwareFilePathList,
                    }
                }
            };

            // For example, a subType whose underlying value is 2 produces ActionTypeSubId 2 under
            // main type FirmwareUpdate.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.FirmwareUpdate,
                ActionTypeSubId = (int)subType
            };
        }

        /// <summary>
        /// License activation scenario; the sub id is the integer value of the given
        /// LightSolutionActionSubType, and the license file path, code list and output path are
        /// passed through as given.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateActivateSolutionsLicenseCodeScenarioData(bool active, Data.DeviceActionScenario.DeviceActionScenarioData.LightSolutionActionSubType subType, string licenseFilePath, List<string> codeList, string outputPath)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // LicenseCode takes the codeList reference itself; LicenseFile and Output receive the
            // two path strings unchanged, with no validation of the paths here.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask()
                {
                    ActivateLightSolution = new Data.DeviceActionScenario.ActivateLightSolution()
                    {
                        LicenseCode = codeList,
                        LicenseFile = licenseFilePath,
                        Output = outputPath
                    }
                }
            };

            // Main type LightSolution combined with the caller's sub type selects the activation
            // variant.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.LightSolution,
                ActionTypeSubId = (int)subType
            };
        }

        /// <summary>
        /// File-sending scenario built from a caller-supplied list of Send entries, placed as-is
        /// into SendList.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateSendFilesScenarioData(bool active, List<Data.DeviceActionScenario.Send> sendList)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    SendList = sendList
                }
            };

            // ActionTypeSubId is not assigned, so it keeps whatever default
            // DeviceActionScenarioData gives it; only main type SendFile identifies the action.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.SendFile
            };
        }

        /// <summary>
        /// Custom UI deployment scenario that pairs a single UI file path with the write-lock
        /// password; main type CustomUiDeploy with the fixed sub id 1.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateSendCustomUiFilesScenarioData(bool active, string filePath, string writeLockPassword)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // Both values go into a DeployCustomUi object; no other task member is set.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    DeployCustomUi = new Data.DeviceActionScenario.DeployCustomUi
                    {
                        CustomUiFile = filePath,
                        WriteLockPassword = writeLockPassword,
                    }
                }
            };

            // Sub id 1 is fixed, so every scenario from this method has the same type pair.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.CustomUiDeploy,
                ActionTypeSubId = 1
            };
        }

        /// <summary>
        /// Online registration scenario carrying a PIN, a flag for whether proxy settings should be
        /// edited, and the proxy details.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateBrotherOnlineRegistrationScenarioData(bool active, string pinCode, bool editProxySettings, Data.BrotherOnlineRegistration.ProxySettings proxy)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            // The proxy is rebuilt field by field into a new ProxySettings, copying Enable,
            // Password, Port, Server and Username; proxy must be non-null, because reading
            // proxy.Enable on null throws NullReferenceException even when editProxySettings is
            // false.
            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    BrotherOnlineRegistration = new Data.DeviceActionScenario.BrotherOnlineRegistration
                    {
                        PinCode = pinCode,
                        EditProxySettings = editProxySettings,
                        Proxy = new Data.BrotherOnlineRegistration.ProxySettings
                        {
                            Enable = proxy.Enable,
                            Password = proxy.Password,
                            Port = proxy.Port,
                            Server = proxy.Server,
                            Username = proxy.Username
                        }
                    }
                }
            };

            // No sub id is assigned here; the main type BrotherOnlineRegistration alone identifies
            // the action.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.BrotherOnlineRegistration
            };
        }

        /// <summary>
        /// Profile application scenario wrapping the caller's list of ApplyAction items in an
        /// ApplyProfile task; the sub id is left at its default.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateApplyProfilesScenarioData(bool active, List<Data.DiscoveryAutomation.ApplyAction> applyActions)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    ApplyProfile = new Data.DeviceActionScenario.ApplyProfile
                    {
                        ApplyActions = applyActions,
                    }
                }
            };

            // Main type ApplyProfile; the payload has the same shape as the one built by
            // CreateAddToGroupsScenarioData.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.ApplyProfile
            };
        }

        /// <summary>
        /// Group-assignment scenario that packs the caller's ApplyAction list into the ApplyProfile
        /// member of the task, exactly as the profile factory above does.
        /// </summary>
        public static Data.DeviceActionScenario.DeviceActionScenarioData CreateAddToGroupsScenarioData(bool active, List<Data.DiscoveryAutomation.ApplyAction> applyActions)
        {
            // Same one-time, start-now schedule.
            Data.DeviceActionScenario.ScheduleParameter scheduleParameter = new Data.DeviceActionScenario.ScheduleParameter()
            {
                Frequency = Data.DeviceActionScenario.FrequencyType.OneTime,
                Day = 1,
                Week = DayOfWeek.Sunday,
                StartTime = DateTime.Now
            };

            Data.DeviceActionScenario.ActionParameter actionParameter = new Data.DeviceActionScenario.ActionParameter()
            {
                AutoConfigurationTask = new Data.DeviceActionScenario.AutoConfigurationTask
                {
                    ApplyProfile = new Data.DeviceActionScenario.ApplyProfile
                    {
                        ApplyActions = applyActions,
                    }
                }
            };

            // Only ActionTypeMainId AddToGroup separates this record from the apply-profile one,
            // so consumers must branch on the main type rather than on the payload.
            return new Data.DeviceActionScenario.DeviceActionScenarioData()
            {
                Active = active,
                ActionParameter = JsonUtil.Serialize(actionParameter),
                ScheduleParameterList = new List<Data.DeviceActionScenario.ScheduleParameter>() { scheduleParameter },
                ActionTypeMainId = Data.DeviceActionScenario.DeviceActionScenarioData.ActionType.AddToGroup,
            };
        }
    }
}
