/*
 * Retrieves device certificate information for a batch of profiles and records one result per
 * profile. ExecuteAsync resolves each profile to a device, reports devices lacking the
 * certification-info capability as failures, and splits the rest into two groups by the
 * useMacForDisaply flag from SearchDevice. The devices kept are passed to a duplicate check before
 * any query. Each group then runs on its own task through GetCertInfoForDevicesAsync, which
 * reports every outcome through OnNotify. OnNotify logs the state, records it on the profile, sets
 * HasError for results other than STARTED and OK, and writes the profile when a result writer
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.Control.CertificationInfo;
using Umbrella.PF.Control.Deploy;

namespace SettingCommand
{
    internal class GetDevCertInfoManager : McommonManager
    {
        // Methods
        protected override bool IsSpecifiedOutputDir(IMultiCommonOption opt) => false;

        /// <summary>
        /// Throws on a null list. An empty list creates no tasks, and Task.WhenAll over no tasks
        /// completes at once.
        /// </summary>
        internal async Task ExecuteAsync(List<GetDevCertInfoProfile> profiles, bool useIpv6 = false)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }
            List<(McommonProfile profile, DeviceData device)> list4NodeName = [];
            List<(McommonProfile profile, DeviceData device)> list4IpAddress = [];
            List<DeviceData> devices = [];

            profiles.ForEach(profile =>
            {
                OnNotify(profile, CallbackResult.STARTED, isRecordTime: true);

                (bool ok, (DeviceData device, bool useMacForDisaply) data) = SearchDevice(profile, Program.configuration);
                if (!ok)
                {
                    // Returning here skips only this profile; this method sends no further
                    // notification for it.
                    return;
                }

                DeviceData device = data.device;
                bool useMacForDisaply = data.useMacForDisaply;

                // Devices without the capability get GETPARAM_FAILURE and are left out of both the
                // duplicate check and the query.
                if (device.PhoenixCapability.CertificationInfo != PhoenixCapability.CapabilityStatus.AVAILABLE)
                {
                    OnNotify(profile, CallbackResult.GETPARAM_FAILURE);
                    return;
                }

                devices.Add(device);

                // The password is copied onto the device because GetCertInfoForDevicesAsync reads
                // device.DevicePassword, not the profile.
                device.DevicePassword = profile.Password;
                (useMacForDisaply ? list4NodeName : list4IpAddress).Add((profile, device));

                return;
            });

            // Check for duplicated devices.
            ExitIfDuplicateDevices(devices, null);

            // Both groups run at the same time. Only cancellation is caught below; any other
            // exception from a group reaches the caller.
            List<Task> tasks = [];

            if (list4NodeName.Any())
            {
                tasks.Add(Task.Run(async () =>
                {
                    await GetCertInfoForDevicesAsync(list4NodeName).ConfigureAwait(false);
                }));
            }

            if (list4IpAddress.Any())
            {
                tasks.Add(Task.Run(async () =>
                {
                    await GetCertInfoForDevicesAsync(list4IpAddress).ConfigureAwait(false);
                }));
            }

            try
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Program.logger.WriteLine("Operation was canceled.", true);
            }
        }


        /// <summary>
        /// Queries every device in one group at once, with the semaphore letting up to 1000
        /// requests run at the same time.
        /// </summary>
        private async Task GetCertInfoForDevicesAsync(List<(McommonProfile profile, DeviceData device)> deviceList)
        {
            using SemaphoreSlim semaphore = new(1000, 1000);

            await Task.WhenAll(deviceList.Select(async pair =>
            {
                (McommonProfile profile, DeviceData device) = pair;


                try
                {
                    await semaphore.WaitAsync().ConfigureAwait(false);

                    (string data, List<SettingErrorInfo> errors) = await CertificationInfoTask.GetCertInfoAsync(
                        device.Ip,
                        device.DevicePassword,
                        CertificateType.DEVICE
                    ).ConfigureAwait(false);

                    // The first non-null error sets the result. For example, errors [null, X] map
                    // from X's type. A null list, or one holding only nulls, leaves OK.
                    CallbackResult result = CallbackResult.OK;
                    if (errors != null)
                    {
                        if (errors.Any(e => e != null))
                        {
                            result = GetDevCertInfo.MapSettingErrorToCallbackResult(errors.First(e => e != null).Type);
                        }
                    }

                    // Returned data is stored only on success and only when non-empty. OnNotify
                    // then keeps it, because it gets no explicit detail.
                    if (result == CallbackResult.OK)
                    {
                        if (!string.IsNullOrEmpty(data))
                        {
                            profile.ResultObject.ResultDetail = data;
                        }
                    }

                    OnNotify(profile, result);
                }
                catch (Exception ex)
                {
                    // Catching here turns any per-device exception into UNEXPECTED_ERROR, so one
                    // device cannot fault the group's WhenAll.
                    Program.logger.WriteLine($"Error getting cert info for device {device.Ip}: {ex.Message}", true);
                    OnNotify(profile, CallbackResult.UNEXPECTED_ERROR);
                }
                finally
                {
                    _ = semaphore.Release();
                }
            })).ConfigureAwait(false);
        }

        // Methods
        protected void OnNotify(
            McommonProfile profile,
            CallbackResult result,
            string? resultDetail = null,
            bool isRecordTime = true
        )
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // An explicit detail wins; otherwise the profile's existing detail is reused.
            string? tmpResultDetail = resultDetail ?? profile.ResultObject.ResultDetail;

            switch (result)
            {
                case CallbackResult.STARTED:
                    Program.logger.WriteLine($"State: {result.GetDeclaredName()} - {profile}");
                    profile.OnNotify(result, isRecordTime);
                    // STARTED returns early, so it neither writes to the result file nor sets
                    // HasError.
                    return;

                case CallbackResult.OK:
                    Program.logger.WriteLine($"State: {result.GetDeclaredName()} - {profile}");
                    profile.OnNotify(result, isRecordTime);

                    // On OK, the stored detail is replaced only when a detail was passed in.
                    if (resultDetail is not null)
                    {
                        profile.ResultObject.ResultDetail = tmpResultDetail;
                    }

                    break;

                default:
                    Program.logger.WriteLine($"State: {result.GetDeclaredName()} - {profile}");
                    profile.OnNotify(result, isRecordTime);

                    if (!string.IsNullOrEmpty(tmpResultDetail))
                    {
                        profile.ResultObject.ResultDetail = tmpResultDetail;
                    }

                    // Every result other than STARTED and OK reaches this point and marks the run
                    // as having an error.
                    HasError = true;
                    break;
            }

            // The result file is written only when ResultFileWriter is set.
            ResultFileWriter?.WriteResult(profile);
        }


    }
}
