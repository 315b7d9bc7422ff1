using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Update;
using Umbrella.Common.Data.Update.Application;
using Umbrella.Common.Data.Update.Application.XML;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Data.Update.Device.XML;
using Umbrella.Common.Util.Xml;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// Asks the update server whether a newer version exists: the request is the XML of
    /// RequestInfoForApplication, the answer that of ResponseInfoForApplication. The server's base
    /// address is the app.config setting "UpdateServerUrl".
    /// </summary>
    public class UpdateChecker
    {
        /// <summary>
        /// Used when UpdateServerUrl is missing or empty.
        /// </summary>
        private const string DefaultUpdateServerUrl = "http://update.vendor.example/";
        private const string ApplicationCheckPath = "app/check";
        private const string FirmwareCheckPath = "firm/check";
        private const string FirmwareLogPath = "firm/log";

        private readonly IWebProxy _proxy;

        public UpdateChecker() : this(null)
        {
        }

        public UpdateChecker(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        private static string ServerUrl(string path)
        {
            var baseUrl = ConfigurationManager.AppSettings["UpdateServerUrl"];
            // The base may end with or without '/': both "X/" and "X" give "X/app/check". The
            // setting is looked up on every call.
            return (string.IsNullOrEmpty(baseUrl) ? DefaultUpdateServerUrl : baseUrl).TrimEnd('/') + "/" + path;
        }

        /// <summary>
        /// Item1 is whether the server answered (false: no answer or an unreadable one, so the
        /// caller may ask again); Item2 carries the download URL, new version and download time
        /// when the server reports an update.
        /// </summary>
        public async Task<(bool, UpdateInformation)> CheckUpdateAsync(ApplicationsInformation appli, InspectMode inspectMode = InspectMode.Off, CancellationToken? token = null)
        {
            var request = appli.ToRequestInfoForAppliUpdateFile(inspectMode).ToXMLString();
            var (success, responseText) = await new ServerCommunicator().PostAsync(ServerUrl(ApplicationCheckPath), request, _proxy, token, "text/xml").ConfigureAwait(false);
            // No answer and an empty answer are treated alike: Item1 false.
            if (!success || string.IsNullOrEmpty(responseText))
            {
                return (false, new UpdateInformation());
            }

            try
            {
                // XmlSerializer reports XML that doesn't match the class as
                // InvalidOperationException, caught below. A response without UpdateInfo also
                // counts as unreadable.
                var updateInfo = new XMLManager().Deserialize<ResponseInfoForApplication>(responseText)?.UpdateInfo;
                if (updateInfo == null)
                {
                    return (false, new UpdateInformation());
                }
                // Item1 is true whenever the server answered readably, with or without an update;
                // only UpdateExists fills Item2.
                return (true, updateInfo.VersionCheck == VersionCheckResult.UpdateExists
                    ? new UpdateInformation(updateInfo.Path, updateInfo.LatestVersion, updateInfo.DlTime.ToString())
                    : new UpdateInformation());
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error(LogCategory.Update, "Unreadable update server response: " + ex.Message);
                return (false, new UpdateInformation());
            }
        }
    

        /// <summary>
        /// Asks the server about each firmware of the device (request RequestInfoForFirmware, answer
        /// ResponseInfoForFirmware). Empty when any of them gets no readable answer, so the caller
        /// may ask again.
        /// </summary>
        public async Task<IList<KeyValuePair<Firmware, UpdateInformation>>> CheckUpdateAsync(DeviceInformation device, InspectMode inspectMode = InspectMode.Off, CancellationToken? token = null)
        {
            var results = new List<KeyValuePair<Firmware, UpdateInformation>>();
            // Firmwares are asked one after another in list order, each waiting for the previous
            // answer.
            foreach (var firmware in device.Firmwares)
            {
                var (success, responseText) = await new ServerCommunicator().PostAsync(ServerUrl(FirmwareCheckPath),
                    ToFirmwareRequest(device, firmware, inspectMode, true), _proxy, token, "text/xml").ConfigureAwait(false);
                FirmwareUpdateInfoForFirmware updateInfo = null;
                try
                {
                    updateInfo = success && !string.IsNullOrEmpty(responseText)
                        ? new XMLManager().Deserialize<ResponseInfoForFirmware>(responseText)?.FirmUpdateInfo
                        : null;
                }
                catch (InvalidOperationException ex)
                {
                    Logger.Error(LogCategory.Update, "Unreadable update server response: " + ex.Message);
                }
                // One unreadable answer discards the results gathered so far. A device with no
                // firmwares also yields an empty list.
                if (updateInfo == null)
                {
                    return new List<KeyValuePair<Firmware, UpdateInformation>>();
                }
                results.Add(new KeyValuePair<Firmware, UpdateInformation>(firmware,
                    updateInfo.VersionCheck == VersionCheckResult.UpdateExists
                        ? new UpdateInformation(updateInfo.Path, updateInfo.LatestVersion, updateInfo.DownloadTime)
                        : new UpdateInformation()));
            }
            return results;
        }

        /// <summary>Tells the server the firmware the device now has; true when it took the log.</summary>
        public async Task<bool> NotifyLogAsync(DeviceInformation device, InspectMode inspectMode = InspectMode.Off, CancellationToken? token = null)
        {
            // Stops at the first failed post. The firmwares before it were already sent, so a
            // retry sends them again. No firmwares gives true.
            foreach (var firmware in device.Firmwares)
            {
                // Only whether the post succeeded counts; the response body is not read.
                var (success, _) = await new ServerCommunicator().PostAsync(ServerUrl(FirmwareLogPath),
                    ToFirmwareRequest(device, firmware, inspectMode, false), _proxy, token, "text/xml").ConfigureAwait(false);
                if (!success)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// needResponse is true for the check (IsNeedResponse 1) and false for the log (0).
        /// </summary>
        private static string ToFirmwareRequest(DeviceInformation device, Firmware firmware, InspectMode inspectMode, bool needResponse)
        {
            // The check always sends the firmware's current version. The log sends the new version
            // from its update information when one is set, else the current one. The model name
            // falls back to ModelName only when ModelNameForServerRequest is null, not when it is
            // empty.
            return new XMLManager().Serialize(new RequestInfoForFirmware
            {
                FirmUpdateToolInfo = new FirmUpdateToolInformationForRequest { FirmId = firmware.FirmId, Os = "WIN", InspectMode = (int)inspectMode },
                FirmUpdateInfo = new FirmUpdateInformationForRequest
                {
                    IsNeedResponse = needResponse ? 1 : 0,
                    ModelInfo = new Data.Update.Device.XML.ModelInformationForRequest
                    {
                        SerialNumber = device.SerialNumber,
                        Name = device.ModelNameForServerRequest ?? device.ModelName,
                        Spec = device.Spec,
                        FirmInfo = new FirmInformationForRequest
                        {
                            Firm = new FirmForRequest
                            {
                                Firms = new List<FirmForRequestTemp>
                                {
                                    new FirmForRequestTemp { Id = firmware.FirmId, Version = needResponse || string.IsNullOrEmpty(firmware.UpdateInformation?.NewVersion)
                                        ? firmware.Version : firmware.UpdateInformation.NewVersion }
                                }
                            }
                        }
                    }
                }
            });
        }
    }
}
