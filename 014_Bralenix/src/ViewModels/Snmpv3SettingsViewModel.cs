/*
 * Backs an SNMPv3 settings dialog. Hash and privacy options are listed as upper-case enum names,
 * with AES shown as AES-, and each option remembers the password typed for it, so switching away
 * and back restores it. OK accepts only when the user name and both passwords are filled.
 * GetSetting then maps the chosen strings back to enum values and writes the form into the stored
 * settings object.
 */
using Bralenix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels
{
	/// <summary>
	/// Snmpv3Settingsの編集を行うViewModelです。
	/// </summary>
	public class Snmpv3SettingsViewModel : Livet.ViewModel
	{
		/// <summary>
		/// Okボタンが押されたか
		/// </summary>
		private bool _isAccept;
		/// <summary>
		/// SNMPv3 ユーザー名
		/// </summary>
		public ReactiveProperty<string> Snmpv3UserName { get; }

		/// <summary>
		/// 認証方式(選択肢)
		/// </summary>
		public IReadOnlyList<string> Snmpv3Hash { get; }

		/// <summary>
		/// プライバシー方式(選択肢)
		/// </summary>
		public IReadOnlyList<string> Snmpv3PriProtocol { get; }

		/// <summary>
		/// 認証方式(選択された値)
		/// </summary>
		public ReactiveProperty<string> SelectedSnmpv3Hash { get; }

		/// <summary>
		/// プライバシー方式(選択された値)
		/// </summary>
		public ReactiveProperty<string> SelectedSnmpv3PriProtocol { get; }

		/// <summary>
		/// 認証パスワード
		/// </summary>
		public ReactiveProperty<string> Snmpv3AuthPassword { get; }

		/// <summary>
		/// プライバシーパスワード
		/// </summary>
		public ReactiveProperty<string> Snmpv3PriPassword { get; }

		/// <summary>
		/// コンテキスト名
		/// </summary>
		public ReactiveProperty<string> Snmpv3ContextName { get; }

		/// <summary>
		/// SNMPv3 設定値
		/// </summary>
		private ConfigurationSectionSNMP Snmpv3Settings { get; }

		/// <summary>
		/// Loadedイベント
		/// </summary>
		public ReactiveCommand LoadedCommand { get; } = new ReactiveCommand();
		/// <summary>
		/// Closeボタン
		/// </summary>
		public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// Okボタン
		/// </summary>
		public ReactiveCommand OkCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// 認証方式の変更の購読
		/// </summary>
		private IDisposable SelectedSnmpv3HashIDisposable { get; }

		/// <summary>
		/// プライバシー方式の変更の購読
		/// </summary>
		private IDisposable SelectedSnmpv3PriProtocolIDisposable { get; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="setting"></param>
		/// <param name="closeAction"></param>
		/// <param name="showMessage"></param>
		public Snmpv3SettingsViewModel(ConfigurationSectionSNMP setting, Action closeAction = null, Action<string> showMessage = null)
		{
			// All reactive properties here are seeded from the object DeepCopyHelper returns, and
			// GetSetting writes back into that same object.
			this.Snmpv3Settings = DeepCopyHelper.DeepCopy<ConfigurationSectionSNMP>(setting);
			Snmpv3UserName = Snmpv3Settings.CreateReactiveErrorCheckedProperty(p => p.Snmpv3UserName);
			Snmpv3Hash = Enum.GetValues(typeof(ConfigurationSectionSNMP.Snmpv3HashType)).OfType<ConfigurationSectionSNMP.Snmpv3HashType>().Select(n => n.ToString().ToUpperInvariant()).ToList();
			// For example a name that upper-cases to AES128 is listed as AES-128; GetSetting
			// removes the hyphen again when mapping back.
			Snmpv3PriProtocol = Enum.GetValues(typeof(ConfigurationSectionSNMP.Snmpv3PriProtocolType)).OfType<ConfigurationSectionSNMP.Snmpv3PriProtocolType>().Select(n => n.ToString().ToUpperInvariant().Replace("AES", "AES-")).ToList();
			SelectedSnmpv3Hash = new ReactiveProperty<string>(Snmpv3Settings.Snmpv3Hash.ToString().ToUpperInvariant());
			// Uses the same transform as the option lists so the saved choice matches one of their
			// entries.
			SelectedSnmpv3PriProtocol = new ReactiveProperty<string>(Snmpv3Settings.Snmpv3PriProtocol.ToString().ToUpperInvariant().Replace("AES", "AES-"));
			Snmpv3AuthPassword = Snmpv3Settings.CreateReactiveErrorCheckedProperty(p => p.Snmpv3AuthPassword);
			Snmpv3PriPassword = Snmpv3Settings.CreateReactiveErrorCheckedProperty(p => p.Snmpv3PriPassword);
			// One remembered password per listed option, all starting empty; ToDictionary throws
			// if two enum names upper-case to the same string.
			var authenticationPassWordDic = Snmpv3Hash.ToDictionary(k => k, _ => string.Empty);
			var privacyPassWordDic = Snmpv3PriProtocol.ToDictionary(k => k, _ => string.Empty);
			// Must follow the creation of SelectedSnmpv3Hash, because this handler runs at once
			// with the loaded password and files it under the selected hash option; later edits
			// update the entry for whichever option is selected.
			Snmpv3AuthPassword.Subscribe(t =>
			{
				authenticationPassWordDic[SelectedSnmpv3Hash.Value] = t;
			});
			Snmpv3PriPassword.Subscribe(t =>
			{
				privacyPassWordDic[SelectedSnmpv3PriProtocol.Value] = t;
			});
			Snmpv3ContextName = Snmpv3Settings.CreateReactiveErrorCheckedProperty(p => p.Snmpv3ContextName);

			// Skip(1) drops the value sent on subscribe, so the loaded passwords are not replaced
			// at start. After that, choosing an option loads its remembered password: with "a"
			// typed under one hash, switching to another shows an empty box, and switching back
			// shows "a" again.
			SelectedSnmpv3HashIDisposable = SelectedSnmpv3Hash.Skip(1).Subscribe(x => { Snmpv3AuthPassword.Value = authenticationPassWordDic[x]; });
			SelectedSnmpv3PriProtocolIDisposable = SelectedSnmpv3PriProtocol.Skip(1).Subscribe(x => { Snmpv3PriPassword.Value = privacyPassWordDic[x]; });

			LoadedCommand.Subscribe(parameter =>
			{
				if (parameter is UIElement element)
				{
					CommandManager.AddPreviewCanExecuteHandler(element, HandleCanExecute);
				}
			});
			CloseCommand.Subscribe(() => closeAction?.Invoke());
			OkCommand.Subscribe(() =>
			{

				// A failed check shows its message and returns without closing, leaving _isAccept
				// false.
				var check = CheckSetting();
				if (!check.result)
				{
					showMessage?.Invoke(check.message);
					return;
				}
				_isAccept = true;
				closeAction?.Invoke();
			});
		}

		/// <summary>
		/// 選択変更の購読を破棄する
		/// </summary>
		public void DisposeIObservable()
		{
			// Afterwards, changing an option no longer swaps the password box, though the password
			// handlers still file typed text into the dictionaries.
			SelectedSnmpv3HashIDisposable?.Dispose();
			SelectedSnmpv3PriProtocolIDisposable?.Dispose();
		}

		/// <summary>
		/// 画面入力を後付設定へ反映
		/// </summary>
		public (bool isAccept, ConfigurationSectionSNMP setting) GetSetting()
		{
			Snmpv3Settings.CheckAndSet(config => config.Snmpv3UserName, Snmpv3UserName.Value);
			// An option string matching no enum name yields the enum's default value through
			// FirstOrDefault.
			var snmpv3Hash = Enum.GetValues(typeof(ConfigurationSectionSNMP.Snmpv3HashType))
				.Cast<ConfigurationSectionSNMP.Snmpv3HashType>()
				.FirstOrDefault(n => n.ToString().ToUpperInvariant() == SelectedSnmpv3Hash.Value.ToUpperInvariant());
			var snmpv3Pri = Enum.GetValues(typeof(ConfigurationSectionSNMP.Snmpv3PriProtocolType))
				.Cast<ConfigurationSectionSNMP.Snmpv3PriProtocolType>()
				.FirstOrDefault(n => n.ToString().ToUpperInvariant() == SelectedSnmpv3PriProtocol.Value.ToUpperInvariant().Replace("AES-", "AES"));
			Snmpv3Settings.Snmpv3Hash = snmpv3Hash;
			Snmpv3Settings.Snmpv3PriProtocol = snmpv3Pri;
			// Null passwords are stored as empty strings.
			Snmpv3Settings.CheckAndSet(config => config.Snmpv3AuthPassword, Snmpv3AuthPassword.Value ?? string.Empty);
			Snmpv3Settings.CheckAndSet(config => config.Snmpv3PriPassword, Snmpv3PriPassword.Value ?? string.Empty);
			Snmpv3Settings.CheckAndSet(config => config.Snmpv3ContextName, Snmpv3ContextName.Value);
			return (_isAccept, Snmpv3Settings);
		}

		/// <summary>
		/// クリップボードのCut/Copy/Pasteを無効化する
		/// </summary>
		public void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Cut
				|| e.Command == ApplicationCommands.Copy
				|| e.Command == ApplicationCommands.Paste)
			{
				e.CanExecute = false;
				e.Handled = true;
			}
		}

		/// <summary>
		/// 入力チェック
		/// </summary>
		/// <returns></returns>
		public (bool result, string message) CheckSetting()
		{
			// Fields are checked in order and only the first failing one is reported; the context
			// name is not required.
			if (string.IsNullOrEmpty(Snmpv3UserName.Value))
			{
				return (false, Bralenix.Properties.Resources.Message_Error_InvalidUserName);
			}
			else if (string.IsNullOrEmpty(Snmpv3AuthPassword.Value))
			{
				return (false, Bralenix.Properties.Resources.Message_Error_InvalidAuthPassword);
			}
			else if (string.IsNullOrEmpty(Snmpv3PriPassword.Value))
			{
				return (false, Bralenix.Properties.Resources.Message_Error_InvalidPriPassword);
			}

			return (true, string.Empty);
		}
	}
}
