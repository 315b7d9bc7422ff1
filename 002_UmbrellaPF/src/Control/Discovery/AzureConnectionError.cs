/*
 * Decides whether a device counts as online for the Azure connection check, working in whole
 * minutes against a caller-supplied base time. IsOnlineDevice first checks whether the base time
 * is still inside a grace window after the Azure settings were updated; if so it reuses the
 * device's earlier Connected value. Otherwise cloud-connection devices are judged by the age of
 * their table entity Timestamp, and other devices by their client's latest refresh or discovery
 * end time and their own LastUpdateDate. The helpers only ever force a device offline; a device
 * that passes every check keeps its stored Connected flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.PF.Control.Discovery
{
    public static class AzureConnectionError
    {
        private const int TimeoutThresholdMinutes = 60;
        private const int UploadTimeThresholdMinutes = 5;
    
        #region public method
    
        public static bool IsOnlineDevice(
            DeviceData dev,
            AzureSettings azureSetting,
            DateTimeOffset baseTime,
            ClientProgressData progressData,
            BradminTableEntity entity,
            List<DeviceData> oldAzureDevice
        )
        {
            // USB devices use the client USB interval and all others the network interval; the
            // value is treated as minutes throughout.
            int connectionErrorDuration =
                dev.CommunicationType == CommunicationType.Usb ? azureSetting.ClientUsbInterval : azureSetting.ClientNetworkInterval;

            // Such as Cloud connector is updated after version up.
            if (IsPreAzureConnectionCheckModified(dev, azureSetting, connectionErrorDuration, baseTime))
            {
                // The previous status comes from the first entry in oldAzureDevice with the same
                // MachineId, falling back to the device's own Connected flag when none matches.
                return GetOldConnectedStatus();
            }
            return IsRealOnline();
            //** Inner method **
            bool IsRealOnline()
            {
                //  Note: ClientDevice and Cloud Connect has different connection status check method.
                if (!dev.IsCloudConnectionDevice())
                {
                    return IsOnlineClientDevice(progressData, dev, baseTime, connectionErrorDuration);
                }
    
                return IsOnlineCloudConnection(baseTime, entity, connectionErrorDuration);
            }
            bool GetOldConnectedStatus()
            {
                return oldAzureDevice.FirstOrDefault(devData => devData.MachineId == dev.MachineId)?.Connected ?? dev.Connected;
            }
        }
    
        /// <summary>
        /// After updating CloudConnector, once 'UpdateStatus' executed, 'Timestamp' will change.
        /// However, at this moment timestamp does not have next timestamp yet.
        /// Use previous connection status.
        /// </summary>
        private static bool IsPreAzureConnectionCheckModified(DeviceData dev, AzureSettings azureSetting, int connectionErrorDuration, DateTimeOffset baseTime)
        {
            // For example, with UpdateDateTime 12:00, ConnectionPollingInterval 30 and a 10-minute
            // duration, the previous status is used until 12:10:30.
            return baseTime < azureSetting.UpdateDateTime.AddSeconds(azureSetting.ConnectionPollingInterval).AddMinutes(connectionErrorDuration);
        }
    
        #endregion
    
        #region inner method
    
        private static bool IsOnlineCloudConnection(DateTimeOffset baseTime, BradminTableEntity entity, int connectionErrorDuration)
        {
            //To place a breakpoint, we also need to avoid by-referencing the property by using parentheses.
            bool isOnline = entity.Timestamp.HasValue && Math.Floor((baseTime - (entity.Timestamp.Value)).TotalMinutes) < connectionErrorDuration;
            if (!isOnline)
            {
                Logger.Trace(LogCategory.Discovery,
                    $"CloudConnector offline. baseTime:{baseTime}, Timestamp:{entity.Timestamp}, Duration:{connectionErrorDuration}, MachineId:{entity.RowKey}");
            }
            return isOnline;
        }
        private static bool IsOnlineClientDevice(ClientProgressData clientProgressData, DeviceData dev, DateTimeOffset baseTime, int connectionErrorDuration)
        {
            if (clientProgressData == null)
            {
                Logger.Trace(LogCategory.Discovery, "No client progress data. Client:" + dev.EdgeClientName + "(" + dev.ClientId + ")");
                return false;
            }
    
            // When both end times are null this falls back to DateTimeOffset's default value, so
            // the elapsed time is huge and the client is offline unless a refresh or discovery is
            // in progress.
            var endTime = GetEndTime(clientProgressData).GetValueOrDefault();
            if (!IsRefreshingOrDiscovering(clientProgressData, baseTime))
            {
                // With a duration of 10, endTime 10:14 and baseTime 10:25, the floored gap is 11,
                // so the client is offline; this check is skipped while work is running.
                if (Math.Floor((baseTime - endTime).TotalMinutes) >= connectionErrorDuration)
                {
                    Logger.Trace(LogCategory.Discovery, $"Client offline. baseTime:{baseTime}, endTime:{endTime}, Duration:{connectionErrorDuration}, MachineId:{dev.MachineId}, Client:{dev.EdgeClientName}");
                    return false;
                }
            }
            // The device's last update may lag the client's latest end time by up to the duration
            // plus 5 minutes; with a duration of 10, a lag of exactly 15 minutes is already
            // offline.
            if (Math.Floor((endTime - dev.LastUpdateDate).TotalMinutes) >= connectionErrorDuration + UploadTimeThresholdMinutes)
            {
                Logger.Trace(LogCategory.Discovery, $"Device offline. endTime:{endTime}, LastUpdateDate:{dev.LastUpdateDate}, Duration:{connectionErrorDuration}, MachineId:{dev.MachineId}, Client:{dev.EdgeClientName}");
                return false;
            }
    
            return dev.Connected;
        }
        private static bool IsRefreshingOrDiscovering(ClientProgressData clientProgressData, DateTimeOffset baseTime)
        {
            var isRefreshing = IsProcessing(baseTime, clientProgressData.RefreshStartTime, clientProgressData.RefreshEndTime);
            var isDiscovering = IsProcessing(baseTime, clientProgressData.DiscoverStartTime, clientProgressData.DiscoverEndTime);
            return isRefreshing || isDiscovering;
        }
        private static bool IsProcessing(DateTimeOffset baseTime, DateTimeOffset? startTime, DateTimeOffset? endTime)
        {
            // An in-progress run needs a start later than its end; a null end makes the lifted
            // comparison false, so a start with no end never counts as processing.
            if (startTime == null || !(startTime > endTime))
            {
                return false;
            }
    
            // A run started 60 or more floored minutes before baseTime is treated as timed out and
            // no longer blocks the offline check.
            var isTimeout = Math.Floor((baseTime - startTime.Value).TotalMinutes) >= TimeoutThresholdMinutes;
            return !isTimeout;
        }
    
        /// <summary>
        /// Latest end time.
        /// </summary>
        private static DateTimeOffset? GetEndTime(ClientProgressData clientProgressData)
        {
            // When both end times exist, the later one wins; otherwise whichever is non-null is
            // returned, or null if neither is.
            if (clientProgressData.DiscoverEndTime != null && clientProgressData.RefreshEndTime != null)
            {
                return clientProgressData.RefreshEndTime > clientProgressData.DiscoverEndTime
                    ? clientProgressData.RefreshEndTime
                    : clientProgressData.DiscoverEndTime;
            }
            return clientProgressData.DiscoverEndTime ?? clientProgressData.RefreshEndTime;
        }
    
        #endregion
    }
}
