/*
 * Runs the WPF application as a single instance guarded by a named mutex and checks file
 * signatures in the program folder before it builds the main window. Startup either shuts down
 * early with exit code 1, or creates the window and its view model. On exit, only code 0 releases
 * the mutex, and it relaunches the program when Restart set the static flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MassDeploymentTool.Models;
using MassDeploymentTool.Views;
using MassDeploymentTool.ViewModels;
using Umbrella.BackgroundService.Signature;

namespace MassDeploymentTool {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>

    public partial class App : IDisposable {

        /// <summary>
        /// Exit codes passed to Shutdown; OnExit treats only SuccessfulExit as a clean exit and
        /// releases the mutex only then.
        /// </summary>
        public enum ApplicationExitCode : int {
            SuccessfulExit = 0,
            MultipleStartUpExit = 1,
            ApplicationUnauthenticatedExit = 2,
        }

        /// <summary>
        /// Not owned at creation; IsMultipleStartUp takes ownership, and it must be released before
        /// another instance can acquire it.
        /// </summary>
        private Mutex mutex = new Mutex(false, "DeployTool");

        /// <summary>
        /// Static so that the static Restart method can set it before shutdown reaches
        /// OnSuccessfulExit.
        /// </summary>
        private static bool isRestart = false;

        private bool disposedValue;

        private readonly ApplicationService appSvc = ApplicationService.Instance;

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // ファイル署名が不正の場合、検査で出力される例外を受け取って強制終了させる。
            if(IsMultipleStartUp()) {
                // This instance never acquired the mutex, so it is only closed; exit code 1 then
                // keeps OnExit from calling ReleaseMutex.
                mutex.Close();
                mutex = null;
                Shutdown((int)ApplicationExitCode.MultipleStartUpExit);
                return;
            }
            try {
                // If the check throws, Environment.Exit ends the process at once, and OnExit does
                // not run.
                WinVerifyTrustClass.VerifySignatureCurrentFolderAndSubFolder();
            } catch(Exception) {
                Environment.Exit((int)ApplicationExitCode.MultipleStartUpExit);
            }

            var window = new MainWindow();
            MainWindow = window;

            // アプリケーションの初期化
            appSvc.InitializeApp();
#pragma warning disable CA2000 // Dispose objects before losing scope
            window.DataContext = new MainViewModel(window.OnAddedDevice);
#pragma warning restore CA2000 // Dispose objects before losing scope
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e) {
            if(e == null) {
                throw new ArgumentNullException(nameof(e));
            }
            if(e.ApplicationExitCode == (int)ApplicationExitCode.SuccessfulExit) {
                OnSuccessfulExit();
            }
            DispatcherUnhandledException -= App_DispatcherUnhandledException;
            base.OnExit(e);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            // UIスレッド以外から生成したコードにアクセスするとCOMException(E_Fail)が出力される。つじつま合わせを行うたびに強制終了するのは理不尽。
            // Unable to cast COM object of type 'System.__ComObject' to interface type 'Microsoft.WindowsAPICodePack.DirectX.WindowManagement.IDXGIDevice'.
            // そのため、該当箇所を無視して処理を続行する。
            if(e.Exception is COMException && ((COMException)e.Exception).ErrorCode == -2147221040) {
                e.Handled = true;
                return;
            }

            ShowUnhandledExceptionError();
            e.Handled = true;
            // Shutdown without an argument uses exit code 0, so OnExit still releases the mutex,
            // and there is no relaunch unless Restart was called.
            Shutdown();
        }

        private static void ShowUnhandledExceptionError() {
            ErrorWindowManager.ShowError(MassDeploymentTool.Properties.Resources.ERROR_UNEXPECTED);
        }

        /// <summary>
        /// A zero-millisecond wait returns false when another process holds the mutex, so this
        /// reports true without blocking.
        /// </summary>
        private bool IsMultipleStartUp() {
            // 多重起動防止
            return !mutex.WaitOne(0, false);
        }

        private void OnSuccessfulExit() {
            // 再起動の前に後始末をする
            mutex.ReleaseMutex();
            // Releasing before Process.Start lets the new instance's zero-wait check succeed.
            mutex.Close();
            if(isRestart) {
                // 遅延リロード
                System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
            }
        } 

        /// <summary>
        /// The flag is set first because Shutdown leads through OnExit to OnSuccessfulExit, which
        /// reads it.
        /// </summary>
        public static void Restart() {
            isRestart = true;
            App.Current.Shutdown();
        }

        /// <summary>
        /// The disposedValue flag makes repeated calls no-ops, and the service and mutex are
        /// disposed only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!disposedValue) {
                if(disposing) {
                    appSvc.Dispose();
                    mutex.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose() {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
