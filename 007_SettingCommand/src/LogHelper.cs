using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Umbrella.Common.Log;

namespace SettingCommand
{
    /// <summary>
    /// Log helper class. Provide tools to dynamically set log file paths and manage log files.
    /// </summary>
    internal static class LogHelper
    {
        /// <summary>
        /// Temporarily set all file log paths in the specified folder.
        /// </summary>
        /// <param name="folderPath">Log folder path.</param>
        internal static void SetAllFileLogPaths(string folderPath)
        {
            // Any error leaves logging as it was. Switching the log location must never stop the
            // command.
            try
            {
                // Get the default hierarchy
                var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Umbrella.Common.Log.Logger).Assembly);
                var root = hierarchy.Root;
                var originalFilePaths = new List<string>();

                // Iterate through all appenders
                foreach (var appender in root.Appenders)
                {
                    // Only file appenders with a configured file are moved. Other appenders keep
                    // writing where they did.
                    if (appender is FileAppender fileAppender && fileAppender.File != null)
                    {
                        // Record the original temporary file path
                        originalFilePaths.Add(Path.GetFullPath(fileAppender.File));

                        // Get the original file name and create a new path
                        var currentPath = fileAppender.File;
                        var fileName = Path.GetFileName(currentPath);
                        // Only the file name is kept, so the file lands directly in folderPath
                        // whatever subfolder it was in before.
                        var newPath = Path.Combine(folderPath, fileName);

                        // Set the new file path
                        fileAppender.File = newPath;

                        // Reactivate the appender to apply the new path
                        fileAppender.ActivateOptions();
                    }
                }

                // Clean up temporary files
                foreach (var filePath in originalFilePaths)
                {
                    try
                    {
                        var fileInfo = new FileInfo(filePath);

                        // Check if the file exists and is practically empty
                        if (fileInfo.Exists && fileInfo.Length <= 3)
                        {
                            fileInfo.Delete();

                            // Check if the containing folder is empty. If so, delete it.
                            var directoryInfo = fileInfo.Directory;
                            // The folder is removed only when nothing else is left in it, so a
                            // folder shared with other files survives.
                            if (directoryInfo != null &&
                                directoryInfo.Exists &&
                                directoryInfo.GetFiles().Length == 0 &&
                                directoryInfo.GetDirectories().Length == 0)
                            {
                                // Directory deletion here is non-recursive and applies only to the
                                // folder that held the deleted file.
                                directoryInfo.Delete();
                            }
                        }
                    }
                    catch
                    {
                        // Ignore file deletion exceptions; do not affect main process
                    }
                }
            }
            catch (Exception)
            {
                // If an exception occurs during the log file path switching process, ignore it to keep the application running.
            }
        }
    }
}
