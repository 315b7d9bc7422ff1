/*
 * Builds bindable rows for a task-result grid from a device result, an Azure client result, or a
 * list of auto-configuration device results matched by one target filter. The device constructor
 * copies machine and network fields. When certificate result info is present, it also fills the
 * certificate columns and reformats parsable expiry dates with the configured date format.
 * CreateTaskResultVmGroup turns one filter's results into rows: a single attention row when
 * nothing was found, otherwise one row per device, with a summary row first when there are
 * several. Placeholder and summary rows come from the private constructor and show the filter
 * value through SetFilterName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using CertificateType = Umbrella.Common.Data.Result.CertificateType;
using Res = Bralenix.Properties.Resources;

namespace Bralenix.ViewModels.ContentVMs
{
    using ActionType = Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData.ActionType;
    public class TaskResultViewModel : ViewModel
    {
        /// <summary>
        /// Set to true only on the not-discovered placeholder row made by CreateTaskResultVmGroup,
        /// and false on every other row.
        /// </summary>
        public bool IsAttention { get; private set; }

        public ReactiveProperty<string> ModelName { get; }
        public ReactiveProperty<string> NodeName { get; }
        public ReactiveProperty<string> IpAddress { get; }
        public ReactiveProperty<string> MacAddress { get; }
        public ReactiveProperty<string> SerialNumber { get; }
        public ReactiveProperty<string> Location { get; }
        public ReactiveProperty<string> Contact { get; }
        public ReactiveProperty<string> MainFirmwareVersion { get; }
        public ReactiveProperty<string> SubFirmwareVersion { get; }
        public ReactiveProperty<string> MachineId { get; }
        public ReactiveProperty<string> SmartFilterName { get; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// Stays None on placeholder and summary rows, because only the public constructors copy a
        /// result into it.
        /// </summary>
        public ReactiveProperty<CallbackResult> Status { get; } = new ReactiveProperty<CallbackResult>(CallbackResult.None);

        public ReactiveProperty<string> CustomStatus { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// 未完了の設定項目
        /// </summary>
        public ReactiveProperty<string> IncompleteSettings { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsIgnored { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsActurallyDevice { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsNotDiscovered { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> HasChangedInitialDevicePasswordAction { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<string> ClientId { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ClientName { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ProfileName { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ManageCertCommonName { get; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// The certificate properties below start empty or None, and the device constructor
        /// replaces them only when certificate result info exists.
        /// </summary>
        public ReactiveProperty<CertificateType> ManageCertTypeEnum { get; } = new ReactiveProperty<CertificateType>();
        public ReactiveProperty<string> ManageCertType { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ManageCertCurrentExpiryDate { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ManageCertNewExpiryDate { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<CallbackResult> ManageCertStatus { get; } = new ReactiveProperty<CallbackResult>(CallbackResult.None);

        public TaskResultViewModel(DeviceResult result, bool hasChangedInitialDevicePasswordAction = false, ConfigurationControl configuration = null)
        {
            ModelName = new ReactiveProperty<string>(result.MachineInfo.ModelName);
            NodeName = new ReactiveProperty<string>(result.NetworkSettings.NodeName);
            IpAddress = new ReactiveProperty<string>(result.NetworkSettings.IpAddress);
            MacAddress = new ReactiveProperty<string>(result.NetworkSettings.MacAddress);
            SerialNumber = new ReactiveProperty<string>(result.MachineInfo.SerialNo);
            Location = new ReactiveProperty<string>(result.MachineInfo.Location);
            Contact = new ReactiveProperty<string>(result.MachineInfo.Contact);
            MainFirmwareVersion = new ReactiveProperty<string>(result.MachineInfo.FirmVersion.FirmVersionMain);
            SubFirmwareVersion = new ReactiveProperty<string>(result.MachineInfo.FirmVersion.FirmVersionSub);
            MachineId = new ReactiveProperty<string>(result.MachineInfo.MachineId);
            // The string columns above are new properties built from result. Status and the
            // password flag keep their initializer instances and only get new values.
            Status.Value = result.Result;
            HasChangedInitialDevicePasswordAction.Value = hasChangedInitialDevicePasswordAction;

            // With no certificate info, the certificate columns keep their empty defaults and
            // ManageCertStatus stays None.
            if (result.MachineInfo.ManageCertResultInfo != null)
            {
                ManageCertStatus.Value = result.MachineInfo.ManageCertResultInfo.Result;
                ManageCertCommonName = new ReactiveProperty<string>(result.MachineInfo.ManageCertResultInfo.CommonName);
                ManageCertTypeEnum = new ReactiveProperty<CertificateType>(result.MachineInfo.ManageCertResultInfo.Type);
                // ManageCertType is projected from ManageCertTypeEnum, so it follows later changes
                // to the enum property. For example, Ca shows the CA certificate label and an
                // unmapped type shows an empty string.
                ManageCertType = ManageCertTypeEnum.Select(ConvertManageCertTypeEnumToString).ToReactiveProperty();

                // With a configuration, parsable dates are reformatted with its date format.
                // Without one, the device's raw date strings are shown as they are.
                if (configuration != null)
                {
                    ManageCertCurrentExpiryDate = new ReactiveProperty<string>(ConvertManageCertDateToString(result.MachineInfo.ManageCertResultInfo.CurrentExpiryDate, configuration));
                    ManageCertNewExpiryDate = new ReactiveProperty<string>(ConvertManageCertDateToString(result.MachineInfo.ManageCertResultInfo.NewExpiryDate, configuration));
                }
                else
                {
                    ManageCertCurrentExpiryDate = new ReactiveProperty<string>(result.MachineInfo.ManageCertResultInfo.CurrentExpiryDate);
                    ManageCertNewExpiryDate = new ReactiveProperty<string>(result.MachineInfo.ManageCertResultInfo.NewExpiryDate);
                }
            }
        }

        /// <summary>
        /// Parses with the invariant culture and no styles. A string that fails to parse, including
        /// null or empty, comes back unchanged, so a value such as "unknown" is shown as is. A
        /// parsed value is formatted by DeviceDataUtil.ConvertDateFormat with the configured
        /// SectionPreferences.DateFormat.
        /// </summary>
        private string ConvertManageCertDateToString(string dateString, ConfigurationControl configuration)
        {
            DateTimeOffset date;

            if (DateTimeOffset.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                date = parsedDate;
            }
            else
            {
                return dateString;
            }

            return DeviceDataUtil.ConvertDateFormat(date, configuration.SectionPreferences.DateFormat);
        }

        /// <summary>
        /// Only Ca and Device have labels, and any other certificate type is shown as an empty
        /// string.
        /// </summary>
        private string ConvertManageCertTypeEnumToString(CertificateType type)
        {
            return type switch
            {
                CertificateType.Ca => Res.Common_TaskInfo_CaCertificate_Type,
                CertificateType.Device => Res.Common_TaskInfo_DeviceCertificate_Type,
                _ => string.Empty
            };
        }

        /// <summary>
        /// Only the client columns and Status are set here. Device properties without initializers,
        /// such as ModelName and IpAddress, are left null on these rows.
        /// </summary>
        public TaskResultViewModel(AzureClientResult result, ConfigurationControl configuration = null)
        {
            ClientId = new ReactiveProperty<string>(result.ClientInfo.ClientId);
            ClientName = new ReactiveProperty<string>(result.ClientInfo.ClientName);
            ProfileName = new ReactiveProperty<string>(result.ClientInfo.ProfileName);
            Status.Value = result.Result;
        }

        /// <summary>
        /// Gives every device string column an empty value so that placeholder and summary rows
        /// bind to empty text. CreateTaskResultVmGroup then fills the one column that matches the
        /// filter.
        /// </summary>
        private TaskResultViewModel()
        {
            ModelName = new ReactiveProperty<string>(string.Empty);
            NodeName = new ReactiveProperty<string>(string.Empty);
            IpAddress = new ReactiveProperty<string>(string.Empty);
            MacAddress = new ReactiveProperty<string>(string.Empty);
            SerialNumber = new ReactiveProperty<string>(string.Empty);
            Location = new ReactiveProperty<string>(string.Empty);
            Contact = new ReactiveProperty<string>(string.Empty);
            MainFirmwareVersion = new ReactiveProperty<string>(string.Empty);
            SubFirmwareVersion = new ReactiveProperty<string>(string.Empty);
            MachineId = new ReactiveProperty<string>(string.Empty);
        }

        /// <summary>
        /// Row count depends on the number of results. Zero results give one placeholder row, and
        /// one result gives one device row. Three results, two of them complete, give a summary row
        /// reading two discovered plus three device rows, four entries in all. Device rows keep the
        /// input order.
        /// </summary>
        public static List<TaskResultViewModel> CreateTaskResultVmGroup(TargetDeviceFilter targetDeviceFilter, List<AutoConfigurationDeviceResult> deviceResults, AutoConfigurationProfile profile, bool hasChangedInitialDevicePasswordAction = false)
        {
            var vmGroup = new List<TaskResultViewModel>();
            // Nothing matched the filter, so the single row shows the filter value with a
            // not-discovered status and is flagged for attention. The method returns before any
            // device handling.
            if (deviceResults.Count == 0)
            {
                var vm = new TaskResultViewModel { IsAttention = true };
                SetFilterName(targetDeviceFilter, vm);
                vm.CustomStatus.Value = Res.Common_DeviceResult_Error_NotDiscovered;
                vm.IsNotDiscovered.Value = true;
                vm.IsActurallyDevice.Value = false;
                vmGroup.Add(vm);
                return vmGroup;
            }

            // A summary row is added only for two or more results. It goes first, so it sits above
            // its device rows.
            if (deviceResults.Count > 1)
            {
                var parentVm = new TaskResultViewModel();
                SetFilterName(targetDeviceFilter, parentVm);
                // Counts only results that AutoConfigurationUtil.IsComplete accepts, so the number
                // can be lower than the number of device rows beneath it.
                parentVm.CustomStatus.Value = string.Format(Res.Common_DeviceResult_Info_DiscoveredNum, deviceResults.Count(d => AutoConfigurationUtil.IsComplete(d.Result)));
                parentVm.IsActurallyDevice.Value = false;
                vmGroup.Add(parentVm);
            }

            deviceResults.ForEach(result =>
            {
                var vm = new TaskResultViewModel(result, hasChangedInitialDevicePasswordAction);
                vm.IsActurallyDevice.Value = true;
                // Turns each incomplete action into its label. Both web content transfer types map
                // to the same send-files label, and unmapped actions become empty strings that the
                // Where removes. For example, UpdateFirmware and AddToGroup become the firmware
                // label and the add-to-group label joined by a comma.
                var resultStringList = result.InCompleteFunctionList.Select(
                    x => x switch
                    {
                        ActionType.WebcontentsTransfer or ActionType.TransferWebcontentsSuite => Res.Common_ACType_SendFiles,
                        ActionType.UpdateFirmware => Res.Common_ACType_UpdateFirmware,
                        ActionType.ActivateApp => Res.Common_ACType_ActivateSolutions,
                        ActionType.SendUiFile => Res.Common_ACType_SendCustomUiFile,
                        ActionType.BrotherOnlineRegistration => Res.Common_ACType_BrotherOnlineRegistration,
                        ActionType.DevicePassword => Res.Common_ACType_DevicePassword,
                        ActionType.SendProfile => Res.Common_ACType_ApplyProfiles,
                        ActionType.AddToGroup => Res.Common_ACType_AddToGroup,
                        _ => string.Empty
                    })
                .Where(x => x != string.Empty);
                vm.IncompleteSettings.Value = string.Join(",", resultStringList);
                // Looks in the profile's result list for an entry with this device's MachineId
                // that has Ignore set, and if one exists the row is ignored. With no profile, no
                // matching entry, or no matching entry with Ignore set, the row falls back to
                // result.Ignored. A profile entry can therefore force true but never clear the
                // device's own flag.
                vm.IsIgnored.Value = profile?.AutoConfigurationResultList.Where(x => x.UmbrellaCallbackResult.MachineId == result.MachineInfo.MachineId).FirstOrDefault(x => x.Ignore)?.Ignore ?? result.Ignored;
                vmGroup.Add(vm);
            });
            return vmGroup;
        }

        /// <summary>
        /// Writes the filter value into the column that matches the filter type, so a placeholder
        /// or summary row shows what was searched for. PrinterFunction filters show their
        /// SmartFilterName instead of the Filter text. Any other type leaves every column empty.
        /// </summary>
        private static void SetFilterName(TargetDeviceFilter filter, TaskResultViewModel vm)
        {
            switch (filter.Type)
            {
                case TargetDeviceFilterType.Model: vm.ModelName.Value = filter.Filter; break;
                case TargetDeviceFilterType.IpAddress: vm.IpAddress.Value = filter.Filter; break;
                case TargetDeviceFilterType.NodeName: vm.NodeName.Value = filter.Filter; break;
                case TargetDeviceFilterType.SerialNo: vm.SerialNumber.Value = filter.Filter; break;
                case TargetDeviceFilterType.MacAddress: vm.MacAddress.Value = filter.Filter; break;
                case TargetDeviceFilterType.PrinterFunction:
                    vm.SmartFilterName.Value = filter.SmartFilterName; break;
            }
        }
    }
}
