/*
 * Backs an SMTP settings dialog. Reactive properties seeded from the passed settings drive the
 * form, and picking an encryption option fills in its usual port. A connection check runs on a
 * worker task while a waiting dialog is shown. On close the owner calls GetSetting, which writes
 * the form into the stored settings object and returns it with whether OK was pressed. Cut, copy
 * and paste are blocked on the element handed to the Loaded command.
 */
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Log;
using Umbrella.PF.Protocol.Smtp;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels
{
	/// <summary>
	/// Smtpの編集を行うViewModelです。
	/// </summary>
	public class SmtpSettingViewModel : Livet.ViewModel
	{
		/// <summary>
		/// 容器
		/// <para>サーバー名</para>
		/// </summary>
		public ReactiveProperty<string> ServerName { get; }

		/// <summary>
		/// 容器
		/// <para>認証方式</para>
		/// </summary>
		public ReactiveProperty<SmtpSettingAuth> Auth { get; }

		/// <summary>
		/// 容器
		/// <para>ユーザー名</para>
		/// </summary>
		public ReactiveProperty<string> AuthUsername { get; }

		/// <summary>
		/// 容器
		/// <para>パスワード</para>
		/// </summary>
		public ReactiveProperty<string> AuthPassword { get; }

		/// <summary>
		/// 容器
		/// <para>暗号化方式</para>
		/// </summary>
		public ReactiveProperty<SmtpSettingSsl> Ssl { get; }

		/// <summary>
		/// 容器
		/// <para>サーバーの証明書の検証</para>
		/// </summary>
		public ReactiveProperty<bool> SslVerifyCertificate { get; }

		/// <summary>
		/// 容器
		/// <para>メールサーバーの接続確認用IsEnabled制御</para>
		/// </summary>
		public ReactiveCommand CheckEmailServerCommand { get; }

		/// <summary>
		/// 容器
		/// <para>表示制御</para>
		/// </summary>
		public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);

		/// <summary>
		/// 設定のコピー
		/// </summary>
		private ConfigurationSectionSmtpSettings SmtpSetting { get; }

		/// <summary>
		/// 容器
		/// <para>ポート番号</para>
		/// </summary>
		public ReactiveProperty<string> ServerPort { get; } = new ReactiveProperty<string>();

		/// <summary>
		/// 容器
		/// ポート番号
		/// </summary>
		public ReactiveProperty<int> ServerPortNum { get; } = new ReactiveProperty<int>();

		/// <summary>
		/// 容器
		/// <para>ウィンドウサービス</para>
		/// </summary>
		private IApplicationSettingWindowService WindowService { get; }

		/// <summary>
		/// Closeボタン
		/// </summary>
		public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// Okボタン
		/// </summary>
		public ReactiveCommand OkCommand { get; } = new ReactiveCommand();


		/// <summary>
		/// Loadedイベント
		/// </summary>
		public ReactiveCommand LoadedCommand { get; } = new ReactiveCommand();
		/// <summary>
		/// 認証方式
		/// </summary>
		public ReactiveProperty<SmtpWrapper.AuthMethodType> AuthMethodType { get; } = new ReactiveProperty<SmtpWrapper.AuthMethodType>(SmtpWrapper.AuthMethodType.NoAuth);

		/// <summary>
		/// 暗号化方式
		/// </summary>
		public ReactiveProperty<SmtpWrapper.EncryptionType> EncryptionType { get; } = new ReactiveProperty<SmtpWrapper.EncryptionType>();

		/// <summary>
		/// Signals the waiting dialog opened in CheckEmailServer; the worker task pushes true into
		/// it through the dispatcher once the server check has returned.
		/// </summary>
		private Subject<bool> CloseSubject { get; } = new Subject<bool>();
		/// <summary>
		/// Okボタンが押されたか
		/// </summary>
		private bool _isAccept;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="service"></param>
		/// <param name="smtpSetting"></param>
		/// <param name="closeAction"></param>
		public SmtpSettingViewModel(IApplicationSettingWindowService service, ConfigurationSectionSmtpSettings smtpSetting, Action closeAction = null)
		{
			this.WindowService = service;
			// SmtpSetting holds the object DeepCopyHelper returns, and GetSetting writes into and
			// returns that object, while the reactive properties below are seeded from the
			// smtpSetting argument.
			this.SmtpSetting = DeepCopyHelper.DeepCopy(smtpSetting);
			ServerName = smtpSetting.CreateReactiveErrorCheckedProperty(p => p.ServerName);
			Auth = new ReactiveProperty<SmtpSettingAuth>(smtpSetting.Auth);
			// ReactiveProperty sends its current value on subscribe, so AuthMethodType is set from
			// the loaded Auth at once; None maps to NoAuth, SmtpAuth to PlainText, and any other
			// value leaves AuthMethodType unchanged.
			Auth.Subscribe((x) =>
			{
				if (x == SmtpSettingAuth.None)
				{
					AuthMethodType.Value = SmtpWrapper.AuthMethodType.NoAuth;
				}
				else if (x == SmtpSettingAuth.SmtpAuth)
				{
					AuthMethodType.Value = SmtpWrapper.AuthMethodType.PlainText;
				}
			});
			AuthUsername = smtpSetting.CreateReactiveErrorCheckedProperty(p => p.AuthUsername);
			AuthPassword = smtpSetting.CreateReactiveErrorCheckedProperty(p => p.AuthPassword);
			Ssl = new ReactiveProperty<SmtpSettingSsl>(smtpSetting.Ssl);
			// Also runs at once for the loaded Ssl value and again on each change, replacing the
			// port with the usual one for the option: None gives 25, Ssl gives 465, Tls gives 587.
			Ssl.Subscribe((x) =>
			{
				if (x == SmtpSettingSsl.None)
				{
					ServerPort.Value = "25";
					this.ServerPortNum.Value = 25;
					EncryptionType.Value = SmtpWrapper.EncryptionType.None;
				}
				else if (x == SmtpSettingSsl.Ssl)
				{
					ServerPort.Value = "465";
					this.ServerPortNum.Value = 465;
					EncryptionType.Value = SmtpWrapper.EncryptionType.SMTPS;
				}
				else if (x == SmtpSettingSsl.Tls)
				{
					ServerPort.Value = "587";
					this.ServerPortNum.Value = 587;
					EncryptionType.Value = SmtpWrapper.EncryptionType.StartTLS;
				}
			});
			// Must come after the Ssl subscription so the saved port wins over the default it just
			// set: Tls with a saved port of 2525 first gets 587, then 2525, which the subscription
			// below parses straight into ServerPortNum.
			ServerPort.Value = smtpSetting.ServerPort.ToString();
			ServerPort.Subscribe((x) =>
			{
				// Text that does not parse, such as "58x" typed after 587, leaves ServerPortNum at
				// 587.
				if (int.TryParse(x, out int port))
				{
					ServerPortNum.Value = port;
				}
			});
			SslVerifyCertificate = new ReactiveProperty<bool>(smtpSetting.SslVerifyCertificate);
			CloseCommand.Subscribe(() => closeAction?.Invoke());
			LoadedCommand.Subscribe(parameter =>
			{
				if (parameter is UIElement element)
				{
					CommandManager.AddPreviewCanExecuteHandler(element, HandleCanExecute);
				}
			});
			OkCommand.Subscribe(() =>
			{
				// Set before closeAction runs so that GetSetting, if called from that callback,
				// already reports acceptance; CloseCommand never sets it.
				_isAccept = true;
				closeAction?.Invoke();
			});
			// The check button is enabled only while the server name is neither null nor empty.
			CheckEmailServerCommand = ServerName.Select(n=> !string.IsNullOrEmpty(n)).ToReactiveCommand();
			CheckEmailServerCommand.Subscribe(CheckEmailServer);
		}

		/// <summary>
		/// クリップボードのCut/Copy/Pasteを無効化する
		/// </summary>
		public void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Marking the event handled stops further routing, so these three commands stay
			// disabled for controls inside the registered element; other commands pass through
			// untouched.
			if (e.Command == ApplicationCommands.Cut
				|| e.Command == ApplicationCommands.Copy
				|| e.Command == ApplicationCommands.Paste)
			{
				e.CanExecute = false;
				e.Handled = true;
			}
		}

		/// <summary>
		/// メールサーバーの接続確認
		/// </summary>
		private void CheckEmailServer()
		{
			// With SMTP authentication, a user name or password equal to the empty string stops
			// the check before any connection is tried and shows an error built from three
			// resource strings.
			if (Auth.Value == SmtpSettingAuth.SmtpAuth)
			{
				if (AuthPassword.Value == string.Empty || AuthUsername.Value == string.Empty)
				{
					WindowService.ShowCheckMailServerMessage(false, Resources.ApplicationSettingsDlg_TabItem_Email +
						Environment.NewLine +
						Resources.SmtpSettingUserControl_TextBlock_Method_Mess +
						Environment.NewLine +
						Resources.Message_Error_NoUserNoPassword);
					return;
				}
			}

			// Stays ErrorFailure unless the worker task has assigned the check's result by the
			// time it is read below.
			SmtpWrapperResult ret = SmtpWrapperResult.ErrorFailure;
			Task f = new Task(
				() =>
				{
					// Runs off the UI thread; the wrapper gets the current form values, with 30
					// passed to CheckMailServer.
					SmtpWrapper wrapper = new SmtpWrapper(ServerName?.Value, ServerPortNum.Value, AuthMethodType.Value, EncryptionType.Value, SslVerifyCertificate.Value, AuthUsername.Value, AuthPassword.Value);
					ret = wrapper.CheckMailServer(30);
					Application.Current.Dispatcher.Invoke(
						(Action)(() =>
						{
							CloseSubject.OnNext(true);
						}));
				});
			f.Start();
			// Opens the waiting dialog on the UI thread, handing it CloseSubject so the worker can
			// close it when the check returns.
			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				new MainWindowService().ShowWaitingDialog(this.CloseSubject, true);
			}));

			// A null or empty message from the window service counts as success; any other message
			// is shown after the Email tab caption and logged with the result code.
			var errorMessage = WindowService.GetCheckMailServerErrorMessage(ret);
			if (string.IsNullOrEmpty(errorMessage))
			{
				WindowService.ShowCheckMailServerMessage(true, Resources.Message_Info_SmtpSuccess ?? "");
				Logger.Inform(Umbrella.Common.Data.Log.LogCategory.Settings, $"Check mail server succeeded. Result: {ret}");
			}
			else
			{
				WindowService.ShowCheckMailServerMessage(false, Resources.ApplicationSettingsDlg_TabItem_Email +
					Environment.NewLine +
					errorMessage);
				Logger.Error(Umbrella.Common.Data.Log.LogCategory.Settings, $"Check mail server failed. Result: {ret}{errorMessage}");
			}
		}

		/// <summary>
		/// 画面入力を後付設定へ反映
		/// </summary>
		public (bool isAccept, ConfigurationSectionSmtpSettings setting) GetSetting()
		{
			// Copies the form into SmtpSetting; _isAccept is true only after OkCommand, so a
			// dialog closed another way returns false with the values still written.
			SmtpSetting.CheckAndSet(config => config.ServerName, ServerName.Value);
			// The port is the last whole number typed, as the connection check uses; other text
			// is not taken, as the dialog's other number boxes do.
			SmtpSetting.CheckAndSet(config => config.ServerPort, ServerPortNum.Value);
			SmtpSetting.Auth = Auth.Value;
			SmtpSetting.CheckAndSet(config => config.AuthUsername, AuthUsername.Value);
			SmtpSetting.CheckAndSet(config => config.AuthPassword, AuthPassword.Value);
			SmtpSetting.Ssl = Ssl.Value;
			SmtpSetting.SslVerifyCertificate = SslVerifyCertificate.Value;
			return (_isAccept, SmtpSetting);
		}
	}
}
