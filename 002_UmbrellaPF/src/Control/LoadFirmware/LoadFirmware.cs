/*
 * Checks a batch of devices for newer firmware and installs it. LoadFirmwareControl screens each
 * entry (maker, then password and busy state for network devices). CheckFirmwareUpdate reads each
 * device's current firmware over SNMP or USB and asks the update server which parts are newer.
 * UpdateFirmware downloads every needed file once into a temporary directory, sends the files in a
 * fixed order, polls each device until it reports the new version, and then notifies the server.
 * Every stage reports per device through callbackAction and in the returned list, and the number
 * of devices worked on at once is capped by a semaphore of connectionMax.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Configuration;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Data.Update;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Http;
using Umbrella.PF.BusinessLogic.SnmpFunction;
using Umbrella.PF.Control.NetworkControl;
using Umbrella.PF.Control.Send;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Control.UsbControl;
using Umbrella.PF.Protocol.UsbPort;
using SnmpFunction = Umbrella.PF.Control.Snmp.SnmpFunction;

namespace Umbrella.PF.Control.LoadFirmware
{
  /// <summary>
  /// An instance holds _capabilities between calls, and entries are only added or overwritten,
  /// never removed, so values from an earlier batch stay available to a later UpdateFirmware call.
  /// </summary>
  public class LoadFirmware
  {
    /// <summary>What each device's web API takes (the firmware goes there when it takes firmware), by machine id.</summary>
    private readonly Dictionary<string, PhoenixCapability> _capabilities = new Dictionary<string, PhoenixCapability>();

    /// <summary>
    /// Yields exactly one result per entry of deviceDataList: NotSupported, a password or busy
    /// failure, a check result other than FIRMUPDATE_AVAILABLE, or the outcome of UpdateFirmware.
    /// When bUseNodeName is true, network entries have their Ip overwritten in the caller's
    /// DeviceData objects.
    /// </summary>
    public async Task<List<UmbrellaCallbackResult>> LoadFirmwareControl(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> deviceDataList, IWebProxy proxy, SnmpConfig snmp, CancellationToken cancelToken, bool bUseNodeName = true, int connectionMax = 1000)
    {
      List<UmbrellaCallbackResult> machineIdAndResultList = new List<UmbrellaCallbackResult>();
      List<DeviceInformation> deviceInformationList = new List<DeviceInformation>();
      foreach (DeviceData deviceData in deviceDataList)
      {
        // Entries from any maker other than the one accepted here are reported NotSupported at
        // once and never reach the device or the server.
        if (deviceData.DeviceMaker != DeviceMaker.Brother)
        {
          UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
          {
            MachineId = deviceData.MachineId,
            Result = CallbackResult.NotSupported
          };
          callbackAction(umbrellaCallbackResult);
          machineIdAndResultList.Add(umbrellaCallbackResult);
          Logger.Error(LogCategory.APPLICATION, "NotSupported Device : Model Name = " + deviceData.ModelName + " Serial Number = " + deviceData.Serial);
        }
        else
        {
          // Only network devices get the password and busy checks; USB devices go straight to the
          // firmware check.
          if (deviceData.CommunicationType == CommunicationType.Network)
          {
            if (bUseNodeName)
            {
              // Resolves the device's host name to an IPv4 address; every later network call uses
              // this stored value.
              string ipV4Address = IpUtil.GetHostIpv4Address(deviceData);
              deviceData.Ip = ipV4Address;
            }
            (bool, CallbackResult) tuple = await SnmpFunction.UmbrellaValidatePasswordAsync(deviceData.Ip, deviceData.DevicePassword, snmp).ConfigureAwait(false);
            // Item2 carries the specific failure reason, which is passed on unchanged as the
            // device's final result.
            if (!tuple.Item1)
            {
              UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
              {
                MachineId = deviceData.MachineId,
                Result = tuple.Item2
              };
              callbackAction(umbrellaCallbackResult);
              machineIdAndResultList.Add(umbrellaCallbackResult);
              continue;
            }
            // Anything other than Success, for example a busy device, ends processing of this
            // device with that result.
            CallbackResult callbackResult = await SnmpFunction.IsDeviceBusyAsync(deviceData, snmp, bUseNodeName).ConfigureAwait(false);
            if (callbackResult != CallbackResult.Success)
            {
              UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
              {
                MachineId = deviceData.MachineId,
                Result = callbackResult
              };
              callbackAction(umbrellaCallbackResult);
              machineIdAndResultList.Add(umbrellaCallbackResult);
              continue;
            }
          }
          // The firmware list starts empty; the device query in CheckDeviceAndServer fills it, and
          // the server query later attaches UpdateInformation.
          deviceInformationList.Add(new DeviceInformation(deviceData.MachineId, deviceData.ModelName, deviceData.ModelType, deviceData.Serial, deviceData.CommunicationType, deviceData.Ip, deviceData.DevicePassword, new List<Firmware>(), deviceData.DeviceMaker));
        }
      }
      // When every entry was rejected there is nothing to check, and the rejection results are
      // returned as they are.
      if (!deviceInformationList.Any())
        return machineIdAndResultList;
      ConfiguredTaskAwaitable<List<LoadFirmwareResult>> configuredTaskAwaitable = CheckFirmwareUpdate(callbackAction, deviceInformationList, proxy, snmp, cancelToken, connectionMax).ConfigureAwait(false);
      List<LoadFirmwareResult> firmwareUpdateInformationList = await configuredTaskAwaitable;
      List<DeviceInformation> deviceInformationsToUpdate = new List<DeviceInformation>();
      foreach (LoadFirmwareResult firmwareUpdateInformation in firmwareUpdateInformationList)
      {
        // Only devices with an available update go on to installation. The others were already
        // sent to callbackAction inside CheckFirmwareUpdate, so they are only added to the list
        // here, with no second callback.
        if (firmwareUpdateInformation.Result == CallbackResult.FIRMUPDATE_AVAILABLE)
        {
          deviceInformationsToUpdate.Add(firmwareUpdateInformation.DeviceInformation);
        }
        else
        {
          machineIdAndResultList.Add(new UmbrellaCallbackResult()
          {
            MachineId = firmwareUpdateInformation.DeviceInformation.MachineId,
            Result = firmwareUpdateInformation.Result
          });
        }
      }
      if (deviceInformationsToUpdate.Count != 0)
      {
        // Capabilities are recorded for every input device, not only those being updated. If a
        // MachineId repeats, the last entry wins. UpdateFirmware reads this map when sending to a
        // network device.
        deviceDataList.ForEach(d => _capabilities[d.MachineId] = d.PhoenixCapability);
        List<UmbrellaCallbackResult> umbrellaCallbackResultList = await UpdateFirmware(callbackAction, deviceInformationsToUpdate, proxy, snmp, connectionMax).ConfigureAwait(false);
        machineIdAndResultList.AddRange(umbrellaCallbackResultList);
      }
      foreach (UmbrellaCallbackResult umbrellaCallbackResult in machineIdAndResultList)
        Logger.Debug(LogCategory.APPLICATION, string.Format("Machine ID = {0}, Update Result = {1}", umbrellaCallbackResult.MachineId, umbrellaCallbackResult.Result));
      return machineIdAndResultList;
    }

    /// <summary>
    /// Expects Firmwares that already carry server UpdateInformation (URL, DownloadTime,
    /// NewVersion) from GetFirmwareInfoFromServer. The returned list holds the results for devices
    /// whose downloads succeeded, in input order, followed by the download failures, so it is not
    /// in the order of deviceInformationList.
    /// </summary>
    public async Task<List<UmbrellaCallbackResult>> UpdateFirmware(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceInformation> deviceInformationList, IWebProxy proxy, SnmpConfig snmp, int connectionMax = 1000)
    {
      // A random directory name keeps the files of this call apart from those of any other call
      // running at the same time.
      string tempDirectoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      List<UmbrellaCallbackResult> downloadErrorCallbackResultList = new List<UmbrellaCallbackResult>();
      // If the directory cannot be created, nothing is downloaded or sent, and every device
      // receives FIRMUPDATE_UNEXPECTED_ERROR.
      if (!DirectoryUtil.SafeCreateDirectory(tempDirectoryPath))
      {
        List<UmbrellaCallbackResult> umbrellaCallbackResultList = new List<UmbrellaCallbackResult>();
        foreach (DeviceInformation deviceInformation in deviceInformationList)
        {
          UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
          {
            MachineId = deviceInformation.MachineId,
            Result = CallbackResult.FIRMUPDATE_UNEXPECTED_ERROR
          };
          callbackAction(umbrellaCallbackResult);
          umbrellaCallbackResultList.Add(umbrellaCallbackResult);
        }
        Logger.Error(LogCategory.APPLICATION, "Failed to create Directory to download Firmware File");
        return umbrellaCallbackResultList;
      }
      (List<DeviceInformation> deviceInformationList1, List<DeviceInformation> deviceInformationList2) = await DownloadAllFirmwareFile(tempDirectoryPath, deviceInformationList.ToList(), proxy).ConfigureAwait(false);
      // A device is reported ServerConnectionError here and is never contacted when any of its
      // files failed to download.
      foreach (DeviceInformation deviceInformation in deviceInformationList2)
      {
        Logger.Error(LogCategory.APPLICATION, "Failed to Download Firmware File : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
        UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
        {
          MachineId = deviceInformation.MachineId,
          Result = CallbackResult.ServerConnectionError
        };
        callbackAction(umbrellaCallbackResult);
        downloadErrorCallbackResultList.Add(umbrellaCallbackResult);
      }
      // connectionMax must be at least 1, because SemaphoreSlim rejects a maximum count of zero.
      // It caps how many devices receive files at once.
      SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);
      UmbrellaCallbackResult[] umbrellaCallbackResultArray = await Task.WhenAll(deviceInformationList1.Select(async deviceInformation =>
      {
        try
        {
          await semaphore.WaitAsync();
          Dictionary<string, Firmware> firmIdAndFirmware = new Dictionary<string, Firmware>();
          Dictionary<string, CallbackResult> firmIdAndResult = new Dictionary<string, CallbackResult>();
          // Only parts whose server check says UpdateExists are sent. FirmIds must be unique per
          // device, since Dictionary.Add throws on a repeat.
          foreach (Firmware firmware in deviceInformation.Firmwares)
          {
            if (firmware.UpdateInformation.Result == UpdateCheckResultType.UpdateExists)
              firmIdAndFirmware.Add(firmware.FirmId, firmware);
          }
          // Sends MAIN first, then PCLPS, then the remaining ids in sorted order.
          List<string> keyList = SortFirmIdList(firmIdAndFirmware.Keys.ToList());
          int index2;
          // The loop stops at the first failing part, so later parts are never sent and
          // firmIdAndResult holds entries only up to and including that failure.
          for (index2 = 0; index2 < keyList.Count; ++index2)
          {
            string firmId = keyList[index2];
            Firmware firmware = firmIdAndFirmware[firmId];
            // The local name is the last segment of the URL, the same name DownloadAllFirmwareFile
            // saved the file under.
            string fileName = Path.GetFileName(firmware.UpdateInformation.URL);
            string str = fileName == null ? null : Path.Combine(tempDirectoryPath, fileName);
            // A file absent on disk here counts as a server-side problem and stops this device.
            if (str == null || !System.IO.File.Exists(str))
            {
              firmIdAndResult.Add(firmId, CallbackResult.ServerConnectionError);
              break;
            }
            // Stays a generic error if the communication type is neither Network nor USB, since no
            // send is attempted.
            CallbackResult callbackResult = CallbackResult.FIRMUPDATE_GENERIC_ERROR;
            switch (deviceInformation.CommunicationType)
            {
              case CommunicationType.Network:
                SendFileToNetDevice sendFileToNetDevice = new SendFileToNetDevice();
                // A device with no recorded capability, which happens when UpdateFirmware is
                // called without LoadFirmwareControl, is sent to with a default-constructed
                // PhoenixCapability.
                callbackResult = await sendFileToNetDevice.SendFileForNetAsync(str, deviceInformation.IpAddress, deviceInformation.Password, snmp, _capabilities.TryGetValue(deviceInformation.MachineId, out var capability) ? capability : new PhoenixCapability()).ConfigureAwait(false);
                break;
              case CommunicationType.USB:
                SendDataToUsbDevice sendDataToUsbDevice = new SendDataToUsbDevice();
                SendDataToAds sendDataToAds = new SendDataToAds();
                // Ads models use their own sender; other USB models go through a PjlUsbWrapper
                // opened for the model name and serial.
                if (deviceInformation.ModelType == ModelType.Ads)
                {
                  callbackResult = sendDataToAds.SendDataFromFile(deviceInformation.ModelName, deviceInformation.SerialNumber, str);
                }
                else
                {
                  PjlUsbWrapper pjlUsbWrapper = new PjlUsbWrapper(deviceInformation.ModelName, deviceInformation.SerialNumber);
                  callbackResult = sendDataToUsbDevice.DoSendDataFromFile(pjlUsbWrapper, str);
                  // A failed status write is only logged and does not change the send result.
                  if (!PjlUtil.WriteStatus(pjlUsbWrapper))
                    Logger.Debug(LogCategory.APPLICATION, "WriteStatus error:(ModelName:" + deviceInformation.ModelName + ", Serial Number:" + deviceInformation.SerialNumber + ")");
                }
                break;
            }
            if (callbackResult != CallbackResult.Success)
            {
              Logger.Error(LogCategory.APPLICATION, "Failed to send firmware file : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
              firmIdAndResult.Add(firmId, callbackResult);
              break;
            }
            Logger.Inform(LogCategory.APPLICATION, "Complete to send firmware file(" + firmId + ") : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            Logger.Debug(LogCategory.APPLICATION, "Firmware file path → " + firmId + ":" + str + " (Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber + ")");
            // The timeout is twice the server's DownloadTime plus one minute, in milliseconds
            // because UpdateCheck compares it with ElapsedMilliseconds. For example "30000" gives
            // 30000 * 2 + 60000 = 120000 ms. DownloadTime must be an integer string, or long.Parse
            // throws.
            if (!await UpdateCheck(deviceInformation, firmIdAndFirmware[firmId], long.Parse(firmIdAndFirmware[firmId].UpdateInformation.DownloadTime, CultureInfo.InvariantCulture) * 2L + 60000L, snmp).ConfigureAwait(false))
            {
              // The file reached the device but the new version never appeared in time, so the
              // device is marked failed and no further parts are sent.
              Logger.Warn(LogCategory.APPLICATION, "Firmware file transfer completed, but can not check for updates : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
              firmIdAndResult.Add(firmId, CallbackResult.FIRMUPDATE_GENERIC_ERROR);
              break;
            }
            // A failed notification is only logged; the part still counts as installed.
            if (!await NotifyLog(deviceInformation, firmIdAndFirmware[firmId], proxy).ConfigureAwait(false))
              Logger.Debug(LogCategory.APPLICATION, "Failed to notify 'Success' to Server");
            firmIdAndResult.Add(firmId, CallbackResult.Success);
          }
          // At most one failure can exist, because the loop breaks on it. If none exists,
          // FirstOrDefault returns the default pair and the device reports Success. That includes
          // a device that had no UpdateExists parts at all.
          KeyValuePair<string, CallbackResult> keyValuePair = firmIdAndResult.FirstOrDefault(x => x.Value != CallbackResult.Success);
          UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
          {
            MachineId = deviceInformation.MachineId,
            Result = keyValuePair.Equals(new KeyValuePair<string, CallbackResult>()) ? CallbackResult.Success : keyValuePair.Value
          };
          callbackAction(umbrellaCallbackResult);
          return umbrellaCallbackResult;
        }
        finally
        {
          // Release runs on every exit path, so a send that throws still frees its slot for the
          // next device.
          semaphore.Release();
        }
      })).ConfigureAwait(false);
      // The temporary directory and all downloaded files are deleted only after every device has
      // finished, because devices of one model share the same files.
      if (Directory.Exists(tempDirectoryPath))
        Directory.Delete(tempDirectoryPath, true);
      List<UmbrellaCallbackResult> list = umbrellaCallbackResultArray.ToList();
      list.AddRange(downloadErrorCallbackResultList);
      return list;
    }

    /// <summary>
    /// Re-reads the firmware from the device into a fresh DeviceInformation with an empty list, so
    /// targetDev's own Firmwares and their UpdateInformation are left untouched. Returns false when
    /// the read fails, when the communication type matches no case (the result stays a generic
    /// error), or when the part is missing or its version differs.
    /// </summary>
    public async Task<bool> IsUpdated(DeviceInformation targetDev, Firmware targetFirmware, SnmpConfig snmp)
    {
      DeviceInformation deviceInformation = new DeviceInformation(targetDev.MachineId, targetDev.ModelName, targetDev.ModelType, targetDev.SerialNumber, targetDev.CommunicationType, targetDev.IpAddress, targetDev.Password, new List<Firmware>(), targetDev.DeviceMaker);
      (CallbackResult callbackResult, DeviceInformation deviceInformation1) = (CallbackResult.FIRMUPDATE_GENERIC_ERROR, deviceInformation);
      switch (deviceInformation.CommunicationType)
      {
        case CommunicationType.Network:
          (callbackResult, deviceInformation1) = await SnmpApplication.GetFirmwareInfoFromDevice(deviceInformation, snmp).ConfigureAwait(false);
          break;
        case CommunicationType.USB:
          if (deviceInformation.ModelType == ModelType.Ads)
          {
            (callbackResult, deviceInformation1) = await ConfirmFirmInfoWithAdsDevice.GetFirmwareInfoFromAds(deviceInformation).ConfigureAwait(false);
            break;
          }
          (callbackResult, deviceInformation1) = await ConfirmFirmInfoWithUsbDevice.GetFirmwareInfoFromDevice(deviceInformation).ConfigureAwait(false);
          break;
      }
      if (callbackResult != CallbackResult.Success)
        return false;
      foreach (Firmware firmware in deviceInformation1.Firmwares)
      {
        if (firmware.FirmId == targetFirmware.FirmId)
        {
          // Only the text before the first ':' is compared. For example a reported "1.20:X"
          // becomes "1.20" and must equal NewVersion exactly.
          string version = Regex.IsMatch(firmware.Version, ":") ? firmware.Version.Split(':')[0] : firmware.Version;
          if (version == targetFirmware.UpdateInformation.NewVersion)
          {
            Logger.Debug(LogCategory.APPLICATION, "Updated Firmware : " + firmware.FirmId + " → " + version + " (" + targetDev.ModelName + ", " + targetDev.SerialNumber + ")");
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Polls IsUpdated every 10 seconds until it succeeds or waitingTime milliseconds have passed.
    /// The stopwatch covers both the queries and the sleeps. At least one poll always happens, even
    /// when waitingTime is zero or negative. With 120000 ms and fast queries there are about 12
    /// polls, and after the last failed poll the method still sleeps 10 s before giving up.
    /// Thread.Sleep blocks the current thread for each wait instead of awaiting.
    /// </summary>
    public async Task<bool> UpdateCheck(
      DeviceInformation device,
      Firmware firmware,
      long waitingTime,
      SnmpConfig snmp)
    {
      Stopwatch sw = new Stopwatch();
      do
      {
        sw.Start();
        if (await IsUpdated(device, firmware, snmp).ConfigureAwait(false))
          return true;
        Thread.Sleep(10000);
        sw.Stop();
      }
      while (sw.ElapsedMilliseconds < waitingTime);
      Logger.Error(LogCategory.APPLICATION, "TimeOut (The device was not updated in the specified time period) : Model Name = " + device.ModelName + " Serial Number = " + device.SerialNumber);
      return false;
    }

    /// <summary>
    /// Reports one installed part to the server, using the model name meant for server requests
    /// plus the device's serial number and spec. It always sends InspectMode.Off, unlike
    /// GetFirmwareInfoFromServer, which reads the mode from configuration.
    /// </summary>
    public async Task<bool> NotifyLog(DeviceInformation dev, Firmware firmInfo, IWebProxy proxy)
    {
      DeviceInformation deviceInformation = new DeviceInformation(dev.ModelNameForServerRequest, dev.SerialNumber, dev.Spec, new List<Firmware>()
      {
        firmInfo
      });
      return await new UpdateChecker(proxy).NotifyLogAsync(deviceInformation, InspectMode.Off).ConfigureAwait(false);
    }

    /// <summary>
    /// Sorts the list in place and returns the same instance. For example
    /// ["SUB","PCLPS","MAIN","A"] sorts to ["A","MAIN","PCLPS","SUB"], moving PCLPS to the front
    /// gives ["PCLPS","A","MAIN","SUB"], and moving MAIN to the front gives
    /// ["MAIN","PCLPS","A","SUB"]. Only the first occurrence of each special id is moved.
    /// </summary>
    public List<string> SortFirmIdList(List<string> firmIdList)
    {
      firmIdList.Sort();
      if (firmIdList.Remove("PCLPS"))
        firmIdList.Insert(0, "PCLPS");
      if (firmIdList.Remove("MAIN"))
        firmIdList.Insert(0, "MAIN");
      return firmIdList;
    }

    /// <summary>
    /// Returns one LoadFirmwareResult per device, in input order, because Task.WhenAll keeps order.
    /// Every device first gets a Start callback. A final callback follows except when an update is
    /// available; that outcome is left for UpdateFirmware to report. Cancellation is checked only
    /// once per device, before any device or server traffic, so checks already under way run to the
    /// end.
    /// </summary>
    public async Task<List<LoadFirmwareResult>> CheckFirmwareUpdate(Action<UmbrellaCallbackResult> callbackAction, List<DeviceInformation> deviceInformationList, IWebProxy proxy, SnmpConfig snmp, CancellationToken cancelToken, int connectionMax = 1000)
    {
      SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);
      return (await Task.WhenAll(deviceInformationList.Select(async deviceInformation =>
      {
        try
        {
          await semaphore.WaitAsync();
          UmbrellaCallbackResult callbackResult = new UmbrellaCallbackResult()
          {
            MachineId = deviceInformation.MachineId
          };
          callbackAction(new UmbrellaCallbackResult()
          {
            MachineId = deviceInformation.MachineId,
            Result = CallbackResult.Start
          });
          // Makes the lambda yield here, so the enumeration inside Task.WhenAll moves on to the
          // next device instead of running this device's checks inline.
          await Task.Delay(1).ConfigureAwait(false);
          if (cancelToken.IsCancellationRequested)
          {
            callbackResult.Result = CallbackResult.Cancelled;
            callbackAction(callbackResult);
            Logger.Inform(LogCategory.APPLICATION, "Canceled : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            return new LoadFirmwareResult(CallbackResult.Cancelled, deviceInformation);
          }
          (CallbackResult, DeviceInformation) starFirmwareInfoAndCheckUpdate = await CheckDeviceAndServer(deviceInformation, proxy, snmp).ConfigureAwait(false);
          switch (starFirmwareInfoAndCheckUpdate.Item1)
          {
            case CallbackResult.FIRMUPDATE_AVAILABLE:
              Logger.Inform(LogCategory.APPLICATION, "New firmware update is available : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
              break;
            case CallbackResult.FIRMUPDATE_NOT_AVAILABLE:
              Logger.Inform(LogCategory.APPLICATION, "Firmware is up to date : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
              break;
          }
          // FIRMUPDATE_AVAILABLE gets no callback here, so that each device's final callback comes
          // from UpdateFirmware instead.
          if (starFirmwareInfoAndCheckUpdate.Item1 != CallbackResult.FIRMUPDATE_AVAILABLE)
          {
            callbackResult.Result = starFirmwareInfoAndCheckUpdate.Item1;
            callbackAction(callbackResult);
          }
          LoadFirmwareResult loadFirmwareResult = new LoadFirmwareResult(starFirmwareInfoAndCheckUpdate.Item1, starFirmwareInfoAndCheckUpdate.Item2);
          return loadFirmwareResult;
        }
        finally
        {
          semaphore.Release();
        }
      })).ConfigureAwait(false)).ToList();
    }

    /// <summary>
    /// Updates deviceInformation in place by attaching each server reply to the part with the same
    /// FirmId. Parts without a reply keep their previous UpdateInformation. The result is
    /// FIRMUPDATE_AVAILABLE if any reply says UpdateExists, and FIRMUPDATE_NOT_AVAILABLE otherwise.
    /// </summary>
    public async Task<(CallbackResult, DeviceInformation)> GetFirmwareInfoFromServer(DeviceInformation deviceInformation, IWebProxy proxy)
    {
      UpdateChecker checker = new UpdateChecker(proxy);
      // Inspect mode is on only when the app setting is exactly "ON"; a missing setting, or any
      // other text or case, means off.
      InspectMode inspectMode = ConfigurationManager.AppSettings["InspectMode"] == "ON" ? InspectMode.On : InspectMode.Off;
      IList<KeyValuePair<Firmware, UpdateInformation>> checkUpdateAsync1 = await checker.CheckUpdateAsync(deviceInformation, inspectMode).ConfigureAwait(false);
      // An empty reply counts as a failed request, not as "no updates". It is retried up to three
      // more times, four requests in all, and then reported as ServerConnectionError.
      if (!checkUpdateAsync1.Any())
      {
        for (int i = 0; i < 3; ++i)
        {
          checkUpdateAsync1 = await checker.CheckUpdateAsync(deviceInformation, inspectMode).ConfigureAwait(false);
          if (checkUpdateAsync1.Any())
            break;
          // Only after the last retry also comes back empty does the method give up; earlier empty
          // replies just loop again.
          if (i == 2)
          {
            Logger.Error(LogCategory.APPLICATION, "Failed to get Firmware Information from Server : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            return (CallbackResult.ServerConnectionError, deviceInformation);
          }
        }
      }
      CallbackResult item1 = CallbackResult.FIRMUPDATE_NOT_AVAILABLE;
      foreach (KeyValuePair<Firmware, UpdateInformation> keyValuePair in checkUpdateAsync1)
      {
        if (keyValuePair.Value.Result == UpdateCheckResultType.UpdateExists)
          item1 = CallbackResult.FIRMUPDATE_AVAILABLE;
        foreach (Firmware firmware in deviceInformation.Firmwares)
        {
          if (firmware.FirmId == keyValuePair.Key.FirmId)
            firmware.UpdateInformation = keyValuePair.Value;
        }
      }
      return (item1, deviceInformation);
    }

    /// <summary>
    /// Only checks for updates and installs nothing. Unlike LoadFirmwareControl, it skips the
    /// password and busy checks and resolves node names into a local variable, leaving the caller's
    /// DeviceData unchanged. The list holds the checked devices in input order, then the
    /// NotSupported ones.
    /// </summary>
    public async Task<List<UmbrellaCallbackResult>> FirmwareUpdateChecker(
      Action<UmbrellaCallbackResult> callbackAction,
      List<DeviceData> deviceDataList,
      IWebProxy proxy,
      SnmpConfig snmp,
      CancellationToken cancelToken,
      bool bUseNodeName = true,
      int connectionMax = 1000)
    {
      List<DeviceInformation> deviceInformationList = new List<DeviceInformation>();
      List<UmbrellaCallbackResult> failedDeviceList = new List<UmbrellaCallbackResult>();
      foreach (DeviceData deviceData in deviceDataList)
      {
        if (deviceData.DeviceMaker != DeviceMaker.Brother)
        {
          UmbrellaCallbackResult umbrellaCallbackResult = new UmbrellaCallbackResult()
          {
            MachineId = deviceData.MachineId,
            Result = CallbackResult.NotSupported
          };
          callbackAction(umbrellaCallbackResult);
          failedDeviceList.Add(umbrellaCallbackResult);
          Logger.Error(LogCategory.APPLICATION, "NotSupported Device : Model Name = " + deviceData.ModelName + " Serial Number = " + deviceData.Serial);
        }
        else
        {
          string ip = deviceData.Ip;
          if (deviceData.CommunicationType == CommunicationType.Network && bUseNodeName)
            ip = IpUtil.GetHostIpv4Address(deviceData);
          deviceInformationList.Add(new DeviceInformation(deviceData.MachineId, deviceData.ModelName, deviceData.ModelType, deviceData.Serial, deviceData.CommunicationType, ip, deviceData.DevicePassword, new List<Firmware>(), deviceData.DeviceMaker));
        }
      }
      if (!deviceInformationList.Any())
        return failedDeviceList;
      // Same bounding and one-time cancellation check as CheckFirmwareUpdate, but here every
      // outcome, FIRMUPDATE_AVAILABLE included, is final and gets its callback.
      SemaphoreSlim semaphore = new SemaphoreSlim(connectionMax, connectionMax);
      return (await Task.WhenAll(deviceInformationList.Select(async deviceInformation =>
      {
        try
        {
          await semaphore.WaitAsync();
          UmbrellaCallbackResult callbackResult = new UmbrellaCallbackResult()
          {
            MachineId = deviceInformation.MachineId
          };
          callbackAction(new UmbrellaCallbackResult()
          {
            MachineId = deviceInformation.MachineId,
            Result = CallbackResult.Start
          });
          await Task.Delay(1).ConfigureAwait(false);
          if (cancelToken.IsCancellationRequested)
          {
            callbackResult.Result = CallbackResult.Cancelled;
            callbackAction(callbackResult);
            Logger.Inform(LogCategory.APPLICATION, "Canceled : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            return callbackResult;
          }
          (CallbackResult, DeviceInformation) tuple = await CheckDeviceAndServer(deviceInformation, proxy, snmp).ConfigureAwait(false);
          callbackResult.Result = tuple.Item1;
          callbackAction(callbackResult);
          return callbackResult;
        }
        finally
        {
          semaphore.Release();
        }
      })).ConfigureAwait(false)).Concat(failedDeviceList).ToList();
    }

    /// <summary>
    /// Reads the device's current firmware and then asks the server about updates; the server is
    /// asked only when the device read succeeds. On USB it first checks that updates are enabled:
    /// Ads models through their own reader, other models through the USB reader. Network devices go
    /// through CheckNetworkDevice. An Unknown type fails at once with CommunicationTypeUnknown.
    /// </summary>
    public async Task<(CallbackResult, DeviceInformation)> CheckDeviceAndServer(
      DeviceInformation deviceInformation,
      IWebProxy proxy,
      SnmpConfig snmp)
    {
      (CallbackResult, DeviceInformation) starFirmwareInfoAndCheckUpdate = (CallbackResult.FIRMUPDATE_GENERIC_ERROR, deviceInformation);
      switch (deviceInformation.CommunicationType)
      {
        case CommunicationType.USB:
          if (deviceInformation.ModelType == ModelType.Ads)
          {
            CallbackResult enableResult = await ConfirmFirmInfoWithAdsDevice.IsFirmwareUpdateEnable(deviceInformation.ModelName, deviceInformation.SerialNumber);
            if (enableResult != CallbackResult.Success)
              starFirmwareInfoAndCheckUpdate = (enableResult, deviceInformation);
            else
              starFirmwareInfoAndCheckUpdate = await ConfirmFirmInfoWithAdsDevice.GetFirmwareInfoFromAds(deviceInformation).ConfigureAwait(false);
          }
          else
          {
            // The last two arguments are passed as empty strings.
            CallbackResult enableResult = await ConfirmFirmInfoWithUsbDevice.IsFirmwareUpdateEnable(deviceInformation.ModelName, deviceInformation.SerialNumber, "", "");
            if (enableResult != CallbackResult.Success)
              starFirmwareInfoAndCheckUpdate = (enableResult, deviceInformation);
            else
              starFirmwareInfoAndCheckUpdate = await ConfirmFirmInfoWithUsbDevice.GetFirmwareInfoFromDevice(deviceInformation).ConfigureAwait(false);
          }
          break;
        case CommunicationType.Network:
          starFirmwareInfoAndCheckUpdate = await CheckNetworkDevice(deviceInformation, snmp).ConfigureAwait(false);
          break;
        case CommunicationType.Unknown:
          Logger.Error(LogCategory.APPLICATION, " Unknown Device Type Error (It is neither a network device nor a USB device): Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
          return (CallbackResult.CommunicationTypeUnknown, deviceInformation);
      }
      if (starFirmwareInfoAndCheckUpdate.Item1 != CallbackResult.Success)
      {
        Logger.Error(LogCategory.APPLICATION, "Failed to get Firmware Information from Device : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
        return (starFirmwareInfoAndCheckUpdate.Item1, starFirmwareInfoAndCheckUpdate.Item2);
      }
      foreach (Firmware firmware in deviceInformation.Firmwares)
        Logger.Debug(LogCategory.APPLICATION, "Current Version : " + firmware.FirmId + " → " + firmware.Version + " (" + deviceInformation.ModelName + ", " + deviceInformation.SerialNumber + ")");
      // The device object returned by the reader, not the input object, is what the server query
      // updates and returns.
      return await GetFirmwareInfoFromServer(starFirmwareInfoAndCheckUpdate.Item2, proxy).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the same device-side steps as CheckDeviceAndServer, USB enable check or network check
    /// and then the firmware read, but returns the current versions without contacting the update
    /// server.
    /// </summary>
    public async Task<(CallbackResult, DeviceInformation)> CheckDeviceFirmwareVersion(
      DeviceInformation deviceInformation,
      IWebProxy proxy,
      SnmpConfig snmp)
    {
      (CallbackResult, DeviceInformation) firmwareInfo = (CallbackResult.FIRMUPDATE_GENERIC_ERROR, deviceInformation);
      switch (deviceInformation.CommunicationType)
      {
        case CommunicationType.USB:
          if (deviceInformation.ModelType == ModelType.Ads)
          {
            CallbackResult enableResult = await ConfirmFirmInfoWithAdsDevice.IsFirmwareUpdateEnable(deviceInformation.ModelName, deviceInformation.SerialNumber);
            if (enableResult != CallbackResult.Success)
              firmwareInfo = (enableResult, deviceInformation);
            else
              firmwareInfo = await ConfirmFirmInfoWithAdsDevice.GetFirmwareInfoFromAds(deviceInformation).ConfigureAwait(false);
          }
          else
          {
            CallbackResult enableResult = await ConfirmFirmInfoWithUsbDevice.IsFirmwareUpdateEnable(deviceInformation.ModelName, deviceInformation.SerialNumber, "", "");
            if (enableResult != CallbackResult.Success)
              firmwareInfo = (enableResult, deviceInformation);
            else
              firmwareInfo = await ConfirmFirmInfoWithUsbDevice.GetFirmwareInfoFromDevice(deviceInformation).ConfigureAwait(false);
          }
          break;
        case CommunicationType.Network:
          firmwareInfo = await CheckNetworkDevice(deviceInformation, snmp).ConfigureAwait(false);
          break;
        case CommunicationType.Unknown:
          Logger.Error(LogCategory.APPLICATION, " Unknown Device Type Error (It is neither a network device nor a USB device): Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
          return (CallbackResult.CommunicationTypeUnknown, deviceInformation);
      }
      if (firmwareInfo.Item1 != CallbackResult.Success)
      {
        Logger.Error(LogCategory.APPLICATION, "Failed to get Firmware Information from Device : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
        return (firmwareInfo.Item1, firmwareInfo.Item2);
      }
      foreach (Firmware firmware in deviceInformation.Firmwares)
        Logger.Debug(LogCategory.APPLICATION, "Current Version : " + firmware.FirmId + " → " + firmware.Version + " (" + deviceInformation.ModelName + ", " + deviceInformation.SerialNumber + ")");
      return (firmwareInfo.Item1, firmwareInfo.Item2);
    }

    /// <summary>
    /// Confirms over SNMP that the device at the stored address has the expected serial number
    /// before reading anything. Item2 of the match result picks the error: -106, -105, -103 and
    /// -101 map to SnmpV3SecurityError, -1 to a generic error, 0 to SerialNumberMismatch, and any
    /// other value to FIRMUPDATE_UNEXPECTED_ERROR.
    /// </summary>
    public async Task<(CallbackResult, DeviceInformation)> CheckNetworkDevice(
      DeviceInformation deviceInformation,
      SnmpConfig snmp)
    {
      (bool, int) isDeviceSerialMatchAsync = await SnmpApplication.IsDeviceSerialMatchAsync(deviceInformation.IpAddress, deviceInformation.SerialNumber, snmp).ConfigureAwait(false);
      if (!isDeviceSerialMatchAsync.Item1)
      {
        switch (isDeviceSerialMatchAsync.Item2)
        {
          case -106:
          case -105:
          case -103:
          case -101:
            Logger.Error(LogCategory.APPLICATION, "SNMPv3 security error : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            return (CallbackResult.SnmpV3SecurityError, deviceInformation);
          case -1:
            Logger.Error(LogCategory.APPLICATION, "Cannot Connect to Device : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            return (CallbackResult.FIRMUPDATE_GENERIC_ERROR, deviceInformation);
          case 0:
            Logger.Error(LogCategory.APPLICATION, "Serial Number Missmatch : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
            return (CallbackResult.SerialNumberMismatch, deviceInformation);
        }
        Logger.Error(LogCategory.APPLICATION, "Unexpected Error : Model Name = " + deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
        return (CallbackResult.FIRMUPDATE_UNEXPECTED_ERROR, deviceInformation);
      }
      // With the serial confirmed, a device whose firmware update is switched off returns
      // FirmwareUpdateIsDisabled; otherwise its current firmware is read over SNMP.
      return !await SnmpApplication.IsFirmwareUpdateEnable(deviceInformation.IpAddress, snmp).ConfigureAwait(false) ? (CallbackResult.FirmwareUpdateIsDisabled, deviceInformation) : await SnmpApplication.GetFirmwareInfoFromDevice(deviceInformation, snmp).ConfigureAwait(false);
    }

    /// <summary>
    /// Downloads, into downloadDirectoryPath, the file of every part whose check result is not
    /// UpdateDoesnotExist, then splits the devices by whether all their files are present. A device
    /// with no such parts counts as successful.
    /// </summary>
    private static async Task<(List<DeviceInformation>, List<DeviceInformation>)> DownloadAllFirmwareFile(string downloadDirectoryPath, List<DeviceInformation> deviceInformationList, IWebProxy proxy)
    {
      // Devices of one model need the same file: it is downloaded once, and each waits for that download.
      ConcurrentDictionary<string, Lazy<Task<bool>>> downloads = new ConcurrentDictionary<string, Lazy<Task<bool>>>();
      (bool, DeviceInformation)[] valueTupleArray = await Task.WhenAll(deviceInformationList.Select(async deviceInformation =>
      {
        try
        {
          foreach (Firmware firmware in deviceInformation.Firmwares)
          {
            if (firmware.UpdateInformation.Result != UpdateCheckResultType.UpdateDoesnotExist)
            {
              string url = firmware.UpdateInformation.URL;
              string fileName = Path.GetFileName(url);
              // A URL with no file name is skipped, and that part does not fail the device here.
              if (fileName != null)
              {
                string downloadedFilePathName = Path.Combine(downloadDirectoryPath, fileName);
                // Several Lazy values may be created for one path, but ConcurrentDictionary keeps
                // only one, and Lazy's default thread-safe mode runs its factory once. As a result
                // each file is fetched at most once. A file already on disk counts as downloaded.
                // A failed download fails every device that needs that file.
                if (!await downloads.GetOrAdd(downloadedFilePathName, path => new Lazy<Task<bool>>(() => Task.Run(() => System.IO.File.Exists(path) || ServerCommunicator.DownLoadFile(url, path, proxy)))).Value)
                  return (false, deviceInformation);
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Any exception while downloading, including one thrown by a shared download task, marks
          // only this device as failed.
          Logger.Error(LogCategory.APPLICATION, ex.Message ?? "");
          return (false, deviceInformation);
        }
        return (true, deviceInformation);
      })).ConfigureAwait(false);
      List<DeviceInformation> information1 = new List<DeviceInformation>();
      List<DeviceInformation> information2 = new List<DeviceInformation>();
      foreach ((bool, DeviceInformation) valueTuple in valueTupleArray)
      {
        if (valueTuple.Item1)
          information1.Add(valueTuple.Item2);
        else
          information2.Add(valueTuple.Item2);
      }
      return (information1, information2);
    }

    /// <summary>
    /// True when both maps hold the same key and value pairs in any order: each is ordered by key
    /// and compared pair by pair. For example {MAIN:1.0, SUB:2.0} equals {SUB:2.0, MAIN:1.0}, but
    /// not {MAIN:1.1, SUB:2.0}.
    /// </summary>
    public bool CompareFirmware(
      Dictionary<string, string> firmware1,
      Dictionary<string, string> firmware2)
    {
      return firmware1.OrderBy(pair => pair.Key).SequenceEqual(firmware2.OrderBy(pair => pair.Key));
    }

    /// <summary>
    /// Groups devices first by model name, then by their firmware versions. Within each group the
    /// first device is the one to query the server with and the rest are the devices it stands for.
    /// The version key joins all versions in FirmId order after cutting each at its first ':'. For
    /// example MAIN "1.0:x" and SUB "2.0" give the key "1.02.0".
    /// </summary>
    public List<(DeviceInformation, IEnumerable<DeviceInformation>)> SelectServerRequestDevice(List<DeviceInformation> deviceInformationList)
    {
      List<(DeviceInformation, IEnumerable<DeviceInformation>)> deviceGroup = new List<(DeviceInformation, IEnumerable<DeviceInformation>)>();
      Dictionary<string, IEnumerable<DeviceInformation>> modelGroups = deviceInformationList
        .GroupBy(x => x.ModelName)
        .ToDictionary(g => g.Key, g => (IEnumerable<DeviceInformation>) g);
      foreach (KeyValuePair<string, IEnumerable<DeviceInformation>> keyValuePair in modelGroups)
      {
        keyValuePair.Value
          .Select(g => (g.Firmwares.OrderBy(x => x.FirmId).Aggregate(string.Empty, (s, f) => s + Regex.Replace(f.Version, "[:].*$", "")), g))
          .GroupBy(x => x.Item1)
          .ToDictionary(x => x.Key, x => x.Select(y => y.Item2))
          .ForEach(x => deviceGroup.Add((x.Value.FirstOrDefault(), x.Value.Skip(1))));
      }
      return deviceGroup;
    }
  }
}
