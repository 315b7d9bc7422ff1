/*
 * Registers devices with Universal Print through a MupRegisterCommander and reads one device's
 * registration state. RegisterAsync first applies the SNMP and device-search settings. It then
 * answers unsupported devices and profiles that cannot be converted at once, and passes the rest
 * to the commander. Its Processing and Processed handlers forward progress and final results to
 * the caller's callback. Each result is appended to RegisterResults, whose contents RegisterAsync
 * returns once the commander has finished.
 */
using Umbrella.PF.Control.Deploy;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System;
using Umbrella.Common.Data.Result;
using System.Net.NetworkInformation;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Device;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio;
using static Umbrella.PF.Control.Deploy.MupRegisterCommander;

namespace Umbrella.PF.BusinessLogic.Deploy
{
	public class MicrosoftUniversalPrint
	{
		/// <summary>
		/// Nothing here clears this list, so results from earlier calls on the same instance stay
		/// in it.
		/// </summary>
		private List<(string machineId, MupRegisterResult result)> RegisterResults { get; } = new List<(string machineId, MupRegisterResult result)>();
		/// <summary>
		/// Each RegisterAsync call replaces this callback and the event handlers read it, so
		/// overlapping calls on one instance all use the latest callback.
		/// </summary>
		private Action<(string machineId, MupRegisterResult result)> RegisterCallbackAction { get; set; }
		public async Task<(string, MupRegisterResult)[]> RegisterAsync(Action<(string machineId, MupRegisterResult result)> callbackAction, IEnumerable<MupRegisterProfile> profiles, ConfigurationControl config, CancellationToken cancelToken)
		{
			RegisterCallbackAction = callbackAction;

			var targets = profiles.ToList();
			// A null config falls back to a default SnmpConfig and a default ConfigurationControl.
			SnmpApplicationSettings.UpdateSnmpConfig(config?.SectionSnmp.ConvertToSnmpConfig() ?? new SnmpConfig());
			DeviceSearchSettings.UpdateDeviceTarget(config ?? new ConfigurationControl());

			// 未対応デバイスの除外
			var supports = targets.Where(x => IsSupported(x.Device)).ToList();
			// Unsupported profiles get their result at once and never reach the commander. A
			// profile without a device reports a null machine id.
			targets.Except(supports).ForEach(profile =>
			{
				var result = (profile.Device?.MachineId, new MupRegisterResult(CallbackResult.UNSUPPORTED_MODEL, null));
				RegisterCallbackAction?.Invoke(result);
				RegisterResults.Add(result);
			});

			var processingProfiles = new List<(MupRegisterProfile, SettingProfile)>();
			foreach (var profile in supports)
			{
				// A profile whose device cannot be converted is reported as REGISTER_FAILED and
				// left out, and the remaining profiles still go ahead.
				try
				{
					var deviceProfile = profile.Device.ToDeviceProfile();
					var settingProfile = new SettingProfile
					{
						DeviceInformation = deviceProfile,
						SettingFileData = profile.SettingFileData,
						SettingPassword = profile.EdpkPassword,
						Profile = profile
					};
					processingProfiles.Add((profile, settingProfile));
				}
				catch (Exception e)
				{
					var result = (profile.Device.MachineId, new MupRegisterResult(CallbackResult.REGISTER_FAILED, null));
					RegisterCallbackAction?.Invoke(result);
					RegisterResults.Add(result);
					Logger.Error(LogCategory.System, e.Message);
				}
			}

			// プロファイル記載のIPアドレスを使用するモードに備えてIPアドレスを取得しておく
			Parallel.ForEach(processingProfiles.Where(x => x.Item1.Device.CommunicationType == Common.Data.Device.CommunicationType.NET), tmp => tmp.Item2.DeviceInformation.Interface.IPAddress = IpUtil.ResolveName(tmp.Item1.Device, tmp.Item1.Device.UseNodeName ?? false, false));

			// By this point, profiles of NET devices carry an interface address resolved in
			// parallel from the device.
			var commander = new MupRegisterCommander();
			commander.Processing += Processing;		// 処理中コールバック
			commander.Processed += Processed;		// 処理完了コールバック(成否は問わない)
			// Execute is awaited, so the returned array holds the early results plus every final
			// result the commander raised through Processed.
			await commander.Execute(processingProfiles.Select(sp => sp.Item2).ToList(), cancelToken, "_Deploy.Tests.log").ConfigureAwait(false);
			return RegisterResults.ToArray();
		}
		// 処理中
		private void Processing(object sender, MupRegisterCommandProcessingEventArgs e)
		{
			// Only the Started state is forwarded, as INPROGRESS, and other states are ignored.
			switch (e.State)
			{
				case MupRegisterProgress.MupRegisterState.Started:         // 処理開始
															// 処理結果
					RegisterCallbackAction?.Invoke((e.Profile.Profile.Device.MachineId, new MupRegisterResult(CallbackResult.INPROGRESS, null)));
					break;
			}
		}

		// 処理完了
		private void Processed(object sender, MupRegisterCommandProcessedEventArgs e)
		{
			// The commander's detail result is passed on unchanged and recorded for
			// RegisterAsync's return value.
			var result = (e.Profile.Profile.Device.MachineId, e.Detail);
			// 完了コールバック
			RegisterCallbackAction?.Invoke(result);
			RegisterResults.Add(result);
		}
		/// <summary>
		/// Asks the device for its Universal Print registration state and the error of its last
		/// registration (through the web API, as the registration); a device that cannot be asked
		/// gives the registration's connection or authentication result.
		/// </summary>
		public async Task<(CallbackResult result, ZenleVikRegistrationStatus status, ZenleVikRegistrationError error)> GetRegistrationStatusAsync(DeviceData device, bool useNodeName)
		{
			if (!IsSupported(device)) return (CallbackResult.UNSUPPORTED_MODEL, ZenleVikRegistrationStatus.Unregistered, ZenleVikRegistrationError.NoError);
			var deviceProfile = device.ToDeviceProfile();
			if (device.CommunicationType == CommunicationType.NET) deviceProfile.Interface.IPAddress = IpUtil.ResolveName(device, useNodeName, false);
			// Each query uses a fresh session id, and the finally block removes that session
			// whether the query returns or throws.
			var sessionId = Guid.NewGuid().ToString();
			try
			{
				var port = (await PhoenixPortController.CreatePhoenixPortController(sessionId, deviceProfile, "admin").ConfigureAwait(false)).Item1;
				// A null port means the port could not be opened.
				if (port == null) return (CallbackResult.MupRegister_NcpUsOpenPortError, ZenleVikRegistrationStatus.Unregistered, ZenleVikRegistrationError.NoError);
				var (status, error) = await port.Controller.GetRegistrationStatusAsync().ConfigureAwait(false);
				// The controller's raw status and error values are cast directly to the ZenleVik
				// enums.
				return (CallbackResult.Success, (ZenleVikRegistrationStatus)status, (ZenleVikRegistrationError)error);
			}
			catch (BrSerioIOException ex)
			{
				// Unauthorized maps to the authentication error and any other BrSerioIOException
				// maps to the port error. Exceptions of other types are not caught here and
				// propagate once the session has been removed.
				return (ex.getErrorType() == BrSerioIOException.ErrorType.Unauthorized ? CallbackResult.MupRegister_DeviceAuthError : CallbackResult.MupRegister_NcpUsOpenPortError, ZenleVikRegistrationStatus.Unregistered, ZenleVikRegistrationError.NoError);
			}
			finally
			{
				PhoenixSessionManager.Instance.RemoveSessionObject(sessionId);
			}
		}

		private bool IsSupported(DeviceData device)
		{
			// Only non-null devices of this maker whose model is known are supported.
			if (device == null) return false;
			if (device.DeviceMaker != DeviceMaker.Own) return false;
			if (device.ModelType == ModelType.Unknown) return false;
			return true;
		}
	}
}
