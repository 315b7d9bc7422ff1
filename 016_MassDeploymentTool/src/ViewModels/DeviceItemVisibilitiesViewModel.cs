/*
 * Keeps seven boolean options for device items (six named as visibilities, one as backup enabled)
 * and stores them as one serialized string in the application settings. The constructor loads the
 * stored values, or defaults, through GetSavedSettings and wraps each one in a ReactiveProperty.
 * It then watches all of them together, so any change rewrites the whole setting through
 * SaveSettings. DeviceItemVisibilitiesSettings is the serialized shape, and its properties must
 * stay in step with the view model's, because SaveSettings copies them one by one.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Xml.Serialization;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// デバイス項目表示状態の管理クラス
	/// </summary>
	public class DeviceItemVisibilitiesViewModel : IDisposable
	{
		/// <summary>
		/// ノード名は表示されるか
		/// </summary>
		public ReactiveProperty<bool> IsVisibileNodeName { get; }

		/// <summary>
		/// モデル名は表示されるか
		/// </summary>
		public ReactiveProperty<bool> IsVisibileModelName { get; }

		/// <summary>
		/// バックアップが使用可能か
		/// </summary>
		public ReactiveProperty<bool> IsBackupEnabled { get; }

		/// <summary>
		/// IPアドレス / USB は表示されるか
		/// </summary>
		public ReactiveProperty<bool> IsVisibileIPAddressOrUSB { get; }

		/// <summary>
		/// シリアル番号は表示されるか
		/// </summary>
		public ReactiveProperty<bool> IsVisibileSerialNumber { get; }

		/// <summary>
		/// デバイスパスワードは表示されるか
		/// </summary>
		public ReactiveProperty<bool> IsVisibilePassword { get; }

		/// <summary>
		/// MACアドレスは表示するか
		/// </summary>
		public ReactiveProperty<bool> IsVisibileMacAddress { get; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DeviceItemVisibilitiesViewModel()
		{
			// Settings are read before any property exists, so each ReactiveProperty starts from
			// the stored value rather than from false.
			var settings = GetSavedSettings();
			IsVisibileNodeName = new ReactiveProperty<bool>(settings.IsVisibileNodeName);
			IsVisibileModelName = new ReactiveProperty<bool>(settings.IsVisibileModelName);
			IsBackupEnabled = new ReactiveProperty<bool>(settings.IsBackupEnabled);
			IsVisibileIPAddressOrUSB = new ReactiveProperty<bool>(settings.IsVisibileIPAddressOrUSB);
			IsVisibileSerialNumber = new ReactiveProperty<bool>(settings.IsVisibileSerialNumber);
			IsVisibilePassword = new ReactiveProperty<bool>(settings.IsVisibilePassword);
			IsVisibileMacAddress = new ReactiveProperty<bool>(settings.IsVisibileMacAddress);

			// Reflection gathers every public property whose value is a ReactiveProperty<bool>,
			// currently the seven above. A new property of that type therefore joins the save
			// trigger automatically, but it must still be added to SaveSettings to be stored.
			// CombineLatest emits once all sources have produced a value, and ReactiveProperty
			// pushes its current value on subscription, so SaveSettings also runs once during
			// construction.
			Observable.CombineLatest(
				this.GetType().GetProperties()
					.Select(s => s.GetValue(this))
					.OfType<ReactiveProperty<bool>>()
				).Subscribe(_ =>
				{
					SaveSettings();
				});
		}

		/// <summary>
		/// Returns the stored settings, or defaults when nothing is stored. An empty stored string
		/// causes the defaults to be written back and saved at once. Any exception, such as a
		/// string that cannot be deserialized, yields defaults without touching the stored value.
		/// </summary>
		private static DeviceItemVisibilitiesSettings GetSavedSettings()
		{
			try
			{
				var savedParameter = Settings.Default.DeviceItemVisibilitiesSettings;

				if (!String.IsNullOrEmpty(savedParameter))
				{
					return SerializeHelper.Deserialize<DeviceItemVisibilitiesSettings>(savedParameter);
				}
				else
				{
					var defaultSettings = DeviceItemVisibilitiesSettings.CreateDefault();
					Settings.Default.DeviceItemVisibilitiesSettings = SerializeHelper.Serialize(defaultSettings);
					Settings.Default.Save();
					return defaultSettings;
				}
			}
			catch
			{
				return DeviceItemVisibilitiesSettings.CreateDefault();
			}
		}

		/// <summary>
		/// Rebuilds the full settings object from the current property values and saves it, so
		/// every change writes all seven values. A failure to serialize or save is swallowed, and
		/// the properties keep the unsaved values.
		/// </summary>
		private void SaveSettings()
		{
			try
			{
				var savedParameter = new DeviceItemVisibilitiesSettings()
				{
					IsVisibileModelName = IsVisibileModelName.Value,
					IsVisibileNodeName = IsVisibileNodeName.Value,
					IsBackupEnabled = IsBackupEnabled.Value,
					IsVisibileIPAddressOrUSB = IsVisibileIPAddressOrUSB.Value,
					IsVisibileSerialNumber = IsVisibileSerialNumber.Value,
					IsVisibilePassword = IsVisibilePassword.Value,
					IsVisibileMacAddress = IsVisibileMacAddress.Value,
				};

				Settings.Default.DeviceItemVisibilitiesSettings = SerializeHelper.Serialize(savedParameter);
				Settings.Default.Save();
			}
			catch
			{
				//  保存に失敗した場合は無視します
			}
		}

		#region IDisposable Support

		private bool disposedValue = false; // 重複する呼び出しを検出するには

		/// <summary>
		/// Disposing each ReactiveProperty ends its stream, and disposedValue turns repeated calls
		/// into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					IsVisibileNodeName.Dispose();
					IsVisibileModelName.Dispose();
					IsBackupEnabled.Dispose();
					IsVisibileIPAddressOrUSB.Dispose();
					IsVisibileSerialNumber.Dispose();
					IsVisibilePassword.Dispose();
					IsVisibileMacAddress.Dispose();
				}

				disposedValue = true;
			}
		}

		// このコードは、破棄可能なパターンを正しく実装できるように追加されました。
		public void Dispose()
		{
			// このコードを変更しないでください。上の Dispose(bool disposing) にクリーンアップ コードを記述します。
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}

	/// <summary>
	/// デバイス項目の表示と非表示のクラス
	/// </summary>
	[XmlRoot]
	public class DeviceItemVisibilitiesSettings
	{
		/// <summary>
		/// ノード名の表示と非表示
		/// </summary>
		public bool IsVisibileNodeName { get; set; }

		/// <summary>
		/// モデル名  の表示と非表示
		/// </summary>
		public bool IsVisibileModelName { get; set; }

		/// <summary>
		/// バックアップが有効かどうか
		/// </summary>
		public bool IsBackupEnabled { get; set; }

		/// <summary>
		/// IPアドレス / USB の表示と非表示
		/// </summary>
		public bool IsVisibileIPAddressOrUSB { get; set; }

		/// <summary>
		/// シリアル番号 の表示と非表示
		/// </summary>
		public bool IsVisibileSerialNumber { get; set; }

		/// <summary>
		/// パスワード の表示と非表示
		/// </summary>
		public bool IsVisibilePassword { get; set; }

		/// <summary>
		/// MACアドレス の表示と非表示
		/// </summary>
		public bool IsVisibileMacAddress { get; set; }

		/// <summary>
		/// 初期値を生成する
		/// </summary>
		/// <returns></returns>
		public static DeviceItemVisibilitiesSettings CreateDefault()
		{
			// Defaults: model name, backup, IP address/USB and password are on; node name, serial
			// number and MAC address are off.
			return new DeviceItemVisibilitiesSettings()
			{
				IsVisibileModelName = true,
				IsVisibileNodeName = false,
				IsBackupEnabled = true,
				IsVisibileIPAddressOrUSB = true,
				IsVisibileSerialNumber = false,
				IsVisibilePassword = true,
				IsVisibileMacAddress = false
			};
		}
	}
}
