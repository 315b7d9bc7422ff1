/*
 * File helpers: copying a file from a UNC share into the local temp folder, and checking read or
 * write permission through PlatformAccess. Each permission check returns true as soon as
 * PlatformAccess allows the access. Otherwise it first shows the same background-service error
 * dialog on the UI thread, then returns false.
 */
using System.IO;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util;

namespace Bralenix.Models
{
    public static class FileUtils
    {
        /// <summary>
        /// リモートファイルをローカルにコピー
        /// </summary>
        /// <param name="filePath">コピー元パス</param>
        /// <returns>コピー先パス</returns>
        public static string CopyFileToTempFolder(string filePath)
        {
            string copyFilePath;
            // Only paths that start with two backslashes (UNC paths) are copied. Every other path
            // returns an empty string, and a failed copy returns null, so callers must tell apart
            // a temp path, an empty string and null.
            if (filePath.Substring(0, 2) == @"\\")
            {
                string extension = FolderHelper.GetFileExtension(filePath);
                // Keeps the source extension on a random file name: a source ending in .prn gives
                // a random name ending in .prn, so repeated copies of one file land under
                // different names.
                extension = Path.ChangeExtension(Path.GetRandomFileName(), extension);
                copyFilePath = Path.Combine(Path.GetTempPath(), extension);
                FileUtil.FileState state = FileUtil.FileCopy(filePath, copyFilePath, true);
                // Only the FileCopyError state counts as failure; any other state returned by
                // FileCopy keeps the temp path.
                if (state == FileUtil.FileState.FileCopyError)
                {
                    copyFilePath = null;
                }
            }
            else
            {
                copyFilePath = string.Empty;
            }
            return copyFilePath;
        }

        /// <summary>
        /// ファイル書き込み権限チェック
        /// </summary>
        /// <param name="path">対象アクセスパス</param>
        /// <param name="actType">実施者</param>
        /// <returns>true:OK/false:NG</returns>
        public static bool CheckWritePermissionScenario(string path, DeviceActionScenarioData.ActionType actType)
        {
            // ファイルのアクセス許可が無いと、UIスレッドで問題無いが、他スレッドから
            // PlatformAccessを使用すると、該当ファイルやフォルダへの操作で、FileNotFoundExceptionが発生する。
            if (PlatformAccess.Instance.CheckWritePermissionScenario(path, actType))
            {
                return true;
            }

            // Dispatcher.Invoke runs the dialog on the UI thread and waits for the delegate to
            // finish, so this check can be called from a worker thread and still returns false
            // only after the dialog call has returned.
            App.Current.Dispatcher.Invoke(() =>
            {
                (new Services.MainWindowService()).ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, App.Current.MainWindow);
            });
            return false;
        }

        /// <summary>
        /// ファイル読込権限チェック
        /// </summary>
        /// <param name="path">対象アクセスパス</param>
        /// <param name="actType">実施者</param>
        /// <returns>true:OK/false:NG</returns>
        public static bool CheckReadPermissionScenario(string path, DeviceActionScenarioData.ActionType actType)
        {
            // Same flow as the write check, but it asks PlatformAccess for read permission and
            // shows the same error message on failure.
            if (PlatformAccess.Instance.CheckReadPermissionScenario(path, actType))
            {
                return true;
            }

            App.Current.Dispatcher.Invoke(() =>
            {
                (new Services.MainWindowService()).ShowErrorDialog(Properties.Resources.Message_Error_BackgroundService, App.Current.MainWindow);
            });
            return false;
        }
    }
}
