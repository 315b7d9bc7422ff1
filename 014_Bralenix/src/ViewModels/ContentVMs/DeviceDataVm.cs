using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Util;
using Bralenix.Models.Dashboard;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// One device of the device list: the device's data and what the list shows of it.
    /// </summary>
    public class DeviceDataVm : ViewModel
    {
        /// <summary>
        /// UpdateDeviceData runs before the subscriptions are made, so loading the first values
        /// reports no changes.
        /// </summary>
        public DeviceDataVm(DeviceData data)
        {
            Data = data;
            UpdateDeviceData(data);
            // Every change of a shown value, of any type (the check box's IsSelected is a bool), is
            // told to the main window under the property's name.
            var reactive = GetType().GetProperties().Where(p => typeof(IReadOnlyReactiveProperty).IsAssignableFrom(p.PropertyType)).ToList();
            // Every public ReactiveProperty is found by reflection, so a new one is reported
            // without more code, while plain properties never are. The properties are get-only, so
            // each subscription stays on the object it read. The subscriptions are kept for
            // DisposeIObservable.
            _changes = reactive.Select(p => ((IReadOnlyReactiveProperty)p.GetValue(this)).PropertyChangedAsObservable().Subscribe(_ => _propertyChanged.OnNext(p.Name))).ToList();
        }

        /// <summary>
        /// Replaced by UpdateDeviceData. The pass-through columns read it on every access.
        /// </summary>
        public DeviceData Data { get; private set; }

        /// <summary>The device data the list was built from (the same object as Data).</summary>
        public DeviceData DeviceDataCopy => Data;

        /// <summary>The rows of the device's detail list, a shown name and its value each.</summary>
        public List<DevicePropertyRow> PropertyList { get; } = new List<DevicePropertyRow>();

        /// <summary>The state of the device's record in the Azure table, as the last table update left it.</summary>
        public RegisterStatus UpdateStatus { get => Data.RegisterStatus; set => Data.RegisterStatus = value; }

        /// <summary>
        /// Sends the name of each changed reactive property.
        /// </summary>
        private readonly Subject<string> _propertyChanged = new Subject<string>();
        private readonly System.Collections.Generic.List<IDisposable> _changes;
        public IObservable<string> PropertyChangedObservable => _propertyChanged;
        /// <summary>
        /// Set by the subscriber, and disposed in DisposeIObservable.
        /// </summary>
        public IDisposable PropertyChangedObservableSubject { get; set; }

        public string ConfigurationDisplayName { get; set; } = string.Empty;
        public ObservableCollection<string> DeviceLogProfiles { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> NotificationProfiles { get; } = new ObservableCollection<string>();
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<DeviceStatus> Status { get; } = new ReactiveProperty<DeviceStatus>();
        public ReactiveProperty<bool> IsUnConfigured { get; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Starts true, unlike the other flags.
        /// </summary>
        public ReactiveProperty<bool> IsSupported { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<string> Support { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> MachineId { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> NodeName { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> ModelName { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SerialNumber { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> IpAddress { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> MacAddress { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Location { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Contact { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SubnetMask { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Gateway { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> MainFirmwareVersion { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SubFirmwareVersion { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<CommunicationType> CommunicationType { get; } = new ReactiveProperty<CommunicationType>();
        public ReactiveProperty<DeviceMaker> DeviceMaker { get; } = new ReactiveProperty<DeviceMaker>();
        public ReactiveProperty<ModelType> ModelType { get; } = new ReactiveProperty<ModelType>();
        public ReactiveProperty<BootMethod> BootMethod { get; } = new ReactiveProperty<BootMethod>();
        public ReactiveProperty<int?> SchemaVersion { get; } = new ReactiveProperty<int?>();
        public ReactiveProperty<string> CustomUiLockState { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<bool> CustomUiActivation { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsPasswordLock { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> CryptPjlSupport { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> LightSolutionSupport { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> LightSolutionNeedRecovery { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool?> NewFirmwareIsAvailableFlag { get; } = new ReactiveProperty<bool?>();
        public ReactiveProperty<bool> IsSupportOdmTypeDeployment { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<int?> OdmMassDeploymentVersion { get; } = new ReactiveProperty<int?>();
        public ReactiveProperty<PhoenixCapability> PhoenixCapability { get; } = new ReactiveProperty<PhoenixCapability>();
        public ReactiveProperty<string> DeviceMasterSettingsProfileId { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> DeviceMasterSettingsProfileString { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> ManageCertificateProfileId { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> ManageCertificateProfileString { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SupplyCartridgeNumberC { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SupplyCartridgeNumberM { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SupplyCartridgeNumberY { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> SupplyCartridgeNumberK { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> AzureProfile { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<bool> NeedUpdateCertificateFlag { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<List<Umbrella.Common.Data.Deploy.CertificationData>> CertificateUpdatesList { get; } = new ReactiveProperty<List<Umbrella.Common.Data.Deploy.CertificationData>>();
        public ReactiveProperty<SupplyInfo> TonerInkVolume { get; } = new ReactiveProperty<SupplyInfo>();

        /// <summary>Supplies and parts near their end (low), and those to replace (end), from the maintenance information.</summary>
        public ReactiveProperty<ConsumablesInfo> LowStatusConsumables { get; } = new ReactiveProperty<ConsumablesInfo>(new ConsumablesInfo());
        /// <summary>
        /// Both start with an empty ConsumablesInfo rather than null.
        /// </summary>
        public ReactiveProperty<ConsumablesInfo> EndStatusConsumables { get; } = new ReactiveProperty<ConsumablesInfo>(new ConsumablesInfo());

        /// <summary>The picture of the device's model (img folder), or null when there is none.</summary>
        public ReactiveProperty<string> DeviceImagePath { get; } = new ReactiveProperty<string>();

        // Columns of the device list (ColumnSetting) shown straight from the device data.
        public string ActivatedFunctions => Data.ActivatedFunctions;
        /// <summary>
        /// These columns read Data on every access, so they follow UpdateDeviceData, but no change
        /// of them is reported.
        /// </summary>
        public int? TotalPageCount => Data.TotalPageCount;
        public int? ColorPageCount => Data.ColorPageCount;
        public int? MonochromePageCount => Data.MonochromePageCount;
        public ConnectionType ConnectionType => Data.ConnectionType;
        public string CustomUiVersion => Data.CustomUiVersion;
        public string DeviceLogString => Data.DeviceLogProfilesString;
        public string DeviceNotificationString => Data.NotificationProfilesString;
        public DateTimeOffset InitialDiscoveryDate => Data.InitialDiscoveryDate;
        public string InitialDiscoveryDateShow => Data.InitialDiscoveryDateString;
        public string LastUpdateDateShow => Data.LastUpdateDateString;
        public string InstalledTemplates => Data.TemplateFilesString;
        public string InstalledDataBases => Data.DatabaseFilesString;
        public string Client => Data.EdgeClientName;
        public BrotherOnlineRegistrationStatus BrotherOnlineStatus => Data.BrotherOnlineRegistrationStatus;
        public string PcRegionLanguage => Data.PcRegionLanguage;
        public bool? SupplyUrlExits => Data.SupplyUrlExits;

        // Columns whose values the device data does not hold: they show empty.
        public string TonerInkGenuineInfoBlack { get; set; }
        public string TonerInkGenuineInfoCyan { get; set; }
        public string TonerInkGenuineInfoMagenta { get; set; }
        public string TonerInkGenuineInfoYellow { get; set; }
        public string DrumGenuineInfo { get; set; }
        public string BatteryLevel { get; set; }
        public string BatteryHealthLevel { get; set; }
        public string BatteryChargeCycle { get; set; }
        public string DataEncryption { get; set; }
        public string MediaTypeSetting { get; set; }
        public string MediaWidthSetting { get; set; }
        public string MediaLengthSetting { get; set; }
        public string PclFilter { get; set; }
        public string PjlFilter { get; set; }
        public string SecurityVersion { get; set; }
        public string TotalCutCount { get; set; }
        public string TotalFullCutCount { get; set; }
        public string TotalHalfCutCount { get; set; }
        public string TotalPagesScanned { get; set; }
        public string TotalPrintLength { get; set; }

        // What the device supports (Umbrella.Common.Util.DeviceDataSupported).
        public bool IsFirmwareUpdateSupported() => Data.IsFirmwareUpdateSupported();
        public bool IsRebootDeviceSupported() => Data.IsRebootDeviceSupported();
        public bool IsResetNetworkSettingsSupported() => Data.IsResetNetworkSettingsSupported();
        public bool IsSendCustomUiFileSupportDevice() => Data.IsSendCustomUiFileSupport();
        public bool IsCustomUiWriteLockSupportDevice() => Data.IsCustomUiWriteLockSupport();
        public bool IsBrotherOnlineRegistrationSupportDevice() => Data.IsBrotherOnlineRegistrationSupport();
        /// <summary>
        /// With needRecovery, only a device that needs recovery counts. Without it, support alone
        /// decides.
        /// </summary>
        public bool IsActivateSolutionsSupportDevice(bool needRecovery) => Data.IsActivateSolutionsSupport() && (!needRecovery || Data.LightSolutionNeedRecovery);

        /// <summary>Setting files go over the device's web API (not USB), which needs a schema version.</summary>
        public bool IsBackupDeviceSettingsSupported() =>
            Data.DeviceMaker == Umbrella.Common.Data.Device.DeviceMaker.Brother && Data.CommunicationType != Umbrella.Common.Data.Device.CommunicationType.Usb && (Data.SchemaVersion ?? 0) > 0;

        /// <summary>
        /// Editing with the editor has the same conditions as backing up.
        /// </summary>
        public bool IsEditSettingsWithEditorSupportDevice() => IsBackupDeviceSettingsSupported();

        /// <summary>Several devices are edited together only when configured; an unconfigured device is set up on its own.</summary>
        public bool IsEditDeviceSettingsSupported(bool isMultipleDevices) =>
            Data.DeviceMaker == Umbrella.Common.Data.Device.DeviceMaker.Brother && !(isMultipleDevices && IsUnConfigured.Value);

        /// <summary>An unconfigured device gets its first password; a configured one has its password changed.</summary>
        public bool IsSetPasswordForUnConfiguredOrChangePasswordSupportDevice(bool setPasswordForUnConfiguredDevices) =>
            Data.IsPasswordSettingSupported() && IsUnConfigured.Value == setPasswordForUnConfiguredDevices;

        // The kinds of file a device takes (send files).
        public bool IsCpjlSupportDevice() => Data.IsCryptPjlSupported(".cpjl");
        public bool IsFpjlSupportDevice() => Data.IsCryptPjlSupported(".fpjl");
        /// <summary>
        /// An ODM-type device takes .ssf files, which rules out JSON, packages and Mapply below.
        /// </summary>
        public bool IsSsfSupportDevice() => Data.IsSupportOdmTypeDeployment;
        public bool IsJsonSupportDevice() => IsBackupDeviceSettingsSupported() && !Data.IsSupportOdmTypeDeployment;
        /// <summary>
        /// Each narrows the one above: packages need JSON support and the DpkSchema capability, and
        /// label packages also need a label model.
        /// </summary>
        public bool IsDpkEdpkSupportDevice() => IsJsonSupportDevice() && Data.PhoenixCapability.DpkSchema == Umbrella.Common.Data.Phoenix.PhoenixCapability.CapabilityStatus.Enabled;
        public bool IsLdpkEldpkSupportDevice() => IsDpkEdpkSupportDevice() && Data.ModelType == Umbrella.Common.Data.Device.ModelType.Label;
        /// <summary>
        /// Unlike backup, this needs a network connection and does not check the maker.
        /// </summary>
        public bool IsMapplySupportDevice() => Data.CommunicationType == Umbrella.Common.Data.Device.CommunicationType.Network && (Data.SchemaVersion ?? 0) > 0 && !Data.IsSupportOdmTypeDeployment;
        public bool IsPjlfSupportDevice() => Data.CommunicationType == Umbrella.Common.Data.Device.CommunicationType.Network && Data.PhoenixCapability.Pjl == Umbrella.Common.Data.Phoenix.PhoenixCapability.CapabilityStatus.Enabled;
        /// <summary>
        /// PCL filter files have the same condition as PJL filter files.
        /// </summary>
        public bool IsPclfSupportDevice() => IsPjlfSupportDevice();

        public void UpdateDeviceImage()
        {
            // Model "X" gives PicFolder + "X.png".
            DeviceImagePath.Value = DevicePictureUtil.IsDeviceImageExists(ModelName.Value) ? DevicePictureUtil.PicFolder + ModelName.Value + ".png" : null;
        }

        /// <summary>
        /// The maintenance information's status IDs, in the order of StatusType: ink/toner BK C M Y,
        /// drum, drums BK C M Y, belt, waste box, fuser, laser, paper feeders 1 to 5 and MP.
        /// </summary>
        private static readonly int[] ConsumableStatusIds = { 49, 50, 51, 52, 99, 127, 118, 119, 120, 104, 85, 84, 103, 53, 54, 55, 100, 145, 102 };

        private static string ConsumableName(StatusType type)
        {
            // Ink and toner never reach here. The default names the drum and the four colour drums
            // alike.
            switch (type)
            {
                case StatusType.BeltStatus: return Properties.Resources.OtherConsumables_Status_Belt;
                case StatusType.WasteBoxStatus: return Properties.Resources.OtherConsumables_Status_Wastebox;
                case StatusType.FuserStatus: return Properties.Resources.OtherConsumables_Status_Fuser;
                case StatusType.LaserStatus: return Properties.Resources.OtherConsumables_Status_Laser;
                case StatusType.Pf1Status: return Properties.Resources.OtherConsumables_Status_Pfkit1;
                case StatusType.Pf2Status: return Properties.Resources.OtherConsumables_Status_Pfkit2;
                case StatusType.Pf3Status: return Properties.Resources.OtherConsumables_Status_Pfkit3;
                case StatusType.Pf4Status: return Properties.Resources.OtherConsumables_Status_Pfkit4;
                case StatusType.Pf5Status: return Properties.Resources.OtherConsumables_Status_Pfkit5;
                case StatusType.PfMpStatus: return Properties.Resources.OtherConsumables_Status_PfkitMP;
                default: return Properties.Resources.OtherConsumables_Status_Drum;
            }
        }

        /// <summary>The supplies and parts of the device at one maintenance status level.</summary>
        public static ConsumablesInfo GetConsumablesInfo(DeviceData d, MaintenanceConstants.StatusLevel level)
        {
            var info = new ConsumablesInfo();
            // A missing or unreadable maintenance string gives empty lists, and the text is still
            // made.
            var maintenance = LogMibParser.ConvLikeMaintenanceInfo(d.BrInfoMaintenanceHexString) ?? new Dictionary<int, string>();
            // Statuses are compared in their text form.
            var levelText = LogMibParser.StatusInt2String[(uint)level];
            for (var i = 0; i < ConsumableStatusIds.Length; i++)
            {
                if (!maintenance.TryGetValue(ConsumableStatusIds[i], out var status) || status != levelText)
                {
                    continue;
                }

                var type = (StatusType)i;
                // Relies on the four ink/toner values coming first in StatusType.
                if (type <= StatusType.InkTonerYStatus)
                {
                    info.ColorList.Add(type);
                }
                else
                {
                    info.OthersConsumablesList.Add((type, ConsumableName(type)));
                }
            }

            // Ink models label colours as ink, and all others as toner.
            info.CreateOtherConsumablesText(d.ModelType == Umbrella.Common.Data.Device.ModelType.Ink ? Properties.Resources.Color_Status_Ink : Properties.Resources.Color_Status_Toner);
            return info;
        }

        /// <summary>Takes the values of the device data into the shown properties.</summary>
        public void UpdateDeviceData(DeviceData d)
        {
            // Data is set first, so everything read through it afterwards sees the new device.
            Data = d;
            MachineId.Value = d.MachineId;
            NodeName.Value = d.NodeName;
            ModelName.Value = d.ModelName;
            SerialNumber.Value = d.Serial;
            IpAddress.Value = d.Ip;
            MacAddress.Value = d.MacAddress;
            Location.Value = d.Location;
            Contact.Value = d.Contact;
            SubnetMask.Value = d.SubnetMask;
            Gateway.Value = d.Gateway;
            MainFirmwareVersion.Value = d.MainFirmwareVersion;
            SubFirmwareVersion.Value = d.SubFirmwareVersion;
            CommunicationType.Value = d.CommunicationType;
            DeviceMaker.Value = d.DeviceMaker;
            ModelType.Value = d.ModelType;
            BootMethod.Value = d.BootMethod;
            SchemaVersion.Value = d.SchemaVersion;
            // Null shows empty, zero shows Off, and anything else shows On.
            CustomUiLockState.Value = d.CustomUiLockState == null ? string.Empty : d.CustomUiLockState != 0 ? Properties.Resources.Common_Text_On : Properties.Resources.Common_Text_Off;
            CustomUiActivation.Value = d.CustomUiSupport;
            OdmMassDeploymentVersion.Value = d.OdmMassDeploymentVersion;
            LowStatusConsumables.Value = GetConsumablesInfo(d, MaintenanceConstants.StatusLevel.NearEnded);
            EndStatusConsumables.Value = GetConsumablesInfo(d, MaintenanceConstants.StatusLevel.Ended);
            IsPasswordLock.Value = d.IsPasswordLock;
            CryptPjlSupport.Value = d.CryptPjlSupport;
            LightSolutionSupport.Value = d.LightSolutionSupport;
            LightSolutionNeedRecovery.Value = d.LightSolutionNeedRecovery;
            NewFirmwareIsAvailableFlag.Value = d.NewFirmwareIsAvailableFlag;
            IsSupportOdmTypeDeployment.Value = d.IsSupportOdmTypeDeployment;
            PhoenixCapability.Value = d.PhoenixCapability;
            DeviceMasterSettingsProfileId.Value = d.DeviceMasterSettingsProfileId;
            DeviceMasterSettingsProfileString.Value = d.DeviceMasterSettingsProfileString;
            ManageCertificateProfileId.Value = d.ManageCertificateProfileId;
            ManageCertificateProfileString.Value = d.ManageCertificateProfileString;
            SupplyCartridgeNumberC.Value = d.SupplyCartridgeNumberC;
            SupplyCartridgeNumberM.Value = d.SupplyCartridgeNumberM;
            SupplyCartridgeNumberY.Value = d.SupplyCartridgeNumberY;
            SupplyCartridgeNumberK.Value = d.SupplyCartridgeNumberK;
            AzureProfile.Value = d.AzureProfile;
            NeedUpdateCertificateFlag.Value = d.NeedUpdateCertificateFlag;
            CertificateUpdatesList.Value = d.CertificateUpdatesList;
            TonerInkVolume.Value = new SupplyInfo(d);
            // The data's profile lists must not be null. Each collection is cleared and refilled,
            // raising one change notice per item.
            DeviceLogProfiles.Clear();
            d.DeviceLogProfiles.ForEach(DeviceLogProfiles.Add);
            NotificationProfiles.Clear();
            d.NotificationProfiles.ForEach(NotificationProfiles.Add);
            // ToStatus never gives UnConfigured, so each update sets IsUnConfigured to false. A
            // caller passing UnConfigured to ChangeStatus sets it.
            ChangeStatus(ToStatus(d));
        }

        /// <summary>The list's status of a device, from its connection and status color.</summary>
        public static DeviceStatus ToStatus(DeviceData d)
        {
            // A lost connection outweighs any status color.
            if (!d.Connected)
            {
                return DeviceStatus.ConnectionError;
            }
            switch (d.DeviceStatusColor)
            {
                case DeviceStatusColor.ErrorColor: return DeviceStatus.Error;
                case DeviceStatusColor.WarningColor: return DeviceStatus.Warning;
                // Any other color counts as ready.
                default: return DeviceStatus.Ready;
            }
        }

        public void ChangeStatus(DeviceStatus status)
        {
            Status.Value = status;
            // IsUnConfigured follows the status given here.
            IsUnConfigured.Value = status == DeviceStatus.UnConfigured;
        }

        public void DisposeIObservable()
        {
            // Ends the forwarding of changes. The subject itself is not completed.
            _changes.ForEach(d => d.Dispose());
            PropertyChangedObservableSubject?.Dispose();
        }
    }

    /// <summary>A row of a device's detail list.</summary>
    public class DevicePropertyRow
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}
