/*
 * Runs the application's whole start-up as one blocking sequence. The constructor sets up logging
 * and a process-wide crash handler. OnStartup then claims a named mutex so only one instance runs,
 * checks file signatures, shows a splash dialog, loads configuration, may ask for a lock password,
 * connects to the platform service and finally shows the main window modally. Each failed step
 * ends the process with exit code 1 through Environment.Exit instead of returning. The same
 * subject is handed to the splash view model and to the main window, and the static NeedRestart
 * flag decides in the finally block whether the process relaunches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.ViewModels;
using Bralenix.Views;
using Bralenix.Views.Helper;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Http;
using Bralenix.Properties;
using Bralenix.Services;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Log;
using Forms = System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace Bralenix
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Passed to the splash view model, together with the splash's Close method, and later to
        /// InitMainWindow, so both windows hold the same instance.
        /// </summary>
        private readonly Subject<bool> _closeSplashSubject = new Subject<bool>();
        public static Views.Helper.SizeModel SizeModel = new Views.Helper.SizeModel();
        public static readonly double DefaultMainWindowWidth = 1200;
        public static readonly double DefaultMainWindowHeight = 720;
        /// <summary>
        /// Read only in the finally block of OnStartup; when it is true there, the Windows Forms
        /// restart call runs after the mutex is released.
        /// </summary>
        public static bool NeedRestart = false;
        #region Constructor

        public App()
        {
            // Both text appenders write to the data base folder and differ only by appender name.
            var textAppenderSettings = new List<TextAppenderSettings>
            {
                new TextAppenderSettings
                {
                    AppenderName = "textLog",
                    FolderPath = AppInfo.GetDataBaseFolder()
                },
                new TextAppenderSettings
                {
                    AppenderName = "traceLog",
                    FolderPath = AppInfo.GetDataBaseFolder()
                }
            };
            // The HTML log goes to the applilog subfolder of the user folder at Debug level; no
            // secondary folder is set.
            var htmlLogSettings = new HtmlLogSettings
            {
                LogFolderPath = AppInfo.UserFolder + @"\applilog\",
                LogFolderPathSub = null,
                Level = LogLevel.Debug
            };
            // Logging is initialised here, before OnStartup, because both OnStartup and the crash
            // handler write to the logger.
            Logger.Init("BRAdmin", "BRAdminLogSemaphore", "BRAdminPro4",
                htmlLogSettings, textAppenderSettings, null);

            // Registered in the constructor so that exceptions thrown during OnStartup also reach
            // the handler.
            System.AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }
        #endregion

        /// <summary>
        /// Logs both resource messages and the exception text as fatal, shows them in an error
        /// dialog over the current main window, then ends the process with code 0. If the thrown
        /// object is not an Exception, the cast gives null and string.Format prints it as empty
        /// text.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var mes1 = Bralenix.Properties.Resources.Message_Error_Crash;
            var mes2 = Bralenix.Properties.Resources.Message_Info_ShutDown;
            Exception ex = e.ExceptionObject as Exception;
            Logger.Fatal(LogCategory.System, mes1 + mes2 + Environment.NewLine + string.Format("{0}", ex));
            new MainWindowService().ShowErrorDialog(mes1 + Environment.NewLine + mes2, Current.MainWindow);
            Environment.Exit(0);
        }

        #region Start event

        protected override void OnStartup(StartupEventArgs e)
        {
            // アプリケーションの二重起動防止判定;
            var appMutex = new Mutex(true, "BRAdminProfessional4");
            // True here means this process holds the mutex and may continue; the finally block
            // uses it so that ReleaseMutex is called only on an owned mutex.
            bool exitApp = false;
            // ミューテックスの所有権を要求
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Logger.Inform(LogCategory.System, "-- Start --");
            try
            {
                // WaitOne with a zero timeout does not block and reports at once whether the named
                // mutex was taken. An abandoned mutex still passes ownership to this thread, so
                // that case counts as success.
                try
                {
                    // 当プロセスが初めてミューテックスを取得する場合、
                    // このメソッドは true を返す。
                    exitApp = appMutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    // 以前のプロセスがミューテックスを破棄しないで終了したため
                    // WaitOne()メソッドで AbandonedMutexException が送出された
                    exitApp = true;
                }

                // ミューテックスを取得できなかった場合は多重起動;
                if (!exitApp)
                {
                    // エラーダイアログを表示;
                    new MainWindowService().ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_AppAlreadyRun, Current.MainWindow);
                    Logger.Debug(LogCategory.System, "BRAdmin is already running.");
                    Environment.Exit(1);
                }
                try
                {
                    // Any exception from the signature check of the program folder and its
                    // subfolders stops start-up; only the message text is logged, under the
                    // security category.
                    WinVerifyTrustClass.VerifySignatureCurrentFolderAndSubFolder();
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.SecurityAccess, "Internal error. " + ex.Message);
                    Environment.Exit(1);
                }

                // The main window is created and sized first because the splash dialog is placed
                // relative to it.
                var mainWindow = new MainWindow();
                WindowHelper.FitScreen(mainWindow);
                WindowHelper.RecoverWindowBounds(mainWindow);

                var splashDialog = new SplashDialog();
                splashDialog.DataContext = new SplashDialogViewModel(_closeSplashSubject, splashDialog.Close);
                WindowHelper.FitBaseWindow(splashDialog, mainWindow);
                splashDialog.Show();

                // The loader gets a callback for showing errors and the splash dialog as owner;
                // its second result decides whether start-up continues, and the user name is not
                // used further here.
                var (configurationControl, loadSuccessOrFault, userName) =
                            new ConfigurationFileLoader().LoadDefaultConfigurationControl(
    (message, window) => new MainWindowService().ShowErrorDialog(message, window), "", null, splashDialog);
                if (!loadSuccessOrFault)
                {
                    Environment.Exit(1);
                }

                //Localize
                StringUtil.SetUiLanguage(configurationControl.SectionPreferences.Lang);

                // Only a non-empty stored hash turns the lock on. The splash is hidden before the
                // password dialog, and a false result ends the process.
                if (!string.IsNullOrEmpty(configurationControl.SectionSecurity.LockPasswordHash))
                {
                    splashDialog.Hide();
                    var loginResult = new MainWindowService().ShowPasswordLockDialog(configurationControl.SectionSecurity.LockPasswordHash);
                    if (!loginResult)
                    {
                        Logger.Debug(LogCategory.System, "Lock Password Error.");
                        Environment.Exit(1);
                    }
                }

                // An empty profile list gets one default profile, which is saved and then
                // reloaded, so the rest of start-up uses the configuration as written to disk.
                if (configurationControl.SectionDeviceListProfile.Count == 0)
                {
                    configurationControl.SectionDeviceListProfile.Add(new ConfigurationSectionDeviceListProfile());
                    new ConfigurationFileSaver().SaveDefaultConfigurationControl(configurationControl);
                    configurationControl = new ConfigurationFileLoader().LoadDefaultConfigurationControl().Item1;
                }

                var platformAccess = PlatformAccess.Instance;

                // The connection to the database file in the data folder is required; a failure is
                // reported to the user as a background service error.
                if (!platformAccess.Connect(AppInfo.GetDataBaseFolder() + AppInfo.DbFileName, null))
                {
                    splashDialog.Hide();
                    new MainWindowService().ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_BackgroundService, Current.MainWindow);
                    Logger.Error(LogCategory.System, "BRAdmin Service Error. Check your BRAdmin Service.");
                    Environment.Exit(1);
                }

                // 顧客登録テーブルのサーバ情報と現在情報の差異確認
                bool? isBrAdminSetUpNeeded = null;
                try
                {
                    // Result blocks until the comparison task finishes, and any exception from it
                    // ends start-up. Below, GetValueOrDefault treats a null value as false.
                    isBrAdminSetUpNeeded = PlatformAccess.Instance.CompareCustomerRegistryUuid().Result;
                }
                catch
                {
                    new MainWindowService().ShowErrorDialog(Bralenix.Properties.Resources.Message_Error_BackgroundService, Current.MainWindow);
                    Environment.Exit(1);
                }

                // Silent mode is on only when the registry value is exactly the upper-case text
                // TRUE. Any other or empty value leaves it off, and a read exception is written to
                // the console and rethrown.
                bool nonUiMode = false;
                try
                {
                    var nonUIModeString = AppInfo.GetSilentStartedStatus(AppInfo.Pro4RegistryPath);
                    if (!string.IsNullOrWhiteSpace(nonUIModeString))
                    {
                        if (nonUIModeString == "TRUE")
                        {
                            nonUiMode = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }



                platformAccess.UpdateConfig();
                // Both codes are two-letter ISO values. For example, region US with culture en-US
                // sends US and en.
                PlatformAccess.Instance.SetPcRegionLanguage(RegionInfo.CurrentRegion.TwoLetterISORegionName, CultureInfo.CurrentCulture.TwoLetterISOLanguageName).ConfigureAwait(true);
                mainWindow.InitMainWindow(_closeSplashSubject, configurationControl);
                MainWindow = mainWindow;
                // The log sending dialog appears only when no set-up is needed, the interface
                // language is not Japanese and the start is not silent.
                if (!isBrAdminSetUpNeeded.GetValueOrDefault())
                {
                    if (configurationControl.SectionPreferences.Lang != ConfigurationSectionPreferences.UiLanguage.日本語 && !nonUiMode)
                    {
                        splashDialog.Hide();
                        new MainWindowService().ShowEditSendApplicationLogDialog(mainWindow, false);
                    }
                }


                ProtocolSetup.SetTlsVersion();

                // In client mode the title adds the client name of the first profile with a
                // non-empty client id, or nothing after the dash when no profile has one.
                if (configurationControl.SectionAzureConnect.Mode == ModeFilter.Client)
                {
                    var tmpProfile = configurationControl.SectionAzureProfile.FirstOrDefault(p => !string.IsNullOrEmpty(p.ModeClientId));
                    var clientName = tmpProfile == null ? string.Empty : tmpProfile.ModeClientName;
                    mainWindow.Title = Bralenix.Properties.Resources.Common_Application_Title_Client + " - " + clientName;
                    PlatformAccess.Instance.UpdateTableClientSetting();
                }

                // The base call comes only after every check has passed, just before the window is
                // shown.
                base.OnStartup(e);

                splashDialog.Topmost = true;
                // Topmost keeps the splash above the main window while it opens. ShowDialog blocks
                // until the main window closes.
                mainWindow.ShowDialog();
                // Bounds are saved only after a normal close, since each earlier failure path
                // exits before this line.
                WindowHelper.SaveWindowBounds(mainWindow);
            }
            finally
            {
                // ミューテックスの所有権を解放
                if (exitApp)
                {
                    // Releasing a mutex this thread does not own would throw, hence the guard;
                    // Close then frees the handle in either case.
                    appMutex.ReleaseMutex();
                }
                // リソース開放
                appMutex.Close();
                if (NeedRestart)
                {
                    // The restart runs after the mutex is released, so the new instance is not
                    // refused as a second start.
                    System.Windows.Forms.Application.Restart();
                }
            }
            Logger.Inform(LogCategory.System, "-- Exit --");
            // Ends the process with code 0 right after logging, without going back to the WPF
            // application loop.
            Environment.Exit(0);
        }

        #endregion

        #region App_Exit event

        /// <summary>
        /// Does nothing; exit logging and mutex clean-up happen at the end of OnStartup.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Only logs why the Windows session is ending; the event is never cancelled.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            Logger.Inform(LogCategory.System, "SessionEnding: " + e.ReasonSessionEnding.ToString());
        }
    }
}
