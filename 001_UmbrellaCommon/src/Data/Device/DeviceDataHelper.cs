/*
 * Extension methods that classify a DeviceData by its ConnectionType and RegisterStatus, and
 * adjust its profile fields. A device is local exactly when it is not Azure, and Azure means an
 * EdgeClient or CloudConnection connection type. Delete candidacy combines two RegisterStatus
 * values, and IsExecutableDevice blocks a device only when it is a delete candidate in master
 * mode. The profile helpers compare the device's AzureProfiles IDs with the configured profiles,
 * either to test for overlap or to rebuild the comma-joined name string.
 */
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Data.Device
{
	public static class DeviceDataHelper
	{
		/// <summary>
		/// ローカルデバイスであるかを判定します
		/// </summary>
		public static bool IsLocalDevice(this DeviceData device)
		{
			// Any ConnectionType other than the two Azure types counts as local.
			return IsAzureDevice(device) == false;
		}

		/// <summary>
		/// Azureデバイスであるかを判定します
		/// </summary>
		public static bool IsAzureDevice(this DeviceData device)
		{
			return IsClientDevice(device) || IsCloudConnectionDevice(device);
		}

		/// <summary>
		/// Client-Cloud連携を使用するデバイスであるかを判定します
		/// </summary>
		public static bool IsClientDevice(this DeviceData device)
		{
			return device.ConnectionType == ConnectionType.EdgeClient;
		}

		/// <summary>
		/// Cloud connectionを使用するデバイスであるかを判定します
		/// </summary>
		public static bool IsCloudConnectionDevice(this DeviceData device)
		{
			return device.ConnectionType == ConnectionType.CloudConnection;
		}

		/// <summary>
		/// デバイス削除候補であるかを判定する
		/// </summary>
		public static bool IsDeleteDevice(this DeviceData dev)
		{
			// Either delete status makes the device a candidate, whichever side marked it.
			return IsMasterDeleteDevice(dev) || IsClientCloudConnectionDeleteDevice(dev);
		}

		/// <summary>
		/// Masterによる削除候補デバイスであるか
		/// </summary>
		public static bool IsMasterDeleteDevice(this DeviceData dev)
		{
			return (dev.RegisterStatus == RegisterStatus.MasterDelete);
		}

		/// <summary>
		/// Client-CloudによるCloud Connection削除候補デバイスであるか
		/// </summary>
		public static bool IsClientCloudConnectionDeleteDevice(this DeviceData dev)
		{
			return (dev.RegisterStatus == RegisterStatus.ClientCloudConnectionDelete);
		}

		/// <summary>
		/// デバイスが実行可能であるかを返します。
		/// </summary>
		/// <param name="dev">デバイス定義</param>
		/// <param name="isMasterMode">MasterModeなら true</param>
		public static bool IsExecutableDevice(this DeviceData dev, bool isMasterMode)
		{
			//Masterかつデバイス削除対象ならfalseを返す
			return !(IsDeleteDevice(dev) && isMasterMode);
		}

		/// <summary>
		/// デバイス定義で使用しているAzureProfileが設定に存在しているなら true
		/// </summary>
		public static bool IsProfileExistDevice(this DeviceData dev, ConfigurationControl.ConfigurationControl config)
		{
			// True when at least one ID appears in both lists, so an empty AzureProfiles list
			// gives false.
			return dev.AzureProfiles.Intersect(config.SectionAzureProfile.Select(p => p.ProfileId)).Any();
		}

		/// <summary>
		/// Client-Cloud連携の場合、Report Manager・Assign Deviceで使用するスケジュールプロファイルを
		/// クリアし、Azure Device以外なら何もせず処理を終える。
		/// </summary>
		public static void ClearScheduleProfileInfoForAzureDevice(this DeviceData dev)
		{
			if (dev.IsAzureDevice() == false)
			{
				// Local devices keep all their profiles and IDs unchanged.
				return;
			}

			// Each profile list is cleared together with its string form.
			dev.NotificationProfiles.Clear();
			dev.NotificationProfilesString = string.Empty;
			dev.DeviceLogProfiles.Clear();
			dev.DeviceLogProfilesString = string.Empty;

			dev.DeviceLogId = 0;

			// Client-Cloud連携を使用するデバイスの場合、スケジュールPDFの出力が行われないため
			// 一部プロファイルをクリアする
			dev.DeviceMasterSettingsProfileId = string.Empty;
			dev.DeviceMasterSettingsProfileString = string.Empty;
		}

		public static void UpdateAzureProfileName(this DeviceData dev, List<ConfigurationSectionAzureProfile> azureProfiles)
		{
			var profileNames = new List<string>();

			// Names follow the device's ID order, and IDs without a matching profile are skipped,
			// so IDs [A, B, C] with B missing give "nameA,nameC".
			dev.AzureProfiles.ForEach(a =>
			{
				var target = azureProfiles.FirstOrDefault(p => p.ProfileId == a);
				if (target != null)
				{
					profileNames.Add(target.ProfileName);
				}
			});

			// An empty or fully unmatched ID list yields an empty string.
			dev.AzureProfile = string.Join(",", profileNames);
		}
	}
}
