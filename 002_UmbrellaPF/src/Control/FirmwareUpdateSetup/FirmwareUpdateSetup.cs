/*
 * Writes a device's firmware update setup, which is the update method and, for the manual method,
 * the weekdays and a time window, and then turns on a reflect-setting flag. Network devices get
 * all values in one MIB set batch through PhoenixFunction, and only when they support MIB set. USB
 * devices other than plain USB printers get one PML write per value, using the driver name and
 * handler from a PjlUsbWrapper, and the writes stop at the first failure. Any other case returns
 * Fail.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.FirmwareUpdateSetup;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Phoenix;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.Phoenix;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.FirmwareUpdateSetup
{
    using Phoenix = Umbrella.PF.Protocol.Phoenix.Phoenix;

    /// <summary>
    /// Firmware Update Setup function
    /// </summary>
    public class FirmwareUpdateSetup
    {
        /// <summary>
        /// Update Firmware Update Setup function
        /// </summary>
        /// <param name="deviceData">Device data</param>
        /// <param name="devicePassword">Device Password</param>
        /// <param name="setupData">Firmware Update Setup data</param>
        /// <returns>CallbackResult</returns>
        public static async Task<CallbackResult> UpdateAsync(DeviceData deviceData, string devicePassword, FirmwareUpdateSetupData setupData)
        {
            // The same five keys are used on both paths and differ only in the component before
            // the trailing ".0".
            const string KEY_OID_FIRMWARE_UPDATE_REQUEST_ON_WEB = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.91.2.0";
            const string KEY_OID_FIRMWARE_UPDATE_DATE_OF_WEEK = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.91.3.0";
            const string KEY_OID_FIRMWARE_UPDATE_TIME_FROM = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.91.4.0";
            const string KEY_OID_FIRMWARE_UPDATE_TIME_TO = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.91.5.0";
            const string KEY_OID_FIRMWARE_UPDATE_REFLECT_SETTING = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.91.6.0";

            // Only Network and Usb are handled; every other communication type falls through to
            // Fail.
            switch (deviceData.CommunicationType)
            {
                case CommunicationType.Network:
                    // Without MIB set support the method breaks to Fail and does not try another
                    // transport.
                    if (deviceData.PhoenixCapability.MibSet == PhoenixCapability.CapabilityStatus.Supported)
                    {
                        string ipAddress = deviceData.Ip;
                        List<Phoenix.Mib> mibs = new List<Phoenix.Mib>
                        {
                            new Phoenix.IntMib { Key = KEY_OID_FIRMWARE_UPDATE_REQUEST_ON_WEB, Value = (int)setupData.Method }
                        };

                        // The schedule values are sent only for Manual, so other methods send just
                        // two values: the method and the reflect flag.
                        if (setupData.Method == Method.Manual)
                        {
                            mibs.AddRange(new List<Phoenix.Mib>
                            {
                                new Phoenix.HexMib { Key = KEY_OID_FIRMWARE_UPDATE_DATE_OF_WEEK, Value = setupData.DaysOfWeek.ToHexMibValue() },
                                new Phoenix.HexMib { Key = KEY_OID_FIRMWARE_UPDATE_TIME_FROM, Value = setupData.TimeFrom.ToHexMibValue() },
                                new Phoenix.HexMib { Key = KEY_OID_FIRMWARE_UPDATE_TIME_TO, Value = setupData.TimeTo.ToHexMibValue() }
                            });
                        }

                        // The reflect flag is added after the method and any schedule values, so
                        // it is the last item in the batch.
                        mibs.Add(new Phoenix.IntMib { Key = KEY_OID_FIRMWARE_UPDATE_REFLECT_SETTING, Value = (int)ReflectSetting.On });
                        (CallbackResult result, List<MibStatusCode> _) = await PhoenixFunction.MibSetAsync(ipAddress, devicePassword, mibs).ConfigureAwait(false);
                        return result;
                    }
                    break;
                case CommunicationType.Usb:
                    // A model of type USBPrinter skips this block and gets Fail.
                    if (deviceData.ModelType != ModelType.USBPrinter)
                    {
                        List<(string Key, object Value)> pairs = new List<(string Key, object Value)>
                        {
                            (KEY_OID_FIRMWARE_UPDATE_REQUEST_ON_WEB, (int)setupData.Method)
                        };

                        if (setupData.Method == Method.Manual)
                        {
                            pairs.AddRange(new List<(string Key, object Value)>
                            {
                                (KEY_OID_FIRMWARE_UPDATE_DATE_OF_WEEK, ((char)(byte)setupData.DaysOfWeek).ToString()),
                                (KEY_OID_FIRMWARE_UPDATE_TIME_FROM, (byte[])setupData.TimeFrom),
                                (KEY_OID_FIRMWARE_UPDATE_TIME_TO, (byte[])setupData.TimeTo)
                            });
                        }

                        pairs.Add((KEY_OID_FIRMWARE_UPDATE_REFLECT_SETTING, (int)ReflectSetting.On));
                        // The wrapper is built from model name and serial, and its driver name and
                        // handler are passed to every write below.
                        PjlUsbWrapper pjl = new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial);

                        // Values are written in list order, one awaited call each, so the reflect
                        // flag is written last.
                        for (int i = 0; i < pairs.Count; i++)
                        {
                            int result = await PmlUtil.SetPmlDataAsync(deviceData.ModelName, deviceData.Serial, deviceData.VendorId, deviceData.ProductId, pjl.DriverName, pjl.PrinterHandler, pairs[i].Key, pairs[i].Value).ConfigureAwait(false);
                            // Any code other than Success aborts with AbortSetFailed, earlier
                            // writes are not undone, and the reflect flag is left unwritten.
                            if (result != Brlm03aCaller.Success)
                            {
                                return CallbackResult.AbortSetFailed;
                            }
                        }

                        return CallbackResult.Success;
                    }
                    break;
                default:
                    break;
            }

            // Reached for missing MIB set support, a USB printer model, or an unhandled
            // communication type.
            return CallbackResult.Fail;
        }
    }
}
