/*
 * Queries devices for empty certificate IDs and records one result per profile. ExecuteAsync
 * resolves each profile to a device, then splits the devices into two groups: those found by node
 * name and those found by IP address. Each group gets its own GetEmptyCertIdsAsync call, and the
 * two calls run concurrently with a shared SNMP config and cancellation token. Progress callbacks
 * pass through OnNotify, which logs the state and updates the profile. After a group's call
 * returns, each successful profile gets the returned IDs as its detail and is written to the
 * result file.
 */
namespace SettingCommand
{
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Umbrella.Common.Data.Result;
	using Umbrella.Common.Util;
	using Umbrella.Common.Deployment;
	using Umbrella.PF.BusinessLogic.Deploy.Mapply;
	using Umbrella.PF.Control.GetEmptyCertIds;

	internal class McertIdsManager : McommonManager
	{
		/// <summary>
		/// Result detail used when a successful device returns a null or empty ID string.
		/// </summary>
		private const string NoEmptyCertIds = "None";
		protected override bool IsSpecifiedOutputDir(
			IMultiCommonOption opt)
		{
			// Returns false whatever options are passed.
			return false;
		}

		internal async Task ExecuteAsync(
			List<McertIdsProfile> profiles,
			CertificateType certificateType = CertificateType.Trust,
			bool useIpv6 = false)
		{
			if (profiles == null)
			{
				throw new ArgumentNullException(nameof(profiles));
			}

			var list4NodeName = new List<(
				McommonProfile Profile, Umbrella.Common.Data.Device.DeviceData Device)>();
			var list4IpAddress = new List<(
				McommonProfile Profile, Umbrella.Common.Data.Device.DeviceData Device)>();
			var devices = new List<Umbrella.Common.Data.Device.DeviceData>();

			profiles.ForEach(profile =>
			{
				this.OnNotify(profile, CallbackResult.Info);

				// A profile whose device lookup fails is skipped entirely, so it joins neither
				// group and receives no further result here.
				var (IsValid, (device, isNodeName)) = this.SearchDevice(
					profile, Program.configuration);
				if (!IsValid)
				{
					return;
				}

				devices.Add(device);

				// The profile's password is copied onto the device so the query can use it.
				device.DevicePassword = profile.Password;

				(isNodeName
				? list4NodeName
				: list4IpAddress).Add((profile, device));

			});

			// The duplicate check covers the devices from both groups and runs before any query
			// starts.
			ExitIfDuplicateDevices(devices);

			var cts =
				new CancellationTokenSource();

			try
			{
				var snmpConfig =
					Program.configuration.SectionSnmp.ConvertToSnmpConfig();

				var cert =
					new Umbrella.PF.Control.GetEmptyCertIds.GetEmptyCertIds();

				var tasks =
					new List<Task>();

				if (list4NodeName.Any())
				{
					tasks.Add(Task.Run(async () =>
					{
						var devices_4NodeName =
							list4NodeName
								.Select(p => p.Device)
								.ToList();

						// Both dictionaries hold the same MachineId-to-profile mapping, and
						// ToDictionary throws if two devices in this group share a MachineId.
						var dictProfiles =
							list4NodeName
								.ToDictionary(
									p => p.Device.MachineId, p => p.Profile);

						var dictResults =
							list4NodeName.ToDictionary(
							p => p.Device.MachineId, p => p.Profile);

						// The progress callback passes updateResultDetail false, so OnNotify
						// returns before writing the result file. The file is written in the loop
						// below once the final results arrive.
						foreach (var x in await cert.GetEmptyCertIdsAsync(
							result =>
							{
								if (dictProfiles.TryGetValue(
									result.MachineId, out var profile))
								{
									this.OnNotify(
										profile, result.Result, updateResultDetail: false);
									return;
								}

								Program.logger.WriteLine(
									$"Warning: Profile not found for MachineId: {result.MachineId}");
							},
							devices_4NodeName,
							snmpConfig,
							cts.Token,
							certificateType,
							true,
							false,
							1000,
							useIpv6).ConfigureAwait(false))
						{
							if (dictResults
								.TryGetValue(
									x.Item1.MachineId,
									out var mcommonProfile))
							{
								// Only a successful profile gets its detail replaced, but every
								// matched profile is written. For example, Success with an empty
								// Item2 gives the detail "None".
								if (mcommonProfile
										.ResultObject
										.Result == "Success")
								{
									// 対象デバイスで処理が成功したときのみ
									mcommonProfile
										.ResultObject
											.ResultDetail =
												(string.IsNullOrEmpty(x.Item2))
												? NoEmptyCertIds
												: x.Item2;
								}

								this.ResultFileWriter?.WriteResult(mcommonProfile);
							}
						}

					}));
				}

				if (list4IpAddress.Any())
				{
					tasks.Add(Task.Run(async () =>
					{
						var devices_4NodeName =
							list4IpAddress
								.Select(p => p.Device)
								.ToList();

						var dictProfiles =
							list4IpAddress
								.ToDictionary(
									p => p.Device.MachineId, p => p.Profile);

						var dictResults =
							list4IpAddress.ToDictionary(
							p => p.Device.MachineId, p => p.Profile);

						// Same flow as the node-name group, except that the third flag passed here
						// is false instead of true.
						foreach (var x in await cert.GetEmptyCertIdsAsync(
							result =>
							{
								if (dictProfiles.TryGetValue(
									result.MachineId, out var profile))
								{
									this.OnNotify(
										profile, result.Result, updateResultDetail: false);
									return;
								}

								Program.logger.WriteLine(
									$"Warning: Profile not found for MachineId: {result.MachineId}");
							},
							devices_4NodeName,
							snmpConfig,
							cts.Token,
							certificateType,
							false,
							false,
							1000,
							useIpv6).ConfigureAwait(false))
						{
							if (dictResults
								.TryGetValue(
									x.Item1.MachineId,
									out var mcommonProfile))
							{
								if (mcommonProfile
										.ResultObject
										.Result == "Success")
								{
									// 対象デバイスで処理が成功したときのみ
									mcommonProfile
										.ResultObject
											.ResultDetail =
												(string.IsNullOrEmpty(x.Item2))
												? NoEmptyCertIds
												: x.Item2;
								}

								this.ResultFileWriter?.WriteResult(mcommonProfile);
							}
						}

					}));
				}

				try
				{
					// Cancellation is only logged. Any other exception propagates once the finally
					// block has disposed the token source.
					await Task.WhenAll(tasks).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					Program.logger.WriteLine("Operation was canceled.");
				}
			}
			finally
			{
				cts?.Dispose();
			}
		}

		protected void OnNotify(
			McommonProfile profile,
			CallbackResult result,
			string resultDetail = null,
			bool isRecordTime = true,
			bool updateResultDetail = true)
		{
			if (profile is null)
			{
				throw new ArgumentNullException(nameof(profile));
			}

			// An explicit resultDetail takes precedence over the detail already on the profile.
			var currentResultDetail = resultDetail ?? profile.ResultObject.ResultDetail;

			switch(result)
			{
				// Info logs and updates the profile but never writes the result file.
				case CallbackResult.Info:
					Program.logger.WriteLine("State: " + result.GetDeclaredName() + " - " + profile);
					profile.OnNotify(result, isRecordTime);
					return;
				case CallbackResult.Success:
					Program.logger.WriteLine("State: " + result.GetDeclaredName() + " - " + profile);
					profile.OnNotify(result, isRecordTime);
					// On Success, the detail is replaced only when a resultDetail argument was
					// passed.
					if (resultDetail != null)
					{
						profile.ResultObject.ResultDetail = currentResultDetail;
					}
					if (!updateResultDetail)
					{
						return;
					}
					break;
				default:

					// When details are being updated, the log shows the detail text; otherwise it
					// shows the result name.
					if(updateResultDetail)
					{
						Program.logger.WriteLine("State: " + currentResultDetail + " - " + profile);
					}
					else
					{
						Program.logger.WriteLine("State: " + result.GetDeclaredName() + " - " + profile);
					}

					profile.OnNotify(result, isRecordTime);

					// ResultDetailに何か入っていたら入れておく
					if (!string.IsNullOrEmpty(currentResultDetail))
					{
						profile.ResultObject.ResultDetail = currentResultDetail;
					}

					// ここだけは this.HasError を上げたい
					base.HasError = true;

					// Every result other than Info or Success sets HasError, even when the method
					// returns early here.
					if (!updateResultDetail)
					{
						return;
					}
					break;
			}

			// Reached only for Success or failure results with updateResultDetail true.
			this.ResultFileWriter?.WriteResult(profile);
		}
	}
}
