/*
 * Presents one SettingProfile as a bindable row, with most displayed values projected from a
 * single Subject that carries the profile. Each method that changes the profile pushes it again
 * with OnNext, so every projection is recomputed from the current object. The editable password
 * and setting-file fields also write user edits back into the profile, skipping values that
 * already match. Re-discovery scans only the channel the device is on and replaces the device
 * data. Per-mode results are kept in a dictionary, and setting them pushes the profile too, which
 * rebuilds the Notification value.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.BusinessLogic.Discovery;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;

namespace MassDeploymentTool.ViewModels
{
    public class SettingProfileDispObj : PropertyChangedObservableViewModel
    {
        public enum DeployStatusType
        {
            Normal,
            DeploySuccess,
            Error,
            GetDeviceInformationNow,
        }

        /// <summary>
        /// Guards Dispose so a second call does nothing and base.Dispose runs only once.
        /// </summary>
        private bool disposedValue;

        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

        public ReactiveProperty<DeployStatusType> DeployStatus { get; } = new ReactiveProperty<DeployStatusType>();

        /// <summary>
        /// The Subject holds no current value and replays nothing, so a projection receives only
        /// pushes made after it subscribes; every projection must therefore be created before the
        /// first OnNext in the constructor.
        /// </summary>
        private Subject<SettingProfile> SettingsProfileSubject = new Subject<SettingProfile>();

        /// <summary>
        /// Holds at most one result per mode; a missing key means the mode has no result.
        /// SetResultByMode removes the key to clear it.
        /// </summary>
        private readonly Dictionary<IMode, ResultType> resultTypeByMode = new Dictionary<IMode, ResultType>();

        public ReactiveProperty<string> SettingFileNodeNameWired { get; }

        public ReactiveProperty<string> SettingFileNodeNameWireless { get; }

        public ReactiveProperty<string> SettingFileContact { get; }

        public ReactiveProperty<string> SettingFileLocation { get; }

        public ReadOnlyReactiveProperty<bool> CanOverwriteSettingFile { get; }

        /// <summary>
        /// Throws before changing anything when data is null. Otherwise the ExtraSettings object is
        /// replaced as a whole, so earlier edits to the four setting-file fields are discarded, and
        /// the push refreshes those fields and CanOverwriteSettingFile.
        /// </summary>
        public void SetOverwritableJsonData(OverwritableJsonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            SettingProfile.ExtraSettings = new ExtraSettingProfile
            {
                LanNodeName = data.NodeNameWired,
                WlanNodeName = data.NodeNameWireless,
                Contact = data.Contact,
                Location = data.Location,
            };
            SettingsProfileSubject.OnNext(SettingProfile);
        }

        /// <summary>
        /// With ExtraSettings null, CanOverwriteSettingFile becomes false and the four setting-file
        /// fields show null; the write-back subscriptions then ignore edits because their null
        /// check fails.
        /// </summary>
        public void ResetOverwritableJsonData()
        {
            SettingProfile.ExtraSettings = null;
            SettingsProfileSubject.OnNext(SettingProfile);
        }

        public SettingProfileDispObj(SettingProfile settingProfile)
        {
            SettingProfile = settingProfile;

            DeployStatus.Value = DeployStatusType.Normal;

            // Each ToReadOnlyReactiveProperty subscribes to the Subject at once and keeps the last
            // pushed value for binding.
            NodeName = SettingsProfileSubject.Select(s => DeviceProfileHelper.GetNodeName(s.DeviceInformation)).ToReadOnlyReactiveProperty();
            ModelName = SettingsProfileSubject.Select(s => s.DeviceInformation.ModelName).ToReadOnlyReactiveProperty();
            IPAddressOrUSB = SettingsProfileSubject.Select(s => DeviceProfileHelper.GetIPAddressOrUSB(s.DeviceInformation)).ToReadOnlyReactiveProperty();
            MacAddress = SettingsProfileSubject.Select(s => DeviceProfileHelper.GetMacAddress(s.DeviceInformation)).ToReadOnlyReactiveProperty();
            SerialNumber = SettingsProfileSubject.Select(s => s.DeviceInformation.SerialNumber).ToReadOnlyReactiveProperty();
            JsonSchemaVersion = SettingsProfileSubject.Select(s => s.DeviceInformation.JsonSchemaVersion).ToReadOnlyReactiveProperty();
            // A writable property, unlike its neighbours: the profile's value flows in on each
            // push, and edits flow back through the subscription set up below.
            DevicePassword = SettingsProfileSubject.Select(s => s.DeviceInformation.DevicePassword).ToReactiveProperty();
            // A USB connection with schema version above zero forces true. For example, USB with
            // version 2 gives true, while USB with version 0 or any network device uses the stored
            // PasswordProtected. The property pattern also fails when Interface is null, which
            // falls back to the stored value.
            PasswordProtected = SettingsProfileSubject.Select(s => s.DeviceInformation.Interface is { Connection: DeviceInterface.ConnectionType.USB } && s.DeviceInformation.JsonSchemaVersion > 0
                ? true
                : s.DeviceInformation.PasswordProtected).ToReadOnlyReactiveProperty();
            CanOverwriteSettingFile = SettingsProfileSubject.Select(s => s?.ExtraSettings != null).ToReadOnlyReactiveProperty();
            // SendFilePath and SettingFilePath come from the same SettingFileData.FullName, so
            // they always hold the same path; both are null when no setting file is set.
            SendFilePath = SettingsProfileSubject.Select(s => s.SettingFileData?.FullName).ToReadOnlyReactiveProperty();
            SendFileName = SendFilePath.Select(p => Path.GetFileName(p)).ToReadOnlyReactiveProperty();

            SettingFilePath = SettingsProfileSubject.Select(s => s.SettingFileData?.FullName).ToReadOnlyReactiveProperty();
            SettingFileName = SettingFilePath.Select(p => Path.GetFileName(p)).ToReadOnlyReactiveProperty();

            SettingFileNodeNameWired = SettingsProfileSubject.Select(s => s.ExtraSettings?.LanNodeName).ToReactiveProperty();
            SettingFileNodeNameWireless = SettingsProfileSubject.Select(s => s.ExtraSettings?.WlanNodeName).ToReactiveProperty();
            SettingFileContact = SettingsProfileSubject.Select(s => s.ExtraSettings?.Contact).ToReactiveProperty();
            SettingFileLocation = SettingsProfileSubject.Select(s => s.ExtraSettings?.Location).ToReactiveProperty();
            // A new NotificationPerMode is built from this object on every push, including those
            // from SetResultByMode.
            Notification = SettingsProfileSubject.Select(s => new NotificationPerMode(this)).ToReadOnlyReactiveProperty();

            // This first push fills every projection; it comes after all of them exist and before
            // the write-back subscriptions, so their filters see the profile's own values.
            SettingsProfileSubject.OnNext(SettingProfile);
            // The filter compares against the stored password, so values that came from the
            // profile itself, including the initial one, are not written back. Only a differing
            // value is copied to Profile.Device, when a Profile exists, and to DeviceInformation.
            DevicePassword.Where(x => SettingProfile.DeviceInformation.DevicePassword != x)
                  .Subscribe(x =>
                  {
                      // for SNMP protocol
                      if (SettingProfile.Profile != null)
                      {
                          SettingProfile.Profile.Device.DevicePassword = x;
                      }

                      // for USB protocol
                      SettingProfile.DeviceInformation.DevicePassword = x;
                  });

            // The same write-back pattern for the four setting-file fields. The ExtraSettings null
            // check runs first so the comparison never dereferences null after a reset.
            SettingFileNodeNameWired.Where(_ => SettingProfile.ExtraSettings != null).Where(x => SettingProfile.ExtraSettings.LanNodeName != x).Subscribe(x => SettingProfile.ExtraSettings.LanNodeName = x);
            SettingFileNodeNameWireless.Where(_ => SettingProfile.ExtraSettings != null).Where(x => SettingProfile.ExtraSettings.WlanNodeName != x).Subscribe(x => SettingProfile.ExtraSettings.WlanNodeName = x);
            SettingFileContact.Where(_ => SettingProfile.ExtraSettings != null).Where(x => SettingProfile.ExtraSettings.Contact != x).Subscribe(x => SettingProfile.ExtraSettings.Contact = x);
            SettingFileLocation.Where(_ => SettingProfile.ExtraSettings != null).Where(x => SettingProfile.ExtraSettings.Location != x).Subscribe(x => SettingProfile.ExtraSettings.Location = x);

            OnPropertyInitialized();
        }

        /// <summary>
        /// Finds the device again using only the channel it was first found on. Returns false when
        /// discovery fails or is cancelled.
        /// </summary>
        public async Task<bool> UpdateDeviceSettingProfileAsync(CancellationToken? cancelToken = null)
        {
            // Loads a fresh configuration and clears its IP ranges, so the scan targets only the
            // one device chosen below.
            var cc = new ConfigurationControlLoader().Load();
            cc.SectionDeviceTargetIpRanges.Clear();
            var sdt = cc.SectionDeviceTarget;
            {
                // Every discovery channel is switched off, then exactly one is enabled: USB for a
                // USB device, unicast to a single address otherwise.
                sdt.EnableBroadcast = sdt.EnableUnicast = sdt.EnableUsb = sdt.EnableSolvadex = false;
                if (SettingProfile.DeviceInformation.Interface.Connection == DeviceInterface.ConnectionType.USB)
                {
                    sdt.EnableUsb = true;
                }
                else
                {
                    sdt.EnableUnicast = true;
                    // Prefers the device data inside Profile when one exists; otherwise it is
                    // converted from DeviceInformation.
                    var d = SettingProfile.Profile != null ? SettingProfile.Profile.Device : SettingProfile.DeviceInformation.ToDeviceData();
                    sdt.UnicastAddresses.Clear();
                    // IP Addressが指定されていると、Deployが行われなかったケースがあり(40802やWN1110GBL-BK)、nodeNameを優先して指定に変更
                    sdt.UnicastAddresses.Add(d.NodeName ?? d.Ip);
                }
            }
            try
            {
                // The callback runs for each device found. A device it does not skip overwrites
                // the profile, so with several matches the last one wins. A scan with no match
                // still returns true and leaves the profile as it was.
                await new Discovery().DiscoverDeviceAsync(deviceData =>
                {
                    // Over USB, the model name is the only identity available before the serial
                    // check, so other models are skipped.
                    if (sdt.EnableUsb && deviceData.ModelName != SettingProfile.DeviceInformation.ModelName)
                    {
                        return;
                    }
                    // The serial check applies only when a serial is known; with an empty serial,
                    // any device that reaches here is accepted.
                    if (!string.IsNullOrEmpty(SettingProfile.DeviceInformation.SerialNumber) && deviceData.Serial != SettingProfile.DeviceInformation.SerialNumber)
                    {
                        return;
                    }

                    // The stored password is kept only when the found device reports a lock;
                    // otherwise it is cleared to the default.
                    deviceData.DevicePassword = deviceData.IsPasswordLock ? SettingProfile.DeviceInformation.DevicePassword : default;
                    SettingProfile.DeviceInformation = deviceData.ToDeviceProfile();
                    // The new DeviceSettingProfile takes the current setting file and password, so
                    // SetSettingFile must run first for a chosen file to be included.
                    SettingProfile.Profile = new DeviceSettingProfile(deviceData, SettingProfile.SettingFileData, SettingProfile.SettingPassword);
                }, cc, cancelToken ?? CancellationToken.None).ConfigureAwait(false);
                // The profile is pushed whether discovery completes or fails, so the bound
                // properties show whatever was updated.
                SettingsProfileSubject.OnNext(SettingProfile);
            }
            catch
            {
                SettingsProfileSubject.OnNext(SettingProfile);
                return false;
            }
            return true;
        }

        public SettingProfile SettingProfile { get; }

        public void SetSettingFile(ISettingFile settingFile)
        {
            if (settingFile == null)
            {
                throw new ArgumentNullException(nameof(settingFile));
            }

            // Only an EdpkFile supplies a password; any other file type clears it to null.
            SettingProfile.SettingPassword = (settingFile as EdpkFile)?.Password;

            // A JSON setting file brings overwritable data; if that data is null,
            // SetOverwritableJsonData throws before SettingFileData is rebuilt.
            if (settingFile is ISettingJsonFile edpkSetting)
            {
                SetOverwritableJsonData(edpkSetting.OverwritableData);
            }
            else
            {
                ResetOverwritableJsonData();
            }

            // Built after ExtraSettings is set so it receives the object that the branch above
            // just assigned or cleared.
            SettingProfile.SettingFileData = new SettingFileData(settingFile.FileInformation, SettingProfile.ExtraSettings, default(Dictionary<string, string>));

            // An Error status survives a change of file; any other status returns to Normal.
            if (DeployStatus.Value != DeployStatusType.Error)
            {
                DeployStatus.Value = DeployStatusType.Normal;
            }
            // Pushed again because SettingFileData changed after the push inside the branch above,
            // and the file path properties depend on it.
            SettingsProfileSubject.OnNext(SettingProfile);
        }

        public ReadOnlyReactiveProperty<string> SendFilePath { get; }

        public ReadOnlyReactiveProperty<string> SendFileName { get; }

        public ReadOnlyReactiveProperty<string> SettingFilePath { get; }

        public ReadOnlyReactiveProperty<string> SettingFileName { get; }

        public ReadOnlyReactiveProperty<string> NodeName { get; }

        public ReadOnlyReactiveProperty<string> ModelName { get; }

        public ReadOnlyReactiveProperty<string> IPAddressOrUSB { get; }

        public ReadOnlyReactiveProperty<string> MacAddress { get; }

        public ReadOnlyReactiveProperty<string> SerialNumber { get; }

        public ReadOnlyReactiveProperty<int> JsonSchemaVersion { get; }

        public ReactiveProperty<string> DevicePassword { get; }

        public ReadOnlyReactiveProperty<bool?> PasswordProtected { get; }

        public ReadOnlyReactiveProperty<NotificationPerMode> Notification { get; }

        /// <summary>
        /// Passing no result clears that mode's entry; either way the push rebuilds Notification.
        /// </summary>
        public void SetResultByMode(IMode mode, ResultType? resultType = null)
        {
            if (resultType is { } result)
            {
                resultTypeByMode[mode] = result;
            }
            else
            {
                resultTypeByMode.Remove(mode);
            }
            SettingsProfileSubject.OnNext(SettingProfile);
        }

        internal bool TryGetResultByMode(IMode mode, out ResultType resultType)
        {
            return resultTypeByMode.TryGetValue(mode, out resultType);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposes the listed properties, then the Subject; after that, OnNext on the
                    // Subject throws ObjectDisposedException.
                    var disposables = new IDisposable[]
                    {
                        IsSelected,
                        DeployStatus,
                        SendFilePath,
                        SendFileName,
                        SettingFilePath,
                        SettingFileName,
                        NodeName,
                        ModelName,
                        IPAddressOrUSB,
                        MacAddress,
                        SerialNumber,
                        JsonSchemaVersion,
                        DevicePassword,
                        PasswordProtected,
                    };
                    disposables.ToList().ForEach(d => d.Dispose());

                    SettingsProfileSubject.Dispose();
                }
                disposedValue = true;
                base.Dispose(disposing);
            }
        }
    }
}
