/*
 * Lets the user edit network and identity settings (address, subnet mask, gateway, boot method,
 * node name, location, contact) for one or more selected devices. The constructor fills the fields
 * from a lone selected device and works out which fields are enabled or visible from the device
 * count, status and communication type. It then builds an edit command that can run while at least
 * one of four check boxes is ticked. Running it validates the input and sends one platform call,
 * split by whether any device is unconfigured. Success and cancel both feed one shared result
 * stream that navigates back.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Bralenix.Models;
using Bralenix.Models.Filtering;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Bralenix.Views.Pages.PageNavigations;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Device list, configuration and the password and support helpers used below come through the
    /// CreateTaskCommonViewModel base.
    /// </summary>
    public class EditDeviceSettingsPageViewModel : CreateTaskCommonViewModel
    {
        public string Title { get { return Resources.Common_Task_Edit; } }
        public ReactiveCommand EditDeviceSettingsCommand { get; }
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<IPAddress> IpAddress { get; } = new ReactiveProperty<IPAddress>();
        public ReactiveProperty<IPAddress> SubnetMask { get; } = new ReactiveProperty<IPAddress>();
        public ReactiveProperty<IPAddress> Gateway { get; } = new ReactiveProperty<IPAddress>();
        public ReactiveProperty<string> NodeName { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Location { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Contact { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool> BootMethodIsChecked { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> NodeNameIsChecked { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> LocationIsChecked { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> ContactIsChecked { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<BootMethod> BootMethod { get; } = new ReactiveProperty<BootMethod>();
        /// <summary>
        /// These three flags start true and are overwritten in the constructor from the selected
        /// devices.
        /// </summary>
        public ReactiveProperty<bool> BootMethodIsEnabled { get; } = new ReactiveProperty<bool>(true, mode: ReactivePropertyMode.Default );
        public ReactiveProperty<bool> NodeNameIsEnabled { get; } = new ReactiveProperty<bool>(true, mode: ReactivePropertyMode.Default );
        public ReactiveProperty<bool> LocationAndContactIsEnabled { get; } = new ReactiveProperty<bool>(true, mode: ReactivePropertyMode.Default);
        private IObservable<bool> EditDeviceSettingsCommandResultObservable { get; }
        /// <summary>
        /// Fed only by a successful edit, and always with true; the constructor exposes it as the
        /// result source.
        /// </summary>
        private Subject<bool> EditDeviceSettingsCommandResultSubject { get; } = new Subject<bool>();
        /// <summary>
        /// Visible unless every device is not supported or supports ODM type deployment; see the
        /// constructor.
        /// </summary>
        public ReactiveProperty<System.Windows.Visibility> BootMethodIsVisibility { get; } = new ReactiveProperty<System.Windows.Visibility>(System.Windows.Visibility.Visible, mode: ReactivePropertyMode.Default );
        /// <summary>
        /// The EditDeviceSettingsPage View Model's constructor.
        /// </summary>
        /// <param name="service">This class can do page transition processing.</param>
        /// <param name="checkedDeviceList">The target device list.</param>
        /// <param name="configuration">The configuration control.</param>
        public EditDeviceSettingsPageViewModel(IPageNavigationService service, DeviceFilterList checkedDeviceList, ConfigurationControl configuration)
            : base(service, checkedDeviceList, configuration)
        {
            #region Initialize screen items.

            if (TargetDeviceList.List.Count == 1)
            {
                IpAddress.Value = StringToIpAddress(TargetDeviceList.List[0].IpAddress.Value);
                SubnetMask.Value = StringToIpAddress(TargetDeviceList.List[0].SubnetMask.Value);
                Gateway.Value = StringToIpAddress(TargetDeviceList.List[0].Gateway.Value);
                NodeName.Value = TargetDeviceList.List[0].NodeName.Value;
                Location.Value = TargetDeviceList.List[0].Location.Value;
                Contact.Value = TargetDeviceList.List[0].Contact.Value;
                BootMethod.Value = TargetDeviceList.List[0].BootMethod.Value;

                var firstItem = TargetDeviceList.List.First();
                // The single-device case passes false to the support check, while the multi-device
                // loop passes true.
                if (!firstItem.IsEditDeviceSettingsSupported(false))
                {
                    SupportVisible(firstItem, false);
                }
                else
                {
                    SupportCollapsed(firstItem);
                }
            }
            else if (TargetDeviceList.List.Count > 1)
            {
                foreach (var device in TargetDeviceList.List)
                {
                    if (!device.IsEditDeviceSettingsSupported(true))
                    {
                        SupportVisible(device, false);
                    }
                    else
                    {
                        SupportCollapsed(device);
                    }
                }

                // Set only for a multi-device selection: visible if at least one device was marked
                // NotSupported by the loop above.
                SupportVisibility.Value = TargetDeviceList.List.ToList().Any(n => n.Support.Value == NotSupported) ? System.Windows.Visibility.Visible: System.Windows.Visibility.Collapsed;
            }

            // Ticking boot method up front for an unconfigured device makes the edit command
            // executable at once.
            BootMethodIsChecked.Value = TargetDeviceList.List.Any(x => x.Status.Value == DeviceStatus.UnConfigured);

            // Count <= 1 also holds for an empty list, and All is true on empty, so nothing
            // selected leaves this enabled.
            BootMethodIsEnabled.Value = TargetDeviceList.List.Count <= 1 && TargetDeviceList.List.All(x => x.CommunicationType.Value != CommunicationType.None);

            // Node name additionally needs every device configured; two devices, or one
            // unconfigured device, disable it.
            NodeNameIsEnabled.Value = TargetDeviceList.List.Count <= 1 && TargetDeviceList.List.All(x => x.CommunicationType.Value != CommunicationType.None)
                                                                       && TargetDeviceList.List.All(x => x.Status.Value != DeviceStatus.UnConfigured);

            // Unlike the two flags above, location and contact stay editable for any number of
            // devices unless one is unconfigured.
            LocationAndContactIsEnabled.Value = TargetDeviceList.List.All(x => x.Status.Value != DeviceStatus.UnConfigured);

            BootMethodIsVisibility.Value = TargetDeviceList.List
                                .ToList().Any( n => n.Support.Value != NotSupported && !n.IsSupportOdmTypeDeployment.Value) ?
                                    System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            #endregion
            #region Registered Command
            // Each ReactiveProperty replays its current value on subscription, so CombineLatest
            // yields at once and the command is enabled exactly while at least one box is ticked.
            EditDeviceSettingsCommand = new[]
             {
                BootMethodIsChecked,
                NodeNameIsChecked,
                LocationIsChecked,
                ContactIsChecked,
            }.CombineLatest(
                canExecutes => canExecutes.Aggregate((x, y) => x || y)
                ).ToReactiveCommand();


            // The handler is async; ConfigureAwait(true) below resumes it on the captured UI
            // context, so dialogs and the success signal run there.
            EditDeviceSettingsCommand.Subscribe(async _ =>
            {
                bool unConfiguredFlg = TargetDeviceList.List.Any(x => x.Status.Value == DeviceStatus.UnConfigured);

                // Null location or contact is replaced by an empty string before validation and
                // sending.
                Location.Value = Location.Value ?? string.Empty;
                Contact.Value = Contact.Value ?? string.Empty;
                // CheckSettings shows its own error dialog; returning here leaves the page open
                // for correction.
                if(!CheckSettings(unConfiguredFlg))
                {
                    return;
                }

                int ret;
                if (unConfiguredFlg)
                {
                    var device = TargetDeviceList.List.First(d => d.Status.Value == DeviceStatus.UnConfigured);
                    // Only the first unconfigured device's MAC address and maker go out with the call, but the
                    // ID list holds every unconfigured device. Configured devices in a mixed
                    // selection are skipped on this path.
                    ret = await PlatformAccess.Instance.SnmpSetUnConfigureDeviceAsync(TargetDeviceList.List.Where(d => d.Status.Value == DeviceStatus.UnConfigured).Select(x => x.MachineId.Value).ToList(), device.MacAddress.Value, IpAddressToString(IpAddress.Value), IpAddressToString(SubnetMask.Value), IpAddressToString(Gateway.Value), (int)BootMethod.Value, device.DeviceMaker.Value).ConfigureAwait(true);
                    // -1 is the failure value; after the dialog, execution still reaches the log
                    // and success signal below.
                    if (ret == -1)
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, System.Windows.Application.Current.MainWindow);
                    }
                }
                else
                {
                    // Only configured devices are sent here; each value travels with a flag, and
                    // address, mask, gateway and boot method all reuse BootMethodIsChecked as
                    // theirs.
                    ret = await PlatformAccess.Instance.SnmpAsync(TargetDeviceList.List.Where(dev => dev.Status.Value != DeviceStatus.UnConfigured).Select(x => x.MachineId.Value).ToList(),
                        BootMethodIsChecked.Value,
                        IpAddressToString(IpAddress.Value),
                        BootMethodIsChecked.Value,
                        IpAddressToString(SubnetMask.Value),
                        BootMethodIsChecked.Value,
                        IpAddressToString(Gateway.Value),
                        BootMethodIsChecked.Value,
                        (int)BootMethod.Value,
                        NodeNameIsChecked.Value,
                        NodeName.Value,
                        LocationIsChecked.Value,
                        Location.Value,
                        ContactIsChecked.Value,
                        Contact.Value,
                        DevicePassword.Value).ConfigureAwait(true);

                    if (ret == -1)
                    {
                        new MainWindowService().ShowErrorDialog(Resources.Message_Error_BackgroundService, System.Windows.Application.Current.MainWindow);
                        // Returning skips the success signal, so the page stays open after a
                        // failed call.
                        return;
                    }
                }
                Logger.Debug(LogCategory.ProcessingControl, "Edit Device Settings:");

                // Emitting true drives ResultObservable, which navigates back.
                EditDeviceSettingsCommandResultSubject.OnNext(true);
         
            });

            EditDeviceSettingsCommandResultObservable = EditDeviceSettingsCommandResultSubject;

            // Success maps to true and cancel to false; Publish with RefCount runs GoBack once per
            // event however many subscribers share it, but only while at least one is subscribed.
            ResultObservable = EditDeviceSettingsCommandResultObservable
                .Where(r => r)
                .Select(_ => true)
                .Merge(CancelCommand.Select(_ => false))
                .Do(_ => service?.GoBack())
                .Publish()
                .RefCount();
            #endregion
        }

        /// <summary>
        /// string to IpAddress
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public System.Net.IPAddress StringToIpAddress(string ipAddress)
        {
            if(!IPAddress.TryParse(ipAddress, out IPAddress ipaddress))
            {
                return IPAddress.Parse("0.0.0.0");
            }
            return ipaddress;
        }

        /// <summary>
        /// IpAddress to String
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private string IpAddressToString(IPAddress ipAddress)
        {
            return ipAddress?.ToString() ?? "0.0.0.0";
        }

        /// <summary>
        /// Setting Check
        /// </summary>
        private bool CheckSettings(bool unConfiguredFlg)
        {
            // Ip Check
            if (IpAddress.Value != null && IpAddress.Value.ToString() != string.Empty && !Regex.IsMatch(IpAddress.Value.ToString(), @"^(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])$"))
            {
                // Address, mask and gateway form an else-if chain, so only the first bad value is
                // reported; every check shows the same Message_Error_Ip text. The final password
                // check is skipped when unConfiguredFlg is set.
                MessageUtil.ShowMessage(System.Windows.Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Error_Ip, MessageDialogViewModel.MessageType.Error);          
                return false;
            }

            // Submask Check
            else if (SubnetMask.Value != null && SubnetMask.Value.ToString() != string.Empty && !Regex.IsMatch(SubnetMask.Value.ToString(), @"^(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])$"))
            {
                // The pattern needs four dotted decimal octets of 0–255, so an IPv6 value such as
                // "::1" is rejected here.
                MessageUtil.ShowMessage(System.Windows.Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Error_Ip, MessageDialogViewModel.MessageType.Error);          
                return false;
            }

            // Gateway Check
            else if (Gateway.Value != null && Gateway.Value.ToString() != string.Empty && !Regex.IsMatch(Gateway.Value.ToString(), @"^(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])\.(\d|[01]?\d\d|2[0-4]\d|25[0-5])$"))
            {
                MessageUtil.ShowMessage(System.Windows.Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Error_Ip, MessageDialogViewModel.MessageType.Error);          
                return false;
            }

            // NodeName Check
            if (NodeNameIsChecked.Value)
            {
                // A node name is 1–32 characters: a letter or digit, then up to 31 letters,
                // digits, underscores or hyphens; "Printer-01" passes, "-abc" fails. Only checked
                // when the box is ticked.
                if (string.IsNullOrEmpty(NodeName.Value) || !Regex.IsMatch(NodeName.Value, @"^[A-Za-z0-9][A-Za-z0-9_\x2d]{0,31}$"))
                {
                    MessageUtil.ShowMessage(System.Windows.Application.Current.MainWindow, Resources.Common_Application_Title, Resources.Message_Error_Ip, MessageDialogViewModel.MessageType.Error);          
                    return false;
                }
            }

            // Password Check
            return unConfiguredFlg || CheckPassword();
        }
    }
}
