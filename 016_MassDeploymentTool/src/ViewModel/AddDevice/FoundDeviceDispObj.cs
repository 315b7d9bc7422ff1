/*
 * Wraps one DeviceData as a display row. It exposes read-only text columns, a selection flag, a
 * case-insensitive keyword match across all columns, and an extension that gives the IP-or-USB
 * column a sort key.
 */
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.ViewModels.Helper;
using Reactive.Bindings;
using System;
using Umbrella.Common.Data.Device;

namespace MassDeploymentTool.ViewModels.AddDevice
{
    public class FoundDeviceDispObj : PropertyChangedObservableViewModel
    {
        /// <summary>
        /// Assigned only in the constructor; all columns read through it.
        /// </summary>
        public DeviceData DeviceData { get; private set; }

        public String NodeName
        {
            get
            {
                return this.DeviceData.NodeName;
            }
        }

        public String ModelName
        {
            get
            {
                return this.DeviceData.ModelName;
            }
        }

        /// <summary>
        /// Computed by the helper on every read, not cached.
        /// </summary>
        public String IPAddressOrUSB
        {
            get
            {
                return DeviceDataHelper.GetIPAddressOrUSB(this.DeviceData);
            }
        }

        public String SerialNumber
        {
            get
            {
                return this.DeviceData.Serial;
            }
        }

        public String MACAddress
        {
            get
            {
                return this.DeviceData.MacAddress;
            }
        }

        public FoundDeviceDispObj(DeviceData deviceData)
        {
            this.DeviceData = deviceData;
            this.OnPropertyInitialized();
        }

        /// <summary>
        /// Read by the add-device window to decide add-enablement and the all-check state.
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>();

        public bool ContainsKeywordInElements(string keyword)
        {
            // A null keyword throws, so callers must pass a string.
            if(keyword == null) { throw new ArgumentNullException(nameof(keyword)); }

            // Both sides are upper-cased invariantly: keyword "ab" matches a MAC "00:1A:AB:..".
            // Null columns are skipped, and the first hit short-circuits.
            String upper = keyword.ToUpperInvariant();

            if (( this.NodeName                  != null && this.NodeName.ToUpperInvariant().Contains(upper)                  )
             || ( this.ModelName                 != null && this.ModelName.ToUpperInvariant().Contains(upper)                 )
             || ( this.IPAddressOrUSB            != null && this.IPAddressOrUSB.ToUpperInvariant().Contains(upper)            )
             || ( this.SerialNumber              != null && this.SerialNumber.ToUpperInvariant().Contains(upper)              )
             || ( this.MACAddress                != null && this.MACAddress.ToUpperInvariant().Contains(upper)                ))
            {
                return true;
            }
            return false;
        }
    }

    static class FoundDeviceDispObjHelper
    {
        /// <summary>
        /// Text that parses as an IP address is turned into a comparison string; other text, such
        /// as USB, is returned as is, and a null row gives null.
        /// </summary>
        public static string GetIPAddressOrUSBForSorting(this FoundDeviceDispObj self)
        {
            if (System.Net.IPAddress.TryParse(self?.IPAddressOrUSB, out var ipAddress))
            {
                return UmbrellaUIModules.Models.IPAddressHelper.ToStringForComparison(ipAddress);
            }

            return self?.IPAddressOrUSB;
        }
    }
}
