/*
 * Restores the application data folder from a zip archive and rolls back to a backup if anything
 * goes wrong. ImportApplicationData validates both paths and has BackupApplicationFolder copy the
 * live folder to a ".bak" sibling. It then extracts the zip into a ".extracted" sibling, copies
 * that over the live folder and checks that setting.ini parses. On any failure
 * RecoverApplicationData puts the backup back; on success the backup and extracted folders are
 * deleted. Each step reports an ImportApplicationDataResult plus a message, and later steps can
 * overwrite an earlier result.
 */
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.ImportApplicationData;
using Umbrella.Common.Message;
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.PF.BusinessLogic.ImportApplicationData
{
    /// <summary>
    /// Applicationデータ復元
    /// </summary>
    public class ImportApplicationDataMain
    {
        /// <summary>
        /// Applicationデータ復元
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="applicationDataPath"></param>
        /// <param name="cancel"></param>
        /// <returns></returns>
        public async Task<(ImportApplicationDataResult, string)> ImportApplicationData(
            string zipFilePath,
            string applicationDataPath,
            CancellationToken cancel)
        {
            // errMsg stays empty on the two early validation returns, so those results carry no
            // message text.
            string errMsg = string.Empty;
            string extractedApplicationDataPath = applicationDataPath + ".extracted";

            // A missing data folder is reported before a missing zip; neither check changes
            // anything on disk.
            if (string.IsNullOrEmpty(applicationDataPath) || !Directory.Exists(applicationDataPath))
            {
                return (ImportApplicationDataResult.InvalidApplicationDataPath, errMsg);
            }
            if (string.IsNullOrEmpty(zipFilePath) || !File.Exists(zipFilePath))
            {
                return (ImportApplicationDataResult.ZipFileNotExist, errMsg);
            }

            string applicationDataBackupFolder;
            // A trailing backslash is trimmed before ".bak" is appended, so both "C:\Data\" and
            // "C:\Data" give "C:\Data.bak", a sibling of the data folder rather than a child of
            // it.
            if (applicationDataPath.Last() == '\\')
            {
                applicationDataBackupFolder = applicationDataPath.Substring(0, applicationDataPath.Length - 1) + ".bak";
            }
            else
            {
                applicationDataBackupFolder = applicationDataPath + ".bak";
            }

            // バックアップフォルダー作成（.bak）
            var (importResult, backupApplicationFolderNameErrMsg) = BackupApplicationFolder(applicationDataPath, applicationDataBackupFolder);
            // A backup failure returns here before anything is extracted, so the live data folder
            // is left as it was.
            if (importResult != ImportApplicationDataResult.Success)
            {
                return (importResult, backupApplicationFolderNameErrMsg);
            }

            //復元処理
            try
            {
                //Zipファイル展開(解凍先は特定フォルダ形式が望ましい)
                await Task.Delay(1).ConfigureAwait(false);
                // The token only stops Task.Run from starting the extraction if it is already
                // cancelled; an extraction in progress runs to the end. ZipFile.ExtractToDirectory
                // throws if a file it would create already exists, and that lands in the catch
                // below.
                await Task.Run(() => ExtractToDirectory(zipFilePath, extractedApplicationDataPath), cancel);

                //展開したフォルダから移動させる([.extract]->[applicationData])
                if (!DirectoryUtil.CopyDirectory(extractedApplicationDataPath, applicationDataPath, true, false))
                {
                    // A failed copy returns false rather than throwing, so the result is set here
                    // and control falls through to the rollback.
                    errMsg = "IOException Exception Occured: Copy failure during import.";
                    importResult = ImportApplicationDataResult.FailedToExtract;
                }

                //キャンセル
                if (cancel.IsCancellationRequested)
                {
                    // Cancellation is turned into an exception that the catch below handles, so a
                    // cancelled import is reported as FailedToExtract and rolled back like any
                    // other failure. Because this check comes after the copy, the live folder may
                    // already have been overlaid.
                    cancel.ThrowIfCancellationRequested();
                }
            }
            catch (Exception ex)
            {
                // Every exception type is caught here, not only IO ones, and the result becomes
                // FailedToExtract.
                errMsg = "IOException Exception Occured:" + ex.Message;
                importResult = ImportApplicationDataResult.FailedToExtract;
            }

            //復元最終確認
            if (importResult == ImportApplicationDataResult.Success)
            {
                //setting.iniを読み込んで検証する。
                var configurationControlTest = new ConfigurationControl();
                (ConfigurationControlBase.ParseIniFileError ret, List<string> err) = configurationControlTest.GetFileWithErrorCode(applicationDataPath + @"\setting.ini");
                // NormalModified is accepted alongside Normal. Any other parse error counts as a
                // failed restore and is rolled back.
                if (ret != ConfigurationControlBase.ParseIniFileError.Normal && ret != ConfigurationControlBase.ParseIniFileError.NormalModified)
                {
                    // setting.ini is read from the live folder after the overlay, so a bad ini
                    // makes the whole import roll back even though extraction and copy succeeded.
                    errMsg = ConfigurationMessage.MakeMessage(ret, err);
                    importResult = ImportApplicationDataResult.FailedToExtract;
                }
            }

            //もし、インポートが失敗していたら、applicationDataBackupFolder の内容を applicationDataBackup レストアし、
            //applicationDataBackupFolderの内容は削除
            //インポートが成功していたら、applicationDataBackupFolderの内容は削除（extractedApplicationDataPathも）
            if (importResult != ImportApplicationDataResult.Success)
            {
                // On failure the extracted folder is removed first. Errors while deleting it are
                // swallowed so that the rollback still runs.
                if (Directory.Exists(extractedApplicationDataPath))
                {
                    try
                    {
                        new DirectoryInfo(extractedApplicationDataPath).Delete(true);
                    }
                    catch (Exception)
                    {
                    }
                }
                (bool backupRecoverFlag, string backupRecoverErrMsg) = RecoverApplicationData(applicationDataPath, applicationDataBackupFolder);
                // A failed rollback replaces the import's own error, so the caller sees
                // RecoveryFailed with the recovery message rather than the original cause.
                if (backupRecoverFlag == false)
                {
                    importResult = ImportApplicationDataResult.RecoveryFailed;
                    errMsg = backupRecoverErrMsg;
                }
            }
            else
            {
                try
                {
                    // The backup is deleted before the extracted folder. If deleting the backup
                    // throws, the extracted folder is left in place and the result becomes
                    // CannotDeleteBackup, while the imported data stays in place.
                    DirectoryInfo backupFolderInfo = new DirectoryInfo(applicationDataBackupFolder);
                    backupFolderInfo.Delete(true);

                    DirectoryInfo extractedFolderInfo = new DirectoryInfo(extractedApplicationDataPath);
                    extractedFolderInfo.Delete(true);
                }
                catch (Exception ex)
                {
                    importResult = ImportApplicationDataResult.CannotDeleteBackup;
                    errMsg = "Fail to Delete BackupFolder.:" + ex.Message;
                }
            }

            return (importResult, errMsg);
        }

        /// <param name="applicationDataPath"></param>
        /// <param name="applicationDataBackupFolder"></param>
        /// <returns></returns>
        private static (ImportApplicationDataResult, string) BackupApplicationFolder(string applicationDataPath, string applicationDataBackupFolder)
        {
            string errMsg = string.Empty;

            // An old backup folder is deleted so the copy starts from an empty target. A plain
            // file with the backup's name is refused rather than removed.
            if (Directory.Exists(applicationDataBackupFolder))
            {
                //バックアップフォルダーが存在する場合には削除
                try
                {
                    DirectoryInfo folderInfo = new DirectoryInfo(applicationDataBackupFolder);
                    folderInfo.Delete(true);
                }
                catch (Exception ex)
                {
                    errMsg = "Cannot Remove Old Backup Folder:Exception Exception Occured:" + ex.Message;
                    return (ImportApplicationDataResult.FailedToRemoveOldBackupDataFolder, errMsg);
                }
            }
            else if (File.Exists(applicationDataBackupFolder))
            {
                //バックアップフォルダーを作成する。その名称のファイルが存在していたらNG
                errMsg = "A File which Name is same to Backup Folder Exist.";
                return (ImportApplicationDataResult.SameNameToBackupDataFolderFileExist, errMsg);
            }

            //ここにきたら、ApplicationDataBackupFolder は存在しない。

            try
            {
                //Zipファイル展開後の特定フォルダ形式に対応
                if(!DirectoryUtil.CopyDirectory(applicationDataPath,applicationDataBackupFolder,true,false))
                {
                    // The backup is made by copying, not moving, so the live folder keeps its
                    // content while the extraction is copied over it. If the copy fails, the
                    // partial backup is deleted, and a failure to delete it returns
                    // FailedToRemoveOldBackupDataFolder instead of FailedToBackupDataFolder.
                    try
                    {
                        DirectoryInfo folderInfo = new DirectoryInfo(applicationDataBackupFolder);
                        folderInfo.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        errMsg = "Cannot Remove Backup Folder:Exception Exception Occured:" + ex.Message;
                        return (ImportApplicationDataResult.FailedToRemoveOldBackupDataFolder, errMsg);
                    }
                    errMsg = "IOException Occured(Backup):Folder copy failed.";
                    return (ImportApplicationDataResult.FailedToBackupDataFolder, errMsg);
                }
            }
            catch (IOException ex)
            {
                // Only IOException and UnauthorizedAccessException are turned into results here.
                // Any other exception from the copy escapes both this method and
                // ImportApplicationData.
                errMsg = "IOException Occured(Rename):" + ex.Message;
                return (ImportApplicationDataResult.FailedToBackupDataFolder, errMsg);
            }
            catch (UnauthorizedAccessException)
            {
                errMsg = "UnauthorizedAccessException Exception Occured(Rename)";
                return (ImportApplicationDataResult.PermissionError, errMsg);
            }

            return (ImportApplicationDataResult.Success, errMsg);
        }

        /// <summary>
        /// applicationDataの復元
        /// </summary>
        /// <param name="applicationDataPath"></param>
        /// <param name="applicationDataBackupFolder"></param>
        /// <returns></returns>
        private static (bool, string) RecoverApplicationData(string applicationDataPath, string applicationDataBackupFolder)
        {
            string errMsg = string.Empty;

            // ret reflects only the delete-and-move attempt below.
            bool ret = true;

            try
            {
                //applicationDataBackup-->applicationData
                if (Directory.Exists(applicationDataPath))
                {
                    DirectoryInfo folderInfo = new DirectoryInfo(applicationDataPath);
                    folderInfo.Delete(true);
                }

                // Directory.Move needs a destination that does not exist, which is why the live
                // folder is deleted first. After a successful move the backup folder no longer
                // exists, so the caller does not delete it.
                Directory.Move(applicationDataBackupFolder, applicationDataPath);
            }
            catch (Exception ex)
            {
                ret = false;
                errMsg = "Fail to Restore ApplicationData Folder(Move). Exception:" + ex.Message;
            }

            if (!ret)
            {
                //マイグレーションの検証では、DirectoryMoveでIO例外が発生したため、この機構でくぐり抜ける機構を実装した。
                if(!DirectoryUtil.CopyDirectory(applicationDataBackupFolder,applicationDataPath,true,false))
                {
                    errMsg = "Fail to Restore ApplicationData Folder(Copy).";
                }
            }

            return (ret, errMsg);
        }

        private static void ExtractToDirectory(string src, string dest)
        {
            // A thin wrapper so the extraction can run inside Task.Run. dest is created if it is
            // missing.
            ZipFile.ExtractToDirectory(src, dest);
        }
    }
}
