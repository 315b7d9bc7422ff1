/*
 * Runs the installer's post-install step as a WPF startup handler, choosing one of four modes from
 * the command-line arguments: validating an INI file and writing a result file, a preconfigured
 * install, a passive install, or a normal install. The preconfigured and passive modes connect to
 * a background service through PlatformAccess. They send configuration updates and wait for
 * completion commands, which CallbackAction receives on thread-pool tasks and turns into subject
 * signals and shared flags. The preconfigured mode can also import zip files one at a time and
 * then start device discovery, either directly or through a dialog. Every path ends in
 * MergeLogAndExit, which moves the temp-folder logs to a final folder, deletes copied temp files
 * and ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BRAdmin.Installer.Models;
using BRAdmin.Installer.Models.Configurations;
using BRAdmin.Installer.Services;
using BRAdmin.Installer.ViewModels;
using BRAdmin.Installer.Views;
using BRAdmin.Installer.Views.Helper;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Log;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Http;
using Umbrella.BackgroundService.Signature;
using Logger = Umbrella.Common.Log.Logger;

namespace BRAdmin.Installer {

    /// <summary>
    ///     App.xaml の相互作用ロジック
    /// </summary>
    public partial class App {
        #region Properties

        /// <summary>
        /// Logs are written to the temp folder during the run and merged elsewhere at exit; this is
        /// the source folder for that merge.
        /// </summary>
        private readonly string _logPathFrom = Path.GetTempPath ();
        private readonly string _logPathToMyDoc = Environment.GetFolderPath (Environment.SpecialFolder.Personal);
        /// <summary>
        /// Default destinations for merged logs on success; each install mode overwrites both
        /// before anything can call MergeLogAndExit.
        /// </summary>
        private string _logPathTo = AppInfo.DefaultDataPath + "\\user\\applilog\\";
        private string _textLogPathTo = AppInfo.DefaultDataPath + "\\user\\database\\";
        /// <summary>
        /// True only when the preconfigured mode was given --import; the startup handler waits on
        /// the import loop only in that case.
        /// </summary>
        private bool _isImport;

        /// <summary>
        /// Gate that lets DoImport start one import at a time: DoImport clears it before each
        /// import and CallbackAction sets it again on a NoError result. It starts true so the first
        /// zip goes through at once.
        /// </summary>
        private bool _importCompleted = true;

        /// <summary>
        /// Set when every import has reported success, or at once when there is nothing to import;
        /// discovery waits for it.
        /// </summary>
        private bool _isDiscoveryAutomationFinish;

        /// <summary>
        /// Temp copies of imported zip files, deleted by MergeLogAndExit just before the process
        /// ends.
        /// </summary>
        private readonly List<string> _tempFileList = new List<string> ();

        /// <summary>
        /// Each subject is signalled from CallbackAction when the matching completion command
        /// arrives. It keeps the signal, so one that comes before the wait subscribes is not lost.
        /// </summary>
        private ReplaySubject <bool> _updateConfigSubject = new ReplaySubject <bool> (1);
        private ReplaySubject <bool> _updateTableClientSubject = new ReplaySubject <bool> (1);
        /// <summary>
        /// Number of zip files found versus number of NoError import callbacks counted so far;
        /// import is finished when they match, for example 3 of 3.
        /// </summary>
        private int _importTaskNumber;
        private int _importTaskCount;
        /// <summary>
        /// Copied from the arguments; when true, errors end the process at once instead of opening
        /// a window.
        /// </summary>
        private bool _isNoGui;

        #endregion

        #region Start Process

        /// <summary>
        /// Runs once at startup and picks one branch from the arguments. Each branch ends the
        /// process through Environment.Exit, either directly or through MergeLogAndExit, or hands
        /// control to a dialog or a later callback that does so.
        /// </summary>
        private async void App_OnStartup (object sender, StartupEventArgs e) {

            // install.exeのログ出力
            Logger.Init ("BRAdmin", "BRAdminLogSemaphore", "Installer",
                new HtmlLogSettings {
                    LogFolderPath = Path.GetTempPath (),
                    LogFolderPathSub = null,
                    Level = LogLevel.Debug
                }, new List <TextAppenderSettings> {
                    new TextAppenderSettings {
                        AppenderName = "textLog",
                        FolderPath = Path.GetTempPath ()
                    },
                    new TextAppenderSettings {
                        AppenderName = "traceLog",
                        FolderPath = Path.GetTempPath ()
                    }
                }, null);

            // 署名検証
            try {
                // The process must not continue if the signature check throws, so the error is
                // logged and the process exits with code 1.
                WinVerifyTrustClass.VerifySignatureCurrentFolderAndSubFolder ();
            }
            catch (Exception ex) {
                Logger.Error (LogCategory.None, $"Internal error. {ex.Message}");
                Environment.Exit (1);
            }

            // アウトバウンド通信でTLS方式の使用版を指定
            ProtocolSetup.SetTlsVersion ();

            // The no-GUI flag is read before the branch so that every mode and callback sees it.
            var argParser = new ArgParser (e.Args);
            _isNoGui = argParser.IsNoGui;

            // check ini
            if (argParser.IsEnable ("--checkini")) {
                // INI check mode: load the given INI, check its two folder paths, write the
                // outcome to a result file and exit without installing.
                Logger.Inform (LogCategory.Application, "Check INI Start.");
                var path = argParser.GetValue ("--checkini");

                // INI読み込み
                var (config, ret, msg) = new ConfigurationFileLoader ()
                    .LoadConfigurationControl (
                        MainWindowService.ShowErrorDialog, path);

                // These stay empty when loading fails or a path is not set; an empty install path
                // later selects the default folder.
                var installPath = string.Empty;
                var dataPath = string.Empty;
                if (ret) {
                    // Quotes and trailing backslashes are removed before the check, so a value
                    // such as "C:\Apps\X\" in quotes becomes C:\Apps\X, which IsPathValid can
                    // compare with its full path.
                    installPath = config.SectionInstallation.InstallFolder.Trim ('"').TrimEnd ('\\');
                    // The data folder is only checked if the loader and the install-folder check
                    // both succeeded, so only the first error sets msg.
                    CheckINIPath (installPath, ref ret, ref msg, "install_folder");
                }
                if (ret) {
                    dataPath = config.SectionInstallation.DataFolder.Trim ('"').TrimEnd ('\\');
                    CheckINIPath (dataPath, ref ret, ref msg, "data_folder");
                }

                // A fixed path in the temp folder, so the caller knows where to read the result.
                var checkResultFilePath = Path.GetTempPath () + @"folder_temp\checkresult.txt";
                // Results are written as key=value lines. The folder_temp folder must already
                // exist, since File.Create does not create directories.
                if (!ret) {

                    // File.Create replaces any earlier result file, so stale values never remain.
                    using (var resultFile = File.Create (checkResultFilePath)) {
                        var myByteArray = new UTF8Encoding (true).GetBytes ("check_result=no\n");
                        resultFile.Write (myByteArray, 0, myByteArray.Length);
                    }

                    Logger.Error (LogCategory.Application,
                        $"{msg?.Replace ("\r\n", " ").Replace ("\n", " ").Replace ("\r", " ")}");
                    // MergeLogAndExit ends the process, so the code below runs only when loading
                    // and both path checks succeeded.
                    MergeLogAndExit (false);
                }

                // With no install folder in the INI, a fixed folder under Program Files (x86) is
                // reported instead.
                var installPath64Default = Environment.GetFolderPath (Environment.SpecialFolder.ProgramFilesX86) +
                                           @"\Contoso\BRAdmin Professional 4";
                if (installPath != string.Empty) {
                    installPath64Default = installPath;
                }

                // A data path whose directory part is empty, or which makes GetDirectoryName
                // throw, for example an empty value, is replaced by the default data folder.
                try {
                    if (string.IsNullOrEmpty (Path.GetDirectoryName (dataPath))) {
                        dataPath = AppInfo.DefaultDataPath;
                    }
                }
                catch (Exception) {
                    dataPath = AppInfo.DefaultDataPath;
                }

                // The language is written as text, converted from the UI language value held in
                // the configuration.
                var lang = CommonUtil.ConvertUiLanguage2String (config.SectionPreferences.Lang);

                // Each value goes on its own key=value line, ending with a newline, in the same
                // form as the failure result.
                using (var resultFile = File.Create (checkResultFilePath)) {
                    var settings = "install_folder=" + installPath64Default +
                                   "\ndata_folder=" + dataPath +
                                   "\nshow_eula=" + config.SectionInstallation.ShowEula +
                                   "\ndiscover_device=" + config.SectionInstallation.DiscoverDevice +
                                   "\nnogui=" + config.SectionInstallation.NoGui +
                                   "\nusb.location=" + config.SectionInstallation.UsbLocation +
                                   "\nusb.contact=" + config.SectionInstallation.UsbContact +
                                   "\nlang=" + lang + "\n";
                    var myByteArray = new UTF8Encoding (true).GetBytes (settings);
                    resultFile.Write (myByteArray, 0, myByteArray.Length);
                }
                Logger.Inform (LogCategory.Application, "Check INI End.");
                // Exit code 0 tells the caller that the result file contains the settings rather
                // than check_result=no.
                Environment.Exit (0);
            }

            // 引数によってInstallの実行内容が分岐
            // Pre
            else if (argParser.IsEnable ("--pre")) {
                // Log destinations follow the data path given on the command line instead of the
                // defaults.
                _logPathTo = argParser.DataPath + "\\user\\applilog\\";
                _textLogPathTo = argParser.DataPath + "\\user\\database\\";
                Logger.Inform (LogCategory.Application, "Pre Configured Install Work Start.");
                var path = argParser.GetValue ("--pre");
                var iniPath = argParser.DataPath + @"\user\setting.ini";
                // The existing setting.ini is parsed before the new file is copied over it, so its
                // key data can still be carried into the new settings below.
                var retsgate = ServiceSettingManager.GetSettingData (iniPath);

                try {
                    if (File.Exists (path)) {
                        Logger.Inform (LogCategory.Application, "INI File Copy.");
                        if (!Directory.Exists (argParser.DataPath + @"\user")) {
                            Directory.CreateDirectory (argParser.DataPath + @"\user");
                        }

                        var file = new FileInfo (path);
                        // Overwrites any existing setting.ini with the supplied file.
                        file.CopyTo (iniPath, true);

                        if (File.Exists (iniPath)) {
                            // Assigning IsReadOnly on a FileInfo changes the file's attribute on
                            // disk, so a read-only source file leaves a writable copy.
                            var setting = new FileInfo (iniPath) {
                                IsReadOnly = false
                            };
                        }
                    }
                }
                catch (Exception) {
                    Logger.Error (LogCategory.Application, "INI File Copy Error.");
                    MergeLogAndExit (false);
                }

                // Parses the file now in place, whether it was just copied or was already there.
                var ret = ServiceSettingManager.GetSettingData (iniPath);
                // Only these two parse results are treated as usable; any other result leaves the
                // file untouched and the UI language unchanged.
                if (ret.Item1 == ConfigurationControlBase.ParseIniFileError.NoUsage || ret.Item1 == ConfigurationControlBase.ParseIniFileError.DateFormatError) {
                    var isFileCreate = false;

                    // 言語を上書き
                    if (!string.IsNullOrEmpty (argParser.SetLang)) {
                        ret.Item3.SectionPreferences.Lang = CommonUtil.ConvertString2UiLanguage (argParser.SetLang);
                        isFileCreate = true;
                    }

                    // cgateからキーを取得して上書き
                    if (retsgate.Item1 == ConfigurationControlBase.ParseIniFileError.NoUsage || retsgate.Item1 == ConfigurationControlBase.ParseIniFileError.DateFormatError) {
                        // キー情報を上書きする
                        ret.Item3.UpdateClientId (retsgate.Item3);
                        isFileCreate = true;
                    }

                    // ここで初めてファイルを作成する
                    if (isFileCreate) {
                        // The file is rewritten only when a language override or carried-over keys
                        // changed the loaded settings.
                        ret.Item3.SetFile (iniPath);
                    }
                    StringUtil.SetUiLanguage (ret.Item3.SectionPreferences.Lang);
                }


                // platformaccessの生成
                PlatformAccess.Instance.CallbackActionCommand = command => Task.Run (() => CallbackAction (command));
                // The handler assigned just above runs each incoming command on a thread-pool
                // task. It must be set before Connect so that no completion command arriving
                // afterwards is missed.
                var platformAccess = PlatformAccess.Instance;
                // Without a connection to the background service no later step can work, so the
                // install ends as failed.
                if (!platformAccess.Connect (AppInfo.GetDataBaseFolder () + AppInfo.DbFileName, null, true)) {
                    MainWindowService.ShowErrorDialog (Installer.Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    Logger.Error (LogCategory.Application, "BRAdmin Service Error.");
                    MergeLogAndExit (false);
                }
            
                // Each request is followed by a wait for its completion command, which
                // CallbackAction turns into a subject signal.
                platformAccess.UpdateConfig (false);
                await _updateConfigSubject.FirstAsync ();
                // The table client setting is updated only when the settings are in client mode;
                // otherwise that wait is skipped.
                if (ret.Item3.SectionAzureConnect.Mode == ModeFilter.Client) {
                    platformAccess.UpdateTableClientSetting ();
                    await _updateTableClientSubject.FirstAsync ();
                }
            
                // ConfigureAwait(true) keeps the rest of this handler on the UI thread, where
                // windows may be created later.
                if (argParser.IsEnable ("--import")) {
                    _isImport = true;
                    await DoImport (argParser).ConfigureAwait (true);
                }
            
                // _isDiscoveryAutomationFinish is set by CallbackAction once the NoError count
                // reaches the number of zip files found, or by DoImport when it found none.
                while (_isImport && !_isDiscoveryAutomationFinish) {
                    // Polls every 100 ms; the flag is set from a callback on another thread.
                    await Task.Delay (100).ConfigureAwait (true);
                }
            
                // Discovery or the GUI starts only after all imports have finished.
                await DoDiscover (argParser).ConfigureAwait (true);
            }

            else if (argParser.IsEnable ("--passive")) {
                // サイレントインストール
                Logger.Inform (LogCategory.Application, "Msi passive Install Work Start.");
                // Passive mode: logs go under the user folder, and setting.ini is created only if
                // it does not exist yet.
                _logPathTo = AppInfo.UserFolder + "\\applilog\\";
                _textLogPathTo = AppInfo.UserFolder + "\\database\\";

                var iniPath = AppInfo.UserFolder + @"\setting.ini";

                // get default setting
                var checkIni = Path.GetFullPath (AppInfo.GetInstallationFolder (AppInfo.Pro4RegistryPath)) + @"\defaultSetting.ini";
                // An INI path given on the command line replaces the defaultSetting.ini from the
                // installation folder.
                var defaultSettingIni = string.IsNullOrEmpty (argParser.SpecifiedIniPath) ? checkIni : argParser.SpecifiedIniPath;
                // An existing setting.ini is kept as it is; the default settings are only used to
                // create a missing one.
                if (!File.Exists (iniPath)) {
                    var ret = ServiceSettingManager.GetSettingData (defaultSettingIni);
                    if (ret.Item1 == ConfigurationControlBase.ParseIniFileError.NoUsage || ret.Item1 == ConfigurationControlBase.ParseIniFileError.DateFormatError) {
                        // 言語を上書き
                        if (!string.IsNullOrEmpty (argParser.SetLang)) {
                            ret.Item3.SectionPreferences.Lang = CommonUtil.ConvertString2UiLanguage (argParser.SetLang);
                        }

                        // ここで初めてファイルを作成する
                        ret.Item3.SetFile (iniPath);
                        Logger.Inform (LogCategory.Application, "Set setting ini file");
                    }
                    else {
                        Logger.Error (LogCategory.Application, "Get setting ini file data error: " + ret.Item1.ToString ());
                        // Exits with code 0 although the settings could not be parsed.
                        MergeLogAndExit (true);
                    }
                }

                // As in the preconfigured mode, the callback is registered before connecting so
                // completion commands reach CallbackAction.
                PlatformAccess.Instance.CallbackActionCommand =
                    command => Task.Run (() => CallbackAction (command));
                var platformAccess = PlatformAccess.Instance;
                if (!platformAccess.Connect (AppInfo.GetDataBaseFolder () + AppInfo.DbFileName, null, true)) {
                    MainWindowService.ShowErrorDialog (Installer.Properties.Resources.Message_Error_BackgroundService, Application.Current.MainWindow);
                    Logger.Error (LogCategory.Application, "BRAdmin Service Error.");
                    MergeLogAndExit (false);
                }

                // Passive mode waits only for the configuration update; it never requests the
                // table client update.
                platformAccess.UpdateConfig (false);
                await _updateConfigSubject.FirstAsync ();
                // No import step in this mode, so discovery follows directly.
                await DoDiscover (argParser).ConfigureAwait (true);
            }

            // Normal
            else {
                // Normal mode never connects to the service or shows a window; it only makes sure
                // setting.ini exists and then exits with code 0.
                Logger.Inform(LogCategory.Application, "Normal Install Work Start.");
                _logPathTo = AppInfo.UserFolder + "\\applilog\\";
                _textLogPathTo = AppInfo.UserFolder + "\\database\\";

                var iniPath = AppInfo.UserFolder + @"\setting.ini";

                // get default setting
                var checkIni = Path.GetFullPath (AppInfo.GetInstallationFolder (AppInfo.Pro4RegistryPath)) + @"\defaultSetting.ini";
                // An existing setting.ini means a previous install already set it up, so nothing
                // is changed.
                if (File.Exists (AppInfo.UserFolder + @"\setting.ini")) {
                    Logger.Inform (LogCategory.Application, "Normal Install End.");
                    MergeLogAndExit (true);
                }
                else {
                    // Built from defaultSetting.ini in the installation folder; when parsing fails
                    // no file is written, but the run still ends as successful.
                    var ret = ServiceSettingManager.GetSettingData (checkIni);
                    if (ret.Item1 == ConfigurationControlBase.ParseIniFileError.NoUsage ||
                        ret.Item1 == ConfigurationControlBase.ParseIniFileError.DateFormatError) {
                        // 言語を上書き
                        if (!string.IsNullOrEmpty (argParser.SetLang)) {
                            ret.Item3.SectionPreferences.Lang = CommonUtil.ConvertString2UiLanguage (argParser.SetLang);
                        }

                        // ここで初めてファイルを作成する
                        ret.Item3.SetFile (iniPath);
                        Logger.Inform (LogCategory.Application, "Set default setting ini file");
                    }

                    Logger.Inform (LogCategory.Application, "Normal Install End.");
                    MergeLogAndExit (true);
                }
            }
        }

        #endregion

        #region Import

        /// <summary>
        /// Imports each zip file in the --import folder, in order. It does not wait for the last
        /// import's callback; the startup handler does that through _isDiscoveryAutomationFinish.
        /// </summary>
        private async Task DoImport (ArgParser argParser) {
            var zipFilePathFolder = argParser.GetValue ("--import");

            // Only top-level files with a .zip extension are counted, and that count sets how many
            // NoError callbacks complete the import.
            var zipFilePathList = GetZipFiles (zipFilePathFolder);

            _importTaskNumber = zipFilePathList.Count;
            // With no zip file no import callback comes, so there is nothing to wait for.
            _isDiscoveryAutomationFinish = _importTaskNumber == 0;
            foreach (var zipFilePath in zipFilePathList) {
                // Waits until CallbackAction reports the previous import finished, so only one
                // import runs in the service at a time.
                while (!_importCompleted) {
                    await Task.Delay (100).ConfigureAwait (true);
                }

                // Cleared before the request so the next zip waits for this import's callback.
                _importCompleted = false;

                // tempにコピーできるか
                var copyFileToTempFolder = FileUtil.CopyFileToTempFolder (zipFilePath);
                // A null result means the temp copy failed; in GUI mode the error window ends the
                // process when it is closed, and in no-GUI mode the process exits here.
                if (copyFileToTempFolder == null) {
                    Logger.Debug (LogCategory.Application, $"Copy TempFile Failed.");
                    if (!_isNoGui) {
                        ShowImportError (Installer.Properties.Resources.Message_Error_ImportSettingFailed);
                    }
                    else {
                        MergeLogAndExit (false);
                    }
                }

                // Only a non-empty path is kept for deletion at exit.
                if (!string.IsNullOrEmpty (copyFileToTempFolder)) {
                    _tempFileList.Add (copyFileToTempFolder);
                }

                // Installer終了時に削除
                var tempFile = copyFileToTempFolder == string.Empty
                    ? zipFilePath
                    : copyFileToTempFolder;
                Logger.Debug (LogCategory.Application, $"TempFile : {tempFile}");

                // The service is given the temp copy, or the original zip path when the copy
                // result is an empty string.
                var returnValue = await PlatformAccess.Instance.ImportDiscoveryAutomationDataAsync (tempFile)
                    .ConfigureAwait (true);
                // -1 means the import request itself failed, as distinct from the later result
                // reported in the task log.
                if (returnValue == -1) {
                    Logger.Error (LogCategory.Application, "Import DiscoveryAutomation Error.");
                    if (!_isNoGui) {
                        ShowImportError (Installer.Properties.Resources.Message_Error_ImportSettingFailed);
                    }
                    else {
                        MergeLogAndExit (false);
                    }
                }
            }
        }

        #endregion

        #region Discover

        /// <summary>
        /// Four outcomes, from IsDiscover and the no-GUI flag: discover without a window (the
        /// process then ends when CallbackAction sees the Completed action), open the GUI for
        /// discovery, open the GUI without discovery, or end at once as successful.
        /// </summary>
        private async Task DoDiscover (ArgParser argParser) {
            // Discovery runs only when the arguments ask for it.
            if (argParser.IsDiscover) {
                Logger.Inform (LogCategory.Application, "Discover Start.");
                if (_isNoGui) {
                    var returnValue = await PlatformAccess.Instance.DiscoverAsync ().ConfigureAwait (true);
                    if (returnValue == -1) {
                        Logger.Error (LogCategory.Application, "BRAdmin Service Error.");
                        MergeLogAndExit (false);
                    }
                }
                else {
                    ShowGui (true);
                }
            }
            else {
                if (!_isNoGui) {
                    ShowGui (false);
                }
                else {
                    Logger.Inform (LogCategory.Application, "Pre Configured Install End.");
                    MergeLogAndExit (true);
                }
            }
        }

        /// <summary>
        /// Opens the main window as a modal dialog. Its view model's close callback closes the
        /// window and ends the process with the exit code set by MainViewModel.IsSuccess.
        /// </summary>
        public void ShowGui (bool isDiscover) {
            var mainWindow = new MainWindow ();
            // IsSuccess is read from the MainViewModel class when the callback runs, not from this
            // view-model instance.
            mainWindow.DataContext = new MainViewModel (() => {
                mainWindow.Close ();
                if (MainViewModel.IsSuccess) {
                    Logger.Inform (LogCategory.Application, "Pre Configured Install End.");
                    MergeLogAndExit (true);
                }
                else {
                    MergeLogAndExit (false);
                }
            }, isDiscover);
            // Blocks as a modal dialog; ending the process happens in the close callback passed
            // above.
            WindowHelper.ShowDialogOnCenter (mainWindow, null);
        }

        #endregion

        #region Error

        /// <summary>
        /// Shows an error window whose close action always ends the process as failed, so no import
        /// or discovery continues after it.
        /// </summary>
        public void ShowImportError (string msg) {
            var importErrorView = new ImportErrorWindow ();
            importErrorView.DataContext = new ImportErrorViewModel (() => {
                importErrorView.Close ();
                MergeLogAndExit (false);
            }, msg);
            WindowHelper.ShowDialogOnCenter (importErrorView, null);
        }
        #endregion

        #region CallbackAction

        /// <summary>
        /// Handles commands pushed by the background service on a thread-pool task. It signals the
        /// waits in the startup handler, ends the process when discovery completes, and checks each
        /// import result against the task log.
        /// </summary>
        public async Task CallbackAction (UmbrellaCommand command) {
            // The null-conditional check lets a null command fall through every branch and do
            // nothing.
            if (command?.Type == CommandType.UpdateConfigComplete) {
                _updateConfigSubject.OnNext (true);
            }
            else if (command?.Type == CommandType.UpdateTableClientComplete) {
                _updateTableClientSubject.OnNext (true);
            }
            else if (command?.Type == CommandType.DeviceDiscoveryProgressUpdate) {
                // The Completed discovery action is what ends the no-GUI discovery path started by
                // DoDiscover.
                if (command.ActionType == DeviceActionScenarioData.ActionType.Completed) {
                    Logger.Inform (LogCategory.Application, "Discover Complete.");
                    Logger.Inform (LogCategory.Application, "Pre Configured Install End.");
                    MergeLogAndExit (true);
                }
                else if (command.ActionType == DeviceActionScenarioData.ActionType.DiscoveryAutomation) {
                    // The import outcome is not in the command itself, so it is found in the task
                    // log by matching the scenario id; no match leaves taskLog null, which goes to
                    // the default internal-error case.
                    var taskLog = (await PlatformAccess.Instance.GetTaskLogWithoutDetailAsync (null).ConfigureAwait (true))
                        .FirstOrDefault (x => x.DeviceActionScenarioId == command.ScenarioId);
                    var isError = false;
                    var msg = string.Empty;
                    // Only NoError moves the import forward; every other status, including a
                    // missing task log, leads to an error message.
                    switch (taskLog?.StatusDetail) {
                    case CallbackResult.NoError:
                        Logger.Inform (LogCategory.Application, "Import DiscoveryAutomation Complete.");
                        _importCompleted = true;

                        // Counts successful imports; for example, with 2 zip files the second
                        // NoError callback sets the finish flag and releases the wait in the
                        // startup handler.
                        _importTaskCount += 1;
                        if (_importTaskCount == _importTaskNumber) {
                            _isDiscoveryAutomationFinish = true;
                        }

                        break;
                    case CallbackResult.ErrorNoImportZipFile:
                        Logger.Error (LogCategory.Application, "Import failed. ZipFile does not exist.");
                        isError = true;
                        msg = Installer.Properties.Resources.Message_Error_ImportFailedNoZipFile;
                        break;
                    case CallbackResult.ErrorImportProfile:
                        Logger.Error (LogCategory.Application, "Failed to import Profiles into setting.ini.");
                        isError = true;
                        msg = Installer.Properties.Resources.Message_Error_ImportFailed;
                        break;
                    case CallbackResult.ExistNoDistributionProfile:
                        Logger.Error (LogCategory.Application, "Import failed. Profile does not exist.");
                        isError = true;
                        msg = Installer.Properties.Resources.Message_Error_ImportFailedNoProfile;
                        break;
                    default:
                        Logger.Error (LogCategory.Application, "Internal error.");
                        isError = true;
                        msg = Installer.Properties.Resources.Message_Error_Internal;
                        break;
                    }

                    if (isError) {
                        // The window is created on the UI thread, because this method runs on a
                        // thread-pool task.
                        Application.Current.Dispatcher.Invoke (() => {
                            if (!_isNoGui) {
                                ShowImportError (msg);
                            }
                            else {
                                MergeLogAndExit (false);
                            }
                        });
                    }
                }
            }
        }

        #endregion

        #region Merge Log And Exit

        /// <summary>
        /// The single exit point for most paths: it moves logs to their final folder, deletes the
        /// temp zip copies and ends the process with code 0 on success or 1 on failure.
        /// </summary>
        public void MergeLogAndExit (bool isSuccess) {
            // On success logs go to the install-mode log folder, on failure to the user's personal
            // documents folder.
            Logger.ChangeFolder (isSuccess ? Path.GetFullPath (_logPathTo) : _logPathToMyDoc, _logPathFrom);

            // Both paths are made full first; AppendAndDeleteLog chooses between them and the
            // documents folder using the same flag.
            AppendAndDeleteLog ((Path.GetFullPath (_logPathTo), Path.GetFullPath (_textLogPathTo)),   _logPathToMyDoc, _logPathFrom   , isSuccess);

            // Deletion runs through the UI dispatcher, since this method can also be called from
            // CallbackAction on a thread-pool thread.
            foreach (var tempFile in _tempFileList) {
                if (!string.IsNullOrEmpty (tempFile)) {
                    Application.Current.Dispatcher.Invoke (() => {
                        FileUtil.FileDelete (tempFile);
                        Logger.Debug (LogCategory.Application, $"Delete Temp File : {tempFile}");
                    });
                }
            }

            // Environment.Exit ends the process at once, so no code after a call to this method
            // runs.
            Environment.Exit (isSuccess ? 0 : 1);
        }

        /// <summary>
        /// Lists only files directly inside the folder; a missing folder makes
        /// DirectoryInfo.GetFiles throw, and that exception goes back to the caller.
        /// </summary>
        public List<string> GetZipFiles (string zipFilePathFolder) {
            var files = new List<string> ();
            var dirInfo = new DirectoryInfo (zipFilePathFolder);
            
            // The comparison ignores case, so both a.zip and B.ZIP are included.
            foreach (FileInfo file in dirInfo.GetFiles ()) {
                if (file.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    files.Add (file.FullName);
                }
            }
            return files;
        }

        /// <summary>
        /// Appends each temp-folder log to the file of the same name in the destination folder and
        /// then deletes the temp copy. All exceptions are swallowed, so a log problem never stops
        /// MergeLogAndExit from reaching its exit.
        /// </summary>
        private static void AppendAndDeleteLog ((string logPath, string textPath) tuple, string toMyDoc, string from, bool isSuccess) {
            try { 
                // On failure both the HTML log and the text logs go to the documents folder
                // instead of their separate folders.
                var logPathTo = isSuccess? tuple.logPath: toMyDoc;
                var textLogPathTo = isSuccess ? tuple.textPath : toMyDoc;
                if (File.Exists(Logger.MakeHtmlLogPath(from)))
                {
                    if (!Directory.Exists(logPathTo))
                    {
                        Directory.CreateDirectory(logPathTo);
                    }

                    // The content is appended, so logs from earlier runs in the destination folder
                    // are kept.
                    using (var sr = new StreamReader(Logger.MakeHtmlLogPath(from)))
                    {
                        File.AppendAllText(Logger.MakeHtmlLogPath(logPathTo), sr.ReadToEnd());
                    }
                    // The temp log is deleted only after its content has been appended.
                    File.Delete(Logger.MakeHtmlLogPath(from));
                }

                // Text logs are matched by file name alone: each name is looked up in the temp
                // folder and appended to the file of the same name in the destination.
                foreach(var path in Logger.GetTextLogFilePath())
                {
                    if (path != null)
                    {
                        var fromPath = Path.Combine(from, Path.GetFileName(path));
                        var toPath = Path.Combine(textLogPathTo, Path.GetFileName(path));
                        if (File.Exists(fromPath))
                        {
                            if (!Directory.Exists(textLogPathTo))
                            {
                                Directory.CreateDirectory(textLogPathTo);
                            }

                            using (var sr = new StreamReader(fromPath))
                            {
                                File.AppendAllText(toPath, sr.ReadToEnd());
                            }

                            File.Delete(fromPath);
                        }
                    }
                }
            }
            catch (Exception) {
            }
        }


        /// <summary>
        /// A path counts as valid only when it is already absolute and normalized. For example,
        /// C:\Data passes, but Data resolves against the working directory and fails; invalid
        /// characters make GetFullPath throw, which also returns false.
        /// </summary>
        private static bool IsPathValid(string path)
        {
            try
            {
                return Path.GetFullPath(path) == path;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Updates ret and msg in place so that the INI check can test the next path only while
        /// earlier checks passed.
        /// </summary>
        private void CheckINIPath(string path, ref bool ret, ref string msg, string key)
        {
            // An empty path is accepted; it means no folder was set, and a default is used later.
            if (!IsPathValid(path) && !string.IsNullOrEmpty(path))
            {
                ret = false;
                var msgLines = new List<string> { key + "=" + path };
                msg = IniErrorMessageUtil.MakeMessage(ConfigurationControlBase.ParseIniFileError.InvalidPath, msgLines, "");
                MainWindowService.ShowErrorDialog(msg, Application.Current.MainWindow);
            }
        }
        #endregion
    }
}
