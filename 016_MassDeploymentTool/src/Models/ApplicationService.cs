/*
 * Runs the tool's startup sequence as a lazily created single instance. Creating the instance
 * connects to the platform database and loads the optional settings. InitializeApp then registers
 * a dependency, sets the TLS version and prepares the ini file. It also settles this run's and the
 * next run's BRAdmin connection type from the saved settings and the password state. Finally it
 * loads the ConfigurationControl, and every assignment to that property notifies subscribers
 * through a subject, which Dispose releases.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reflection;
using System.Windows;
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using MassDeploymentTool.ViewModels;
using Unity;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Http;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    public class ApplicationService : IDisposable
    {
        private static ApplicationService instance;

        private ConfigurationControl _ConfigurationControl;

        private bool disposedValue;

        /// <summary>
        /// The first read runs the private constructor, so the platform connection and settings
        /// load happen on first access, not at startup.
        /// </summary>
        public static ApplicationService Instance => instance ?? (instance = new ApplicationService());

        public ApplicationOptionalSettings OptionalSettings { get; }

        public bool IsForDeveloper { get; set; }

        public ConfigurationControl ConfigurationControl
        {
            get
            {
                return _ConfigurationControl;
            }
            set
            {
                // Subscribers are notified on every assignment, even if the same object is
                // assigned again.
                _ConfigurationControl = value;

                // 変更通知する
                ConfigurationControlChangedSubject.OnNext(Unit.Default);
            }
        }

        public IObservable<Unit> ConfigurationControlChangedAsObservable => ConfigurationControlChangedSubject;

        public bool IsBrAdminServiceActive { get; }

        private Subject<Unit> ConfigurationControlChangedSubject { get; } = new Subject<Unit>();

        /// <summary>
        /// Nothing else constructs this class, so this connection attempt happens at most once,
        /// through Instance.
        /// </summary>
        private ApplicationService()
        {
            // 設定DBファイルパスはデフォルトなので、引数の設定DBファイルパスはnull
            IsBrAdminServiceActive = PlatformAccess.Instance.Connect(AppInfo.GetDataBaseFolder() + AppInfo.DbFileName, null, true);

            OptionalSettings = ApplicationOptionalSettingsLoader.Load();
        }

        public void InitializeApp()
        {
            SetDependencyInjection();

            ProtocolSetup.SetTlsVersion();

            ConfigurationControlLoader.PrepareIniFile();

            var settings = Properties.Settings.Default;

            // デバッグオプションを設定する
            _ = SettingDebugger.Setup();

            // 接続タイプ変更後の起動なら確認不要
            if (settings.IsNextBRAdminDependency == false)
            {
                // フラグを初期化
                settings.IsNowBRAdminDependency = false;
            }
            else if (ServiceSettingManager.HasPassword(true) is var passwordState && IsBrAdminServiceActive && passwordState.HasValue)
            {
                // This line is reached only when IsNextBRAdminDependency is true or null, the
                // service connected and the password state is known.
                var hasPassword = passwordState.Value;

                //◇BRAdmin利用かの判定
                // ・BRAdminに対する設定公開パスワードの設定がされている || ヘルプからのアクセスの場合
                // パスワードのありなしで接続方式を聞きメッセージを変更が必要

                // 起動後の確認になる為
                // - 「今回起動する時の接続タイプ」と、
                // - 「今から起動しなおすと使用する接続タイプ」の2つの設定情報を区別する必要がある
                // 更新後初めての起動ならnull、2回目以降はStoreDataConnectionTypeで設定される
                if (hasPassword || settings.IsNextBRAdminDependency is null)
                {
                    // A null result means the dialog gave no choice, so the app is shut down
                    // instead of guessing a connection type.
                    var setting = BRAdminDependencySettingDialogService.ShowDialog(hasPassword);
                    if (setting is null)
                    {
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        // 次回の為の設定値を更新
                        settings.IsNextBRAdminDependency = setting;

                        // 更新後初めての起動ならここでフラグが設定される
                        settings.IsNowBRAdminDependency = settings.IsNextBRAdminDependency == true;
                    }
                }
                else
                {
                    // IsNextBRAdminDependency must be true here, because false was handled earlier
                    // and null goes to the dialog, so this run uses BRAdmin.
                    settings.IsNowBRAdminDependency = settings.IsNextBRAdminDependency == true;
                }
            }
            else
            {
                //◇パスワードが設定されていない場合
                // - 2回目以降に起動して「今回起動する時の接続タイプ」をチェックしたらエラー
                if (settings.IsNextBRAdminDependency == true)
                {
                    // This branch covers an inactive service or an unknown password state while
                    // the next-run flag is true or null; only true is reported as an error.
                    ErrorWindowManager.ShowError(Resources.DATABASE_IMPORT_ERROR_MESSAGE);

                    // 次回起動するときの接続タイプは未設定
                    settings.IsNextBRAdminDependency = false;
                    // Only this branch saves explicitly, so resetting the flag persists even
                    // though startup has failed.
                    settings.Save();
                }

                settings.IsNowBRAdminDependency = false;
            }
            // Assigning through the property rather than the field raises the change notification
            // for any early subscribers.
            ConfigurationControl = new ConfigurationControlLoader().Load();
        }

        /// <summary>
        /// This runs first in InitializeApp, so the later steps can resolve the wrapper interface.
        /// </summary>
        private static void SetDependencyInjection() =>
            Cont.RegisterType<ISettingRetrieveCommanderWrapper, SettingRetrieveCommanderWrapper>();

        public static string CurrentFolderPath =>
                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static FileVersionInfo GetFileVersionInfo() =>
                            FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// アプリケーションバージョンを返却します
        /// </summary>
        public static string ApplicationVersion => GetFileVersionInfo().FileVersion;

        public static void OpenLogFolder() => OpenFolder(LogManager.Instance.OutputDirectoryPath);

        /// <summary>
        ///  フォルダを開く処理
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        public static void OpenFolder(string filepath)
        {
            try
            {
                // Passing a folder path starts the shell's default handler, which opens the
                // folder.
                _ = Process.Start(filepath);
            }
            catch
            {
                // Any exception from the start is caught and shown as a single message, whether
                // the folder is missing or something else failed.
                ErrorWindowManager.ShowError(Properties.Resources.APP_DIRECTORY_NOT_FOUND_ERROR_MESSAGE);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, since the subject is disposed only
            // once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ConfigurationControlChangedSubject.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // The class declares no finalizer, so this call only follows the standard dispose
            // pattern for subclasses.
            GC.SuppressFinalize(this);
        }
    }
}
