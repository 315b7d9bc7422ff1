using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.Protocol.Port9100;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// SettingUtils' helpers that take a DeviceProfile (built with it).
    /// </summary>
    public static partial class SettingUtils
    {
        /// <summary>
        /// The device as the logs describe it.
        /// </summary>
        public static string MakeDeviceProfileString(DeviceProfile device)
        {
            if (device == null)
            {
                return string.Empty;
            }
            return $"Model: {device.ModelName}, Serial: {device.SerialNumber}, Address: {device.Interface?.IPAddress}, Node: {device.Interface?.NodeName}, Firmware: {device.FirmwareInformation}";
        }
    
        /// <summary>How a refresh of a device profile from the device went.</summary>
        public enum UpdateResult
        {
            Success,
            NoSearchKey,
            NotFound,
        }

        /// <summary>
        /// Reads the device again (by IP address or node name, or over USB by IDs and serial) into
        /// updated; null when it doesn't answer. The CallbackResult tells why.
        /// </summary>
        public static (UpdateResult, CallbackResult) UpdateDeviceProfile(DeviceProfile device, out DeviceProfile updated, CancellationToken token)
        {
            updated = null;
            var target = device?.Interface;
            if (target?.Connection == DeviceInterface.ConnectionType.USB)
            {
                DeviceProfile found = null;
                new DeviceSearcher().SearchUsb(dev => { if (dev.Equals(device)) { found = dev; } }, token).Wait(token);
                updated = found;
                return found == null ? (UpdateResult.NotFound, CallbackResult.ConnectionError) : (UpdateResult.Success, CallbackResult.Success);
            }
            var address = !string.IsNullOrEmpty(target?.IPAddress) ? target.IPAddress : target?.NodeName;
            if (string.IsNullOrEmpty(address))
            {
                return (UpdateResult.NoSearchKey, CallbackResult.InvalidParam);
            }
            updated = new DeviceSearcher().CreateNetworkDevice(address, false).Result;
            if (updated == null)
            {
                return (UpdateResult.NotFound, CallbackResult.NetworkConnectFailed);
            }
            updated.DevicePassword = device.DevicePassword;
            return (UpdateResult.Success, CallbackResult.Success);
        }

        /// <summary>
        /// The port settings go to: the web API's dpk port where the device offers it (not for
        /// NOT_OPEN_SESSION), else the print port.
        /// </summary>
        public static async Task<SettingCommunicationPort> CheckCommunicationPort(DeviceProfile device, CancellationToken? token = null,
            SettingCommunicationMode mode = SettingCommunicationMode.PhoenixSessionManagerMode)
        {
            if (mode != SettingCommunicationMode.NOT_OPEN_SESSION && device.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4
                && await PhoenixPortController.IsDPKSettingSupported(device).ConfigureAwait(false))
            {
                return SettingCommunicationPort.PhoenixSettingPort;
            }
            return SettingCommunicationPort.PrintPort;
        }

        public static async Task<bool> CheckDeviceConnectivity(DeviceProfile device)
        {
            if (device.Interface.Connection == DeviceInterface.ConnectionType.USB)
            {
                return DeviceSearcher.CanConnectTo(device.Interface.VendorID, device.Interface.ProductID, device.SerialNumber);
            }
            return await DeviceSearcher.CanConnectTo(device.Interface.IPAddress).ConfigureAwait(false);
        }

        public static SettingErrorInfo.ErrorType ConvertCallbackResultToErrorType(CallbackResult result)
        {
            switch (result)
            {
                case CallbackResult.Cancelled:
                    return SettingErrorInfo.ErrorType.UserCanceled;
                case CallbackResult.NetworkConnectFailed:
                case CallbackResult.ConnectionError:
                    return SettingErrorInfo.ErrorType.ERR_DEVICE_NETWORK_UNREACHABLE;
                case CallbackResult.InvalidPassword:
                    return SettingErrorInfo.ErrorType.AuthenticationError;
                default:
                    return SettingErrorInfo.ErrorType.FileSendFailed;
            }
        }

        /// <summary>The package with its setting json written without indentation.</summary>
        public static byte[] FormatJsonInDpk(byte[] dpk)
        {
            var files = FilePackager.ExtractDpkData(dpk);
            if (files == null)
            {
                return dpk;
            }
            files.ForEach(f => { if (f.FullName.EndsWith(DeployData.EXT_JSON, System.StringComparison.OrdinalIgnoreCase)) { f.Contents = FormatJson(f, Formatting.None); } });
            return FilePackager.ArchiveToDpkData(files);
        }

        public static byte[] FormatJsonInEdpk(byte[] edpk, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return edpk;
            }
            var info = new FilePackager.EncryptInfo { Password = password };
            var dpk = FilePackager.DecryptEdpkData(edpk, info);
            return dpk == null ? edpk : FilePackager.EncryptDpkData(FormatJsonInDpk(dpk), info);
        }

        /// <summary>Whether the data asks for a restart (a PJL package tells it in its own flag).</summary>
        public static bool IsDeviceRebootRequired(SettingData settingData)
        {
            return settingData?.IsRebootRequired ?? false;
        }

        /// <summary>Sends the PJL reset over the print port (usb: through the device's own port).</summary>
        public static Task<bool> RequestDeviceRebootAsync(DeviceProfile device, CancellationToken token, bool usb)
        {
            return Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                var data = Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\r\n@PJL RESET\r\n\u001B%-12345X");
                byte[] recv = null;
                return !usb && new P9100().Send(data, ref recv, device.Interface.IPAddress, false);
            }, token);
        }
    }
}
