/*
 * Creates folders, including one named after the current minute, and copies folder trees. Each
 * method reports failure as false instead of throwing. CopyDirectory calls itself for each
 * subfolder and passes overWrite and outputLog down, and it is the only method that logs.
 */
using System;
using System.Globalization;
using System.IO;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// ディレクトリ関連操作を集めたユーティリティクラス
    /// </summary>
    public static class DirectoryUtil
    {
        /// <summary>
        /// 指定したフォルダを作成する。
        /// ディレクトリの作成に失敗した場合はfalseを返します。
        /// </summary>
        public static bool SafeCreateDirectory(string path)
        {
            // An existing folder counts as success and nothing is created.
            if (Directory.Exists(path))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                // ディレクトリ作成失敗
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定したフォルダに「yyyy-MM-dd HHmm」形式でフォルダを作成する。
        /// ref引数には作成したフォルダパスが設定される。
        /// 作成に失敗した場合は、falseを返します。
        /// </summary>
        public static bool CreateDateFolder(ref string folderPath)
        {
            // The ref path is changed before anything can fail, so after a false result the caller
            // still holds the extended path. The name has minute precision, so two calls in the
            // same minute reuse one folder and still return true.
            try
            {
                // ディレクトリ設定
                folderPath = folderPath + "\\" + DateTimeOffset.Now.ToString("yyyy-MM-dd HHmm", CultureInfo.InvariantCulture);

                // ディレクトリ作成
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // The check is repeated after CreateDirectory, so success means the folder is
                // actually present.
                if (!Directory.Exists(folderPath))
                {
                    // ディレクトリ作成失敗
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // エラー処理
                return false;
            }
        }

        /// <summary>
        /// 指定したフォルダをサブフォルダも含めてコピーする。
        /// 失敗した場合はfalseを返します。
        /// </summary>
        /// <returns></returns>
        public static bool CopyDirectory(string sourceDirectoryPath, string destDirectoryPath, bool overWrite, bool outputLog = true)
        {
            try
            {
                var sourceDirectory = new DirectoryInfo(sourceDirectoryPath);
                var destinationDirectory = new DirectoryInfo(destDirectoryPath);
                // Attributes are copied only when the destination is newly created; an existing
                // destination keeps its own.
                if (destinationDirectory.Exists == false)
                {
                    destinationDirectory.Create();
                    // Refresh reloads the state cached before Create, so the attribute change
                    // applies to the new folder.
                    destinationDirectory.Refresh();
                    destinationDirectory.Attributes = sourceDirectory.Attributes;
                }
                foreach (var fileInfo in sourceDirectory.GetFiles())
                {
                    // When overWrite is false, an existing file throws, which ends the copy with
                    // false.
                    fileInfo.CopyTo(Path.Combine(destinationDirectory.FullName, fileInfo.Name), overWrite);
                }
                foreach (var directoryInfo in sourceDirectory.GetDirectories())
                {
                    // The first subfolder that fails stops the whole copy. Files already copied
                    // stay in place.
                    if (!CopyDirectory(directoryInfo.FullName, Path.Combine(destinationDirectory.FullName, directoryInfo.Name), overWrite, outputLog))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                if (outputLog == true)
                {
                    // A null message is logged as an empty string.
                    Logger.Error(LogCategory.DirectoryUtil, ex.Message ?? "");
                }
                return false;
            }
        }
    }
}
