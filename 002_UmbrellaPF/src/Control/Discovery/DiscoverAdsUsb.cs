using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.Discovery
{
    /// <summary>
    /// Search of the USB devices reached through their WinUSB vendor interface (no printer
    /// driver): each device's MIBs are read over PML and turned into a DeviceData, as the network
    /// search does with SNMP.
    /// </summary>
    public static class DiscoverAdsUsb
    {
        /// <summary>Every WinUSB device that answers the PML read with a model name.</summary>
        public static Task<Tuple<int, List<DeviceData>>> Discover()
        {
            return Task.Run(() =>
            {
                var devices = new List<DeviceData>();
                foreach (var info in USBDevice.GetDevices(BrWinUsbPrintSocket.Guid))
                {
                    try
                    {
                        using (var dev = new USBDevice(info))
                        {
                            var (found, device) = GetAdsUsbDeviceWithPml(info, dev, dev.Interfaces.Find(USBBaseClass.VendorSpecific));
                            if (found)
                            {
                                devices.Add(device);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A device that cannot be opened is not listed.
                    }
                }

                return new Tuple<int, List<DeviceData>>(0, devices);
            });
        }

        public static async Task<(int TargetCount, int DeviceCount)> SearchAdsUsbDeviceAsync(Action<DeviceData> callbackAction)
        {
            var (_, devices) = await Discover().ConfigureAwait(false);
            devices.ForEach(callbackAction);
            return (devices.Count, devices.Count);
        }

        /// <summary>The device behind a WinUSB vendor interface, read over PML; false when it gives none.</summary>
        public static (bool, DeviceData) GetAdsUsbDeviceWithPml(USBDeviceInfo info, USBDevice dev, USBInterface intf)
        {
            if (intf == null)
            {
                return (false, null);
            }

            var oids = DiscoverNetwork.DeviceMibIds.Select(MibUtil.ConvertMibId2Oid).ToList();
            var values = PmlUtil.GetPmlDataAdsUsb(dev, oids)
                .Where(x => !string.IsNullOrEmpty(x.Value))
                .ToDictionary(x => x.Key, x => x.Value);
            var device = new DiscoverAzure().ParseDeviceData(values, ConnectionType.Usb);
            if (string.IsNullOrEmpty(device.ModelName))
            {
                return (false, null);
            }

            device.CommunicationType = CommunicationType.Usb;
            return (true, device);
        }
    }
}
